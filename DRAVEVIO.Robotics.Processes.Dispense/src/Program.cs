using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;


namespace DRAVEVIO.Robotics.Processes.Dispense
{
    /// <summary>
    /// This control is used to show the task and program of the selected dispense task.
    /// </summary>
    // class representing the program group of Dispense View Status
    internal class Program : TpsControl
    {
        private DispenseSystem _dispenseSystem ;
        private TpsResourceManager _tpsRm = null;

        private TpsCtrlGroupBox _groupBox;
        private TpsLabel _lblTaskValue ;
        private TpsLabel _lblTask;
        private TpsLabel _lblProgram;
        private TpsLabel _lblProgramValue ;

        //Constractor for class Program
        //Program' constractor used recieve DispenseSystem and Resource manager from DispenseViewStatus Class
        // and store in local variables
        public Program(DispenseSystem dpSys,TpsResourceManager manager)
        {
            // Both are stored before InitializeComponent, which reads its resource strings through
            // _tpsRm.
            _dispenseSystem = dpSys;
            _tpsRm = manager;
            InitializeComponent();
            // Runs after InitializeComponent, since it writes into the value labels created there.
            UpdateTexts();         
        }

        // contains logic for initilization of controls om form
        private void InitializeComponent()
        {
            this._groupBox = new DRAVEVIO.Robotics.Tps.Controls.TpsCtrlGroupBox();
            // Get the label text from the resource manager
            this._groupBox.Text = _tpsRm.GetString("OPTGLD_STATUS_GRBOX_PROGRAM");
            this._groupBox.Size = new Size(319,140);

            this._lblTask = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this._lblTaskValue= new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this._lblProgram = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this._lblProgramValue = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();

            this._groupBox.Controls.Add(this._lblTask);
            this._groupBox.Controls.Add(this._lblTaskValue);
            this._groupBox.Controls.Add(this._lblProgram);
            this._groupBox.Controls.Add(this._lblProgramValue);

            //Task Text
            this._lblTask.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_TASK");
            this._lblTask.Font = TpsFont.Font10b;
            this._lblTask.Size = new Size(98,20);
            this._lblTask.Location = new Point(20,40);
                //Task value Text
            this._lblTaskValue.Font = TpsFont.Font10b;
            this._lblTaskValue.Size = new Size(140,20);
            this._lblTaskValue.Location = new Point(125,40);

            //Program text
            this._lblProgram.Font = TpsFont.Font10b;
            this._lblProgram.Size = new Size(98,20);
            this._lblProgram.Location = new Point(20,80);
            this._lblProgram.Text = _tpsRm.GetString("OPTGLD_STATUS_LBL_PROGRAM");
            
            //Program values Text
            this._lblProgramValue.Font = TpsFont.Font10b;
            this._lblProgramValue.Size = new Size(140,20);
            this._lblProgramValue.Location = new Point(125,80);

            //size of the DispenseStatusForm
            this.Size = new Size(319,140);
            this.Controls.Add(this._groupBox);

                        
        }
        // Supporting methlod to update current data realeted to program online
        internal void UpdateTexts()
        {
            // Values come from the task selected in DispenseViewStatus, not from _dispenseSystem,
            // so call this again whenever that selection changes.
            _lblTaskValue.Text = DispenseViewStatus.SelectedDPTask.TaskName;
            _lblProgramValue.Text = DispenseViewStatus.SelectedDPTask.ProgramName;
            
            // Repaints the group box so the new texts show.
            this._groupBox.Invalidate();


        }
        //Dispose method to release the resource when class dispose
        protected override  void Dispose(Boolean disposing)
        {
            // Keeps a second Dispose call from running the cleanup again.
            if (! this.IsDisposed)
            {
                if (disposing)
                {
                    for(int index=0;index<this._groupBox.Controls.Count;index++)
                    {
                        if( this._groupBox.Controls[index] != null && this._groupBox.Controls[index] != null)
                            this._groupBox.Controls[index].Dispose() ;
                    }      
                }
                base.Dispose (disposing);

            }

        }
    }
}
