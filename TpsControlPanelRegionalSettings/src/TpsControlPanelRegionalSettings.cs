/*
 * Shows the controller's current date and time in a control-panel dialog, lets the user step each
 * part with plus and minus buttons, and writes the result back to the controller on OK. The
 * constructor order matters: _GetUASInfo fills _grantCtrlProp and _uasViewLevel,
 * InitializeComponent uses them to choose button visibility and click handlers,
 * InitializeAllSettings then copies the controller time into _time, and InitializeTexts sets the
 * captions. The button handlers change only _time and refresh the labels. The controller's clock
 * is changed only by ActionItem_Click, and only when the write grant exists and the platform is
 * WinCE.
 */
using System;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Dcl;
using Tps = DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
    [TacControlPanelInfo("VIEWCPD_TXT_CONTROL",
    "VIEWCPD_TXT_COMMENT",
    "TpsControlPanelRegionalSettings.dll",
    "DRAVEVIO.Robotics.Tps.ControlPanel." + "TpsControlPanelRegionalSettings",
    ImagePath = "tpu-cpDateTime32.gif")]

    [TacAttribute(TacContainerType.ControlPanel)]

    public class TpsControlPanelRegionalSettings : GTPUMasterDialog, ITacSetup	{

        private object _initData;
        private ITafSite _itafSite;
        /// <summary>
        /// Created in the constructor and disposed in Dispose; it supplies the starting time and
        /// receives SetTime on OK.
        /// </summary>
        private Controller _controller;
        TpsResourceManager _tpsRM = new TpsResourceManager();
        /// <summary>
        /// Working copy of the date and time. The buttons change it, updateDateFields shows it, and
        /// SaveAllSettingsIfOK writes it.
        /// </summary>
        private DateTime _time;
        /// <summary>
        /// Filled by _GetUASInfo; InitializeComponent compares it with the PowerUser level name to
        /// decide whether to hide the step buttons.
        /// </summary>
        string _uasViewLevel = string.Empty;
        private System.Windows.Forms.Label label2;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btDayPlus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btDayMinus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMonthPlus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMonthMinus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btYearPlus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btYearMinus;
        private System.Windows.Forms.Label _lbDay;
        private System.Windows.Forms.Label _lbMonth;
        private System.Windows.Forms.Label _lbYear;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox groupBox2;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMinutePlus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMinuteMinus;
        private System.Windows.Forms.Label _lbMinute;
        private System.Windows.Forms.Label label6;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btHourPlus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btHourMinus;
        private System.Windows.Forms.Label _lbHour;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Null means the user lacks the controller-properties write right; InitializeComponent and
        /// ActionItem_Click both branch on this.
        /// </summary>
        private Controller.Grant _grantCtrlProp = null;

        public TpsControlPanelRegionalSettings() {
			try {
                _controller = new Controller();
                // Must run before InitializeComponent, which reads _grantCtrlProp and
                // _uasViewLevel while wiring the buttons.
                _GetUASInfo();
                InitializeComponent();
                // Needs the controls that InitializeComponent has just created.
                InitializeAllSettings();
                InitializeTexts();
			} catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "TpsControlPanelRegionalSettings", ex);
			} catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "TpsControlPanelRegionalSettings", ex);
			}
		}

        /// <summary>
        /// InitializeComponent leaves the captions and group titles blank; this fills them from the
        /// resource manager.
        /// </summary>
        private void InitializeTexts() {
            try {
                this.label5.Text = _tpsRM.GetString("COMMON_TXT_HOUR");
                this.groupBox2.Title = _tpsRM.GetString("COMMON_TXT_TIME");
                this.label2.Text = _tpsRM.GetString("COMMON_TXT_YEAR");
                this.label3.Text = _tpsRM.GetString("COMMON_TXT_MONTH");
                this.label4.Text = _tpsRM.GetString("COMMON_TXT_DAY");
                this.groupBox1.Title = _tpsRM.GetString("COMMON_TXT_DATE");
                this.label6.Text = _tpsRM.GetString("COMMON_TXT_MINUTE");
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "InitializeTexts", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "InitializeTexts", ex);
            }
        }

        #region InitializeComponent

        /// <summary>
        /// The shared controller is disposed only on explicit disposal and only while the form is
        /// not yet disposed; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if(!this.IsDisposed) {
                    if(disposing) {
                        _controller.Dispose();
                    }
                }
                base.Dispose(disposing);
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "Dispose", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

		/// <summary>
		/// Three cases are decided here. With the write grant, each button gets its own step
		/// handler and OK stays enabled. Without the grant at PowerUser level, all ten buttons are
		/// hidden, OK is disabled, and the step handlers are still attached to the hidden buttons.
		/// Without the grant at any other level, the buttons stay visible but every press goes to
		/// uas_MouseDown, which shows the access-denied box. The literal label texts set here are
		/// replaced by updateDateFields during InitializeAllSettings.
		/// </summary>
		private void InitializeComponent() {

			this.groupBox1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();

            this._btDayPlus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btDayMinus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lbDay = new System.Windows.Forms.Label();
            this._btMonthPlus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btMonthMinus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lbMonth = new System.Windows.Forms.Label();
            this._btYearPlus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btYearMinus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lbYear = new System.Windows.Forms.Label();

            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();

            this.groupBox2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox();

            this._btMinutePlus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btMinuteMinus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lbMinute = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this._btHourPlus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btHourMinus = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._lbHour = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            

            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();

            //
            // group1
            //
            this.groupBox1.Controls.Add(this._btDayPlus);
            this.groupBox1.Controls.Add(this._btDayMinus);
            this.groupBox1.Controls.Add(this._lbDay);
            this.groupBox1.Controls.Add(this._btMonthPlus);
            this.groupBox1.Controls.Add(this._btMonthMinus);
            this.groupBox1.Controls.Add(this._lbMonth);
            this.groupBox1.Controls.Add(this._btYearPlus);
            this.groupBox1.Controls.Add(this._btYearMinus);
            this.groupBox1.Controls.Add(this._lbYear);

            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);

            this.groupBox1.Location = new System.Drawing.Point(4, 75);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(366, 178);

            bool conditionsForAPMet = false;
            ActionItemEnabled = true;
            if (_grantCtrlProp == null) {
                if (_uasViewLevel.Equals(UASViewLevelTypes.PowerUser.ToString())) {
                    //Hide the counter button when UAS PowerUser..
                    _btDayPlus.Visible = false;
                    _btDayMinus.Visible = false;
                    _btMonthPlus.Visible = false;
                    _btMonthMinus.Visible = false;
                    _btYearPlus.Visible = false;
                    _btYearMinus.Visible = false;

                    _btMinutePlus.Visible = false;
                    _btMinuteMinus.Visible = false;
                    _btHourPlus.Visible = false;
                    _btHourMinus.Visible = false;

                    ActionItemEnabled = false;
                } else
                conditionsForAPMet = true;
            }

            this._btDayPlus.Location = new System.Drawing.Point(302, 72);
            this._btDayPlus.Size = new System.Drawing.Size(48, 48);

            this._btDayMinus.Location = new System.Drawing.Point(250, 72);
            this._btDayMinus.Size = new System.Drawing.Size(48, 48);

            this._lbDay.Location = new System.Drawing.Point(256, 48);
            this._lbDay.Size = new System.Drawing.Size(88, 20);
            this._lbDay.Text = "26";
            this._lbDay.TextAlign = ContentAlignment.TopCenter;
            this._lbDay.Font = TpsFont.Font12b;

            this._btMonthPlus.Location = new System.Drawing.Point(177, 72);
            this._btMonthPlus.Size = new System.Drawing.Size(48, 48);

            this._btMonthMinus.Location = new System.Drawing.Point(125, 72);
            this._btMonthMinus.Size = new System.Drawing.Size(48, 48);

            this._lbMonth.Location = new System.Drawing.Point(132, 48);
            this._lbMonth.Size = new System.Drawing.Size(88, 20);
            this._lbMonth.Text = "February";
            this._lbMonth.TextAlign = ContentAlignment.TopCenter;
            this._lbMonth.Font = TpsFont.Font12b;

            this._btYearPlus.Location = new System.Drawing.Point(64, 72);
            this._btYearPlus.Size = new System.Drawing.Size(48, 48);

            this._btYearMinus.Location = new System.Drawing.Point(12, 72);
            this._btYearMinus.Size = new System.Drawing.Size(48, 48);

            this._lbYear.Location = new System.Drawing.Point(16, 48);
            this._lbYear.Size = new System.Drawing.Size(88, 20);
            this._lbYear.Text = "1952";
            this._lbYear.TextAlign = ContentAlignment.TopCenter;
            this._lbYear.Font = TpsFont.Font12b;

            this.label4.Location = new System.Drawing.Point(272, 25);
            this.label4.Size = new System.Drawing.Size(63, 20);
            this.label4.TextAlign = ContentAlignment.TopCenter;
            this.label4.Font = TpsFont.Font12b;

            this.label3.Location = new System.Drawing.Point(148, 25);
            this.label3.Size = new System.Drawing.Size(63, 20);
            this.label3.TextAlign = ContentAlignment.TopCenter;
            this.label3.Font = TpsFont.Font12b;

            this.label2.Location = new System.Drawing.Point(32, 25);
            this.label2.Size = new System.Drawing.Size(63, 20);
            this.label2.TextAlign = ContentAlignment.TopCenter;
            this.label2.Font = TpsFont.Font12b;

            //
            // group2
            //
            this.groupBox2.Controls.Add(this._btMinutePlus);
            this.groupBox2.Controls.Add(this._btMinuteMinus);
            this.groupBox2.Controls.Add(this._lbMinute);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this._btHourPlus);
            this.groupBox2.Controls.Add(this._btHourMinus);
            this.groupBox2.Controls.Add(this._lbHour);
            this.groupBox2.Controls.Add(this.label5);
            

            this.groupBox2.Location = new System.Drawing.Point(376, 75);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(255, 178);

            this._btMinutePlus.Location = new System.Drawing.Point(191, 72);
            this._btMinutePlus.Size = new System.Drawing.Size(48, 48);

            this._btMinuteMinus.Location = new System.Drawing.Point(139, 72);
            this._btMinuteMinus.Size = new System.Drawing.Size(48, 48);

            this._lbMinute.Location = new System.Drawing.Point(141, 48);
            this._lbMinute.Size = new System.Drawing.Size(88, 20);
            this._lbMinute.Text = "14";
            this._lbMinute.TextAlign = ContentAlignment.TopCenter;
            this._lbMinute.Font = TpsFont.Font12b;

            this.label6.Location = new System.Drawing.Point(134, 25);
            this.label6.Size = new System.Drawing.Size(106, 20);
            this.label6.TextAlign = ContentAlignment.TopCenter;
            this.label6.Font = TpsFont.Font12b;

            this._btHourPlus.Location = new System.Drawing.Point(69, 72);
            this._btHourPlus.Size = new System.Drawing.Size(48, 48);

            this._btHourMinus.Location = new System.Drawing.Point(17, 72);
            this._btHourMinus.Size = new System.Drawing.Size(48, 48);

            this._lbHour.Location = new System.Drawing.Point(21, 48);
            this._lbHour.Size = new System.Drawing.Size(88, 20);
            this._lbHour.Text = "14";
            this._lbHour.TextAlign = ContentAlignment.TopCenter;
            this._lbHour.Font = TpsFont.Font12b;

            if (conditionsForAPMet) {
                this._btDayPlus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btDayMinus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btYearMinus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btYearPlus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btMonthMinus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btMonthPlus.MouseDown += new MouseEventHandler(this.uas_MouseDown);

                this._btMinutePlus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btMinuteMinus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btHourPlus.MouseDown += new MouseEventHandler(this.uas_MouseDown);
                this._btHourMinus.MouseDown += new MouseEventHandler(this.uas_MouseDown);

            } else {
                this._btDayPlus.MouseDown += new MouseEventHandler(this._btDayPlusMouseDown);
                this._btDayMinus.MouseDown += new MouseEventHandler(this._btDayMinusMouseDown);
                this._btYearMinus.MouseDown += new MouseEventHandler(this._btYearMinusMouseDown);
                this._btYearPlus.MouseDown += new MouseEventHandler(this._btYearPlusMouseDown);
                this._btMonthMinus.MouseDown += new MouseEventHandler(this._btMonthMinusMouseDown);
                this._btMonthPlus.MouseDown += new MouseEventHandler(this._btMonthPlusMouseDown);

                this._btMinutePlus.MouseDown += new MouseEventHandler(this._btMinutePlusMouseDown);
                this._btMinuteMinus.MouseDown += new MouseEventHandler(this._btMinuteMinusMouseDown);
                this._btHourPlus.MouseDown += new MouseEventHandler(this._btHourPlusMouseDown);
                this._btHourMinus.MouseDown += new MouseEventHandler(this._btHourMinusMouseDown);
            }

            this.label5.Location = new System.Drawing.Point(12, 25);
            this.label5.Size = new System.Drawing.Size(106, 20);
            this.label5.TextAlign = ContentAlignment.TopCenter;
            this.label5.Font = TpsFont.Font12b;

            this.MainPanel.Controls.Add(this.groupBox1);
            this.MainPanel.Controls.Add(this.groupBox2);

            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);

            this.CancelItemEnabled = true;
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this.Icon = _tpsRM.GetImage("tpu-cpDateTime16.gif");
            
		}

        #endregion InitializeComponent

        /// <summary>
        /// Order: button images first, then one read of the controller time, then the labels. _time
        /// is not refreshed later, so it stays at the opening value plus the user's steps.
        /// </summary>
        void InitializeAllSettings() {
            try {
                InitializeButtons();
                _time = _controller.Time;
                updateDateFields();
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "InitializeAllSettings", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "InitializeAllSettings", ex);
            }
        }

        /// <summary>
        /// Nothing needs undoing, because the button edits stay in _time and never reach the
        /// controller before OK.
        /// </summary>
        void RestoreAllSettingsIfCancel() {
        }

        void SaveAllSettingsIfOK() {
            try {
                // Writes the edited value to the controller; this is the only place the form
                // changes the controller's time.
                _controller.SetTime(_time, true);
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "SaveAllSettingsIfOK", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "SaveAllSettingsIfOK", ex);
            }
        }

        /// <summary>
        /// One plus image and one minus image are loaded and shared by all five button pairs.
        /// </summary>
        void InitializeButtons() {
            try {
                Image plusImg = _tpsRM.GetImage("tpu-blueplus32.gif");
                Image minusImg = _tpsRM.GetImage("tpu-blueminus32.gif");
                _btYearMinus.BackgroundImage = minusImg;
                _btYearPlus.BackgroundImage = plusImg;
                _btMonthMinus.BackgroundImage = minusImg;
                _btMonthPlus.BackgroundImage = plusImg;
                _btDayMinus.BackgroundImage = minusImg;
                _btDayPlus.BackgroundImage = plusImg;
                _btHourMinus.BackgroundImage = minusImg;
                _btHourPlus.BackgroundImage = plusImg;
                _btMinuteMinus.BackgroundImage = minusImg;
                _btMinutePlus.BackgroundImage = plusImg;
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "InitializeButtons", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "InitializeButtons", ex);
            }
        }

        /// <summary>
        /// Values are shown as plain numbers with no padding, so February shows as 2 and minute 5
        /// as 5; the hour is on the 0–23 scale.
        /// </summary>
        void updateDateFields() {
            try {
                _lbYear.Text = _time.Year.ToString();
                _lbMonth.Text = _time.Month.ToString();
                _lbDay.Text = _time.Day.ToString();
                _lbHour.Text = _time.Hour.ToString();
                _lbMinute.Text = _time.Minute.ToString();
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "updateDateFields", ex);
            }
        }

        /// <summary>
        /// Called from uas mouse down event handler
        /// UAS access denied warning dialog is raised.
        /// The writeProperty button should only be enabled
        /// for specific user levels.
        /// </summary>
        void uas_MouseDown(object sender, MouseEventArgs e) {
            try {
                GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                    MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "uas_MouseDown", ex);
            }
        }

        /// <summary>
        /// DateTime arithmetic handles day overflow: stepping back from 29 Feb 2024 gives 28 Feb
        /// 2023. A result outside DateTime's range throws and is caught below.
        /// </summary>
        void _btYearMinusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddYears(-1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btYearMinusMouseDown", ex);
            }
        }

        void _btYearPlusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddYears(1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btYearPlusMouseDown", ex);
            }
        }

        /// <summary>
        /// AddMonths clamps the day to the month's length, so 31 March minus one month gives 28 or
        /// 29 February.
        /// </summary>
        void _btMonthMinusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddMonths(-1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btMonthMinusMouseDown", ex);
            }
        }

        /// <summary>
        /// From 31 January this gives the last day of February, not a day in March.
        /// </summary>
        void _btMonthPlusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddMonths(1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btMonthPlusMouseDown", ex);
            }
        }

        /// <summary>
        /// Day steps carry across month and year: 1 January minus one day is 31 December of the
        /// previous year.
        /// </summary>
        void _btDayMinusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddDays(-1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btDayMinusMouseDown", ex);
            }
        }

        void _btDayPlusMouseDown(object sender, MouseEventArgs e) {
            try {
                _time = _time.AddDays(1);
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btDayPlusMouseDown", ex);
            }
        }

        /// <summary>
        /// The hour wraps within the same date, so the date never changes here: at hour 0, adding
        /// 23 gives 23 on the same day instead of 23 on the day before.
        /// </summary>
        void _btHourMinusMouseDown(object sender, MouseEventArgs e) {
            try {
                if (_time.Hour == 0) {
                    _time = _time.AddHours(23);
                } else {
                    _time = _time.AddHours(-1);
                }
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btHourMinusMouseDown", ex);
            }
        }

        /// <summary>
        /// The hour wraps within the same date: 23:40 becomes 00:40 on the same day through
        /// AddHours(-23).
        /// </summary>
        void _btHourPlusMouseDown(object sender, MouseEventArgs e) {
            try {
                if (_time.Hour == 23) {
                    _time = _time.AddHours(-23);
                } else {
                    _time = _time.AddHours(1);
                }
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btHourPlusMouseDown", ex);
            }
        }

        /// <summary>
        /// The minute wraps within the same hour: 14:00 becomes 14:59, not 13:59.
        /// </summary>
        void _btMinuteMinusMouseDown(object sender, MouseEventArgs e) {
            try {
                if (_time.Minute == 0) {
                    _time = _time.AddMinutes(59);
                } else {
                    _time = _time.AddMinutes(-1);
                }
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btMinuteMinusMouseDown", ex);
            }
        }

        /// <summary>
        /// The minute wraps within the same hour: 14:59 becomes 14:00, so the hour label never
        /// changes from this button.
        /// </summary>
        void _btMinutePlusMouseDown(object sender, MouseEventArgs e) {
            try {
                if (_time.Minute == 59) {
                    _time = _time.AddMinutes(-59);
                } else {
                    _time = _time.AddMinutes(1);
                }
                updateDateFields();
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "_btMinutePlusMouseDown", ex);
            }
        }

        /// <summary>
        /// Reads both access values before the form is built. The rights check uses its own
        /// short-lived Controller, disposed by the using block, separate from _controller.
        /// </summary>
        void _GetUASInfo() {
            try {
                using (Controller controller = new Controller()) {
                    // The result is only ever compared with null; null is taken to mean the right
                    // is missing.
                    _grantCtrlProp = controller.CheckUASRights("UAS_CONTROLLER_PROPERTIES_WRITE");
                }
                //Get current UAS level
                {
                    // Reads the "level" entry of "UASViewLevel" from the system settings;
                    // InitializeComponent compares it with the PowerUser name.
                    TpsFPSystemSettings uasSettings = new TpsFPSystemSettings(string.Empty);
                    //The control panel item button should be disabled when UAS PowerUser.
                    _uasViewLevel = uasSettings.GetProperty("UASViewLevel", "level");
                }
            } catch (GeneralException ex) {
                ExceptionHelp.ReThrowException(this, "_GetUASInfo", ex);
            } catch (Exception ex) {
                ExceptionHelp.GenerateException(this, "_GetUASInfo", ex);
            }
        }

        #region ITacSetup Members

        public void Uninstall() {
        }

        /// <summary>
        /// Keeps the host site and init data and always reports success.
        /// </summary>
        public bool Install(object tafSite, object initData) {
            _initData = initData;
            _itafSite = tafSite as ITafSite;
            return true;
        }
        #endregion

        /// <summary>
        /// Three outcomes. Without the grant, the access-denied box is shown. On WinCE, the time is
        /// saved and the base OK handling runs. On any other platform, a virtual-controller message
        /// is shown and neither the save nor base.ActionItem_Click runs.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e) {
            try {
                if (_grantCtrlProp == null) {
                    //Display error message box if user does not have APW right.
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                    _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                    MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                } else if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    // The save comes before the base call so the new time is written before the
                    // base OK handling runs.
                    SaveAllSettingsIfOK();
                    base.ActionItem_Click(sender, e);
                } else {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_VIRTUALCONTROLLER"),
                        _tpsRM.GetString("VIEWCPD_TXT_CONTROL"),
                        MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                }
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        protected override void CancelItem_Click(object sender, EventArgs e) {
            try {
                // Restoring does nothing, since _time edits never reached the controller; the base
                // cancel handling then runs.
                RestoreAllSettingsIfCancel();
                base.CancelItem_Click(sender, e);
            } catch (Exception ex) {
                ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
            }
        }
    }
}
