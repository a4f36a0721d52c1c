using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Resources;
using System.Xml;
using Microsoft.Win32;

using MWTMESSAGEOUTPUTLib;
using CONTEXTLib;

using GSDMLtoFDCML;
using GSDtoFDCML;

namespace CatalogPlugIn
{

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICatalogPlugIn
    {
        /// <summary>
        /// Convert a device description for a Fieldbussystem to FDCML
        /// </summary>
        /// <param name="arrDeviceFiles">Array of device description FDCML files (references)</param>
        /// <returns>result of the convert</returns>
        bool convert([MarshalAs(UnmanagedType.SafeArray)] ref string[] arrDeviceFiles);

        /// <summary>
        /// Checks the device description for a Fieldbussystem
        /// </summary>
        /// <param name="strGSDFile">Filename of the device description</param>
        /// <returns>true=file ready to work</returns>
        bool check(string strGSDFile);

        /// <summary>
        /// Returns the Fileformat of a device description
        /// </summary>
        /// <param name="strFileFilter">File filter</param>
        /// <param name="strFileType">Filetype</param>
        void getFormatInfo(out string strFileFilter, out string strFileType);

        /// <summary>
        /// Returns the Name which stand in the menu (only for designer information and debugging)
        /// </summary>
        string MenuName {get;}

        /// <summary>
        /// Elect the language (culture identifier)
        /// </summary>
        int Language { set;}
        
    }

	/// <summary>
	/// Interface for all events
	/// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICatalogPlugInEvents
    {
        void FileReady(string param);
    }

	/// <summary>
	/// Class for all methods and properties
	/// </summary>
    [ComVisible(true)]
    [Guid("0100FFFD-2409-43F1-8BAC-7D0643B6159E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICatalogPlugInEvents))]
    [ProgId("PNC.CatalogPlugIn.CatalogPlugIn.7")]
    //Modification for FDCML 2.0, PROFINET 2.2-----------------------------
	public class CatalogPlugIn : ICatalogPlugIn
	{
		public delegate void FileReadyEventHandler(string param);
		/// <summary>Raised for each FDCML file that convert has written</summary>
		public event FileReadyEventHandler FileReady;

		/// <summary>
		/// Enumration for differ between the different sourcefiles
		/// </summary>
		private enum SourceFiletype            //Modification for FDCML 2.0 -- Integrated GSD-Convertor 
		{ SourceFiletypeUnknown = 0, SourceFiletypeGSDML =1 , SourceFiletypeGSD = 2}

		bool bIsOpen;
		int intLanguage;
		string strGSDFile;
		string strFDCMLTargetPath;
		string strMenuName;
        string appPath;

		IGSDMLtoFDCML GSDMLconvert;
		IGSDtoFDCML GSDconvert;
		
        XmlDocument xmlDocGSDMLtoFDCML;
        XmlDocument xmlDocGSDtoFDCML;

        private System.Resources.ResourceManager LocRM;
        private System.Resources.ResourceManager LocRMGSD;

        IWriteMessage output;        //Modification for FDCML 2.0, IEC 61158 Ed.3 & KommProf V2.1
        IMessage msg;          //Modification for FDCML 2.0, IEC 61158 Ed.3 & KommProf V2.1

        private IRegistry2 oContextLib;  //Modification for FDCML 2.0,IEC 61158 Ed.3 & KommProf V2.1

        // Modification for FDCML 2.0, IEC 61158 Ed.3 Support & KommProf 2.1 Support
        // Modification here to differ for the new Plugins for the filetypes GSDML and GSD
        private SourceFiletype  m_SourceFileType;

		/// <summary>
		/// Constructor
		/// </summary>
		public CatalogPlugIn()
		{
            output = new MWTMessageWriterClass();
            // A single message entry is created here and reused for every report by changing its
            // fields before each Submit().
            msg = output.NewEntry();

            LocRM = new System.Resources.ResourceManager("GSDMLtoFDCML.StringTable", typeof(GSDMLtoFDCML.cConvert).Assembly);
            LocRMGSD = new System.Resources.ResourceManager("GSDtoFDCML.StringTable", typeof(GSDtoFDCML.cConvert).Assembly);

            oContextLib = new RegistryClass();                                        //Modification for FDCML 2.0,IEC 61158 Ed.3 & KommProf V2.1
            // The application path is read once at construction and used for both converters and
            // both configuration files.
            appPath = oContextLib.ApplicationPath;                                    //Modification for FDCML 2.0,IEC 61158 Ed.3 & KommProf V2.1
        }
		
		/// <summary>
		/// Convert a device description for a Fieldbussystem to FDCML
		/// </summary>
		/// <param name="arrDeviceFiles">Array of device description FDCML files (references)</param>
		/// <returns>result of the convert</returns>
		public bool convert([MarshalAs(UnmanagedType.SafeArray)] ref string[] arrDeviceFiles)
		{
            // Modification for FDCML 2.0, IEC 61158 Ed.3 Support & KommProf 2.1 Support
            // Modification for GSD file import
            // Look for the source file type and perform actions depending on filetype (plugin is called accordingly)
            // If GSDML import
            if (m_SourceFileType == SourceFiletype.SourceFiletypeGSDML)
            {
				// Cleared first so the caller gets null on every early return, and a filled array
				// only after the converter has run.
				arrDeviceFiles = null;
				int intLoadStatus;
				int intNumDeviceModels;
				string gsdmlPath;
				bool blnResult = false;
				int i = 0;
				ArrayList alFDCML;

				// bIsOpen is true once check() has opened the file, even when the converter's own
				// check returned false, so conversion can still be attempted in that case.
				if (bIsOpen==true)
				{
					intLoadStatus = 0;
					intNumDeviceModels = 0;
					alFDCML = new ArrayList();

					if (openGSDMLtoFDCML()==false)
					{
						return false;
					}

                    // The configuration file must contain this node and attribute, because
                    // SelectSingleNode returns null for a missing node and the lookup would then
                    // throw.
                    gsdmlPath = xmlDocGSDMLtoFDCML.SelectSingleNode("/configuration/configurationList/config").Attributes["importRenbeToGSDML"].Value;
					blnResult = GSDMLconvert.convert(strGSDFile,strFDCMLTargetPath,ref intLoadStatus,ref intNumDeviceModels, intLanguage, ref alFDCML,gsdmlPath,appPath);
					// The ArrayList is copied into a string array because the result goes back to
					// COM as a SafeArray. Every entry must be a string, or the foreach cast
					// throws.
					string[] strFDCML=new string[alFDCML.Count];

					foreach (string fdcml in alFDCML)
					{
						strFDCML[i] = fdcml;
						i++;					
					}

					arrDeviceFiles = strFDCML;
					foreach (string fdcml in strFDCML)
					{
						if (FileReady != null)
						{
							FileReady(fdcml);
						}
					}
					
					return blnResult;
				}
				return false;
			}

            // If GSD import

            else
            {
				arrDeviceFiles = null;
				int intLoadStatus;
				int intNumDeviceModels;
				bool blnResult=false;
				int i =0;
				ArrayList alFDCML;

				if (bIsOpen==true)
				{
					intLoadStatus = 0;
					intNumDeviceModels = 0;
					alFDCML = new ArrayList();

					if (openGSDtoFDCML() == false)
					{
						return false;
					}


					blnResult = GSDconvert.convert(strGSDFile, strFDCMLTargetPath,ref intLoadStatus,ref intNumDeviceModels, intLanguage, ref alFDCML,appPath);
					// Copied into a string array for the SafeArray, as in the GSDML branch.
					string [] strFDCML=new string[alFDCML.Count];

					foreach (string fdcml in alFDCML)
					{
						strFDCML[i] = fdcml;
						i++;					
					}

					
					arrDeviceFiles = strFDCML;
					foreach (string fdcml in strFDCML)
					{
						if (FileReady != null)
						{
							FileReady(fdcml);
						}
					}

					return blnResult;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the Fileformat of a device description
		/// </summary>
		/// <param name="strFileFilter">File filter</param>
		/// <param name="strFileType">Filetype</param>
		public void getFormatInfo(out string strFileFilter, out string strFileType)
		{
			GSDMLconvert = new GSDMLtoFDCML.cConvert();
			string strVersion = GSDMLconvert.GSDMLVersionInfo;
			// Builds a file dialog filter of the form "text (patterns)|patterns". The version info
			// is used as a pattern, and *.gs? matches the text-based files.
			strFileFilter = LocRM.GetString("FileFilter") + " (" + strVersion + ";*.gs?)|" + strVersion + ";*.gs?";

			strFileType = LocRM.GetString("FileType");
		}

		/// <summary>
		/// Checks the device description for a Fieldbussystem
		/// </summary>
		/// <param name="strGSDFile">Filename of the device description</param>
		/// <returns>true=file ready to work</returns>
		public bool check(string strGSDFile)
		{
			this.strGSDFile = strGSDFile;
			bool blnResult, blnResultOpenFile;
			string strDeviceModel = null;

			// Modification for FDCML 2.0, IEC 61158 Ed.3 Support & KommProf 2.1 Support
			// Check for a GSD or GSDML file
			// Modification here to call the relevant code depending on filetype
			
			blnResult = getFDCMLPath();
			// The FDCML target path is needed by both converters' check, so a missing registry
			// entry stops here before any file is opened.
			if (blnResult == false)
				return false;

			// If GSDML file selected
			if (strGSDFile.ToLower().EndsWith(".xml") == true)
			{
				m_SourceFileType = SourceFiletype.SourceFiletypeGSDML;
                
				char [] slash = {'\\'};
				char [] dash = {'-'};
				char [] point = {'.'};
				
				// Modification for FDCML 2.0, IEC 61158 Ed.3 Support & KommProf 2.1 Support
				// Handling of possible dots in filename
				string [] device = strGSDFile.Split(slash);

				// Solution for various dots in GSDML filename caused by version naming (e.g. V2.2.4 instead of 2.2.4)
				// modification
				string [] deviceModelTemp = device[(device.Length - 1)].Split(dash);
				// Worked example: "GSDML-V2.3-X-Dev-A-0001.xml" splits on '-' into 6 parts. Parts
				// 3 and 4 give "Dev-A", and the last part cut at its first dot gives "0001", so
				// the model name is "Dev-A_0001". Dots inside the version part (index 1) do not
				// matter because only the last part is split on '.'.
				int lenDeviceModelTemp = deviceModelTemp.Length;
				string [] version = deviceModelTemp[lenDeviceModelTemp-1].Split(point);
				// With fewer than five dash-separated parts the loop does not run, and the name is
				// only "_" followed by the last part up to its first dot.
				for(int h = 3; h < (lenDeviceModelTemp - 1); h++)
				{
					if(h < (lenDeviceModelTemp - 2))
					{
						strDeviceModel = strDeviceModel + deviceModelTemp[h] + "-";
					}
					else
					{
						strDeviceModel = strDeviceModel + deviceModelTemp[h];
					}
				}
				strDeviceModel+="_" + version[0];				
				// Modification End

				// Load Device Model
				GSDMLconvert = new GSDMLtoFDCML.cConvert();
				blnResultOpenFile = GSDMLconvert.openGSDML(strGSDFile);

				if (blnResultOpenFile == false)
				{
					msg.MessageText = LocRM.GetString("Invalid_GSDML");
					msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
					msg.OutputWindow = "Busconfiguration";
					msg.ActivateWindow = true;
					msg.Submit();
					bIsOpen = false;
					return true;
				}

				blnResult = GSDMLconvert.check(strDeviceModel,strFDCMLTargetPath);
				if (blnResult == false)
				{
					// bIsOpen stays true so that convert() may still be called after a failed
					// converter check.
					bIsOpen = true;
					return false;
				}
				
				bIsOpen = true;
				return true;
			}

			// if GSD file selected
			else
			{
				m_SourceFileType = SourceFiletype.SourceFiletypeGSD;
				
				// Load Device Model
				GSDconvert = new GSDtoFDCML.cConvert();		

				// If the file cannot be opened, this returns false without a message in the output
				// window.
				blnResultOpenFile =  GSDconvert.openGSD(this.strGSDFile);
				
				if (blnResultOpenFile)
				{
					// For GSD files the converter derives the FDCML file name itself, unlike the
					// filename parsing used for GSDML.
					strDeviceModel = GSDconvert.GetNameForFDCMLFile(strGSDFile);
				}
				else
				{
					return false;
				}
					
				blnResult = getFDCMLPath();
				if (blnResult == false)
					return false;
				
				if (blnResultOpenFile == false)
				{
					msg.MessageText = LocRMGSD.GetString("Invalid_GSD");
					msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
					msg.OutputWindow = "Busconfiguration";
					msg.ActivateWindow = true;
					msg.Submit();
					bIsOpen = false;
					return true;
				}

				blnResult = GSDconvert.check(strDeviceModel,strFDCMLTargetPath);
				if (blnResult == false)
				{
					bIsOpen = true;
					return false;
				}

				bIsOpen = true;
				return true;
			}
		}

		/// <summary>
		/// Returns the Name which stand in the menu (only for designer information and debugging)
		/// </summary>
		public string MenuName
		{
			get
			{
				strMenuName = LocRM.GetString("MenuName");
				return strMenuName;
			}
		}

		/// <summary>
		/// Elect the language (culture identifier)
		/// </summary>
		public int Language
		{
			set
			{
				intLanguage = value;
				// new CultureInfo(int) throws for an unknown culture identifier. The UI culture is
				// set before the resource manager is rebuilt so that later lookups use the chosen
				// language.
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(intLanguage);
				
				LocRM = new System.Resources.ResourceManager("GSDMLtoFDCML.StringTable", typeof(GSDMLtoFDCML.cConvert).Assembly);
				LocRMGSD = new System.Resources.ResourceManager("GSDtoFDCML.StringTable", typeof(GSDtoFDCML.cConvert).Assembly);
			}
		}

		private bool getFDCMLPath()
		{
			// The target directory for generated FDCML files comes from the "Path" value under
			// this machine-wide key. If the key or the value is missing, an error is reported and
			// false is returned.
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\FDCML\\FDCML10");
			if(key!=null)
			{
				object RegVal = key.GetValue("Path");
				if(RegVal!=null)
				{
					strFDCMLTargetPath = RegVal.ToString();
				}
				// Modification for FDCML 2.0
				else
				{
					msg.MessageText = LocRM.GetString("Error_GSDMLtoFDCML_Open");
					msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
					msg.OutputWindow = "Busconfiguration";
					msg.ActivateWindow = true;
					msg.Submit();
					return false;
				}
			}
			// Modification for FDCML 2.0
			else
			{
				msg.MessageText = LocRM.GetString("Error_GSDMLtoFDCML_Open");
				msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
				msg.OutputWindow = "Busconfiguration";
				msg.ActivateWindow = true;	
				msg.Submit();
				return false;
			}
			return true;
		}
		
		private bool openGSDMLtoFDCML()
		{
			xmlDocGSDMLtoFDCML = new XmlDocument();
			try
			{
				// appPath is concatenated directly, so it must already end with a path separator.
				xmlDocGSDMLtoFDCML.Load(appPath + "GSDMLtoFDCML.xml");
			}
			// Modification for FDCML 2.0
			catch
			{	
				msg.MessageText = LocRM.GetString("Error_GSDMLtoFDCML_Open");
				msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
				msg.OutputWindow = "Busconfiguration";
				msg.ActivateWindow = true;	
				msg.Submit();
				return false;
			}

			return true;
		}
		
		private bool openGSDtoFDCML()
		{
			xmlDocGSDtoFDCML = new XmlDocument();
			try
			{
				xmlDocGSDtoFDCML.Load(appPath + "GSDtoFDCML.xml");
			}
			// Modification for FDCML 2.0
			catch
			{	
				msg.MessageText = LocRM.GetString("Error_GSDMLtoFDCML_Open");
				msg.Severity = MWTMESSAGEOUTPUTLib.messageSeverityType.messageSeverityTypeError;
				msg.OutputWindow = "Busconfiguration";
				msg.ActivateWindow = true;	
				msg.Submit();
				return false;
			}

			return true;
		}


	}
}
