/*
 * Loads an XML device description file and looks up localized diagnostic text for an error code,
 * exposed to COM clients through the `_clsFDCMLDiagData` interface. `SetFDCMLFile` has to be
 * called first: it stores the message type and loads the document that every later lookup reads.
 * Both public lookup methods pass to one private routine, which builds XPath queries from the
 * message type, error code and language. Static functions add extra registry entries under the
 * class CLSID when the assembly is registered for COM, and delete the CLSID tree when it is
 * unregistered.
 */
using System;
using System.Xml;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RenbeTo.Beltetix.DiagPlus.FDCMLDiagData
{
	// Declaration of the interface presented by the class
	[ComVisible(true)]
	[GuidAttribute("4DB84693-DA85-4D21-9DE3-5E5773E932EE")]
	public interface _clsFDCMLDiagData
	{
		bool SetFDCMLFile(ref string FDCMLFileName, ref short MsgType);
		string GetDiagText(ref string ErrorCode, ref string Language);
		string GetDiagText2(ref string ErrorCode, ref string Language, ref string DefaultLanguage);
	}

	// implementation of the class interface
	[ClassInterface(ClassInterfaceType.None)]
	[GuidAttribute("0100FFCA-2409-43F1-8BAC-7D0643B6159E")]
	[ProgId("DALBEREX.FDCMLDiagData.clsFDCMLDiagData.7")]
	[ComVisible(true)]
	public class clsFDCMLDiagData : _clsFDCMLDiagData
	{
		private const int MSG_TYPE_UNDEF = 0;
		private const int MSG_TYPE_IB_DEVICE = 1;
		private const int MSG_TYPE_SAFETY_FB = 2;
		/// <summary>
		/// Selects which processDataItem set is searched; any value other than 1 or 2 leaves the
		/// XPath prefix empty.
		/// </summary>
		private int msgType;
		private XmlDocument doc = new XmlDocument();
		private string fdcmlFileName;

		/// <summary>
		/// Returns false if loading throws, for example on a missing file or malformed XML; the
		/// name and message type are stored either way.
		/// </summary>
		public bool SetFDCMLFile(ref string FDCMLFileName, ref short MsgType)
		{
			fdcmlFileName = FDCMLFileName;
			msgType = MsgType;

			try
			{
				doc.Load(fdcmlFileName);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public string GetDiagText(ref string ErrorCode, ref string Language)
		{
			string diagText;

			// Passes Language as its own default, so the fallback retries the same language.
			GetDiagText(ErrorCode, Language, Language, out diagText);
			return diagText;
		}

		public string GetDiagText2(ref string ErrorCode, ref string Language, ref string DefaultLanguage)
		{
			string diagText;

			GetDiagText(ErrorCode, Language, DefaultLanguage, out diagText);
			return diagText;
		}

		/// <summary>
		/// The return value is true only when a label is found, and the public callers ignore it.
		/// Help text is appended after a blank line even when no label matched, so the result can
		/// begin with CRLFCRLF.
		/// </summary>
		private bool GetDiagText(string ErrorCode, string Language, string DefaultLanguage, out string diagText)
		{
			bool found = false;
			diagText = "";

			try
			{
				string processDataItemXPath = "";
				string xpath = "";

				if (msgType == MSG_TYPE_IB_DEVICE)
				{
					processDataItemXPath = "//DeviceManagerObject/communicationEntity/processDataItemList/processDataItem[@processDataItemType='IBSDiag' and @direction='I']";
				}
				else if (msgType == MSG_TYPE_SAFETY_FB)
				{
					processDataItemXPath = "//DeviceManagerObject/communicationEntity/processDataItemList/processDataItem[@processDataItemType='SCOSDiag' and @direction='Q']";
				}

				// ErrorCode and Language are inserted verbatim between single quotes; a value
				// containing a quote makes the expression invalid, and the exception is swallowed
				// below.
				xpath = processDataItemXPath + "/specificProperty[const/bitstring16 = '" + ErrorCode + "']/label[@xml:lang='" + Language + "']";

				// With no loaded document, the result stays empty.
				if (doc.DocumentElement != null)
				{
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
					// The xml prefix must be mapped to the standard XML namespace so @xml:lang
					// resolves.
					nsmgr.AddNamespace("xml", @"http://www.w3.org/XML/1998/namespace");
					XmlNode node = doc.SelectSingleNode(xpath, nsmgr);
				
					if(node == null)
					{
						// Changing Language here also steers the help lookup below: with "de" and
						// default "en", a missing German label means the help is also read in
						// English.
						Language = DefaultLanguage;
						xpath = processDataItemXPath + "/specificProperty[const/bitstring16 = '" + ErrorCode + "']/label[@xml:lang='" + Language + "']";
						node = doc.SelectSingleNode(xpath, nsmgr);
					}
					if (node != null)
					{
						diagText = node.InnerText;
						found = true;
					}
					xpath = processDataItemXPath + "/specificProperty[const/bitstring16 = '" + ErrorCode + "']/help[@xml:lang='" + Language + "']";
					node = doc.SelectSingleNode(xpath, nsmgr);
					if (node != null)
					{
						diagText = diagText + "\r\n\r\n" + node.InnerText;
					}
				}
			}
			catch (Exception)
			{
			}

			// Any exception is swallowed, so the caller gets whatever text was built before the
			// failure.
			return found;
		}

		[ComRegisterFunction]	// Called when registering this assembly
		[ComVisible(false)]		// The method should not be exposed to COM
		public static void RegisterFunction(Type type)
		{
			// Register this ToolboxItem in the same manner as a standard Control
			try
			{
				// OpenSubKey returns null if the CLSID key is absent; the resulting exception is
				// caught and printed.
				RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + type.GUID.ToString("B"), true);
				key.CreateSubKey("Control");
				key.CreateSubKey("Insertable");
				key.CreateSubKey("ToolboxBitmap32").SetValue("", type.Assembly.Location + ", 1");
				key.CreateSubKey("Implemented Categories\\{40FC6ED4-2438-11CF-A3DB-080036F12502}");
				key.CreateSubKey("MiscStatus\\1").SetValue("", "131457");

				key.CreateSubKey("TypeLib").SetValue("", Marshal.GetTypeLibGuidForAssembly(type.Assembly).ToString("B"));
				System.Version version = type.Assembly.GetName().Version;
				key.CreateSubKey("Version").SetValue("", version.Major.ToString() + "." + version.Minor.ToString());
				key.Close();
			}
			catch(Exception ex)
			{
				Console.WriteLine ("Exception: " + ex.Message);
			}
		}

		[ComUnregisterFunction]    // Called when unregistering this assembly
		[ComVisible(false)]        // The method should not be exposed to COM
		public static void Unregisterfunction(Type type)
		{
			try
			{
				// Deletes the whole CLSID tree, including the subkeys RegisterFunction added.
				Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + type.GUID.ToString("B"));
			}
			catch(Exception ex)
			{
				Console.WriteLine ("Exception: " + ex);
			}
		}
	}
}
