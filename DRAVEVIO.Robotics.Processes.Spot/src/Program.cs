/*
 * Shows a group box with the task name and program name of the spot task selected in
 * SpotViewStatus. The labels are filled from the static SpotViewStatus.SelectedSpotTask, so that
 * property must be set before this control is built, because the constructor calls UpdateTexts at
 * once. The owning dialog calls UpdateTexts again after each task change.
 */
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Status part of the view of spot welding data
	/// </summary>
	internal class Program : TpsControl 
	{
		#region Private Fields
		// Spot system
		private SpotSystem				_spotSystem;

		// ResourceManager
		private TpsResourceManager		_tpsRm;

		// The containter controlbox of this UserControl
		private TpsCtrlGroupBox			_groupBox;
		
		// Labels indicating the current program and sub program
		private TpsLabel				_lblTaskValue;
		private TpsLabel				_lblTask;
		private TpsLabel				_lblProgram;
		private TpsLabel				_lblProgramValue;
		#endregion

		#region Constructors
		public Program(SpotSystem spotSys, TpsResourceManager manager)
		{
			_spotSystem	= spotSys;
			_tpsRm		= manager;

			InitializeComponent();
			UpdateTexts();
		}
		#endregion

		#region Private and protected methods
		// Initialize the components
		private void InitializeComponent()
		{
			_groupBox   = new TpsCtrlGroupBox();
			_groupBox.Text = _tpsRm.GetString("SPOTSTAT_TXT_ROUTINE");
			_groupBox.Size = new System.Drawing.Size(335,70);
 
			// Create labels for program and sub program status
			_lblTask = new TpsLabel();
			_lblTaskValue = new TpsLabel();
			_lblProgram = new TpsLabel();
			_lblProgramValue = new TpsLabel();
            _groupBox.Controls.Add(_lblTask);
			_groupBox.Controls.Add(_lblTaskValue);
			_groupBox.Controls.Add(_lblProgram);
			_groupBox.Controls.Add(_lblProgramValue);

			_lblTask.Text = _tpsRm.GetString("SPOTSTAT_TXT_TASK");
			_lblTask.Font = TpsFont.Font10b;
			_lblTask.Size = new System.Drawing.Size(98,20);
			_lblTask.Location = new System.Drawing.Point(20,20);

			_lblTaskValue.Font = TpsFont.Font10b;
			_lblTaskValue.Size = new System.Drawing.Size(200,20);
			_lblTaskValue.Location = new System.Drawing.Point(125,20);

			_lblProgram.Text = _tpsRm.GetString("SPOTSTAT_TXT_PROGRAM");
			_lblProgram.Font = TpsFont.Font10b;
			_lblProgram.Size = new System.Drawing.Size(98,20);
			_lblProgram.Location = new System.Drawing.Point(20,40);

			_lblProgramValue.Font = TpsFont.Font10b;
			_lblProgramValue.Size = new System.Drawing.Size(200,20);
			_lblProgramValue.Location = new System.Drawing.Point(125,40);

			this.Size = new System.Drawing.Size(335,70);
			this.Controls.Add(_groupBox);
		}

		/// <summary>
		/// Goes through AddLabelText, so a label is written only when its value differs. A null
		/// SelectedSpotTask throws here, because the property is read before AddLabelText's own try
		/// block.
		/// </summary>
		internal void UpdateTexts()
		{
			SpotViewStatus.AddLabelText( this._lblTaskValue, SpotViewStatus.SelectedSpotTask.TaskName);
			SpotViewStatus.AddLabelText( this._lblProgramValue, SpotViewStatus.SelectedSpotTask.ProgramName);
		}
		#endregion

		#region Desconstructors
		/// <summary>
		/// Disposes each child of the group box and then the box itself, and drops the references
		/// to the system and the resource manager. The IsDisposed check makes a second call do
		/// nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!this.IsDisposed)
			{
				// if we are being finalized/disposed manually
				if (disposing)
				{
					if (_groupBox != null)
					{
						for (int i = 0; i < _groupBox.Controls.Count; i++)
						{
							if ( _groupBox.Controls[i] != null )
							{
								if ( _groupBox.Controls[i] != null )
									_groupBox.Controls[i].Dispose();
							}
						}
						_groupBox.Dispose();
						_groupBox = null;
					}

                    _lblTaskValue = null;
                    _lblTask = null;
					_lblProgram = null;
					_lblProgramValue = null;
					_spotSystem = null;
					_tpsRm = null;
				}
				base.Dispose(disposing);
			}
		}
		#endregion
	}
}
