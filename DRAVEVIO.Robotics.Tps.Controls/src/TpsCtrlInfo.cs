/*
 * Builds a two-pane panel for a connected controller: on the left, a list view drawn as an
 * expandable tree, and on the right, a multiline text box showing details for the selected node.
 * Treelist_Click expands or collapses a node by inserting or removing the rows directly below it.
 * It then picks a Show or Get method by matching the node's text or its second sub-item against
 * resource strings. Every one of those methods writes to the text box only through
 * AddPropertyItem, which appends label and value lines. Module lists are fetched once per instance
 * and the version string once per process; device nodes are only built when running on Windows CE.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.SystemInfo;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Globalization;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// This control is for showing the system information of an already connected controller.
    /// </summary>
    public partial class TpsCtrlInfo : TpsControl
    {
        /// <summary>
        /// Indent put before every value line in the text box, so values sit under their labels.
        /// </summary>
        internal const string ValueSpaces = "   ";
        /// <summary>
        /// Base indent of every tree row's text, leaving room at the left for the plus, minus or
        /// dot icon that OnPaint draws over the row.
        /// </summary>
        internal const string TreeSpaces = "      ";
        /// <summary>
        /// Extra indent added per tree level to row text, and per option nesting level in
        /// ShowOption.
        /// </summary>
        internal const string SubSpaces = "  ";

        private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _textBox;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _refreshButton;
        /// <summary>
        /// Holds the tree nodes; each row's Tag carries the Device, Module or Option array that the
        /// detail methods read back.
        /// </summary>
        private TpsCtrlInfoTreeList _tpsTreeList;
        private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _tpsRM;
        private DRAVEVIO.Robotics.Dcl.Controller _dclController;
        /// <summary>
        /// Created and disposed by this control and passed to the tree list, which only keeps a
        /// reference to it.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.SystemInfo.Devices _dclDevices;
        private string _nameLabel;
        private string _idLabel;
        private string _keyLabel;
        private string _versionLabel;
        private string _optionLabel;

        /// <summary>
        /// Drive and control modules are read once in the constructor and reused on every click;
        /// drive modules are also inserted as tree rows when their parent node is expanded.
        /// </summary>
        internal Module[] _dModules;
        private Module[] _cModules;
        /// <summary>
        /// Static, so the formatted version is built by the first ShowSystemProperties call in the
        /// process and shared by every later instance.
        /// </summary>
        private static string _rwVersion;

        /// <summary>
        /// The constructor of this control
        /// </summary>
        /// <param name="DclController">The connected controller</param>
        public TpsCtrlInfo(Controller DclController)
        {
            // All setup runs only for a non-null controller; with null the control stays empty and
            // every field stays null.
            try
            {
                if (DclController != null)
                {
                    // Initialised with the current UI language before any resource or SystemInfo
                    // use below, since the labels and module data depend on it.
                    SystemInfo.Init(TpsCultureInfo.GetLanguage());
                    //
                    // Required for Windows Form Designer support           
                    //
                    InitializeComponent();

                    //First get environment
                    _tpsRM = new TpsResourceManager();

                    // The refresh button is created here rather than by the designer method, which
                    // creates nothing.
                    _refreshButton = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
                    _dclController = DclController;
                    _dclDevices = new Devices();

                    _textBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
                    _textBox.Multiline = true;
                    _textBox.Enabled = true;
                    _textBox.WordWrap = true;
                    _textBox.ScrollBars = ScrollBars.Vertical;

                    // The tree list constructor already adds the root rows and, on Windows CE, the
                    // top-level devices, so it needs the devices object now.
                    _tpsTreeList = new TpsCtrlInfoTreeList(_dclDevices);
                    _tpsTreeList.View = View.List;
                    _tpsTreeList.Name = "ViewInfoCtrlTreeList";

                    // The text box fills the right half: 318 wide starting at x 318, beside the
                    // 318-wide tree, for a 636-wide control.
                    _textBox.Size = new Size(318, 300);
                    _textBox.Location = new Point(318, 0);

                    _refreshButton.Bounds = new Rectangle(400, 310, 140, 40);
                    _refreshButton.Text = _tpsRM.GetString("STBINFO_REFRESH_BUTTON");
                    // Stays disabled until getDeviceItemProperties shows at least one property, so
                    // refresh is only offered for device nodes.
                    _refreshButton.Enabled = false;

                    _refreshButton.Click += new EventHandler(refreshButton_Click);
                    _refreshButton.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
                    //
                    // _tpsTreeList
                    //
                    _tpsTreeList.Size = new Size(318, 355);
                    _tpsTreeList.Location = new Point(0, 0);
                    _tpsTreeList.ItemActivate += new EventHandler(Treelist_Click);
                    _tpsTreeList.ShowSelection = true;
                    _tpsTreeList.SelectionEnabledOverScrollbuttons = true;
                    //
                    // TpsCtrlInfo
                    //
                    this.Controls.Add(_textBox);
                    this.Controls.Add(_refreshButton);
                    this.Controls.Add(_tpsTreeList);

                    this.Location = new Point(2, 0);
                    _textBox.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
                    this.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
                    this.Size = new Size(636, 355);
                    _nameLabel = _tpsRM.GetString("STBINFO_TXT_NAME");
                    _idLabel = _tpsRM.GetString("STBINFO_TXT_ID");
                    _keyLabel = _tpsRM.GetString("STBINFO_TXT_KEY");
                    _optionLabel = _tpsRM.GetString("STBINFO_TXT_OPTIONS");
                    _versionLabel = _tpsRM.GetString("STBINFO_TXT_VERSION");
                    // Both module arrays are filled here once; ShowInstalledModules and the
                    // drive-module branch of getItemProperties read them without calling
                    // SystemInfo again.
                    SystemInfo.GetInstalledModules(ModuleType.Control, out _cModules);
                    SystemInfo.GetInstalledModules(ModuleType.Drive, out _dModules);
                }
            }
            catch (GeneralException gex)
            {
                // Library exceptions are passed on through ReThrowException, and any other
                // exception goes to GenerateException; most methods below use this same split.
                ExceptionHelp.ReThrowException(this, "TpsCtrlInfo", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlInfo", ex);
            }
        }

        /// <summary>
        /// Re-reads the properties of whichever row is selected now. It assumes that row is a
        /// device node, since getDeviceItemProperties casts its Tag to Device.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (_tpsTreeList != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // The wait cursor set just above is reset in the finally block even if reading
                    // fails.
                    this.getDeviceItemProperties(_tpsTreeList.SelectedIndex);
                }
            }
            catch (GeneralException gex)
            {
                // Event handlers hand both exception kinds to HandleException instead of
                // rethrowing, because the caller is the event dispatch.
                ExceptionHelp.HandleException(this, "refreshButton_Click", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "refreshButton_Click", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Dispose the control
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check keeps a second Dispose call from disposing the owned
                // objects or the base class again.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        _dclController = null;
                        if (_dclDevices != null)
                        {
                            // This control created the devices object, so it disposes it here; the
                            // tree list's own Dispose only drops its reference.
                            _dclDevices.Dispose();
                            _dclDevices = null;
                        }
                        if (_textBox != null)
                        {
                            _textBox.Dispose();
                            _textBox = null;
                        }
                        if (_tpsTreeList != null)
                        {
                            _tpsTreeList.Dispose();
                            _tpsTreeList = null;
                        }
                        _tpsRM = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }


        /// <summary>
        /// Gets the properties of a device and shows it on the infobox
        /// </summary>
        /// <param name="selIndex">The selected index</param>
        /// <returns>Returns true</returns>
        private bool getDeviceItemProperties(int selIndex)
        {
            try
            {
                // The text box is cleared and the button disabled first, so a device with no
                // properties leaves an empty box and no refresh.
                _textBox.Text = string.Empty;
                _refreshButton.Enabled = false;
                // The row's Tag must be a Device; for any other tag the as-cast yields null before
                // it reaches GetProperties.
                DeviceProperty[] properties = _dclDevices.GetProperties(_tpsTreeList.Items[selIndex].Tag as DRAVEVIO.Robotics.Dcl.SystemInfo.Device);
                string propVal = string.Empty;
                string propUnit = string.Empty;

                foreach (DeviceProperty property in properties)
                {
                    if (property.ValueExist == true)
                    {
                        propVal = property.Value;
                        propUnit = property.Unit;
                    }
                    else
                    {
                        // A property without a value is still listed, with the localized unknown
                        // text and no unit.
                        propVal = _tpsRM.GetString("STBINFO_TXT_UNKNOWN");
                        propUnit = string.Empty;
                    }
                    // Each property becomes one line such as "- Speed: 100 Mbit", written through
                    // the single-argument overload so it is never wrapped or indented.
                    AddPropertyItem(String.Format("- {0}: {1} {2}", property.Name, propVal, propUnit));
                    _refreshButton.Enabled = true;
                    propVal = string.Empty;
                    propUnit = string.Empty;
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "getDeviceItemProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "getDeviceItemProperties", ex);
            }
            return true;
        }

        /// <summary>
        /// Gets the properties of a item and shows it on the infobox
        /// </summary>
        /// <param name="selIndex">The selected index</param>
        /// <returns>Returns true</returns>
        private bool getItemProperties(int selIndex)
        {
            // Starts true and is set to false only when no branch below recognises the selected
            // row.
            bool isEventOccurred = true;
            try
            {
                _textBox.Text = string.Empty;
                _refreshButton.Enabled = false;
                // The sub-item marker is checked before any text match, so module and option rows
                // whose names contain a label text still reach their own branch.
                if (_tpsTreeList.SelectedItem.SubItems[1].Text == "DriveModule")
                {
                    Module module = (Module)(_tpsTreeList.Items[selIndex].Tag);
                    // Adds a ModuleOption child row carrying the module's options, then shows the
                    // module's name and key but not its options.
                    _tpsTreeList.InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_OPTIONS2"), 2, "ModuleOption", module.Options);
                    this.ShowModule(module, false, true);
                }
                else if (_tpsTreeList.SelectedItem.SubItems[1].Text == "ModuleOption")
                {
                    Option[] options = (Option[])(_tpsTreeList.Items[selIndex].Tag);
                    this.ShowOptions(options, this._optionLabel);
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_CTRL_PROP")) > 0)
                {
                    this.GetControllerProperties();
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_SYS_PROP")) > 0)
                {
                    this.ShowSystemProperties();
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_INST_SYS2")) > 0)
                {
                    this.GetInstalledSystems();
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_CONTROL_MODULE")) > 0)
                {
                    this.ShowInstalledModules(ModuleType.Control);
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_DRIVE_MODULES")) > 0)
                {
                    // Inserting at the same spot below the selected row pushes earlier inserts
                    // down, so walking the array from the end puts the modules in their original
                    // order.
                    if (_dModules.Length > 0)
                    {
                        for (int i = _dModules.Length - 1; i >= 0; i--)
                        {
                            _tpsTreeList.InsertTreeListItem(_dModules[i].Name, 0, "DriveModule", _dModules[i]);
                        }
                    }
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_LAN")) > 0)
                {
                    this.GetLANproperties();
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_SERVICE_PORT")) > 0)
                {
                    this.GetServicePortProperties();
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_ADD_OPTIONS")) > 0)
                {
                    this.ShowInstalledOptions(OptionType.Additional);
                }
                else if (_tpsTreeList.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_OPTIONS2")) > 0)
                {
                    this.ShowInstalledOptions(OptionType.Regular);
                }
                else
                {
                    // No branch matched; the text box stays empty.
                    isEventOccurred = false;
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "getItemProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "getItemProperties", ex);
            }
            return isEventOccurred;
        }


        /// <summary>
        /// This method adds a label and the corresponding value to the infobox
        /// </summary>
        /// <param name="sName">The label to add</param>
        /// <param name="sValue">The corresponding value</param>
        private void AddPropertyItem(string sName, string sValue)
        {
            // Writes an optional label line, then the value indented by ValueSpaces and cut into
            // 40-character pieces ending in "-". An empty or null label or value is skipped.
            try
            {
                int i = 0;
                if ((sName != null) && (sName != string.Empty))
                {
                    _textBox.Text = _textBox.Text + sName + "\r\n";
                }
                if ((sValue != null) && (sValue != string.Empty))
                {
                    StringBuilder sb = new StringBuilder(string.Empty);

                    i = 0;
                    // The piece count is Length / 42, not / 40. Length 100 gives 2 pieces (0-39,
                    // 40-79), then a 20-character tail. Length 41 gives none, so the whole value
                    // goes on one line.
                    for (; i < sValue.Length / 42; i++)
                    {
                        sb.Append(ValueSpaces);
                        sb.Append(sValue, i * 40, 40);
                        sb.Append("-\r\n");
                    }

                    sb.Append(ValueSpaces);
                    // The tail is everything after the last full piece. For length 83 one piece is
                    // cut and the tail is 43 characters.
                    sb.Append(sValue, i * 40, sValue.Length - (i * 40));
                    sb.Append("\r\n");

                    _textBox.Text = _textBox.Text + sb.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddPropertyItem", ex);
            }
        }

        /// <summary>
        /// Appends a bare line with no indent and no wrapping, used for headings and device
        /// property lines.
        /// </summary>
        private void AddPropertyItem(string sName)
        {
            try
            {
                _textBox.Text = _textBox.Text + sName + "\r\n";
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddPropertyItem", ex);
            }
        }

        /// <summary>
        /// Shows the system properties on the infobox
        /// </summary>
        private void ShowSystemProperties()
        {
            try
            {
                string sName;
                sName = _dclController.SystemName;
                // The label is re-read from resources here rather than taken from _nameLabel; both
                // come from the same key.
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_NAME"), sName);

                sName = SystemInfo.SerialNumber;
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_SERIAL_NO"), sName);

                // Built only once per process; a controller whose version changes later still
                // shows the cached string.
                if (_rwVersion == null)
                {
                    string major;
                    string minor;
                    string bld;
                    string patch;
                    string dash;
                    string revision;
                    // The out parameters come in the order patch, then build, which differs from
                    // the order they are used below.
                    SystemInfo.GetRobotWareVersion(out major, out minor, out patch, out bld,
                                                   out dash, out revision);

                    StringBuilder sb = new StringBuilder("RW");
                    sb.Append(string.Format("{0}.{1}_", major, minor));

                    if (bld.Equals("00") || bld.Equals("0"))
                    {
                        sb.Append(string.Format("{0}.{1}", patch, revision));
                    }
                    else
                    {
                        sb.Append(string.Format("{0}.{1}.{2}.{3}", bld, dash, patch, revision));
                    }

                    _rwVersion = sb.ToString();
                }
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_RW_VERSION"), _rwVersion);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowSystemProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowSystemProperties", ex);
            }
        }

        /// <summary>
        /// Writes the system name and serial number, the same first two lines that
        /// ShowSystemProperties writes.
        /// </summary>
        private void ShowModuleProperties()
        {
            try
            {
                string sName;
                sName = _dclController.SystemName;
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_NAME"), sName);

                sName = SystemInfo.SerialNumber;
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_SERIAL_NO"), sName);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowSystemProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowSystemProperties", ex);
            }
        }

        /// <summary>
        /// Shows the installed options on the infobox
        /// </summary>
        private void ShowInstalledOptions(OptionType type)
        {
            try
            {
                string label;
                // Additional options get their own heading; regular options use the shared options
                // label.
                if (type == OptionType.Additional)
                {
                    label = this._tpsRM.GetString("STBINFO_TXT_ADD_OPTIONS");
                }
                else
                {
                    label = this._optionLabel;
                }
                Option[] options;
                // A null result is tolerated, because ShowOptions then writes nothing, not even
                // the heading.
                SystemInfo.GetInstalledOptions(type, out options);
                this.ShowOptions(options, label);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetInstalledOptions", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetInstalledOptions", ex);
            }
        }

        /// <summary>
        /// Writes the heading once and then each option at the top level with no prefix; for null
        /// options nothing is written at all.
        /// </summary>
        private void ShowOptions(Option[] options, string label)
        {
            try
            {
                if (options != null)
                {
                    this.AddPropertyItem(label);
                    foreach (Option opt in options)
                    {
                        this.ShowOption(opt, string.Empty);
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowOptions", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowOptions", ex);
            }
        }

        /// <summary>
        /// Regular options are written as one indented line each, recursing into sub-options with
        /// two more spaces of prefix per level. Additional options get name, key and version lines
        /// instead.
        /// </summary>
        private void ShowOption(DRAVEVIO.Robotics.Dcl.SystemInfo.Option option, string prefix)
        {
            try
            {
                if (option.Type == OptionType.Regular)
                {
                    this.AddPropertyItem(string.Empty, prefix + option.Name);
                    DRAVEVIO.Robotics.Dcl.SystemInfo.Option[] subOptions = option.SubOptions;
                    // SubOptions is enumerated without a null check, so a null there lands in the
                    // catch below and aborts the rest of this option.
                    foreach (DRAVEVIO.Robotics.Dcl.SystemInfo.Option opt in subOptions)
                    {
                        this.ShowOption(opt, prefix + SubSpaces);
                    }
                }
                else if (option.Type == OptionType.Additional)
                {
                    this.AddPropertyItem(this._nameLabel, option.Name);
                    this.AddPropertyItem(this._keyLabel, option.Key);
                    // Version parses VersionInfo as dotted numbers such as "1.2.3" and throws on
                    // other text, which goes to GenerateException and skips the version line.
                    Version version = new Version(option.VersionInfo);
                    this.AddPropertyItem(this._versionLabel, version.ToString());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowOption", ex);
            }
        }

        /// <summary>
        /// The name line is optional and the key line always appears. Options are written only when
        /// showAll is true.
        /// </summary>
        private void ShowModule(Module item, bool showAll, bool includeName)
        {
            try
            {
                if (includeName)
                {
                    this.AddPropertyItem(this._nameLabel, item.Name);
                }
                this.AddPropertyItem(this._keyLabel, item.Key);
                if (showAll)
                {
                    this.ShowOptions(item.Options, this._optionLabel);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowModule", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowModule", ex);
            }
        }

        private void ShowInstalledModules(ModuleType type)
        {
            // This flag is passed as includeName, not showAll: control modules show key only,
            // drive modules show name and key. Options are never written from here.
            bool showAll = true;
            try
            {
                Module[] modArray;
                if (type == ModuleType.Control)
                {
                    modArray = this._cModules;
                    showAll = false;
                }
                else
                {
                    modArray = this._dModules;
                }
                // An empty array writes nothing.
                if (modArray.Length > 0)
                {
                    foreach (Module item in modArray)
                    {
                        this.ShowModule(item, false, showAll);
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowInstalledModules", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowInstalledModules", ex);
            }
        }

        /// <summary>
        /// Gets the properties of the controller
        /// </summary>
        private void GetControllerProperties()
        {
            try
            {
                string sName = null;
                string sStbSame = null;
                string sId = null;
                sName = _dclController.Name;
                this.AddPropertyItem(_nameLabel, sName);
                sId = _dclController.Id;
                this.AddPropertyItem(_idLabel, sId);
                sStbSame = _dclController.SystemName;
                // A null system name becomes empty, so AddPropertyItem writes only the
                // current-system label with no value line.
                if (sStbSame == null)
                {
                    sStbSame = string.Empty;
                }
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_CURRENT_SYS"), sStbSame);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetControllerProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetControllerProperties", ex);
            }
        }

        /// <summary>
        /// Gets and shows the installed systems on the controller
        /// </summary>
        private void GetInstalledSystems()
        {
            try
            {
                string[] sSys = null;
                sSys = _dclController.InstalledSystems;
                // A null list gets the heading plus a "no system" value. An empty array gets only
                // the heading.
                if (sSys != null)
                {
                    this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_INST_SYS"));
                    foreach (string s in sSys)
                    {
                        // Each system name is written as its own indented value line with no
                        // label.
                        this.AddPropertyItem(string.Empty, s);
                    }
                }
                else
                {
                    this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_INST_SYS"),
                                         _tpsRM.GetString("STBINFO_TXT_NO_SYS_INST"));
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetInstalledSystems", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetInstalledSystems", ex);
            }
        }

        /// <summary>
        /// Gets and shows the LAN properties
        /// </summary>
        private void GetLANproperties()
        {
            try
            {
                string ssIPMeth = string.Empty;
                IPMethod ipConfig = _dclController.IPConfiguration;
                // Any IPMethod value other than these three leaves the method text empty, so only
                // its label is written.
                switch (ipConfig)
                {
                    case IPMethod.NotConfigured:
                        {
                            ssIPMeth = _tpsRM.GetString("STBINFO_TXT_NONE");
                        }
                        break;
                    case IPMethod.Fixed:
                        {
                            ssIPMeth = _tpsRM.GetString("STBINFO_TXT_IP_FIX");
                        }
                        break;
                    case IPMethod.DHCP:
                        {
                            ssIPMeth = _tpsRM.GetString("STBINFO_TXT_IP_DHCP");
                        }
                        break;
                }
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_IP_METHOD"), ssIPMeth);
                // IP settings are fetched only when configured; an unconfigured interface shows
                // just the method line.
                if (ipConfig != IPMethod.NotConfigured)
                {
                    string ssIP = string.Empty;
                    string ssNet = string.Empty;
                    string ssGate = string.Empty;
                    // The three strings start empty and are filled through ref by the controller
                    // call.
                    _dclController.GetIPSettings(ref ssIP, ref ssNet, ref ssGate);
                    this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_IP_ADDRESS"), ssIP);
                    this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_SUBNET_MASK"), ssNet);
                    this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_DEFAULT_GATEWAY"), ssGate);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetLANproperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetLANproperties", ex);
            }
        }

        /// <summary>
        /// Gets the service port properties
        /// </summary>
        private void GetServicePortProperties()
        {
            try
            {
                // The service port values are fixed text here and are not read from the
                // controller.
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_IP_ADDRESS"), "192.168.125.1");
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_SUBNET_MASK"), "255.255.255.0");
                this.AddPropertyItem(_tpsRM.GetString("STBINFO_TXT_DEFAULT_GATEWAY"), _tpsRM.GetString("STBINFO_TXT_NONE"));
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetServicePortProperties", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetServicePortProperties", ex);
            }
        }


        /// <summary>
        /// Method for handling mouse clicks on the treelist
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">The parameters connected to the event</param>
        private void Treelist_Click(object sender, EventArgs e)
        {
            try
            {
                // Layout is suspended while rows are inserted or removed, and the finally block
                // resumes it even on failure.
                base.SuspendLayout();
                _textBox.Text = string.Empty;
                _refreshButton.Enabled = false;
                // The row's image index doubles as its tree state: 0 plus means collapsed, 1 minus
                // means expanded, and 2 dot means a leaf.
                switch (_tpsTreeList.SelectedItem.ImageIndex)
                {
                    case 0:
                        // The icon is switched before Expand runs so the row repaints as expanded.
                        // Collapsing later switches it back and removes the rows.
                        _tpsTreeList.SelectedItem.ImageIndex = 1;
                        _tpsTreeList.Expand(_tpsTreeList.SelectedIndex);
                        // Device rows carry the sub-item " Device" with a leading space, so
                        // "Device" is found at index 1 and the test is true; other markers such as
                        // "DriveModule" give -1.
                        if (_tpsTreeList.SelectedItem.SubItems[1].Text.IndexOf("Device") > 0)
                        {
                            this.getDeviceItemProperties(_tpsTreeList.SelectedIndex);
                        }
                        else
                        {
                            // This call can insert more child rows, for example drive modules or a
                            // module's options, after Expand has added its own.
                            this.getItemProperties(_tpsTreeList.SelectedIndex);
                        }
                        // When the selected row is more than nine rows below the first visible
                        // one, the list scrolls two rows so the new children come into view.
                        if ((_tpsTreeList.SelectedIndex - _tpsTreeList.CurrentScrollIndex) > 9)
                        {
                            _tpsTreeList.ScrollDown(2);
                        }
                        _textBox.Invalidate();
                        break;
                    case 1:
                        _tpsTreeList.SelectedItem.ImageIndex = 0;
                        _tpsTreeList.Collapse(_tpsTreeList.SelectedIndex);
                        break;
                    case 2:
                        if (_tpsTreeList.SelectedItem.SubItems[1].Text.IndexOf("Device") > 0)
                        {
                            this.getDeviceItemProperties(_tpsTreeList.SelectedIndex);
                        }
                        else
                        {
                            this.getItemProperties(_tpsTreeList.SelectedIndex);
                        }
                        _textBox.Invalidate();
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Treelist_Click", ex);
            }
            finally
            {
                base.ResumeLayout();
            }
        }

        /// <summary>
        /// A list view that acts as a tree. Each row's Level sets its indent, its image index is
        /// the plus, minus or dot state, and its second sub-item is a marker text used for routing.
        /// </summary>
        private class TpsCtrlInfoTreeList : DRAVEVIO.Robotics.Tps.Windows.Forms.ListView
        {
            /// <summary>
            /// Values match the image indexes stored on rows and are also read by Treelist_Click as
            /// plain numbers 0, 1 and 2.
            /// </summary>
            internal enum ImageIndexes
            {
                plusImage = 0,
                minusImage = 1,
                dotImage = 2,
            }

            private TpsResourceManager _tpsRM;
            private DRAVEVIO.Robotics.Dcl.SystemInfo.Devices _dclDevices;
            private Image _plusIcon;
            private Image _minusIcon;
            private Image _dotIcon;
            public TpsCtrlInfoTreeList(DRAVEVIO.Robotics.Dcl.SystemInfo.Devices devices)
            {
                try
                {
                    // Layout is suspended while the root rows are added and resumed in the finally
                    // block even if loading fails.
                    base.SuspendLayout();

                    _tpsRM = new TpsResourceManager();
                    _plusIcon = _tpsRM.GetImage("tree-plus.gif");
                    _minusIcon = _tpsRM.GetImage("tree-minus.gif");
                    _dotIcon = _tpsRM.GetImage("tree-dot.gif");

                    _dclDevices = devices;

                    // The two fixed root rows come first; ExpandDevice then appends top-level
                    // devices after them.
                    AddTreeListItem(_tpsRM.GetString("STBINFO_TXT_CTRL_PROP"), 0, "general", null);
                    AddTreeListItem(_tpsRM.GetString("STBINFO_TXT_SYS_PROP"), 0, "general", null);

                    // -1 means "append top-level devices at root" rather than "insert under a
                    // selected row".
                    this.ExpandDevice(-1);
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "TpsCtrlInfoTreeList", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpsCtrlInfoTreeList", ex);
                }
                finally
                {
                    base.ResumeLayout();
                }
            }

            /// <summary>
            /// Only drops references; the devices object belongs to the owning control, which
            /// disposes it.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (disposing)
                        {
                            _tpsRM = null;
                            if (_dclDevices != null)
                            {
                                _dclDevices = null;
                            }
                        }
                        base.Dispose(disposing);
                    }
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "Dispose", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Dispose", ex);
                }
            }

            /// <summary>
            /// This method is for expanding 1 level in the treelist
            /// </summary>
            /// <param name="selIndex">The current selected tree list item</param>
            public void Expand(int selIndex)
            {
                // Works on the current selection. The matched text decides which child rows are
                // inserted directly below the selected row.
                try
                {
                    object oTag = null;
                    if (base.SelectedItem.SubItems[1].Text.IndexOf("Device") > 0)
                    {
                        ExpandDevice(base.SelectedIndex);
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_CTRL_PROP")) > 0)
                    {
                        // Each insert goes right below the selected row, so the later insert ends
                        // up above the earlier one. Here the network row appears above the
                        // installed-systems row.
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_INST_SYS2"), 2, "general", oTag);
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_NETWORK_CONN"), 0, "general", oTag);
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_SYS_PROP")) > 0)
                    {
                        // Inserted in reverse display order, so the rows read control modules,
                        // drive modules, then additional options.
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_ADD_OPTIONS"), 2, "AdditionalOptions", oTag);
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_DRIVE_MODULES"), 0, "general", oTag);
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_CONTROL_MODULE"), 0, "general", oTag);
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_ROBOT_WARE")) > 0)
                    {
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_OPTIONS2"), 2, "general", oTag);
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_CONTROL_MODULE")) > 0)
                    {
                        InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_OPTIONS2"), 2, "ControlModuleOptions", oTag);
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_DRIVE_MODULES")) > 0)
                    {
                        // Drive modules are inserted by the owning control
                    }
                    else if (base.SelectedItem.Text.IndexOf(_tpsRM.GetString("STBINFO_TXT_NETWORK_CONN")) > 0)
                    {
                        this.InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_LAN"), 2, "general", oTag);
                        this.InsertTreeListItem(_tpsRM.GetString("STBINFO_TXT_SERVICE_PORT"), 2, "general", oTag);
                    }
                    // Repaint so the icons drawn in OnPaint follow the rows' new positions.
                    base.Invalidate();
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "Expand", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Expand", ex);
                }
            }

            /// <summary>
            /// This method is for collapsing 1 level in the treelist
            /// </summary>
            /// <param name="selIndex">The current selected tree list item</param>
            public void Collapse(int selIndex)
            {
                try
                {
                    // Removes every following row with a deeper level than the selected row.
                    // Recursion reaches the last descendant first, and rows are removed while
                    // unwinding.
                    if ((selIndex + 1 < base.Items.Count) && ((base.SelectedItem as TpsCtrlInfoTreeListViewItem).Level < (base.Items[selIndex + 1] as TpsCtrlInfoTreeListViewItem).Level))
                    {
                        // Example: selected row 3 at level 0, rows 4 and 5 at level 1, row 6 at
                        // level 0. The recursion stops at row 6, then removes row 5 and row 4.
                        this.Collapse(selIndex + 1);
                        base.Items.RemoveAt(selIndex + 1);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Collapse", ex);
                }
            }

            /// <summary>
            /// Builds device rows only on Windows CE; on other platforms no device nodes appear at
            /// all.
            /// </summary>
            private void ExpandDevice(int selIndex)
            {
                try
                {
                    if(PlatformID.WinCE == Environment.OSVersion.Platform)
                    {
                        DRAVEVIO.Robotics.Dcl.SystemInfo.Device[] devices;
                        if (selIndex == -1)
                        {
                            // Without a selected row the top-level devices are listed; otherwise
                            // the children of the Device tagged on that row are listed.
                            devices = _dclDevices.GetDevices();
                        }
                        else
                        {
                            devices = _dclDevices.GetDevices(base.Items[selIndex].Tag as DRAVEVIO.Robotics.Dcl.SystemInfo.Device);
                        }
                        int insertCount = 0;
                        for (int i = 0; i < devices.Length; i++)
                        {
                            DRAVEVIO.Robotics.Dcl.SystemInfo.Device dev = devices[i];
                            // Each device is queried for its own children only to choose its icon,
                            // plus when it has children and dot when it has none.
                            DRAVEVIO.Robotics.Dcl.SystemInfo.Device[] subDevices = _dclDevices.GetDevices(dev);
                            int image = (int)TpsCtrlInfoTreeList.ImageIndexes.dotImage;
                            if (subDevices.Length > 0)
                            {
                                image = (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage;
                            }
                            if (selIndex == -1)
                            {
                                // Internal devices are left out of the tree at every level.
                                if (dev.Internal == false)
                                    this.AddTreeListItem(dev.Name, image, " Device", dev);
                            }
                            else
                            {
                                if (dev.Internal == false)
                                {
                                    // insertCount shifts each insert one row further down, so
                                    // children keep the order GetDevices returned them in.
                                    InsertTreeListItem(dev.Name, image, " Device", dev, insertCount);
                                    insertCount++;
                                }
                            }
                        }
                    }
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "ExpandDevice", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "ExpandDevice", ex);
                }
            }

            /// <summary>
            /// Inserts directly below the selected row; repeated calls with this overload stack
            /// newer rows above older ones.
            /// </summary>
            internal void InsertTreeListItem(string sName, int imageIndex, string subtext, object Tag)
            {
                InsertTreeListItem(sName, imageIndex, subtext, Tag, 0);
            }
            internal void InsertTreeListItem(string sName, int imageIndex, string subtext, object Tag, int subCount)
            {
                try
                {
                    StringBuilder strItemName = new StringBuilder(TpsCtrlInfo.TreeSpaces);
                    int i;
                    // The loop runs Level + 1 times. A level 0 parent gives 6 + 2 = 8 leading
                    // spaces, and a level 1 parent gives 10, with the new row one level deeper.
                    for (i = ((TpsCtrlInfoTreeListViewItem)base.SelectedItem).Level; i >= 0; i--)
                    {
                        strItemName.Append(TpsCtrlInfo.SubSpaces);
                    }
                    strItemName.Append(sName);
                    TpsCtrlInfoTreeListViewItem listViewItem = new TpsCtrlInfoTreeListViewItem(strItemName.ToString());
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem listViewSubItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem();
                    listViewSubItem.Text = subtext;
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewItem.Level = ((TpsCtrlInfoTreeListViewItem)base.SelectedItem).Level + 1;
                    listViewItem.ImageIndex = imageIndex;
                    listViewItem.Tag = Tag;
                    // Needs a selected row; the Level reads above would fail without one and the
                    // error goes to GenerateException.
                    base.Items.Insert(base.SelectedIndex + 1 + subCount, listViewItem);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "InsertTreeListItem", ex);
                }
            }

            /// <summary>
            /// This method creates a new tree list item from a name and adds it to the end of the tree list
            /// </summary>
            private void AddTreeListItem(string sName, int imageIndex, string subtext, object Tag)
            {
                // Appends a root-level row at the end of the list with only the base indent.
                try
                {
                    TpsCtrlInfoTreeListViewItem listViewItem = new TpsCtrlInfoTreeListViewItem(TpsCtrlInfo.TreeSpaces + sName);
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem listViewSubItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem();
                    listViewSubItem.Text = subtext;
                    listViewItem.SubItems.Add(listViewSubItem);
                    listViewItem.Level = 0;
                    listViewItem.ImageIndex = imageIndex;
                    listViewItem.Tag = Tag;
                    base.Items.Add(listViewItem);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "AddTreeListItem", ex);
                }
            }

            /// <summary>
            /// A method for drawing the tree list images
            /// </summary>
            /// <param name="pe">A System.Windows.Forms.PaintEventArgs argument</param>
            protected override void OnPaint(PaintEventArgs pe)
            {
                try
                {
                    // The base list is painted first, then the icons are drawn over the start of
                    // each row.
                    base.OnPaint(pe);
                    Image img = _plusIcon;
                    Rectangle treeRectangle = new Rectangle(0, 0, 0, 0);

                    ImageAttributes imgAttr = new ImageAttributes();
                    // Magenta pixels in the icons are made transparent when drawn.
                    imgAttr.SetColorKey(Color.Magenta, Color.Magenta);

                    foreach (TpsCtrlInfoTreeListViewItem item in base.Items)
                    {
                        // Rows above the first visible row are skipped, so icon positions start at
                        // the top of the visible area.
                        if (base.TopItem.Index <= item.Index)
                        {
                            switch ((TpsCtrlInfoTreeList.ImageIndexes)item.ImageIndex)
                            {
                                case TpsCtrlInfoTreeList.ImageIndexes.plusImage:
                                    img = _plusIcon;
                                    break;
                                case TpsCtrlInfoTreeList.ImageIndexes.minusImage:
                                    img = _minusIcon;
                                    break;
                                case TpsCtrlInfoTreeList.ImageIndexes.dotImage:
                                    img = _dotIcon;
                                    break;
                            }

                            //Calculate x,y position of image on TreeView
                            int x = (item.Level) * 10 + 2;
                            // Rows are taken to be 32 pixels high. For example, a level 1 row two
                            // rows below the top gets its icon at x 12, y 67.
                            int y = (item.Index - base.TopItem.Index) * 32 + 3;

                            //Set Rectangle Height/Width of Image
                            treeRectangle.X = x;
                            treeRectangle.Y = y;
                            // The icon is drawn at its own size, with no scaling.
                            treeRectangle.Width = img.Width;
                            treeRectangle.Height = img.Height;

                            //Paint Image
                            pe.Graphics.DrawImage(img, treeRectangle, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, imgAttr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "OnPaint", ex);
                }
            }


        }
        /// <summary>
        /// TreeView item for inherited ListViewItem with Level property
        /// </summary>
        private class TpsCtrlInfoTreeListViewItem : DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem
        {
            /// <summary>
            /// Tree Level of Item
            /// </summary>
            private int _level = -1;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="name">Item Name</param>
            public TpsCtrlInfoTreeListViewItem(string name) : base(name) { }

            /// <summary>
            /// Gets and Sets Tree Level of Item
            /// </summary>
            public int Level
            {
                get { return _level; }
                set { _level = value; }
            }
        }
    }
}
