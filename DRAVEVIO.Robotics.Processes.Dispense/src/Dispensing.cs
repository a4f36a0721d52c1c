using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// Specialisation of a TpsControl to enable all necessary functionality for Optimized Dispensing. 
    /// This Dispensing shows status of Optimized Dispensing.
    /// </summary>
    internal class Dispensing : TpsControl
    {
        private DispenseSystem _dispenseSystem;

        private TpsResourceManager _tpsRm;

        private TpsCtrlGroupBox _groupBox;
        private TpsLabel _lblDispensingStatus;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _picDispensingStatus;

        /// <summary>
        /// Dry overrides Active and NonActive everywhere it is evaluated.
        /// </summary>
        private enum Status { Dry, Active, NonActive };
        private Status _status = Status.NonActive;

        /// <summary>
        /// Dispensing Constructor.
        /// </summary>
        public Dispensing(DispenseSystem dpSys, TpsResourceManager tpsRM)
        {
            _tpsRm = tpsRM;
            _dispenseSystem = dpSys;

            this.InitializeComponent();

            if (_dispenseSystem.GlobalState.IsDry) 
            {
                _status = Status.Dry;
            } 
            else 
            {
                // CurrentEq "0" (no equipment) gives NonActive without reading any signal.
                if (DispenseViewStatus.SelectedDPTask.CurrentEq == "0")
                {
                    _status = Status.NonActive;
                }
                else
                {
                    GetActiveStatus();
                }
            }
            UpdateGui();
        }

        // Initializes the controls on PC side
        private void InitializeComponent()
        {
            //Create
            _groupBox               = new TpsCtrlGroupBox();
            _picDispensingStatus    = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
            _lblDispensingStatus    = new TpsLabel();
            
            //Add        
            _groupBox.Controls.Add(this._lblDispensingStatus);
            _groupBox.Controls.Add(this._picDispensingStatus);

            //_groupBox
            _groupBox.Size       = new System.Drawing.Size(330, 140);
            _groupBox.Text       = _tpsRm.GetString("OPTGLD_STATUS_GRBOX_DISP");

            //_lblDispensingStatus
            _lblDispensingStatus.Text     = _tpsRm.GetString("OPTGLD_STATUS_LBL_OFF");
            _lblDispensingStatus.Font     = TpsFont.Font10b;
            _lblDispensingStatus.Size     = new System.Drawing.Size(85, 20);
            _lblDispensingStatus.Location = new System.Drawing.Point(80, 60);

            //_picDispensingStatus
            _picDispensingStatus.Size     = _tpsRm.GetImage("process_wet_inactive.gif").Size;
            _picDispensingStatus.Image    = _tpsRm.GetImage("process_wet_inactive.gif");
            _picDispensingStatus.Location = new System.Drawing.Point(190, 50);
            
            //Dispensing
            this.Size                     = new System.Drawing.Size(330, 140);
            this.Controls.Add(this._groupBox);
        }

        /// <summary>
        /// One task: any equipment with a nonzero signal gives Active, otherwise NonActive.
        /// More tasks: CurrentEq is reread first, then only the matching equipment
        /// decides. No match leaves _status unchanged.
        /// </summary>
        private void GetActiveStatus()
        {
            // if eq count is 1 then do the Dispensing update without checking for current equipment
            if (_dispenseSystem.NoOfDpTasks < 2)
            {
                _status = Status.NonActive;
                foreach (Equipment eq in _dispenseSystem.Equipments)
                {
                    // The only visible status we're interested in is ACTIVE or NON ACTIVE
                    // if any equipment is active we cannot cease being active.
                    eq.UpdateActiveSignalValue();
                    if (eq.ActiveSignal.Value != 0)
                    {
                        _status = Status.Active;
                        break;
                    }
                }
            }
            else
            {
                //Update the value first.
                DispenseViewStatus.SelectedDPTask.GetCurrentEqValue();

                // if eq count is not 1, do the Dispensing update with checking for current equipment
                foreach (Equipment eq in _dispenseSystem.Equipments)
                {
                    if (eq.EqNo.ToString() == DispenseViewStatus.SelectedDPTask.CurrentEq)
                    {
                        eq.UpdateActiveSignalValue();
                        if (eq.ActiveSignal.Value != 0)
                        {
                            _status = Status.Active;
                            break;
                        }
                        else
                        {
                            _status = Status.NonActive;
                            break;
                        }
                    }
                }
            }
        }

        // Updates the appearence of the DispensingDialog control to get correct status for the process.
        private void UpdateGui()
        {
            // Each status maps to one label text and one image. Any other value leaves both as
            // they were.
            if (_status == Status.Dry)
            {
                _lblDispensingStatus.Text   = _tpsRm.GetString("OPTGLD_STATUS_LBL_DRY");
                _picDispensingStatus.Image  = _tpsRm.GetImage("process_dry.gif");
            }
            else if (_status == Status.Active)
            {
                _lblDispensingStatus.Text   = _tpsRm.GetString("OPTGLD_STATUS_LBL_ON");
                _picDispensingStatus.Image  = _tpsRm.GetImage("process_wet_active.gif");
            }
            else if (_status == Status.NonActive)
            {
                _lblDispensingStatus.Text   = _tpsRm.GetString("OPTGLD_STATUS_LBL_OFF");
                _picDispensingStatus.Image  = _tpsRm.GetImage("process_wet_inactive.gif");
            }
            this._groupBox.Invalidate();
        }

        internal void SimulatedUpdate(object sender, EventArgs e)
        {
            try
            {
                if (_dispenseSystem.GlobalState.IsDry) {
                    _status = Status.Dry;
                } else {
                    // Leaving dry mode shows Off without reading signals; the next ActiveUpdate or
                    // UpdateDispensing sets the real state.
                    _status = Status.NonActive;
                }
                UpdateGui();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// The sender must be an ActiveSignal. A failed cast or any other exception is swallowed
        /// and leaves the display unchanged.
        /// </summary>
        internal void ActiveUpdate(object sender, EventArgs e)
        {
            try
            {
                ActiveSignal activeSignal = (ActiveSignal)sender;
                if (_dispenseSystem.GlobalState.IsDry)
                {
                    _status = Status.Dry;
                }
                else if (activeSignal.Value != 0)
                {
                    _status = Status.Active;
                }
                else
                {
                    _status = Status.NonActive;
                }
                UpdateGui();
            }
            catch (Exception ){
            }
        }

        internal void UpdateDispensing()
        {
            // Same decision order as the constructor: dry first, then CurrentEq "0", then the
            // signals.
            if (_dispenseSystem.GlobalState.IsDry)
            {
                _status = Status.Dry;
            }
            else 
            {
                if (DispenseViewStatus.SelectedDPTask.CurrentEq == "0")
                {
                    _status = Status.NonActive;
                }
                else
                {
                    GetActiveStatus();
                }
            }
            UpdateGui();
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            if (!base.IsDisposed) 
            {
                if (disposing) 
                {
                    // dispose all controls in all ctrlPanels
                    for (int i = 0; i < _groupBox.Controls.Count; i++) 
                    {
                        if(_groupBox.Controls[i] != null && _groupBox.Controls[i] != null)
                        {
                            _groupBox.Controls[i].Dispose();
                        }
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
