/*
 * Shows three dispense status signals (error, overspeed and active) in a 640×82 group box, either
 * as read-only indicator pictures or as clickable picture buttons, depending on
 * DispenseViewProcess.AutoAppearance. The constructor builds both sets of controls and then loads
 * the current signal values from DispenseViewProcess.CurrentEquipment. UpdateStatusSignalValue and
 * UpdateActiveSignalValue swap images on whichever set matches the current mode, and
 * ShiftModeAppearance swaps the sets when that mode changes. A button click works out the signal's
 * current state from the button's up image and writes the other value to the controller through
 * the matching signal.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Each indicator picture and its button share the same location and nearly the same size, so
	/// only one set may sit in the group box at a time.
	/// </summary>
	class DispenseStatusSignals : TpsControl
	{
		/// <summary>
		/// Supplies every string and image. The click handlers compare images with ==, which tests
		/// reference identity, so toggling depends on GetImage returning the same instance for the
		/// same name.
		/// </summary>
		private TpsResourceManager _tpsRm;
		private DispenseSystem _dispenseSystem;
		private TpsCtrlGroupBox _groupBox;
		
		private TpsLabel _lblError;
		private TpsLabel _lblOverSpeed;
		private TpsLabel _lblActive;

		private PictureBox _error;
		private PictureBox _overSpeed;
        
		private PictureBox _active;

        private TpsCtrlPicButtonEx _btnError;
        private TpsCtrlPicButtonEx _btnOverSpeed;
        private TpsCtrlPicButtonEx _btnActive;

        /// <summary>
        /// These three lists hold the controls in error, overspeed, active order; Dispose and the
        /// mode switch iterate them.
        /// </summary>
        private ArrayList _buttons;
        private ArrayList _picBoxes;
        private ArrayList _labels;
		
            #region Instantiation and Dispose

            public DispenseStatusSignals (TpsResourceManager tpsRm, DispenseSystem dpsys)
            {
                _dispenseSystem = dpsys;
                _tpsRm = tpsRm;
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();
                // Runs after InitializeComponent because it writes images into the controls
                // created there; it also needs DispenseViewProcess.CurrentEquipment to be set
                // already.
                ShowStatusValues();
            }


            /// <summary> 
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
               // Disposes both control sets, including the set not currently in the group box,
               // since that set would not be reached through Controls.
               if(disposing)
                {
                    for (int i = 0; i < _buttons.Count; i++)
                    {
                        // ArrayList is untyped, so each entry is checked for null and for
                        // IDisposable before the cast.
                        if ((_buttons[i] != null) && (_buttons[i] is IDisposable))
                        {
                            ((IDisposable)_buttons[i]).Dispose();
                        }
                    }
                    for (int i = 0; i < _picBoxes.Count; i++)
                    {
                        if ((_picBoxes[i] != null) && (_picBoxes[i] is IDisposable))
                        {
                            ((IDisposable)_picBoxes[i]).Dispose();
                        }
                    }
                    for (int i = 0; i < _labels.Count; i++)
                    {
                        if ((_labels[i] != null) && (_labels[i] is IDisposable))
                        {
                            ((IDisposable)_labels[i]).Dispose();
                        }
                    }
                }
                // The base call runs whether or not disposing is true, after the owned controls
                // are released.
                base.Dispose( disposing );
                
            }

            #endregion

            #region Windows Form Designer generated code

            /// <summary>
            /// Creates the lists first so that Dispose and the update methods can rely on them. The
            /// labels always go into the group box, but only the pictures (auto appearance) or the
            /// buttons (otherwise) are added. Sizes come from the zero-state images, so they are
            /// fixed at construction.
            /// </summary>
            private void InitializeComponent()
            {
                _buttons = new ArrayList();
                _picBoxes = new ArrayList();
                _labels = new ArrayList();

                _groupBox = new TpsCtrlGroupBox();
                _groupBox.Text = _tpsRm.GetString("OPTGLD_PROCESS_GRBOX_STATUS");
                _groupBox.Size = new Size(640, 82);
			
                #region Labels
                _lblError = new TpsLabel();
                _lblOverSpeed = new TpsLabel();
                _lblActive = new TpsLabel();
                _lblError.Text = _tpsRm.GetString("OPTGLD_PROCESS_LBL_ERROR");
                _lblError.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font11b;
                _lblError.Size = new Size(85, 20);
                _lblError.Location = new Point(32, 30);

                _lblOverSpeed.Text = _tpsRm.GetString("OPTGLD_PROCESS_LBL_SPEEDING");
                _lblOverSpeed.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font11b;
                _lblOverSpeed.Size = new Size(126, 20);
                _lblOverSpeed.Location = new Point(212, 30);

                _lblActive.Text = _tpsRm.GetString("OPTGLD_PROCESS_LBL_ACTIVE");
                _lblActive.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font11b;
                _lblActive.Size = new Size(85, 20);
                _lblActive.Location = new Point(432, 30);

                _groupBox.Controls.Add(_lblError);
                _groupBox.Controls.Add(_lblOverSpeed);
                _groupBox.Controls.Add(_lblActive);
                #endregion

                #region PictureBoxes
                _error = new PictureBox();
                _overSpeed = new PictureBox();
                _active = new PictureBox();
                //
                //PictureBox_Error
                //
                _error.Size = _tpsRm.GetImage("DPdigital_0.gif").Size;
                _error.Location = new Point(125, 27);		
                //
                //PictureBox_OverSpeed
                //
                _overSpeed.Size = _tpsRm.GetImage("DPdigital_0.gif").Size;
                _overSpeed.Location = new Point(338, 27);		
                //
                //PictureBox_Active
                //
                _active.Size = _tpsRm.GetImage("DPdigital_0.gif").Size;
                _active.Location = new Point(530, 27);		
                #endregion

                #region Buttons
                _btnError = new TpsCtrlPicButtonEx();
                _btnOverSpeed = new TpsCtrlPicButtonEx();
                _btnActive = new TpsCtrlPicButtonEx();
                //
                //DPdigital_0_button_up gif
                //
                _btnError.Size = _tpsRm.GetImage("DPdigital_0_button_up.gif").Size;
                _btnError.Location = new Point(125, 27);
                _btnError.Click+=new EventHandler(_btnError_Click);

                _btnOverSpeed.Size = _tpsRm.GetImage("DPdigital_0_button_up.gif").Size;
                _btnOverSpeed.Location = new Point(338, 27);
                _btnOverSpeed.Click+=new EventHandler(_btnOverSpeed_Click);	

                _btnActive.Size = _tpsRm.GetImage("DPdigital_0_button_up.gif").Size;
                _btnActive.Location = new Point(530, 27);
                _btnActive.Click+=new EventHandler(_btnActive_Click);		
                #endregion

                _buttons.Add(_btnError);
                _buttons.Add(_btnOverSpeed);
                _buttons.Add(_btnActive);
                _picBoxes.Add(_error);
                _picBoxes.Add(_overSpeed);
                _picBoxes.Add(_active);
                _labels.Add(_lblError);
                _labels.Add(_lblOverSpeed);
                _labels.Add(_lblActive);
			
                if(DispenseViewProcess.AutoAppearance)
                {
                    foreach(PictureBox pictureBox in _picBoxes)
                    {
                        _groupBox.Controls.Add(pictureBox);
                    }
                }
                else
                {
                    foreach(TpsCtrlPicButtonEx button in _buttons)
                    {
                        _groupBox.Controls.Add(button);
                    }
                }

                Size = new Size(640, 82);
                Controls.Add(_groupBox);
            }
        #endregion



            /// <summary>
            /// Call this after DispenseViewProcess.AutoAppearance has changed. It removes the set
            /// for the old mode and adds the set for the new one. It then reloads all values,
            /// because the update methods only refresh the set for the mode active when they ran,
            /// which leaves the newly shown set's images stale.
            /// </summary>
            internal void ShiftModeAppearance()
            {
                // Removing a control that isn't in the collection has no effect, so calling this
                // twice in the same mode only re-adds the same set.
                if (DispenseViewProcess.AutoAppearance)
                {
                    foreach (TpsCtrlPicButtonEx btn in _buttons)
                    {
                        _groupBox.Controls.Remove(btn);
                    }
                    foreach (PictureBox picBox in _picBoxes)
                    {
                        _groupBox.Controls.Add(picBox);
                    }
                }
                else
                {
                    // Mirror of the branch above: the pictures go out and the buttons come in.
                    foreach (PictureBox picBox in _picBoxes)
                    {
                        _groupBox.Controls.Remove(picBox);
                    }
                    foreach (TpsCtrlPicButtonEx btn in _buttons)
                    {
                        _groupBox.Controls.Add(btn);
                    }
                }
                // Without this reload, the newly shown controls could show images from an earlier
                // mode, or no image at all.
                ShowStatusValues();
            }

            /// <summary>
            /// Reads the active signal first, then passes every status signal to
            /// UpdateStatusSignalValue, which picks the indicator by name suffix.
            /// </summary>
            internal void ShowStatusValues()
            {	
                //show active status signal
                UpdateActiveSignalValue(DispenseViewProcess.CurrentEquipment.ActiveSignal.Value);
                //show the error values
                foreach (StatusSignal targetSignal in DispenseViewProcess.CurrentEquipment.StatusSignals)
                {
                    // Signals whose names end in neither "Err" nor "Spd" change nothing. If
                    // several share a suffix, the last one in the collection decides the image.
                    UpdateStatusSignalValue(targetSignal.DefaultName, targetSignal.Value);
                }
            }


       
            /// <summary>
            /// Description: set the picture and button state according to the input status value and the signal name
            /// 
            /// Return: void
            /// </summary>

            internal void UpdateStatusSignalValue(string defaultName, float newVal)
            {
                // The indicator is chosen by the suffix of the signal's default name. A null name
                // would throw here.
                if (defaultName.EndsWith("Err"))
                {
                    // Any nonzero value counts as set; for example, 0.5 and -1 both show red. Only
                    // exactly 0 shows the zero image.
                    if(DispenseViewProcess.AutoAppearance)
                    {
                        //Error is filename: DPdigital_0.gif when 0
                        if (newVal != 0)
                        {
                            //Error is filename: DPdigital_1_red.gif when 1
                            _error.Image = _tpsRm.GetImage("DPdigital_1_red.gif");
                        }
                        else
                        {
                            _error.Image = _tpsRm.GetImage("DPdigital_0.gif");
                        }
                        // Forces a repaint so that the new image appears right away.
                        _error.Invalidate(); 
                    }
                    else
                    {
                        if (newVal != 0)
                        {
                            //==================button========================
                            //Error is pictureFilename: DPdigital_0_button_up.gif when 0
                            //Error is pictureFilename: DPdigital_red_button_up.gif when 1

                            _btnError.UpImage = _tpsRm.GetImage("DPdigital_red_button_up.gif");
                            // Up and down images are made identical, so pressing the button
                            // doesn't change its look. The click handler reads UpImage to decide
                            // what to write.
                            _btnError.DownImage = _tpsRm.GetImage("DPdigital_red_button_up.gif");
                        }
                        else
                        {
                            _btnError.UpImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                            _btnError.DownImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                        }
                        // Repaints the button so that the new state is visible.
                        _btnError.Invalidate();
                    }
                }
                else if (defaultName.EndsWith("Spd"))
                {
                    if (DispenseViewProcess.AutoAppearance)
                    {
                        //Speed is filename: DPdigital_0.gif when 0
                        if (newVal != 0)
                        {  
                            //Speed is filename: DPdigital_1_red.gif when 1
                            _overSpeed.Image = _tpsRm.GetImage("DPdigital_1_red.gif");
                        }
                        else
                        {                    
                            // Zero state for the overspeed indicator, using the same image as the
                            // error indicator.
                            _overSpeed.Image = _tpsRm.GetImage("DPdigital_0.gif");
                        }
                        _overSpeed.Invalidate();
                    }
                    else
                    {
                        if (newVal != 0)
                        {
                            //==================button========================
                            //Speed is filename: DPdigital_0_button_up.gif when 0
                            //Speed is filename: DPdigital_red_button_up.gif when 1
                            _btnOverSpeed.UpImage = _tpsRm.GetImage("DPdigital_red_button_up.gif");
                            // Same identical up/down pairing as the error button, for the same
                            // reason.
                            _btnOverSpeed.DownImage = _tpsRm.GetImage("DPdigital_red_button_up.gif");
                        }
                        else
                        {
                            _btnOverSpeed.UpImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                            _btnOverSpeed.DownImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                        }
                        // Repaints the overspeed button after the image swap.
                        _btnOverSpeed.Invalidate();
                    }
                }
            }



		
            /// <summary>
            /// Description: set the picture and button state according to the input value
            /// 
            /// Return: void
            /// </summary>
            internal void UpdateActiveSignalValue(float newVal)
            {
                // Unlike error and overspeed, the active signal is shown with the non-red "1"
                // images when set.
                if (DispenseViewProcess.AutoAppearance)
                {
                    if (newVal != 0)
                    {
                        _active.Image = _tpsRm.GetImage("DPdigital_1.gif"); 
                    }
                    else    //0
                    {
                        _active.Image = _tpsRm.GetImage("DPdigital_0.gif"); 
                    }
                    // Repaints the active indicator.
                    _active.Invalidate();
                }
                else
                {
                    if (newVal != 0)
                    {
                        //==================button========================
                        //Active is pictureFilename: DPdigital_0_button_up.gif when 0
                        //Active is pictureFilename: DPdigital_1_button_up.gif when 1

                        _btnActive.UpImage = _tpsRm.GetImage("DPdigital_1_button_up.gif");
                        // The active button never gets the red image, which is why its click
                        // handler checks only the "1" and "0" images.
                        _btnActive.DownImage = _tpsRm.GetImage("DPdigital_1_button_up.gif");
                    }
                    else
                    {
                        _btnActive.UpImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                        _btnActive.DownImage = _tpsRm.GetImage("DPdigital_0_button_up.gif");
                    }
                    // Repaints the active button.
                    _btnActive.Invalidate();
                }
            }



            /// <summary>
            /// ClickEvent for Error -- will respond when click the error button in status signals tab
            /// </summary>
            private void _btnError_Click(object sender, System.EventArgs e)
            {
                // Any failure while reading the button or writing the signal is reported in a
                // message box rather than passed on.
                try
                {
                    float newValue = 0;
                    // The cast assumes the sender is a TpsCtrlPicButtonEx, which holds because
                    // this handler is attached only to _btnError.
                    TpsCtrlPicButtonEx tempButton = (TpsCtrlPicButtonEx)sender;

                    // If the up image is a set image (red or "1"), the handler writes 0; if it is
                    // the zero image, it writes 1. If it matches neither, newValue keeps its
                    // initial 0.
                    if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_1_button_up.gif")
                        || tempButton.UpImage == _tpsRm.GetImage("DPdigital_red_button_up.gif"))
                    {
                        newValue = 0;
                    }
                    else if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_0_button_up.gif"))
                    {
                        newValue = 1;
                    }

                    // Only the first signal ending in "Err" is written, because of the break. The
                    // button image isn't changed here; it updates only when
                    // UpdateStatusSignalValue is called with the new value.
                    foreach( StatusSignal targetSignal in DispenseViewProcess.CurrentEquipment.StatusSignals )
                    {
                        if (targetSignal.DefaultName.EndsWith("Err"))
                        {
                            targetSignal.WriteToController(newValue);
                            break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // LastIndexOf > 0 requires the code to appear after the first character of the
                    // message. A message that contains it gets the resource strings shown below,
                    // and any other failure goes to ShowMessageBox.
                    if (ex.Message.LastIndexOf("0xc0048415") > 0)
                    {
                        // Parent.Parent is used as the owner, so this control must be nested at
                        // least two levels deep, or the catch block itself throws.
                        GTPUMessageBox.Show(Parent.Parent,
                                  null,
                                _tpsRm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                                _tpsRm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL"),
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                    }
                    else
                    {
                        // Shows the full exception text, stack trace included, through the shared
                        // error box.
                        ShowMessageBox(ex.ToString());
                    }
                }
            }
            /// <summary>
            /// ClickEvent for OverSpeed -- will respond when click the Speed button in status signals tab
            /// </summary>
            private void _btnOverSpeed_Click(object sender, System.EventArgs e)
            {
                try
                {
                    float newValue = 0;
                    // Safe only because the handler is attached to _btnOverSpeed alone.
                    TpsCtrlPicButtonEx tempButton = (TpsCtrlPicButtonEx)sender;

                    // Same toggle rule as the error handler: set image gives 0, zero image gives
                    // 1, and an unknown image gives 0.
                    if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_1_button_up.gif")
                        || tempButton.UpImage == _tpsRm.GetImage("DPdigital_red_button_up.gif"))
                    {
                        newValue = 0;
                    }
                    else if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_0_button_up.gif"))
                    {
                        newValue = 1;
                    }

                    foreach( StatusSignal targetSignal in DispenseViewProcess.CurrentEquipment.StatusSignals )
                    {
                        // Writes only the first signal whose name ends in "Spd".
                        if (targetSignal.DefaultName.EndsWith("Spd"))
                        {
                            targetSignal.WriteToController(newValue); 
                            break;
                        }
                    }			
                }
                catch (System.Exception ex)
                {
                    // Same error split as the error button handler.
                    if (ex.Message.LastIndexOf("0xc0048415") > 0)
                    {
                        GTPUMessageBox.Show(Parent.Parent,
                                  null,
                                _tpsRm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                                _tpsRm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL"),
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                    }
                    else
                    {
                        ShowMessageBox(ex.ToString());
                    }
                }
            }
		
		
            /// <summary>
            /// ClickEvent for ActiveSignal -- will respond when click the Active button in status signals tab
            /// </summary>
            private void _btnActive_Click(object sender, System.EventArgs e)
            {
                try
                {
                    float newValue = 0;
                    // The handler is attached only to _btnActive.
                    TpsCtrlPicButtonEx tempButton = (TpsCtrlPicButtonEx)sender;

                    // Only the "1" and "0" images are checked, matching UpdateActiveSignalValue.
                    // Any other image leaves the value at 0.
                    if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_1_button_up.gif"))
                    {
                        newValue = 0;
                    }
                    else if (tempButton.UpImage == _tpsRm.GetImage("DPdigital_0_button_up.gif"))
                    {
                        newValue = 1;
                    }
                    // Writes straight to the equipment's active signal, with no search by name.
                    DispenseViewProcess.CurrentEquipment.ActiveSignal.WriteToController(newValue);
                }
                catch (System.Exception ex)
                {
                    // Same error split as the other two handlers.
                    if (ex.Message.LastIndexOf("0xc0048415") > 0)
                    {
                        GTPUMessageBox.Show(Parent.Parent,
                                  null,
                                _tpsRm.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
                                _tpsRm.GetString("VIEWFPSYS_TXT_UASVIEWLEVEL"),
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                    }
                    else
                    {
                        ShowMessageBox(ex.ToString());
                    }
                }
            }

            /// <summary>
            /// user defined function, will pop a message box contain the exception information
            /// </summary>
            /// <param name="msg">the exception information</param>
            private void ShowMessageBox(string msg)
            {
                // Uses Parent.Parent.Parent as the owner, one level higher than the specific error
                // path. The exception text fills the format placeholder of the
                // OPTGLD_MSGBOX_TXT_SETSIGNALERROR string.
                GTPUMessageBox.Show(Parent.Parent.Parent,
                          null,
                          string.Format(_tpsRm.GetString("OPTGLD_MSGBOX_TXT_SETSIGNALERROR"), msg),
                          _tpsRm.GetString("OPTGLD_MSGBOX_CAPTION_UNEXPECTED"),
                          MessageBoxIcon.Error,
                          MessageBoxButtons.OK);
            }
    }
}
