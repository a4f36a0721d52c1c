using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A row of the mechanical unit list: the unit's name, its activation text, and whether it is active.
	/// </summary>
	internal class TpsJoggingMechUnitListItem : ListViewItem
	{
		private bool _active;

		public TpsJoggingMechUnitListItem()
		{
		}

		public TpsJoggingMechUnitListItem(string text) : base(text)
		{
		}

		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}
	}
}
