/*
 * Shows one controller's process data items in a list and polls their values every 500 ms while
 * the controller is online. Writing a typed value and switching output forcing are offered unless
 * the window is read-only. Init must run before the handle is created: handle creation opens the
 * connection and starts the timer, and Dispose stops the timer, unregisters the observer and
 * releases the connection. Each row keeps its item in Tag, and the read, write and enable logic
 * all work through that. Controller notifications may come from other threads and are marshalled
 * to the UI thread before the status line is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using RenbeTo.Beltetix.Misc;
using RenbeTo.Beltetix.IOWatchlist.PDIAccess;

namespace RenbeTo.Beltetix.IOWatchlist.Integration {
    /// <summary>
    /// The content of the I/O watch window: the process data items of one controller, as PdiList.xml
    /// describes them, with their values read cyclically while the controller is online. Unless the
    /// window is read-only, a writable output item takes a typed value and forcing can be switched.
    /// The connection is made when the window is shown and released when it is closed.
    /// </summary>
    public class IOWatchlistControl : UserControl, IObserver {
        public const string HELP_FILE = "IOWatchlist.chm";

        /// <summary>
        /// Index of "Value", the sixth column added in the constructor. Reordering those column
        /// names would make ReadValues write into the wrong column.
        /// </summary>
        private const int VALUE_COLUMN = 5;
        /// <summary>
        /// A single settings file in the user's application data folder, shared by every instance
        /// of the window.
        /// </summary>
        private static readonly string settingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IOWatchlist.ini");

        private PDIManager pdiManager;
        private bool readOnly;
        private readonly ListView itemList = new ListView();
        private readonly Label statusLabel = new Label();
        private readonly TextBox valueBox = new TextBox();
        private readonly Button writeButton = new Button();
        private readonly CheckBox forceBox = new CheckBox();
        private readonly Timer readTimer = new Timer();

        public IOWatchlistControl() {
            itemList.View = View.Details;
            itemList.FullRowSelect = true;
            itemList.MultiSelect = false;
            itemList.HideSelection = false;
            itemList.Dock = DockStyle.Fill;
            foreach(string column in new string[] { "Device", "Terminal", "Item", "Direction", "Bits", "Value" })
                itemList.Columns.Add(column, 80);
            itemList.SelectedIndexChanged += delegate { UpdateWriteControls(); };

            valueBox.Width = 100;
            writeButton.Text = "Write";
            writeButton.Click += delegate { WriteSelected(); };
            forceBox.Text = "Force outputs";
            forceBox.AutoSize = true;
            // Click is used rather than CheckedChanged. The box has already toggled when the
            // handler runs, and SetForce resetting Checked in code does not raise Click again.
            forceBox.Click += delegate { SetForce(); };
            statusLabel.AutoSize = true;

            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Bottom;
            bar.AutoSize = true;
            bar.Controls.AddRange(new Control[] { valueBox, writeButton, forceBox, statusLabel });
            // The Fill list is added before the bottom bar. Docking lays out later-added controls
            // first, so the bar takes the bottom edge and the list fills what remains.
            Controls.Add(itemList);
            Controls.Add(bar);

            // This is a Windows Forms timer, so ReadValues runs on the UI thread and may touch the
            // list directly.
            readTimer.Interval = 500;
            readTimer.Tick += delegate { ReadValues(); };
            // Nothing is selected yet, so the value box and the Write button start disabled.
            UpdateWriteControls();
        }

        /// <summary>A read-only window shows values only: no writing, no forcing.</summary>
        public bool ReadOnly {
            get { return readOnly; }
            set {
                readOnly = value;
                // Reapplied at once so that a change takes effect on the current selection and on
                // the force box.
                UpdateWriteControls();
            }
        }

        /// <summary>The manager of the controller's process data; null before Init.</summary>
        public PDIManager PdiManager {
            get { return pdiManager; }
        }

        /// <summary>
        /// Reads the items of the controller bcID from PdiList.xml in devPath and lists them; false
        /// when the file or the controller is missing or holds no item.
        /// </summary>
        public bool Init(uint bcID, string commPath, string devPath, UILanguages.Language language) {
            pdiManager = new PDIManager();
            // The controller ID is passed as an invariant decimal string. On failure the new
            // manager stays assigned, but no rows are listed.
            if(!pdiManager.Init(devPath, bcID.ToString(CultureInfo.InvariantCulture), null, commPath))
                return false;
            pdiManager.GetController().SetLanguage(PhoneCode(language));
            // Registers for Notify. Dispose removes the registration again.
            pdiManager.GetController().AddObserver(this);

            itemList.Items.Clear();
            // Walks the device, terminal and PDI lists. The casts require those list values to be
            // IDevice, ITerminal and IProcessDataItem, and any other type throws
            // InvalidCastException.
            foreach(KeyValuePair<string, IItemIdentInfo> device in pdiManager.GetDeviceList())
                foreach(KeyValuePair<string, IItemIdentInfo> terminal in ((IDevice)device.Value).GetTerminalList())
                    foreach(KeyValuePair<string, IItemIdentInfo> pdi in ((ITerminal)terminal.Value).GetPdiList()) {
                        IProcessDataItem item = (IProcessDataItem)pdi.Value;
                        ListViewItem row = new ListViewItem(new string[] {
                            device.Value.GetDisplayLabel(0), terminal.Value.GetDisplayLabel(0), item.GetDisplayLabel(0),
                            item.GetDataDirection().ToString(), item.GetDataLength().ToString(), "" });
                        row.Tag = item;
                        itemList.Items.Add(row);
                    }
            UpdateStatus();
            // A controller with no items counts as a failure even though the manager initialised.
            return itemList.Items.Count > 0;
        }

        public bool ReadWindowPositionFromSettingsFile(out int left, out int top, out int width, out int height) {
            left = top = width = height = 0;
            // The && chain stops at the first missing or non-numeric entry, and a missing key
            // reads as "", which TryParse rejects. Example: only Left and Top saved gives both
            // values, width 0, height 0 and false.
            return int.TryParse(IniFileAccess.GetIniFileString(settingsFile, "Window", "Left", ""), out left)
                && int.TryParse(IniFileAccess.GetIniFileString(settingsFile, "Window", "Top", ""), out top)
                && int.TryParse(IniFileAccess.GetIniFileString(settingsFile, "Window", "Width", ""), out width)
                && int.TryParse(IniFileAccess.GetIniFileString(settingsFile, "Window", "Height", ""), out height);
        }

        public void SaveWindowPositionToSettingsFile(int left, int top, int width, int height) {
            // Each call reads and rewrites the whole file, so the four values cost four rewrites.
            // Invariant culture keeps the numbers readable by ReadWindowPositionFromSettingsFile.
            IniFileAccess.WritePrivateProfileString("Window", "Left", left.ToString(CultureInfo.InvariantCulture), settingsFile);
            IniFileAccess.WritePrivateProfileString("Window", "Top", top.ToString(CultureInfo.InvariantCulture), settingsFile);
            IniFileAccess.WritePrivateProfileString("Window", "Width", width.ToString(CultureInfo.InvariantCulture), settingsFile);
            IniFileAccess.WritePrivateProfileString("Window", "Height", height.ToString(CultureInfo.InvariantCulture), settingsFile);
        }

        /// <summary>Called by the controller, from any thread, when its connection or bus state changes.</summary>
        public void Notify(object param) {
            // BeginInvoke needs a window handle, so notifications that arrive before the handle
            // exists or after disposal are dropped.
            if(IsHandleCreated && !IsDisposed)
                BeginInvoke(new MethodInvoker(UpdateStatus));
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            if(pdiManager != null && !DesignMode) {
                // The connection opens when the window first gets a handle, that is when it is
                // shown. A control shown before Init gets neither a connection nor polling.
                pdiManager.GetController().EstablishConnection(pdiManager.CommWay);
                readTimer.Start();
            }
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                // The timer goes first, so no tick reads from a connection that is being released.
                readTimer.Dispose();
                if(pdiManager != null) {
                    pdiManager.GetController().RemoveObserver(this);
                    // Release is skipped when the controller is already offline.
                    if(pdiManager.GetController().State != Controller.ConnectionState.OFFLINE)
                        pdiManager.GetController().ReleaseConnection();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>Reads every listed item while the controller is online.</summary>
        public void ReadValues() {
            // When the controller is not online, the value cells keep their last text.
            if(pdiManager == null || pdiManager.GetController().State != Controller.ConnectionState.ONLINE)
                return;
            foreach(ListViewItem row in itemList.Items) {
                ulong value;
                string message;
                // A failed read shows "?", and its message is dropped.
                row.SubItems[VALUE_COLUMN].Text = ((IProcessDataItem)row.Tag).ReadValue(out value, out message)
                    ? value.ToString(CultureInfo.InvariantCulture) : "?";
            }
        }

        /// <summary>
        /// Writes the typed value to the selected item; false, with the reason in the status line,
        /// when nothing writable is selected or the value is no number that fits the item's bits.
        /// </summary>
        public bool WriteSelected() {
            IProcessDataItem item = SelectedItem();
            ulong value;
            string message = "";
            if(item == null || !CanWrite(item))
                message = "Select an output item to write.";
            else if(!ulong.TryParse(valueBox.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                || (item.GetDataLength() < 64 && value >> item.GetDataLength() != 0))
                message = "Enter a value from 0 to " + (item.GetDataLength() < 64 ? (1UL << item.GetDataLength()) - 1 : ulong.MaxValue) + ".";
            else if(!item.WriteValue(value, out message))
                message = "Writing " + item.GetDisplayLabel(0) + " failed. " + message;
            else {
                // On success the status line is rebuilt, which replaces any earlier error text.
                UpdateStatus();
                return true;
            }
            statusLabel.Text = message;
            return false;
        }

        private void SetForce() {
            // If the manager refuses the new state, the box is cleared, whichever way the user
            // switched it.
            if(pdiManager != null && !pdiManager.SetForceDataState(forceBox.Checked))
                forceBox.Checked = false;
        }

        private IProcessDataItem SelectedItem() {
            // MultiSelect is off, so at most one row can be selected.
            return itemList.SelectedItems.Count == 0 ? null : (IProcessDataItem)itemList.SelectedItems[0].Tag;
        }

        private bool CanWrite(IProcessDataItem item) {
            // Any direction other than INPUT passes. The window's own ReadOnly and the item's
            // ReadOnly must both be off.
            return !readOnly && !item.ReadOnly() && item.GetDataDirection() != DataDirection.INPUT;
        }

        private void UpdateWriteControls() {
            IProcessDataItem item = SelectedItem();
            // One assignment enables or disables both controls together.
            valueBox.Enabled = writeButton.Enabled = item != null && CanWrite(item);
            // In read-only mode the force box is hidden rather than disabled.
            forceBox.Visible = !readOnly;
        }

        private void UpdateStatus() {
            if(pdiManager == null)
                return;
            Controller controller = pdiManager.GetController();
            string status = controller.State.ToString();
            if(controller.State == Controller.ConnectionState.ONLINE)
                status += controller.BusStateRun ? ", bus running" : ", bus not running";
            if(controller.SysFail)
                status += ", sysfail";
            if(pdiManager.Error != PDIManager.PDI_MANAGER_ERROR.NONE)
                status += ", " + pdiManager.Error;
            // The connection error text is appended only when offline and the text is not empty.
            if(controller.State == Controller.ConnectionState.OFFLINE && !string.IsNullOrEmpty(controller.ConnectionErrorMessage))
                status += ": " + controller.ConnectionErrorMessage;
            statusLabel.Text = status;
        }

        /// <summary>The international dialling code by which the controller connection names a language.</summary>
        private static string PhoneCode(UILanguages.Language language) {
            switch(language) {
                case UILanguages.Language.German: return "49";
                case UILanguages.Language.French: return "33";
                case UILanguages.Language.Spanish: return "34";
                case UILanguages.Language.Italian: return "39";
                case UILanguages.Language.Chinese: return "86";
                case UILanguages.Language.Japanese: return "81";
                // English and any language not listed above map to "44".
                default: return "44";
            }
        }
    }
}
