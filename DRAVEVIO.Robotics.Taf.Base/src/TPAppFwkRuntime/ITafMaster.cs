/*
 * Declares the framework's item manager and its registry of configured parts. The item calls of
 * ITafMaster have the same shape as the site calls of ITafSite and ITafTPViewSite. CreateItem
 * hands back a container context through an out parameter, and the calls that act on that item or
 * its children take it by ref. ITafComponentManager supplies launch infos and the control panel
 * and start panel lists.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime
{
	/// <summary>
	/// The item manager of the framework: creates, activates and closes items.
	/// </summary>
	public interface ITafMaster
	{
		void CloseAllItems();
		void CloseAllItemsEx();
		bool CreateSystemItems();
		bool CreateItem(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext);
		void CloseItem(ref TacContainerContext containerContext);
		bool CloseActiveViewItem();
		TacContainerContext GetContainerContextForItem(object item);
		object GetActiveItem();
		bool AddChildItem(ref TacContainerContext parentContainerContext, Control childControl);
		bool CloseChildItem(ref TacContainerContext parentContainerContext, Control childControl);
		bool AddSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl);
		bool CloseSystemChildItem(ref TacContainerContext parentContainerContext, Control systemChildControl);
		string GetTaskBarButtonText(ref TacContainerContext parentContainerContext);
		bool SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text);
		void UpdateCloseButton(Control item, bool value);
		bool IsSystemDialogOpen { get; }
		/// <summary>
		/// Adding a system dialog needs the parent's container context, while CloseSystemDialog
		/// identifies the dialog by its control alone.
		/// </summary>
		bool AddSystemDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status);
		bool CloseSystemDialog(Control dialogControl, out object dialogResultObject);
	}

	/// <summary>
	/// Knows the configured and installed parts: launch infos, start panel and control panel items.
	/// </summary>
	public interface ITafComponentManager
	{
		TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType);
		TacControlPanelInfos ControlPanelInfos { get; }
		TacStartPanelInfos StartPanelInfos { get; }
	}
}
