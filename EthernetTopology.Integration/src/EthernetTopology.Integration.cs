/*
 * Connects a topology editor to a host application as a COM add-in. When the host connects, it
 * builds a chain of three topology objects and a container control, then subscribes to project
 * events. Each project open sets up the control with the project's folder and name, which come
 * from the opened file's path, and each project close shuts the control down. Messages from the
 * control come back through SendUIMessage and go to the host's message output. When the host shuts
 * down, it takes the topology objects apart in reverse order and unsubscribes from project events.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ADELib;
using ADELib.AdeUtil;
using MWTMESSAGEOUTPUTLib;
using IBSTOPOLOGYLib;
using IPPNIOTOPOLOGYLib;
using TopologyLib;
using EthernetTopology.Wrapper.Interop;
using EthernetTopology.Interfaces;
using System.Diagnostics;

namespace EthernetTopology.Integration
{
    /// <summary>
    /// Exposed to COM only through the interfaces it implements, because ClassInterfaceType.None
    /// generates no class interface. The host reaches it by the ProgId or the fixed GUID.
    /// </summary>
    [
   Guid("0100FFFB-2409-43F1-8BAC-7D0643B6159E"),
   ProgId("DALBEREX.EthernetTopology.Integration.7"),
   ComVisible(true),
   ClassInterface(ClassInterfaceType.None)
   ]
    public class AddIn : IAdeAddIn, IAdeProjectObserver, IMessageOutput
    {
        #region Member
        private const string ControlBarIdEthTop = "EthernetTopology";

        private const string ControlBarIdEthTopWrapper = "EthernetTopologyWrapper";

        //------------------------------------------------------------
        //------ for Getting the Solution of PC WORX or Config+ ------
        //------------------------------------------------------------
        private const string NameRegistryProductPcworx = "PC WORX";
        private const string NameRegistryProductConfigPlus = "Config+";
        private string nameRegistryProduct = "";

        //---------------------------
        //------ for AdeAddIn ------
        //---------------------------
        private ADELib.Application application;

        /// <summary>
        /// Cookie returned by AdviseProjectObserver, which is needed to unsubscribe at shutdown. It
        /// stays 0 if OnConnection fails before subscribing.
        /// </summary>
        private int cookieProjectObserver = 0;

        //---------------------------
        //------ for Topology ------
        //---------------------------
        private Topology oTopology;

        /// <summary>
        /// The IBS view is initialised on top of oTopology, and the IP view on top of the IBS view.
        /// Shutdown must undo them in the opposite order.
        /// </summary>
        private IBSTopology oIbsTopology;
        private IPTopology oIpTopology;

        /// <summary>
        /// Created in OnConnection, initialised on each project open and terminated before each
        /// project close.
        /// </summary>
        private IContainerIntegration control;

        //---------------------
        //------ Culture ------
        //---------------------
        private string culture = "";

        /// <summary>
        /// Set only after every step in OnConnection has succeeded. AfterProjectOpen and
        /// BeforeProjectClose do nothing with the control while it is false.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Both hold the add-in assembly's folder with a trailing separator. Resource folder names
        /// are appended to pathRoot directly.
        /// </summary>
        private string pathRoot = "";
        private string pathApp = "";

        #endregion Member

        #region AddIn Members

        #region Constructor

        public AddIn()
        {

        }

        #endregion Constructor

        #region COM Registration Functions

        [ComVisible(false), ComRegisterFunction()]
        public static void RegisterFunction(System.Type type)
        {
            try
            {
                // Opens the CLSID key with write access, using the braced GUID form. If the key
                // does not exist, nothing is written and no error is raised.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + type.GUID.ToString("B"), true);
                if (key != null)
                {
                    key.CreateSubKey("Control");
                    key.CreateSubKey("Implemented Categories\\{40FC6ED4-2438-11CF-A3DB-080036F12502}"); // CATID_Control
                    // Each CreateSubKey(...).SetValue("", ...) call writes the default value of
                    // that subkey.
                    key.CreateSubKey("MiscStatus").SetValue("", "131457");

                    key.CreateSubKey("TypeLib").SetValue("", Marshal.GetTypeLibGuidForAssembly(type.Assembly).ToString("B"));

                    Version version = type.Assembly.GetName().Version;
                    key.CreateSubKey("Version").SetValue("", String.Format("{0}.{1}", version.Major, version.Minor));
                    key.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Registration errors are only traced, so a failed registration does not stop
                // regasm or the installer.
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();
            }
        }

        [ComVisible(false), ComUnregisterFunction()]
        public static void Unregisterfunction(System.Type type)
        {
            try
            {
                // Removes the whole CLSID subtree, including the subkeys added above. If the key
                // is already absent, the exception is traced and ignored.
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + type.GUID.ToString("B"));
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();
            }
        }
        #endregion COM Registration Functions

        #region IAdeAddIn Members

        /// <summary>
        /// Called when Add-In-Manager of PC WORX in/out-briefs the Add-In.
        /// </summary>
        public void OnAddInsUpdate(ref object[] custom)
        {
        }

        /// <summary>
        /// Called when PC WORX is closing.
        /// </summary>
        public void OnBeginShutdown(ref object[] custom)
        {
            // Terminates and releases the outermost view first, then the IBS view it was built on,
            // then the base topology.
            if (oIpTopology != null)
            {
                //com wrapper
                oIpTopology.Term();

                // release addin environment
                if (Marshal.IsComObject(oIpTopology))
                {
                    // Drops this add-in's reference to the COM object. Setting the field to null
                    // afterwards keeps a second shutdown call from touching a released object.
                    Marshal.ReleaseComObject(oIpTopology);
                }
                oIpTopology = null;
            }

            if (oIbsTopology != null)
            {
                //com wrapper
                oIbsTopology.Term();
                
                // release addin environment
                if (Marshal.IsComObject(oIbsTopology))
                {
                    Marshal.ReleaseComObject(oIbsTopology);
                }
                oIbsTopology = null;
            }
            if (oTopology != null)
            {
                //com wrapper
                // release addin environment
                if (Marshal.IsComObject(oTopology))
                {
                    Marshal.ReleaseComObject(oTopology);
                }
                oTopology = null;
            }

            // Skipped if OnDisconnection has already cleared the application reference.
            if (this.application != null)
            {
                this.application.UnadviseProjectObserver(cookieProjectObserver);
            }

            // GarbageCollector
            System.GC.Collect();
            // Forces a collection and waits for finalizers, so COM wrappers that are no longer
            // referenced are finalized before the host continues closing.
            System.GC.WaitForPendingFinalizers();
        }

        public void OnConnection(object application, AdeConnectMode connectMode, object addInInst, ref object[] custom)
        {
            // Stored before the try block, so OnBeginShutdown can still unsubscribe even when
            // setup fails partway.
            this.application = (ADELib.Application)application;

            // Sets up the topology views and the control that AfterProjectOpen starts, and asks
            // for the project events; failures are traced and leave the add-in uninitialized.
            try
            {
                this.oTopology = new TopologyClass();
                this.oTopology.Initialize();
                this.oIbsTopology = new IBSTopologyClass();
                this.oIbsTopology.Init(this.oTopology);
                this.oIpTopology = new IPTopologyClass();
                this.oIpTopology.Init(this.oIbsTopology);
                this.control = new ContainerIntegration();

                // Example: an assembly at C:\AddIn\X.dll gives "C:\AddIn\".
                this.pathApp = System.IO.Path.GetDirectoryName(GetType().Assembly.Location) + System.IO.Path.DirectorySeparatorChar;
                this.pathRoot = this.pathApp;

                // Subscribing happens last. If any earlier construction throws, no observer is
                // registered and initialized stays false.
                this.cookieProjectObserver = this.application.AdviseProjectObserver(this);
                this.initialized = true;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();
            }
        }

        public void OnDisconnection(AdeDisconnectMode removeMode, ref object[] custom)
        {
            // Only the application reference is dropped here. The topology objects are released in
            // OnBeginShutdown.
            this.application = null;
        }
        #endregion IAdeAddIn Members

        #region IAdeProjectObserver Members
        public void AfterProjectClose(string name)
        {
        }

        public void AfterProjectOpen(string name)
        {
            // Without the OnConnection setup there is no control to initialise, so the event is
            // only traced.
            if (!initialized)
            {
                System.Diagnostics.Trace.WriteLine("AfterProjectOpen: is NOT initialized", "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();

                return;
            }

            string pathProject = "";
            string nameProject = "";

            ExtractPathAndName(name, out pathProject, out nameProject);

            // Starts at 5 and becomes 0 only when the "demo_version" feature state reads false. If
            // reading or converting it throws, the value stays 5.
            int demoMode = 5; //5=no demo mode

            try
            {
                // The state is converted through its string form, so only text such as "True" or
                // "False" (any case) parses. Anything else throws and is caught below.
                bool featureState = System.Convert.ToBoolean(this.application.GetFeatureState("demo_version").ToString());

                if (!featureState)
                {
                    demoMode = 0;    //0=demo mode
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();
            }

            // With pathRoot "C:\AddIn\", the icon and binary folders passed here are
            // "C:\AddIn\BC_Icons\" and "C:\AddIn\Bin\".
            control.Init(this.oIpTopology, (IMessageOutput)this, demoMode,
                            this.pathRoot + "BC_Icons\\",
                            this.pathRoot + "Bin\\",
                            this.pathApp,
                            pathProject, nameProject);
        }

        public void BeforeProjectClose(string name, ref bool cancel)
        {
            if (this.initialized == true)
            {
                // The host is never asked to cancel, whether or not the control was terminated.
                control.Term();
            }

            cancel = false;
        }

        public void BeforeProjectOpen(string name, ref bool cancel)
        {
            cancel = false;
        }
        #endregion IAdeProjectObserver Members

        #region IMessageOutput Members
        /// <summary>
        /// Translates the control's severity codes into the message output's severity codes. An
        /// unknown code is reported as information.
        /// </summary>
        public void SendUIMessage(string message, int severity,
                                      string helpFile, int helpId, DateTime dateTime, uint errorLocation)
        {
            int sev = 0;

            switch (severity)
            {
                case (int)(MessageOutputSeverity.Information):
                    sev = (int)MWTMESSAGEOUTPUTLib.MWTSeverity.MWT_SEVERITY_INFORMATION;	//= 0,
                    break;
                case (int)(MessageOutputSeverity.Warning):
                    sev = (int)MWTMESSAGEOUTPUTLib.MWTSeverity.MWT_SEVERITY_WARNING;	    //= 1,
                    break;
                case (int)(MessageOutputSeverity.Error):
                    sev = (int)MWTMESSAGEOUTPUTLib.MWTSeverity.MWT_SEVERITY_ERROR;	    //= 2,-
                    break;
                case (int)(MessageOutputSeverity.Critical):
                    sev = (int)MWTMESSAGEOUTPUTLib.MWTSeverity.MWT_SEVERITY_CRITICAL;    //= 3,-
                    break;
                default:
                    sev = (int)MWTMESSAGEOUTPUTLib.MWTSeverity.MWT_SEVERITY_INFORMATION;
                    break;
            }

            try
            {
                // A new writer is created for every message. The entry goes to the
                // "Busconfiguration" output window and brings that window forward.
                IWriteMessage oWriteMessage = new MWTMessageWriterClass();

                IMessage oMessage = oWriteMessage.NewEntry();

                oMessage.MessageText = message;
                oMessage.Severity = sev;
                oMessage.HelpFile = helpFile;
                oMessage.HelpId = helpId;
                oMessage.OutputWindow = "Busconfiguration";
                oMessage.ActivateWindow = true;

                oMessage.Submit();
            }
            catch (System.Exception ex)
            {
                // Delivery failures are only traced, so a failed message never throws back into
                // the control.
                System.Diagnostics.Trace.WriteLine(ex.ToString(), "EthernetTopology.Integration");
                System.Diagnostics.Trace.Flush();

            }
        }
        #endregion IMessageOutput Members

        #endregion AddIn Members

        #region Method

        /// <summary>
        /// Works out the project folder and bare project name from the file name the host reports.
        /// Null, empty or unrecognised names give two empty strings.
        /// </summary>
        private void ExtractPathAndName(string strName, out string outPathProject, out string outNameProject)
        {
            int typeProject = 0;

            string pathProject = "";
            string nameProject = "";

            if (false == String.IsNullOrEmpty(strName))
            {
                //is it a mwt file i.e. PC-WORX 5.2 CombiCraft ? this is the appropriate case when 
                //   a) open a new CombiCraft
                //   b) open an existing CombiCraft which was saved for PC-WORX 5.2 or newer
                if (strName.EndsWith(".mwt") == true)
                {
                    // The three suffix checks together cover every recognised case. A name ending
                    // in "\_s102Bus\BusConfig.bcp" is type 2 and never type 3. A .mwt name cannot
                    // end in .bcp, so it is only ever type 1.
                    typeProject = 1;
                }

                //is it the old c-worx CombiCraft used for PC-WORX < 5.2 ? just in this case          
                if (strName.EndsWith("\\_s102Bus\\BusConfig.bcp") == true)
                {
                    typeProject = 2;
                }

                //if PC-WORX >= 5.2 was used to save the CombiCraft design for PC-WORX < 5.2
                //the strName can have the suffix _s102Bus which is not correct concerning the file
                //ending i.e. the current BusConfig.bcp is removed from the path.
                if (strName.EndsWith(".bcp") == true)
                {
                    //in this case typeProject is 3, this means is was a valid new BusConfig.bcp which was saved within the project path
                    if (strName.EndsWith("\\_s102Bus\\BusConfig.bcp") == false)
                    {
                        typeProject = 3;
                    }
                }

                //is file ending valid ?
                if ((typeProject == 1) || (typeProject == 3))
                {
                    // Cuts the four-character extension. Example: C:\P\Proj.mwt or C:\P\Proj.bcp
                    // gives the name "C:\P\Proj" (reduced to "Proj" below) and the path
                    // "C:\P\Proj\_s102Bus\".
                    nameProject = strName;
                    nameProject = nameProject.Remove(nameProject.Length - 4);

                    pathProject = strName;
                    pathProject = pathProject.Remove(pathProject.Length - 4);
                    pathProject += "\\_s102Bus\\";
                }

                if (typeProject == 2)
                {
                    nameProject = strName;
                    // 23 is the length of "\_s102Bus\BusConfig.bcp".
                    // C:\P\Proj\_s102Bus\BusConfig.bcp therefore gives the name "C:\P\Proj".
                    nameProject = nameProject.Remove(nameProject.Length - 23);

                    pathProject = strName;

                    //we remove the file name, but not the directory path.
                    pathProject = pathProject.Remove(pathProject.Length - 13);
                }

                //delete path
                int pos = nameProject.LastIndexOfAny(new char[] { '\\', System.IO.Path.DirectorySeparatorChar });

                // Keeps only the text after the last separator, so "C:\P\Proj" becomes "Proj". An
                // empty name gives -1 and is left as it is.
                if ((0 <= pos) && (nameProject.Length > pos))
                {
                    nameProject = nameProject.Remove(0, pos + 1);
                }
            }

            //in order to link with both plattforms we need some output parameters
            outPathProject = pathProject;
            // Both outputs are always assigned, so AfterProjectOpen receives empty strings rather
            // than null when the name is not recognised.
            outNameProject = nameProject;
        }
        #endregion Method
    }
}
