using System;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>
	/// Implemented by every TAC. The framework calls Install with its site and the item's init data
	/// when the item is created, and Uninstall when the item is closed.
	/// </summary>
	public interface ITacSetup
	{
		bool Install(object tafSite, object initData);
		void Uninstall();
	}

	/// <summary>
	/// Install of every system item implementing this runs before any ITacSetup.Install.
	/// </summary>
	public interface ITacSetupPrePhase
	{
		bool Install(object tafSite, object initData);
	}

	/// <summary>
	/// Install of every system item implementing this runs after all ITacSetup.Install calls.
	/// </summary>
	public interface ITacSetupPostPhase
	{
		bool Install(object tafSite, object initData);
	}

	/// <summary>
	/// Called when the user switches to (Activate) or away from (Deactivate) the item.
	/// </summary>
	public interface ITacActivation
	{
		void Activate();
		void Deactivate();
	}

	/// <summary>
	/// A control opened as a system dialog through ITafTPDialogSite.
	/// </summary>
	public interface ITacDialog
	{
		void OpenDialog();
		void CloseDialog(out object dialogResultObject);
	}

	/// <summary>
	/// A class carrying a TacControlPanelInfo attribute may implement this to decide whether its
	/// control panel is listed.
	/// </summary>
	public interface ITafValidate
	{
		bool ShowInCPListView();
	}
}
