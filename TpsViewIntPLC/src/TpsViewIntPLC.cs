/*
 * Builds a tabbed view of a PLC: one main tab for the CPU module and three tabs for I/O slots 1 to
 * 3, each filled with a panel chosen from controller group signals. Install creates the Controller
 * and calls InitializeTabs, which reads one group signal for the CPU and one for each slot, then
 * builds a CPUPanel and IOPanels from the values read. The CPU panel's LoadChanged and
 * BatteryChanged events update the percentage labels, and the role combo box writes the chosen
 * role back to the CPU panel. Tab changes and Activate/Deactivate switch EventsEnabled so that
 * only the panel on the visible tab gets events.
 */
namespace TpsViewIntPLC {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
    using TabPage = DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage;
    using TabControl = DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl;
    using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
    using ImageList = System.Windows.Forms.ImageList;
    using AutoScaleMode = System.Windows.Forms.AutoScaleMode;
    using BorderStyle = System.Windows.Forms.BorderStyle;
    using ContentAlignment = System.Drawing.ContentAlignment;

    /// <summary>
    /// Provides a graphical user interface for system PM582, PM571, PM581 or PM591
    /// running as master or slave.
    /// </summary>
    public class TpsViewIntPLC : TpsForm, ITpsViewSetup, ITpsViewActivation {

        /// <summary>
        /// The maximum number of I/O slots.
        /// </summary>
        private const int MaxIOModules = 3;

        /// <summary>
        /// Loads strings from TpsViewIntPLCTexts.dll; used for the titles and for every error
        /// message box.
        /// </summary>
        private TpsResourceManager resources;
        private TabPage slot3Tab;
        private TabPage slot2Tab;
        private TabPage slot1Tab;
        private TabPage mainTab;
        private TabControl tabView;

        private ImageList tabImages;

        private TpsLabel roleLabel;
        private ComboBox roleBox;
        private TpsLabel batteryLabel;
        private TpsLabel loadLabel;
        private TpsLabel loadBox;
        private TpsLabel batteryBox;

        /// <summary>
        /// Stays null until InitializeTabs reads the CPU signal without error.
        /// </summary>
        private CPUPanel cpuPanel;
        /// <summary>
        /// Holds only the panels that were actually created, so a slot with no module or a failed
        /// signal has no entry here.
        /// </summary>
        private List<IOPanel> ioPanels;
        private Controller _controller;
        private TpsLabel tpsLabel1;
        private TpsLabel tpsLabel3;
        private TpsLabel tpsLabel2;
        /// <summary>
        /// Index of the last tab the selection handler accepted; a rejected slot tab returns to
        /// this index.
        /// </summary>
        private int _tabSelect;

        /// <summary>
        /// Initializes a new TpsViewIntPLC instance.
        /// </summary>
        public TpsViewIntPLC() {

            this.resources = new TpsResourceManager("TpsViewIntPLC.strings", TafAssembly.Load("TpsViewIntPLCTexts.dll"));
            this.InitializeComponent();

            // The items are ApplicationRole values rather than strings, so
            // RoleBox_SelectedIndexChanged can cast SelectedItem straight back to the enum.
            this.roleBox.SelectedIndex = 0;
            this.roleBox.Items.Add(ApplicationRole.Master);
            this.roleBox.Items.Add(ApplicationRole.Slave);
            this.roleBox.SelectedItem = ApplicationRole.Master;
            // The same warning text goes on every slot tab, but InitializeTabs makes it visible
            // only on a tab that holds an AX521 module.
            this.tpsLabel1.Text = this.resources.GetString("TXT_WARN_ANALOGSIGNAL");
            this.tpsLabel2.Text = this.resources.GetString("TXT_WARN_ANALOGSIGNAL");
            this.tpsLabel3.Text = this.resources.GetString("TXT_WARN_ANALOGSIGNAL");
            this._tabSelect = 0;

            //
            // Set texts from the resource file
            //
            this.Text = resources.GetString("TXT_PLC_VIEW_TITLE");
            this.roleLabel.Title = resources.GetString("TXT_APPLICATION_ROLE");
            this.loadLabel.Title = resources.GetString("TXT_PROCESSOR_LOAD");
            this.batteryLabel.Title = resources.GetString("TXT_BATTERY_STATE");
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Disposes the controller, the image list and the I/O panels, then drops the panel
            // list; base.Dispose still runs on every path.
            if (!this.IsDisposed) {
                if (disposing) {
                    if (this._controller != null) {
                        this._controller.Dispose();
                    }
                    if (this.tabImages != null) {
                        this.tabImages.Dispose();
                    }
                    if (this.ioPanels != null) {
                        foreach (IOPanel panel in this.ioPanels) {
                            panel.Dispose();
                        }
                        this.ioPanels = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components of the user interface.
        /// </summary>
        private void InitializeComponent() {
            this.tabImages = new ImageList();
            this.slot3Tab = new TabPage();
            this.slot2Tab = new TabPage();
            this.slot1Tab = new TabPage();
            this.mainTab = new TabPage();
            this.loadLabel = new TpsLabel();
            this.loadBox = new TpsLabel();
            this.batteryLabel = new TpsLabel();
            this.batteryBox = new TpsLabel();
            this.roleLabel = new TpsLabel();
            this.roleBox = new ComboBox();
            this.tabView = new TabControl();
            this.tpsLabel3 = new TpsLabel();
            this.tpsLabel2 = new TpsLabel();
            this.tpsLabel1 = new TpsLabel();
            this.slot3Tab.SuspendLayout();
            this.slot2Tab.SuspendLayout();
            this.slot1Tab.SuspendLayout();
            this.mainTab.SuspendLayout();
            this.tabView.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabImages
            // 
            this.tabImages.ImageSize = new System.Drawing.Size(24, 24);
            this.tabImages.Images.Clear();
            this.tabImages.Images.Add(Images.CPUModuleTab);
            this.tabImages.Images.Add(Images.DIOModuleTab);
            this.tabImages.Images.Add(Images.AIOModuleTab);
            // 
            // slot3Tab
            // 
            this.slot3Tab.Controls.Add(this.tpsLabel3);
            this.slot3Tab.ImageIndex = -1;
            this.slot3Tab.Location = new System.Drawing.Point(0, 40);
            this.slot3Tab.Size = new System.Drawing.Size(640, 325);
            this.slot3Tab.TabIndex = 4;
            this.slot3Tab.Text = "";
            // 
            // slot2Tab
            // 
            this.slot2Tab.Controls.Add(this.tpsLabel2);
            this.slot2Tab.ImageIndex = -1;
            this.slot2Tab.Location = new System.Drawing.Point(0, 40);
            this.slot2Tab.Size = new System.Drawing.Size(640, 325);
            this.slot2Tab.TabIndex = 3;
            this.slot2Tab.Text = "";
            // 
            // slot1Tab
            // 
            this.slot1Tab.Controls.Add(this.tpsLabel1);
            this.slot1Tab.ImageIndex = -1;
            this.slot1Tab.Location = new System.Drawing.Point(0, 40);
            this.slot1Tab.Size = new System.Drawing.Size(640, 325);
            this.slot1Tab.TabIndex = 2;
            this.slot1Tab.Text = "";
            // 
            // mainTab
            // 
            this.mainTab.Controls.Add(this.loadLabel);
            this.mainTab.Controls.Add(this.loadBox);
            this.mainTab.Controls.Add(this.batteryLabel);
            this.mainTab.Controls.Add(this.batteryBox);
            this.mainTab.Controls.Add(this.roleLabel);
            this.mainTab.Controls.Add(this.roleBox);
            this.mainTab.ImageIndex = 0;
            this.mainTab.Location = new System.Drawing.Point(0, 40);
            this.mainTab.Size = new System.Drawing.Size(640, 325);
            this.mainTab.TabIndex = 1;
            // 
            // loadLabel
            // 
            this.loadLabel.Font = TpsFont.Font11b;
            this.loadLabel.Location = new System.Drawing.Point(470, 83);
            this.loadLabel.Size = new System.Drawing.Size(150, 26);
            this.loadLabel.TabIndex = 4;
            this.loadLabel.TextAlignment = ContentAlignment.TopLeft;
            this.loadLabel.Title = "CPU Load:";
            // 
            // loadBox
            // 
            this.loadBox.Font = TpsFont.Font14;
            this.loadBox.Location = new System.Drawing.Point(473, 100);
            this.loadBox.Size = new System.Drawing.Size(85, 38);
            this.loadBox.TabIndex = 5;
            this.loadBox.TextAlignment = ContentAlignment.TopLeft;
            this.loadBox.Title = "80%";
            // 
            // batteryLabel
            // 
            this.batteryLabel.Font = TpsFont.Font11b;
            this.batteryLabel.Location = new System.Drawing.Point(470, 139);
            this.batteryLabel.Size = new System.Drawing.Size(150, 26);
            this.batteryLabel.TabIndex = 2;
            this.batteryLabel.TextAlignment = ContentAlignment.TopLeft;
            this.batteryLabel.Title = "Battery:";
            // 
            // batteryBox
            // 
            this.batteryBox.Font = TpsFont.Font14;
            this.batteryBox.Location = new System.Drawing.Point(474, 156);
            this.batteryBox.Size = new System.Drawing.Size(85, 38);
            this.batteryBox.TabIndex = 3;
            this.batteryBox.TextAlignment = ContentAlignment.TopLeft;
            this.batteryBox.Title = "80%";
            // 
            // roleLabel
            // 
            this.roleLabel.Font = TpsFont.Font11b;
            this.roleLabel.Location = new System.Drawing.Point(470, 15);
            this.roleLabel.Size = new System.Drawing.Size(150, 22);
            this.roleLabel.TabIndex = 0;
            this.roleLabel.TextAlignment = ContentAlignment.TopLeft;
            this.roleLabel.Title = "Application Role:";
            // 
            // roleBox
            // 
            this.roleBox.Font = TpsFont.Font14;
            this.roleBox.Location = new System.Drawing.Point(470, 39);
            this.roleBox.Size = new System.Drawing.Size(150, 32);
            this.roleBox.TabIndex = 1;
            this.roleBox.Text = "Master";
            this.roleBox.SelectedIndexChanged += new EventHandler(this.RoleBox_SelectedIndexChanged);
            // 
            // tabView
            // 
            this.tabView.Controls.Add(this.slot1Tab);
            this.tabView.Controls.Add(this.slot2Tab);
            this.tabView.Controls.Add(this.slot3Tab);
            this.tabView.Controls.Add(this.mainTab);
            this.tabView.Font = TpsFont.Font12b;
            this.tabView.ImageList = this.tabImages;
            this.tabView.Location = new System.Drawing.Point(0, 25);
            this.tabView.SelectedIndex = 1;
            this.tabView.Size = new System.Drawing.Size(640, 365);
            this.tabView.TabIndex = 2;
            this.tabView.TabPages.Add(this.mainTab);
            this.tabView.TabPages.Add(this.slot1Tab);
            this.tabView.TabPages.Add(this.slot2Tab);
            this.tabView.TabPages.Add(this.slot3Tab);
            this.tabView.SelectedIndexChanged += new EventHandler(this.TabView_SelectedIndexChanged);
            // 
            // tpsLabel3
            // 
            this.tpsLabel3.Font = TpsFont.Font10b;
            this.tpsLabel3.Location = new System.Drawing.Point(510, 27);
            this.tpsLabel3.Size = new System.Drawing.Size(121, 211);
            this.tpsLabel3.TabIndex = 5;
            this.tpsLabel3.TextAlignment = ContentAlignment.TopLeft;
            this.tpsLabel3.Title = "tpsLabel3";
            this.tpsLabel3.Visible = false;
            this.tpsLabel3.WordWrap = true;
            // 
            // tpsLabel2
            // 
            this.tpsLabel2.Font = TpsFont.Font10b;
            this.tpsLabel2.Location = new System.Drawing.Point(510, 27);
            this.tpsLabel2.Size = new System.Drawing.Size(121, 211);
            this.tpsLabel2.TabIndex = 5;
            this.tpsLabel2.TextAlignment = ContentAlignment.TopLeft;
            this.tpsLabel2.Title = "tpsLabel2";
            this.tpsLabel2.Visible = false;
            this.tpsLabel2.WordWrap = true;
            // 
            // tpsLabel1
            // 
            this.tpsLabel1.Font = TpsFont.Font10b;
            this.tpsLabel1.Location = new System.Drawing.Point(510, 27);
            this.tpsLabel1.Size = new System.Drawing.Size(121, 211);
            this.tpsLabel1.TabIndex = 0;
            this.tpsLabel1.TextAlignment = ContentAlignment.TopLeft;
            this.tpsLabel1.Title = "tpsLabel1";
            this.tpsLabel1.Visible = false;
            this.tpsLabel1.WordWrap = true;
            // 
            // TpsViewIntPLC
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.ControlBorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.tabView);
            this.Size = new System.Drawing.Size(640, 390);
            this.Controls.SetChildIndex(this.tabView, 0);
            this.slot3Tab.ResumeLayout(false);
            this.slot2Tab.ResumeLayout(false);
            this.slot1Tab.ResumeLayout(false);
            this.mainTab.ResumeLayout(false);
            this.tabView.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Tab 0 is the CPU tab and tabs 1 to 3 match slot numbers, because TabPages are added in
        /// the order main, slot 1, slot 2, slot 3.
        /// </summary>
        private void TabView_SelectedIndexChanged(object sender, EventArgs e) {
            int page = this.tabView.SelectedIndex;

            // The CPU tab is always accepted: the CPU panel gets events and every I/O panel loses
            // them.
            if (page == 0) {
                if (this.cpuPanel != null) {
                    this.cpuPanel.EventsEnabled = true;
                }
                foreach (IOPanel panel in this.ioPanels) {
                    panel.EventsEnabled = false;
                }
                _tabSelect = page;
                return;
            }

            // A tab with no panel behind it has nothing to show. The selection goes back to the
            // last accepted tab, e.g. with slot 3 empty, choosing tab 3 reverts.
            bool found = false;
            foreach (IOPanel panel in this.ioPanels) {
                if ((int)panel.Slot == page) {
                    found = true;
                }
            }
            if (!found) {
                this.tabView.SelectedIndex = _tabSelect;
                return;
            }
            if (cpuPanel != null) {
                cpuPanel.EventsEnabled = false;
            }
            foreach (IOPanel panel in this.ioPanels) {
                // Only the panel whose slot equals the tab index keeps events; e.g. on tab 2 the
                // Slot2 panel is enabled and the panels in slots 1 and 3 are disabled.
                panel.EventsEnabled = ((int)panel.Slot == page);
            }
            _tabSelect = page;
        }

        private void RoleBox_SelectedIndexChanged(object sender, EventArgs args) {
            try {
                // If cpuPanel is still null or the cast fails, the exception is caught and
                // discarded, so the choice changes nothing.
                this.cpuPanel.Role = (ApplicationRole)this.roleBox.SelectedItem;
            } catch {
            }
        }

        /// <summary>
        /// Maps the CPU load band to its upper bound as text, e.g. Below60 shows "60%"; None and
        /// any unlisted value show "0%".
        /// </summary>
        private void CpuPanel_LoadChanged(object sender, EventArgs e) {
            switch (this.cpuPanel.Load) {
                case CPULoad.Full:
                    this.loadBox.Title = "100%";
                    break;
                case CPULoad.Below80:
                    this.loadBox.Title = "80%";
                    break;
                case CPULoad.Below60:
                    this.loadBox.Title = "60%";
                    break;
                case CPULoad.Below40:
                    this.loadBox.Title = "40%";
                    break;
                default:
                    this.loadBox.Title = "0%";
                    break;
            }
        }

        /// <summary>
        /// Full shows "100%" and the two bands show their upper bound; None, Empty and any other
        /// value fall to "0%".
        /// </summary>
        private void CpuPanel_BatteryChanged(object sender, EventArgs e) {
            switch (this.cpuPanel.Battery) {
                case BatteryLoad.Full:
                    this.batteryBox.Title = "100%";
                    break;
                case BatteryLoad.Below50:
                    this.batteryBox.Title = "50%";
                    break;
                case BatteryLoad.Below20:
                    this.batteryBox.Title = "20%";
                    break;
                default:
                    this.batteryBox.Title = "0%";
                    break;
            }
        }

        /// <summary>
        /// The CPU part and each slot have their own try block, so an error is reported in a
        /// message box and the next step still runs; a failed CPU read leaves cpuPanel null.
        /// </summary>
        private void InitializeTabs(IOSystem ioSystem) {
            string name;
            GroupSignal signal;

            try {
                signal = (GroupSignal)this._controller.IOSystem.GetSignal("PLC_SYSSIG_IN_ModuleCpu");
                // The group value is cast by enum order, e.g. a value of 1 gives PM571.
                this.cpuPanel = new CPUPanel((CPUType)signal.GroupValue, ioSystem);
                this.cpuPanel.Location = new System.Drawing.Point(185, 12);
                this.cpuPanel.Size = new System.Drawing.Size(266, 300);
                this.cpuPanel.LoadChanged += new EventHandler(this.CpuPanel_LoadChanged);
                this.cpuPanel.BatteryChanged += new EventHandler(this.CpuPanel_BatteryChanged);
                this.mainTab.Controls.Add(this.cpuPanel);
                this.mainTab.Text = this.cpuPanel.Type.ToString() + " CPU";
                this.roleBox.SelectedItem = this.cpuPanel.Role;
                signal.Dispose();
            } catch (InvalidSignalException e) {
                GTPUMessageBox.Show(this, null, String.Format(this.resources.GetString("ERR_INVALID_SYSTEM_SIGNAL"), e.SignalName));
            } catch (Exception e) {
                GTPUMessageBox.Show(this, null, this.resources.GetString("ERR_INTERNAL_ERROR") + "\n\n" + e.Message);
            }

            // The list is created even when the CPU step failed, so later loops over it find at
            // least an empty list.
            this.ioPanels = new List<IOPanel>();
            for (int i = 1; i <= TpsViewIntPLC.MaxIOModules; i++) {
                try {
                    // The slot enum's name builds the signal name, e.g. i = 2 gives
                    // "PLC_SYSSIG_IN_ModuleSlot2".
                    name = String.Format("PLC_SYSSIG_IN_Module{0}", (SlotID)i);
                    signal = (GroupSignal)this._controller.IOSystem.GetSignal(name);
                    // The group value is cast to PanelType, e.g. 2 gives DX522. A null result
                    // leaves the tab empty, and that slot's tab is disabled later.
                    IOPanel panel = IOPanel.Create((PanelType)signal.GroupValue, (SlotID)i, ioSystem);
                    if (panel != null) {
                        panel.Location = new System.Drawing.Point(134, 12);
                        panel.Size = new System.Drawing.Size(368, 300);
                        // TabPages[i] is the tab for slot i, because index 0 is the main tab.
                        this.tabView.TabPages[i].Controls.Add(panel);
                        // Gives titles such as "DC532 Slot1".
                        this.tabView.TabPages[i].Text = panel.Type.ToString() + " " + panel.Slot.ToString();
                        switch (panel.Type) {
                            case PanelType.DC532:
                            case PanelType.DX522:
                                // Image 1 is the digital I/O tab image, the second added to
                                // tabImages; digital modules hide the analog warning.
                                this.tabView.TabPages[i].ImageIndex = 1;
                                    if (i == 1) {
                                        this.tpsLabel1.Visible = false;
                                    }
                                    else if (i == 2) {
                                        this.tpsLabel2.Visible = false;
                                    }
                                    else if (i == 3) {
                                        this.tpsLabel3.Visible = false;
                                    }
                                break;
                            case PanelType.AX521:
                                // Image 2 is the analog tab image; this slot's analog warning
                                // label is shown.
                                this.tabView.TabPages[i].ImageIndex = 2;
                                    if (i == 1) {
                                        this.tpsLabel1.Visible = true;
                                    }
                                    else if (i == 2) {
                                        this.tpsLabel2.Visible = true;
                                    }
                                    else if (i == 3) {
                                        this.tpsLabel3.Visible = true;
                                    }
                                break;
                        }
                        this.ioPanels.Add(panel);
                    }
                    signal.Dispose();
                } catch (InvalidSignalException e) {
                    // A bad signal for one slot is reported and the loop goes on to the next slot.
                    GTPUMessageBox.Show(this, null, String.Format(this.resources.GetString("ERR_INVALID_MAPPED_SIGNAL"), e.SignalName));
                } catch (Exception e) {
                    GTPUMessageBox.Show(this, null, this.resources.GetString("ERR_INTERNAL_ERROR") + "\n\n" + e.Message);
                }
            }

            // Slot tabs with a panel are enabled and the rest disabled, e.g. panels in slots 2
            // and 3 enable tabs 2 and 3 and disable tab 1.
            for (int i = 1; i <= TpsViewIntPLC.MaxIOModules; i++) {
                // Every slot tab is disabled first, then only tabs with a panel in ioPanels are
                // enabled again.
                this.tabView.TabPages[i].Enabled = false;
            }
            foreach (IOPanel panel in this.ioPanels) {
                this.tabView.TabPages[(int)panel.Slot].Enabled = true;
            }
        }

        /// <summary>
        /// Creates the controller and builds the tabs; any failure is shown as an initialisation
        /// error, and the method returns false in every case.
        /// </summary>
        bool ITpsViewSetup.Install(object sender, object data) {

            try {
                this._controller = new Controller();
                this.InitializeTabs(this._controller.IOSystem);
            } catch (Exception e) {
                GTPUMessageBox.Show(this, null, this.resources.GetString("ERR_INIT_CONTROLLER") + "\n\n" + e.Message);
            }

            return false;
        }

        void ITpsViewSetup.Uninstall() {
        }

        void ITpsViewActivation.Deactivate() {
            // The null checks cover the state where InitializeTabs has not created the panels.
            if (this.cpuPanel != null) {
                this.cpuPanel.EventsEnabled = false;
            }
            if (this.ioPanels != null) {
                foreach (IOPanel panel in this.ioPanels) {
                    panel.EventsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Restores the same event routing as the tab handler for whichever tab is selected when
        /// the view becomes active.
        /// </summary>
        void ITpsViewActivation.Activate() {
            if (this.tabView.SelectedIndex == 0) {
                if (this.cpuPanel != null) {
                    this.cpuPanel.EventsEnabled = true;
                }
                return;
            }
            foreach (IOPanel panel in this.ioPanels) {
                panel.EventsEnabled = ((int)panel.Slot == this.tabView.SelectedIndex);
            }
        }

    }
}
