/*
 * Supplies an IO watchlist command to a COM host through ICommandUI: the host queries get_Visible,
 * get_Enabled and the label, icon and shortcut getters, and calls Execute when the command is
 * chosen. Both get_Enabled and Execute first re-attach the shared topology, read the component's
 * comway through a CommPath object and run CheckProject, which also yields the device folder.
 * get_Enabled then inspects PdiList.xml in that folder, while Execute sets the UI language, shows
 * a write warning and opens the watchlist window modally.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CommandUI;
using COMWAYSETTINGSLib;
using TopologyLib;
using IBSTOPOLOGYLib;

using RenbeTo.Beltetix.Logging;
using RenbeTo.Beltetix.Misc;
using RenbeTo.Beltetix.IOWatchlist.PDIAccess;

namespace RenbeTo.Beltetix.IOWatchlist.Integration {
    /// <summary>
    /// With no class interface generated, COM clients reach this class only through ICommandUI.
    /// </summary>
    [ComVisible(true), ProgId("PNC.IOWatchlist.CommandUI.7"), Guid("0100FFE2-2409-43F1-8BAC-7D0643B6159E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CmdUI : ICommandUI {
        /// <summary>
        /// Re-initialized by AttachTopology on each Execute and get_Enabled call, and handed to the
        /// IBS topology by CheckProject when that one is not attached.
        /// </summary>
        private ITopology4 topology;
        private IAXLogger logger;

        public CmdUI(){
            logger = LoggerFactory.GetLogger("IOWatchlist.Integration.CmdUI");
            topology = new TopologyClass();
        }

        /// <summary>Attaches to the engineering tool's open project and follows its language.</summary>
        private void AttachTopology() {
            topology.Initialize();
            // Removing first keeps a single handler attached, although this method runs on every
            // Execute and get_Enabled call.
            topology.LanguageChanged -= OnLanguageChanged;
            topology.LanguageChanged += OnLanguageChanged;
        }

        #region ICommandUI Members

        /// <summary>
        /// Opens nothing unless CheckProject returns true and the control's Init succeeds;
        /// exceptions are only logged.
        /// </summary>
        public void Execute(object pdispComponent, string[] saParameters) {
            try {
                AttachTopology();
                # region compLv
                IBaseElementProperties3 baseEle = (IBaseElementProperties3)pdispComponent;
                uint bcID = (UInt32)baseEle.GetID();
                string devPath;

                if(CheckProject(pdispComponent, out devPath)) {
                    string commPath = "";
                    ICommPath commPathIf = new CommPathClass();
                    int pInitIDEx;
                    // Initialize returns an ID that DeInitialize needs once the comway has been
                    // read.
                    commPathIf.Initialize(topology, out pInitIDEx);
                    commPathIf.GetComway(pdispComponent, E_IBSUSER.E_IBSUSER_AGE, out commPath);
                    commPathIf.DeInitialize(pInitIDEx);

                    UILanguages.Language language = UILanguages.Instance.GetLanguageByLocaleID(topology.GetLanguage());
                    LanguageText.SetLanguage(language);
                    LanguageText.FormattingCulture = new CultureInfo(UILanguages.Instance.GetCultureNameForFormatting(language));

                    string parent = this.GetType().Assembly.Location;
                    // Cuts at the last separator, so X\bin\Tool.dll becomes X\bin, where the help
                    // file is looked up.
                    parent = parent.Remove(parent.LastIndexOf(Path.DirectorySeparatorChar)); //Get parent folder
                    using(ChmHelpStarter starter = new ChmHelpStarter(parent + @"\" + IOWatchlistControl.HELP_FILE, language)) {
                        using(IOWatchlistForm ioWatchlistForm = new IOWatchlistForm()) {
                            using(WriteWarningForm warningForm = new WriteWarningForm(LanguageText.GetString("WarningMessage"), "OK", LanguageText.GetString("OK"), LanguageText.GetString("Confirm"), LanguageText.GetString("StartIOWatchlist"), starter)) {
                                if(ioWatchlistForm.GetIOWatchlistControl().Init(bcID, commPath, devPath, language)) {
                                    // The watchlist is writable only when the warning is confirmed
                                    // with OK; any other dialog result opens it read-only.
                                    ioWatchlistForm.GetIOWatchlistControl().ReadOnly = (warningForm.ShowDialog() != DialogResult.OK);
                                    // Must run before ShowDialog: it applies the saved bounds and
                                    // only then lets later moves and resizes be saved.
                                    ioWatchlistForm.ReadSize();
                                    ioWatchlistForm.Text = LanguageText.GetString("IOWatchlist");
                                    ioWatchlistForm.ShowDialog();
                                }
                            }
                        }
                    }
                }
                #endregion
            } catch(Exception ex) {
                LogException(ex);
            }
        }

        /// <summary>
        /// Always shown; get_Enabled decides whether the command can be used.
        /// </summary>
        public bool get_Visible(object pdispComponent, string[] saParameters) {
            return true;
        }

        public bool get_Enabled(object pdispComponent, string[] saParameters) {
            bool isEnabled = false;
            try {
                AttachTopology();
                string active = "";
                ICommPath commPathIf = new CommPathClass();
                int pInitIDEx;
                commPathIf.Initialize(topology, out pInitIDEx);
                commPathIf.GetComway(pdispComponent, E_IBSUSER.E_IBSUSER_AGE, out active);
                commPathIf.DeInitialize(pInitIDEx);
                string devPath = "";
                if(active.IndexOf("IBCOM") != 0 && active.ToUpper().IndexOf("#CR") == -1 && CheckProject(pdispComponent, out devPath)) {
                    FileInfo fileInfo = new FileInfo((devPath + "\\PdiList.xml").Replace('\\', Path.DirectorySeparatorChar));
                    if(fileInfo.Exists) {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(fileInfo.FullName);
                        if(xmlDoc.SelectNodes("/PLCs/PLC/Device/Terminal/PDI").Count > 0) {
                            IBaseElementProperties3 baseEle = (IBaseElementProperties3)pdispComponent;
                            // A component with ID 7 gives /PLCs/PLC[DisplayInfo/@ID='7'].
                            string query = "/PLCs/PLC[DisplayInfo/@ID='" + String.Format("{0}", (UInt32)baseEle.GetID()) + "']";
                            XmlNode xmlNode = xmlDoc.SelectSingleNode(query);

                            if(xmlNode != null) {
                                // BrokerType holds the enum's integer value; any other type leaves
                                // the command disabled.
                                PDIManager.BROKER_TYPE brokerType = (PDIManager.BROKER_TYPE)int.Parse(xmlNode.Attributes.GetNamedItem("BrokerType").Value);
                                switch(brokerType) {
                                    case PDIManager.BROKER_TYPE.FC:
                                    case PDIManager.BROKER_TYPE.SC:
                                    case PDIManager.BROKER_TYPE.ILC100:
                                        isEnabled = true;
                                        break;
                                }
                            }
                        }
                    }
                }
            } catch(Exception) {
                isEnabled = false;
            }
            return isEnabled;
        }

        public string get_Icon(object pdispComponent, string[] saParameters) {
            return LanguageText.GetString("menuIcon");
        }

        public string get_Label(object pdispComponent, string[] saParameters) {
            return LanguageText.GetString("IOWatchlist");
        }

        public string get_Shortcut(object pdispComponent, string[] saParameters) {
            return LanguageText.GetString("menuShortCut");
        }

        /// <summary>
        /// Sets the thread's culture and UI culture to the reported LCID only when it differs from
        /// the current culture; an LCID that CultureInfo rejects is logged and leaves the culture
        /// unchanged.
        /// </summary>
        private void OnLanguageChanged(int LCID) {
            if(Thread.CurrentThread.CurrentCulture.LCID != LCID) {
                try {
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(LCID);
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                } catch(Exception ex) {
                    LogException(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when IsDirtyProject reports 0, and sets resourcePath to the device
        /// folder. Reading AGeTopology throws when the IBS topology is not attached; it is then
        /// initialized with this instance's topology and terminated again before returning.
        /// </summary>
        private bool CheckProject(object pdispComponent, out string resourcePath) {
            bool result = false;
            IIBSTopology ibsTopology = new IBSTopologyClass();
            bool termIBSTopo = false;
            try {
                object topo = ibsTopology.AGeTopology;
            } catch(Exception) {
                ibsTopology.Init(topology as TopologyLib.Topology);
                termIBSTopo = true;
            }
            ibsTopology.ClearCache();
            IAgeIBSMapper mapper = ibsTopology as IAgeIBSMapper;
            IIBSTreeNode treeNode = mapper.ComponentToTreeNode(pdispComponent as IComponent3);
            resourcePath = GetResourcePath(treeNode, ibsTopology, mapper);
            string projPath = GetProjectPath(treeNode, ibsTopology, mapper);
            result = (((ITopology3)ibsTopology.AGeTopology).IsDirtyProject() == 0);
            if(termIBSTopo) {
                ibsTopology.Term();
            }
            return result;
        }

        /// <summary>
        /// When exactly one node has a communicationEntity with protocol PCOSRES, the path is the
        /// ResourcePath characteristic of the component reached from that node plus _s49IBG4; these
        /// collections are indexed from 1. Otherwise a project file X\Plant.ext and ObjectId 5 give
        /// X\Plant\CntrlBrd_5\_s49IBG4.
        /// </summary>
        private string GetResourcePath(IBSTOPOLOGYLib.IIBSTreeNode piTreeNode, IBSTOPOLOGYLib.IIBSTopology ibsTopology, IBSTOPOLOGYLib.IAgeIBSMapper piMapper) {
            IIBSFDCMLNodeCollection EtheNetCPsNodes = piTreeNode.ToFDCMLNode.NodesByXPath("//deviceInfo/device/DeviceManagerObject/communicationEntity[@protocol='PCOSRES']==>..");
            if(EtheNetCPsNodes.Count == 1) {
                int componentCnt = EtheNetCPsNodes[1].ToTreeNode.AgeComponent.GetComponentCount();
                TopologyLib.IComponent3 comp = EtheNetCPsNodes[1].ToTreeNode.AgeComponent.GetComponent(ref componentCnt);
                IBSTOPOLOGYLib.IIBSTreeNode treeNode = piMapper.ComponentToTreeNode(comp);
                IIBSFDCMLNodeCollection resPathNodes = treeNode.ToFDCMLNode.NodesByXPath("/deviceInfo/device/DeviceIdentityObject/ResourcePath");
                string result = ((TopologyLib.ISimpleData3)(resPathNodes[1].AgeCharacteristic)).GetData().ToString() + "\\_s49IBG4";
                return result;
            } else {
                return GetProjectPath(piTreeNode, ibsTopology, piMapper) + "\\CntrlBrd_" + piTreeNode.ObjectId + "\\_s49IBG4";
            }
        }

        /// <summary>
        /// The do-while always steps to the parent first, so the start node is never taken as the
        /// project node, and any node found outside the project on the way yields an empty string.
        /// The project's _filePath then loses its extension at the last dot, X\Plant.ext becoming
        /// X\Plant.
        /// </summary>
        private string GetProjectPath(IIBSTreeNode piTreeNode, IIBSTopology ibsTopology, IAgeIBSMapper piMapper) {
            do {
                if(!piTreeNode.IsInProject) {
                    return "";
                }
                piTreeNode = piTreeNode.ParentNode;
            } while(piTreeNode.ToProject == null);

            IIBSFDCMLNodeCollection fileNamePathNodes = piTreeNode.ToFDCMLNode.NodesByXPath("_filePath");
            if(fileNamePathNodes == null || fileNamePathNodes.Count < 1) {
                return "";
            }
            IBSFDCMLNode fileNamePathNode = fileNamePathNodes[1];
            string fileName = fileNamePathNode.Value.ToString();
            fileName = fileName.Substring(0, fileName.LastIndexOf('.'));
            return fileName;
        }

        /// <summary>
        /// Logs message and stack trace as one error entry; does nothing without a logger.
        /// </summary>
        private void LogException(Exception e) {
            if(logger != null)
                logger.Error(e.Message + "\r\n" + e.StackTrace);
        }
    }
}
