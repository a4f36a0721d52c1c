/*
 * Shows flow correction percentages in a fixed two-row panel: one row per flow, with an equipment
 * column and a global column, and warning icons. The constructor builds the controls, then
 * UpdateGlobalCorrs caches the global values and warning flags, then UpdateEqCorrs fills the rows
 * for the equipment selected in DispenseViewStatus.SelectedDPTask. Later refreshes arrive through
 * OnEqCorrsUpdate, which calls UpdateEqCorrs again and shows any exception in a message box.
 * Global values are read only once, at construction, so refreshes reuse the cached _f1, _f2 and
 * warning flags.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;


using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// Status panel with flow correction values for the selected equipment and the global values,
    /// one row per flow, with a warning icon beside any value other than 100.
    /// </summary>
    internal class DispenseCorrFlow : TpsControl
        {
			// The 'parent' system
			private DispenseSystem _dispenseSystem;
			/// <summary>
			/// Supplies the localized texts and the warning image used while building the panel,
			/// and the message box texts used in OnEqCorrsUpdate.
			/// </summary>
			private TpsResourceManager _tpsRm;

            /// <summary>
            /// Holds every label, icon and the header underline, so Dispose can reach all of them
            /// through its Controls collection.
            /// </summary>
            private TpsCtrlGroupBox _groupBox = null;
            private TpsLabel _lblEquiText = null;
            private TpsLabel _lblGlobalText = null;
            
            private TpsLabel _lblCorrF1 = null;
            private TpsLabel _lblCorrF2 = null;
            
            /// <summary>
            /// Equipment correction values are copied as text from the selected task in
            /// UpdateEqCorrs.
            /// </summary>
            private TpsLabel _corrF1ValueEq = null;
            private TpsLabel _corrF2ValueEq = null;
            
            /// <summary>
            /// Global values are placed by UpdateGlobalCorrs, which sets only their location, and
            /// given their text in UpdateEqCorrs.
            /// </summary>
            private TpsLabel _corrF1ValueGlobal = null;
            private TpsLabel _corrF2ValueGlobal = null;

            /// <summary>
            /// _perCent1 and _perCent2 sit on the flow 1 row (equipment, then global), and
            /// _perCent3 and _perCent4 on the flow 2 row.
            /// </summary>
            private TpsLabel _perCent1 = null;
            private TpsLabel _perCent2 = null;
            private TpsLabel _perCent3 = null;
            private TpsLabel _perCent4 = null;

            /// <summary>
            /// Icons 1 and 3 flag the equipment values of flows 1 and 2, and icons 2 and 4 flag the
            /// global values. All four start hidden.
            /// </summary>
            private PictureBox _picWarning1 = null;
            private PictureBox _picWarning2 = null;
            private PictureBox _picWarning3 = null;
            private PictureBox _picWarning4 = null;

            /// <summary>
            /// These cached global percentages are written by UpdateGlobalCorrs and later turned
            /// into text by UpdateEqCorrs.
            /// </summary>
            private int _f1;
            private int _f2;
            /// <summary>
            /// These flags are set to true by UpdateGlobalCorrs when the matching global value is
            /// not 100, and UpdateEqCorrs reads them to show icons 2 and 4.
            /// </summary>
            private bool _globalwarningF1;
            private bool _globalwarningF2;

            /// <summary>
            /// Both fields must be assigned before InitializeComponent, because it reads _tpsRm for
            /// every text and image.
            /// </summary>
            public DispenseCorrFlow(DispenseSystem dpSys, TpsResourceManager tpsRM)
            {
				_dispenseSystem = dpSys;
				_tpsRm = tpsRM;

                // The controls must exist before either update writes to them.
                InitializeComponent();
                // This must run before UpdateEqCorrs, which reads _f1, _f2 and the global warning
                // flags set here.
                UpdateGlobalCorrs();
				UpdateEqCorrs();
            }

            /// <summary>
            /// The layout uses columns at x=20 (flow name), 115 (equipment icon), 130 (equipment
            /// value), 168 (%), 215 (global icon), 230 (global value) and 268 (%). The rows sit at
            /// y=80 and y=115, under headers at y=30 with a 1 px black line at y=65. The control
            /// and the group box are both 330 by 172.
            /// </summary>
            private void InitializeComponent()
            {
                this._groupBox = new TpsCtrlGroupBox();
                this._lblCorrF1 = new TpsLabel();
                this._lblCorrF2 = new TpsLabel();
                this._corrF1ValueEq = new TpsLabel();
                this._corrF2ValueEq = new TpsLabel();
                this._corrF1ValueGlobal = new TpsLabel();
                this._corrF2ValueGlobal = new TpsLabel();
                this._lblGlobalText = new TpsLabel();
                this._lblEquiText = new TpsLabel();
                this._perCent1 = new TpsLabel();
                this._perCent2 = new TpsLabel();
                this._perCent3 = new TpsLabel();
                this._perCent4 = new TpsLabel();
                this._picWarning1 = new PictureBox();
                this._picWarning2 = new PictureBox();
                this._picWarning3 = new PictureBox();
                this._picWarning4 = new PictureBox();

                this._groupBox.Controls.Add(this._lblCorrF1);
                this._groupBox.Controls.Add(this._lblCorrF2);

                this._groupBox.Controls.Add(this._corrF1ValueEq);
                this._groupBox.Controls.Add(this._corrF2ValueEq);

                this._groupBox.Controls.Add(this._corrF1ValueGlobal);
                this._groupBox.Controls.Add(this._corrF2ValueGlobal);

                this._groupBox.Controls.Add(this._lblEquiText);
                this._groupBox.Controls.Add(this._lblGlobalText);

                this._groupBox.Controls.Add(this._picWarning1);
                this._groupBox.Controls.Add(this._picWarning2);
                this._groupBox.Controls.Add(this._picWarning3);
                this._groupBox.Controls.Add(this._picWarning4);

                this._groupBox.Controls.Add(this._perCent1);
                this._groupBox.Controls.Add(this._perCent2);
                this._groupBox.Controls.Add(this._perCent3);
                this._groupBox.Controls.Add(this._perCent4);

                this._groupBox.Size = new System.Drawing.Size(330, 172);
                this._groupBox.Text = _tpsRm.GetString("OPTGLD_STATUS_GRBOX_CORR");

                this._lblEquiText.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_CORRHEAD1");
                this._lblEquiText.Font = TpsFont.Font10b;
                this._lblEquiText.Size = new Size(98, 35);
                this._lblEquiText.Location = new Point(115, 30);
                this._lblEquiText.WordWrap = true;

                this._lblGlobalText.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_CORRHEAD3");
                this._lblGlobalText.Font = TpsFont.Font10b;
                this._lblGlobalText.Size = new Size(98, 35);
                this._lblGlobalText.Location = new Point(220, 30);
                this._lblGlobalText.WordWrap = true;


                TpsLabel lineUnder = new TpsLabel();
                lineUnder.Location = new Point(115, 65);
                lineUnder.Size = new Size(182, 1);
                lineUnder.BackColor = Color.Black;
                this._groupBox.Controls.Add(lineUnder);

                this._lblCorrF1.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_F1");
                this._lblCorrF1.Font = TpsFont.Font10b; 
                this._lblCorrF1.Size = new Size(85, 20);
                this._lblCorrF1.Location = new Point(20, 80);

                _picWarning1.Image = _tpsRm.GetImage("DPwarning16.gif");
                _picWarning1.Size = _tpsRm.GetImage("DPwarning16.gif").Size;
                _picWarning1.Location = new Point(115, 80);
                _picWarning1.Visible = false;

                this._corrF1ValueEq.Font = TpsFont.Font10b;
                this._corrF1ValueEq.Size = new Size(35, 20);
                this._corrF1ValueEq.Location = new Point(130, 80);
                this._corrF1ValueEq.TextAlignment = ContentAlignment.TopRight;
                this._perCent1.Text = "%";
                this._perCent1.Font = TpsFont.Font10b;
                this._perCent1.Size = new Size(25,20);
                this._perCent1.Location = new Point(168, 80);

                 _picWarning2.Image = _tpsRm.GetImage("DPwarning16.gif");
                _picWarning2.Size = _tpsRm.GetImage("DPwarning16.gif").Size;
                _picWarning2.Location = new Point(215, 80);
                _picWarning2.Visible = false;

                this._corrF1ValueGlobal.Font = TpsFont.Font10b;
                this._corrF1ValueGlobal.Size = new Size(33, 20);
                this._corrF1ValueGlobal.Location = new Point(230, 80);
                this._corrF1ValueGlobal.TextAlignment = ContentAlignment.TopRight;
                this._perCent2.Text = "%";
                this._perCent2.Font = TpsFont.Font10b;
                this._perCent2.Size = new Size(25, 20);
                this._perCent2.Location = new Point(268, 80);

                
                this._lblCorrF2.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_F2");
                this._lblCorrF2.Font = TpsFont.Font10b;
                this._lblCorrF2.Size = new Size(85, 20);
                this._lblCorrF2.Location = new Point(20, 115);

                 _picWarning3.Image = _tpsRm.GetImage("DPwarning16.gif");
                _picWarning3.Size = _tpsRm.GetImage("DPwarning16.gif").Size;
                _picWarning3.Location = new Point(115, 115);
                _picWarning3.Visible = false;

                this._corrF2ValueEq.Font = TpsFont.Font10b;
                this._corrF2ValueEq.Size = new Size(35, 20);
                this._corrF2ValueEq.Location = new Point(130, 115);
                this._corrF2ValueEq.TextAlignment = ContentAlignment.TopRight;
                this._perCent3.Text = "%";
                this._perCent3.Font = TpsFont.Font10b;
                this._perCent3.Size = new Size(25, 20);
                this._perCent3.Location = new Point(168, 115);

                 _picWarning4.Image = _tpsRm.GetImage("DPwarning16.gif");
                _picWarning4.Size = _tpsRm.GetImage("DPwarning16.gif").Size;
                _picWarning4.Location = new Point(215, 115);
                _picWarning4.Visible = false;

                this._corrF2ValueGlobal.Font = TpsFont.Font10b;
                this._corrF2ValueGlobal.Size = new Size(35, 20);
                this._corrF2ValueGlobal.Location = new Point(230, 115);
                this._corrF2ValueGlobal.TextAlignment = ContentAlignment.TopRight;
                this._perCent4.Text = "%";
                this._perCent4.Font = TpsFont.Font10b;
                this._perCent4.Size = new Size(25,20);
                this._perCent4.Location = new Point(268, 115);

                this.Size = new System.Drawing.Size(330, 172);
                this.Controls.Add(this._groupBox);
            }

            /// <summary>
            /// The global values are read once, here, and only position the global value labels.
            /// The text shown in those labels is written later, in UpdateEqCorrs.
            /// </summary>
            private void UpdateGlobalCorrs()
            {
                // With GlobalFl1Corr equal to 100, the warning flag is left unchanged and the
                // label stays at x=230.
                _f1 = _dispenseSystem.GlobalState.GlobalFl1Corr;
                if (_f1 != 100)
                {
                    _globalwarningF1 = true; //Global value changed, must check warning flag first
                    // A global value below 100 sits 5 px further right than one at or above 100,
                    // so 95 is placed at x=235 and 105 at x=230.
                    if (_f1 < 100)
                    {
                        _corrF1ValueGlobal.Location = new Point(235, 80);
                    }
                    else
                    {
                        _corrF1ValueGlobal.Location = new Point(230, 80);
                    }
                }
                else
                    _corrF1ValueGlobal.Location = new Point(230, 80);


                // The flow 2 value is read independently of flow 1, so either flow can warn
                // without the other.
                _f2 = _dispenseSystem.GlobalState.GlobalFl2Corr;
                if (_f2 != 100)
                {
                    // Same placement rule as flow 1, on the flow 2 row at y=115.
                    _globalwarningF2 = true;
                    if (_f2 < 100)
                    {
                        _corrF2ValueGlobal.Location = new Point(235, 115);
                    }
                    else
                    {
                        _corrF2ValueGlobal.Location = new Point(230, 115);
                    }
                }
                else
                    _corrF2ValueGlobal.Location = new Point(230, 115);
            }
            /// <summary>
            /// Event handler. Any failure while reading task or configuration data is shown in a
            /// warning box instead of leaving the handler, for example a CurrentEq that
            /// Convert.ToInt32 cannot parse.
            /// </summary>
            internal void OnEqCorrsUpdate(Object sender, EventArgs e)
            {
                // When this handler calls UpdateEqCorrs, its failures are caught here. When the
                // constructor calls it, they reach the caller instead.
                try
                {
                    UpdateEqCorrs();
                }
                catch (Exception ex)
                {
                    // The exception text fills the first placeholder of the localized read-data
                    // message, and the box is owned by this control's parent.
                    GTPUMessageBox.Show(this.Parent, null,
                        String.Format(_tpsRm.GetString("OPTGLD_ERROR_TXT_READDATA"), ex.ToString()),
                        _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
                        MessageBoxIcon.Warning,MessageBoxButtons.OK);
                }
            }
            /// <summary>
            /// Fills both flow rows from the first configuration whose EqNo matches the selected
            /// equipment. If no configuration matches, the labels keep their previous contents.
            /// </summary>
            internal void UpdateEqCorrs()
            {
                // This holds the task's equipment correction text for flow 1, and it is then
                // reused for flow 2.
                string value = string.Empty;

                // CurrentEq is read from the task that DispenseViewStatus currently holds as
                // selected, so a refresh follows whatever task is selected at that moment.
                string selectedEq = DispenseViewStatus.SelectedDPTask.CurrentEq;
                foreach (GuiConfig_Equipment guiConfig in _dispenseSystem.GuiConfigs)
                {
                    // CurrentEq is a numeric string, and it is converted again for each
                    // configuration that is checked.
                    if (guiConfig.EqNo == Convert.ToInt32(selectedEq))
                    {
                        // If ViewFlow1 is false, the else branch blanks the whole flow 1 row.
                        if (guiConfig.ViewFlow1 == true)
                        {
                            _lblCorrF1.Text = guiConfig.Flow1Name;
                            _perCent1.Visible = true;
                            _perCent2.Visible = true;
                            // Shows the value cached by UpdateGlobalCorrs. It is not read again
                            // from GlobalState here.
                            _corrF1ValueGlobal.Text = _f1.ToString();
                            if (_globalwarningF1 == true)
                            {
                                _picWarning2.Visible = true;
                            }
                            // Equipment "0" hides the whole row, including the global value, even
                            // when the flow is configured as visible.
                            if (selectedEq != "0")
                            {
                                // The task's correction text is shown unchanged, without parsing
                                // or reformatting.
                                value = DispenseViewStatus.SelectedDPTask.CurrentCorrF1;
                                _corrF1ValueEq.Text = value;
                                // This is a plain string comparison, so any text other than
                                // exactly "100" shows the warning.
                                if (value == "100")
                                {
                                    this._picWarning1.Visible = false;
                                }
                                else
                                {
                                    this._picWarning1.Visible = true;
                                }
                            }
                            else
                            {
                                // Clearing the row leaves the label empty and hides the percent
                                // signs and icons, so the row takes no visible space.
                                _lblCorrF1.Text = string.Empty;
                                _corrF1ValueEq.Text = string.Empty;
                                _picWarning1.Visible = false;
                                _perCent1.Visible = false;
                                _corrF1ValueGlobal.Text = string.Empty;
                                _picWarning2.Visible = false;
                                _perCent2.Visible = false;
                            }

                        }
                        else
                        {
                            // This clears the row in the same way as the equipment "0" case: the
                            // label, both values, both icons and both percent signs.
                            _lblCorrF1.Text = string.Empty;
                            _corrF1ValueEq.Text = string.Empty;
                            _picWarning1.Visible = false;
                            _perCent1.Visible = false;
                            _corrF1ValueGlobal.Text = string.Empty;
                            _picWarning2.Visible = false;
                            _perCent2.Visible = false;
                        }

                        // Flow 2 follows the same rules as flow 1 and uses _picWarning3 for the
                        // equipment value and _picWarning4 for the global value.
                        if (guiConfig.ViewFlow2 == true)
                        {
                            // The configured flow 2 name replaces the localized default set in
                            // InitializeComponent.
                            _lblCorrF2.Text = guiConfig.Flow2Name;
                            _perCent3.Visible = true;
                            _perCent4.Visible = true;
                            _corrF2ValueGlobal.Text = _f2.ToString();
                            if (_globalwarningF2 == true)
                            {
                                _picWarning4.Visible = true;
                            }
                            if (selectedEq != "0")
                            {
                                // The flow 2 value from the task is shown and tested in the same
                                // way as flow 1.
                                value = DispenseViewStatus.SelectedDPTask.CurrentCorrF2;
                                _corrF2ValueEq.Text = value;
                                if (value == "100")
                                {
                                    this._picWarning3.Visible = false;
                                }
                                else
                                {
                                    this._picWarning3.Visible = true;
                                }
                            }
                            else
                            {
                                _lblCorrF2.Text = string.Empty;
                                _corrF2ValueEq.Text = string.Empty;
                                _picWarning3.Visible = false;
                                _perCent3.Visible = false;
                                _corrF2ValueGlobal.Text = string.Empty;
                                _picWarning4.Visible = false;
                                _perCent4.Visible = false;
                            }
                            
                        }
                        else
                        {
                            // With ViewFlow2 false, the flow 2 row is blanked, and flow 1 is
                            // unaffected.
                            _lblCorrF2.Text = string.Empty;
                            _corrF2ValueEq.Text = string.Empty;
                            _picWarning3.Visible = false;
                            _perCent3.Visible = false;
                            _corrF2ValueGlobal.Text = string.Empty;
                            _picWarning4.Visible = false;
                            _perCent4.Visible = false;
                        }
                        // This asks the group box to repaint once, after both rows have been
                        // updated.
                        _groupBox.Invalidate();
                        // Only the first matching configuration is applied.
                        break;
                    }
                }
            }

            // DISPOSE
            protected override void Dispose(bool disposing)
            {
                // The IsDisposed check means a repeated Dispose call does nothing, and
                // base.Dispose runs only once.
                if (!IsDisposed)
                {
                    // On a finalizer call (disposing false), the child controls are left alone,
                    // and only base.Dispose runs.
                    if (disposing)
                    {
                        // The group box's children are disposed here, before base.Dispose, and
                        // only when Dispose is called with disposing set to true.
                        for (int i = 0; i < _groupBox.Controls.Count; ++i)
                        {
                            if (_groupBox.Controls[i] != null)
                            {
                                if (_groupBox.Controls[i] != null)
                                {
                                    // The loop disposes each child of the group box, including the
                                    // header underline that has no field of its own.
                                    _groupBox.Controls[i].Dispose();
                                }
                            }
                        }
                    }
                    // base.Dispose runs after the child controls, and in both the disposing and
                    // the finalizer case.
                    base.Dispose(disposing);
                }
            }
        }
    }
