/*
 * Declares the controls and resources of the test view as fields of the partial PmViewTest class.
 * They are a one-column list view with eighteen item fields, a group box, two buttons with two
 * bitmaps each, radio buttons for single-step or continuous mode, labels and menu items. None of
 * them is created here, so each stays null until assigned.
 */
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using RadioButton = System.Windows.Forms.RadioButton;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// The controls of the test view.
	/// </summary>
	public partial class PmViewTest
	{
		private TpsResourceManager _ResMan;
		private ListView _listView1;
		private ColumnHeader _columnHeader1;
		/// <summary>
		/// The eighteen items are separate fields rather than an array, so code that handles them
		/// must name each one.
		/// </summary>
		private ListViewItem _listViewItem1, _listViewItem2, _listViewItem3, _listViewItem4, _listViewItem5, _listViewItem6,
			_listViewItem7, _listViewItem8, _listViewItem9, _listViewItem10, _listViewItem11, _listViewItem12,
			_listViewItem13, _listViewItem14, _listViewItem15, _listViewItem16, _listViewItem17, _listViewItem18;
		private GroupBox _groupBoxTest;
		private Bitmap _bmpStartTestDown, _bmpStartTestUp, _bmpConfirmDown, _bmpConfirmUp;
		private Button _picStartTest, _picConfirmTest;
		/// <summary>
		/// RadioButton and Label are aliased to the System.Windows.Forms types, while the other
		/// controls use the Tps ones.
		/// </summary>
		private RadioButton _radioBtnSingleStep, _radioBtnContinuous;
		private Label _lblStartTest, _lblConfirm, _lblCurrentStep;
		private MenuItem _mitemView, _mitemWobj, _mitemTool, _mitemPath, _mitemPattern;
	}
}
