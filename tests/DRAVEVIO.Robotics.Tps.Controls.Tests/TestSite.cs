/*
 * Answers the controls' host requests for tests. Most calls succeed with fixed or fresh empty
 * values, and the close and dialog calls do nothing. Three hooks carry test state: start panel
 * queries hand back the StartPanel field, each launch appends its assembly and type to Launched,
 * and the test-app check compares against ActiveApp.
 */
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
	/// <summary>The host's side as the controls see it: the start panel items offered, the launches asked for.</summary>
	public class TestSite : ITafSite, ITafTPAppControlInfoSite, ITafTPDialogSite
	{
		/// <summary>
		/// Returned as the same object from GetStartPanelTypes, so items a test adds before or
		/// after a query are seen through it.
		/// </summary>
		public TacStartPanelInfos StartPanel = new TacStartPanelInfos();
		/// <summary>
		/// One "assembly/type" string per LaunchTPAppControl call, in call order; repeated launches
		/// are kept as repeats.
		/// </summary>
		public ArrayList Launched = new ArrayList();
		public string ActiveApp;

		public TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType) { return new TacLaunchInfo(assemblyName, controlType, null, true, null); }
		public bool LaunchTPAppControl(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext)
		{
			Launched.Add(launchInfo.AssemblyName + "/" + launchInfo.ControlType);
			containerContext = new TacContainerContext();
			return true;
		}
		public void CloseTPAppControl(ref TacContainerContext containerConetxt) { }
		public bool SuspendTPAppControlLaunch { get { return false; } set { } }
		public bool GetContainerContext(object item, out TacContainerContext containerContext) { containerContext = new TacContainerContext(); return true; }
		public void CloseItemsEx() { }
		public void StartSysItems() { }
		/// <summary>
		/// Exact string comparison. While ActiveApp is null, only a null application name matches.
		/// </summary>
		public bool IsCurrentApp_A_TestApp(string application) { return application == ActiveApp; }
		public bool GetControlPanelTypes(out TacControlPanelInfos infos) { infos = new TacControlPanelInfos(); return true; }
		public bool GetStartPanelTypes(out TacStartPanelInfos infos) { infos = StartPanel; return true; }
		public bool SystemDialogOpen { get { return false; } }
		public bool OpenDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out TacDialogStatus status) { status = default(TacDialogStatus); return true; }
		public bool CloseDialog(ref TacContainerContext parentContainerContext, Control dialogControl, out object dialogResultObject) { dialogResultObject = null; return true; }
	}
}
