using System;

namespace DRAVEVIO.Robotics.Tps.Views
{
	/// <summary>
	/// The page the backup and restore view shows. Setting Mode to another page raises ModeChange,
	/// upon which the view lays out the controls of the new page.
	/// </summary>
	public class ModeManager
	{
		/// <summary>
		/// The pages of the view.
		/// </summary>
		public enum GuiModes
		{
			Welcome,
			Backup,
			Restore,
			RestoreAdvanced,
			BackupInProgress,
			RestoreInProgress,
			PrepareRestoreFromUSB
		}

		private GuiModes _mode;

		/// <summary>
		/// Raised after Mode has changed, on the thread that set it.
		/// </summary>
		public event EventHandler ModeChange;

		public ModeManager(GuiModes mode)
		{
			_mode = mode;
		}

		/// <summary>
		/// The current page; setting the page already shown raises nothing.
		/// </summary>
		public GuiModes Mode
		{
			get { return _mode; }
			set
			{
				if(_mode == value)
				{
					return;
				}
				_mode = value;
				if(ModeChange != null)
				{
					ModeChange(this, EventArgs.Empty);
				}
			}
		}
	}
}
