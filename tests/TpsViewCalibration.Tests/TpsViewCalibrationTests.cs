/*
 * Tests the calibration view built directly, without the pendant program, against the virtual
 * controller's model. Before each test, Open logs on, sets the operating mode to Init, marks STN_1
 * as uncalibrated and installs a new view; Close disposes it afterwards. Private members are read
 * by reflection: the list comes from the base class TpsCtrlMasterListViewCalib, and _calibUI holds
 * the unit dialog, which is null while no dialog is open.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Calibration;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.VirtualController;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace CalibrationView.Tests
{
	/// <summary>
	/// The calibration view on the virtual controller's units: ROB_1 calibrated, STN_1 not. The operating
	/// mode is turned as with the controller's key; the view allows calibration outside AUTO and MANUAL.
	/// </summary>
	[TestClass]
	public class TpsViewCalibrationTests
	{
		private Controller _controller;
		private TpsViewCalibration _view;

		[TestInitialize]
		public void Open()
		{
			_controller = new Controller();
			_controller.Logon("Default User", "robotics");
			// Init is neither AUTO nor MANUAL, so opening a unit is allowed in the default setup.
			Mode(Controller.OperatingModeType.Init);
			VcModel.Set(VcModel.Find("MechUnit", "STN_1"), "calibrated", "false");
			_view = new TpsViewCalibration();
			_view.Install(null, null);
		}

		[TestCleanup]
		public void Close()
		{
			_view.Dispose();
		}

		private static void Mode(Controller.OperatingModeType mode)
		{
			// The mode is written into the model as the enum name, such as "AUTO".
			VcModel.Set(VcModel.Controller, "operatingMode", mode.ToString());
		}

		private ListView List
		{
			// The field is private to the base class, so it has to be looked up on that type;
			// GetField on the derived type does not return a base class's private fields.
			get { return (ListView)typeof(TpsCtrlMasterListViewCalib).GetField("_lvItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view); }
		}

		private object Dialog
		{
			get { return typeof(TpsViewCalibration).GetField("_calibUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view); }
		}

		private void Activate(int row)
		{
			// The row is selected first, and then the activate handler is called with the list as
			// the sender, as a tap on that row would do.
			List.SelectedIndex = row;
			typeof(TpsViewCalibration).GetMethod("OnItems_ItemActivate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, new object[] { List, EventArgs.Empty });
		}

		[TestMethod]
		public void EachUnitIsListedWithItsStatus()
		{
			Assert.AreEqual(2, List.Items.Count);
			Assert.AreEqual("ROB_1", List.Items[0].Text);
			Assert.AreEqual("Calibrated", List.Items[0].SubItems[1].Text);
			Assert.AreEqual("STN_1", List.Items[1].Text);
			Assert.AreEqual("Not calibrated", List.Items[1].SubItems[1].Text);
		}

		[TestMethod]
		public void CalibratingAnUncalibratedUnitChangesItsStatus()
		{
			Form host = new Form();
			host.Controls.Add(_view);
			Activate(1);
			TpsCtrlMechUnitCalib dialog = (TpsCtrlMechUnitCalib)Dialog;
			Assert.AreEqual("STN_1", dialog.LabelItem.Text);
			// Confirming the dialog is expected to calibrate STN_1, update its status in row 1 and
			// set _calibUI back to null.
			typeof(TpsCtrlMechUnitCalib).GetMethod("ActionItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { this, EventArgs.Empty });
			Assert.AreEqual("Calibrated", List.Items[1].SubItems[1].Text);
			Assert.IsNull(Dialog);
			host.Dispose();
		}

		[TestMethod]
		public void NoUnitIsOpenedInAutoOrManual()
		{
			foreach (Controller.OperatingModeType mode in new[] { Controller.OperatingModeType.AUTO, Controller.OperatingModeType.MANUAL })
			{
				// Each mode needs a new view, so the current view is disposed and rebuilt after
				// the mode is set. The last view is disposed by TestCleanup.
				Close();
				Mode(mode);
				_view = new TpsViewCalibration();
				_view.Install(null, null);
				Activate(1);
				Assert.IsNull(Dialog, mode.ToString());
			}
		}
	}
}
