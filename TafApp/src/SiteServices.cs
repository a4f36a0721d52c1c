/*
 * Acts as the site object that hosted controls use to reach the framework. Each interface member
 * forwards either to the ITafMaster, which creates, closes and tracks items, child controls and
 * dialogs, or to the ITafComponentManager, which supplies launch info and panel lists. A few
 * members act on the static TafApp.MainFrame directly. Nearly every call is wrapped so that an
 * exception goes to ExceptionHelp, and a neutral result (false, null, an empty string or a fresh
 * TacContainerContext) comes back if that handler returns. The suspend flag is the one piece of
 * shared state, and both launch paths check it. View launching fetches or builds a TacLaunchInfo,
 * fills in the instance and init data, and hands the resulting container context out as an opaque
 * cookie that CloseView later takes back.
 */
using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using ControlDescriptor=DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.ControlDescriptor;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	/// <summary>
	/// Implements the Site.
	/// </summary>
	internal sealed class SiteServices : ITafSite, ITafTPAppControlInfoSite, ITafTPViewSite,  ITafTPDialogSite, ITafVCSite, ITafMisc, ITpsViewLaunchServices, ITafUIEnableStates
	{
		/// <summary>
		/// Receives all item, child-control and dialog calls made by this class.
		/// </summary>
		private readonly ITafMaster _itfTafMaster;
		/// <summary>
		/// GetTacLaunchInfo skips the call and yields null when this is null; the panel getters and
		/// SetOptionSearchPaths call it directly.
		/// </summary>
		private readonly ITafComponentManager _itfComponentManager;		
		
		public SiteServices(ITafMaster master, ITafComponentManager compMan) 
		{
			_itfTafMaster = master;
			_itfComponentManager = compMan;
			
			// Launching starts enabled; afterwards the flag changes only through the
			// ITafSite.SuspendTPAppControlLaunch setter.
			_suspendTPAppControlLaunch = false;
		}

		/// <summary>
		/// Items are closed through the master first, and the static main frame is shut down
		/// second; if closing the items throws, the frame shutdown is skipped and the exception
		/// goes to ExceptionHelp.
		/// </summary>
		internal void ShutDown()
		{
			try
			{
				_itfTafMaster.CloseAllItems();
				TafApp.MainFrame.ShutDown();
			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ShutDown", exc);
			}
		}
        #region ITafSite


        /// <summary>
        /// Returns null when there is no component manager or when the lookup throws; LaunchViewEx
        /// relies on that null to build its own TacLaunchInfo.
        /// </summary>
        TacLaunchInfo ITafSite.GetTacLaunchInfo(string assemblyName, string controlType)
        {
            TacLaunchInfo info = null;
            try
            {                
                if (_itfComponentManager != null)
                {
                    info = _itfComponentManager.GetTacLaunchInfo(assemblyName, controlType);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.GetTacLaunchInfo", exc);
            }
            return info;
        }

        /// <summary>
        /// When launches are suspended, or when CreateItem throws and the handler returns,
        /// containerContext gets a fresh TacContainerContext and the result is false.
        /// </summary>
        bool ITafSite.LaunchTPAppControl(ref TacLaunchInfo launchInfo, out TacContainerContext containerContext)
        {
            try
            {
                if (!_suspendTPAppControlLaunch)
                    return _itfTafMaster.CreateItem(ref launchInfo, out containerContext);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.LaunchTPAppControl", exc);
            }
            containerContext = new TacContainerContext();
            return false;
        }

        void ITafSite.CloseTPAppControl(ref TacContainerContext containerConetxt)
        {
            try
            {
                // A full, blocking garbage collection is forced before this close, as it is in
                // every other close path of this class.
                GC.Collect();
                _itfTafMaster.CloseItem(ref containerConetxt);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.CloseTPAppControl", exc);
            }
        }

        /// <summary>
        /// While true, both LaunchTPAppControl and LaunchViewEx refuse to create items and return
        /// false; closing, dialogs and child controls are not affected.
        /// </summary>
        bool _suspendTPAppControlLaunch;
        bool ITafSite.SuspendTPAppControlLaunch
        {
            get { return _suspendTPAppControlLaunch; }
            set { _suspendTPAppControlLaunch = value; }
        }

        bool ITafSite.GetContainerContext(object item, out TacContainerContext containerContext)
        {
            bool retVal;

            try
            {

                containerContext = _itfTafMaster.GetContainerContextForItem(item);
                // A Descriptor with integer value 0 means the master found no container for the
                // item, so the context is still handed out but false is returned; any other value
                // returns true.
                if (((int)containerContext.Descriptor) == 0)
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
                return retVal;

            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.GetContainerContext", exc);
            }
            containerContext = new TacContainerContext();
            return false;

        }

        void ITafSite.CloseItemsEx()
        {
            try
            {
                GC.Collect();
                _itfTafMaster.CloseAllItemsEx();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.CloseItemsEx", exc);
            }
        }

        /// <summary>
        /// A partial failure to create the configured system items is reported in a message box,
        /// but the main frame is still brought to the front afterwards.
        /// </summary>
        void ITafSite.StartSysItems()
        {
            try
            {
                GC.Collect();
                if (!_itfTafMaster.CreateSystemItems())
                {
                    System.Windows.Forms.MessageBox.Show("Couldn't create all configured system items!\nPlease check the configuration of the application.", "TAF");
                }
                TafApp.MainFrame.BringToFront();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.StartSysItems", exc);
            }
        }

        bool ITafSite.IsCurrentApp_A_TestApp(string application)
        {
            bool retVal = false;
            try
            {
                // The active item is identified only by its ToString text.
                object activeItem = _itfTafMaster.GetActiveItem();
                if (activeItem != null)
                {
                    string activeApp = activeItem.ToString();
                    if (activeApp.Length > 0)
                    {
                        // The production and Rapid view type names always count as a test app; any
                        // other text counts only on an exact, case-sensitive match with
                        // application. For example, text "A.B" with application "A.B" gives true
                        // and with "a.b" gives false; no active item or empty text gives false.
                        switch (activeApp)
                        {
                            case  "DRAVEVIO.Robotics.Tps.Production.TpsViewProductionWnd":
                            case "DRAVEVIO.Robotics.Tps.Controls.TpsViewRapid":
                                return true;
                            default:
                                retVal = (activeApp == application);
                                break;
                        }
                    
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafSite.IsCurrentApp_A_TestApp", exc);
            }
            return retVal;
        }

        #endregion ITafSite

        #region ITafTPAppControlInfoSite

        /// <summary>
        /// infos stays null when the lookup throws, yet true is still returned, so callers must
        /// check infos rather than the result.
        /// </summary>
        bool ITafTPAppControlInfoSite.GetControlPanelTypes(out TacControlPanelInfos infos)
        {
            infos = null;
            try
            {
                infos = _itfComponentManager.ControlPanelInfos;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPAppControlInfoSite.GetControlPanelTypes", exc);
            }
            // The result is true in every case that reaches this line.
            return true;
        }

        bool ITafTPAppControlInfoSite.GetStartPanelTypes(out TacStartPanelInfos infos)
        {
            infos = null;
            try
            {
                infos = _itfComponentManager.StartPanelInfos;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPAppControlInfoSite.GetStartPanelTypes", exc);
            }
            // As with the control panels, a null infos can come back together with true.
            return true;
        }

        #endregion ITafTPAppControlInfoSite

        #region ITafTPViewSite 

        /// <summary>
        /// The master's result is passed straight through; an exception also yields false.
        /// </summary>
        bool ITafTPViewSite.GoBack()
        {
            try
            {
                return this._itfTafMaster.CloseActiveViewItem();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.GoBack", exc);
            }
            return false;
        }

        bool ITafTPViewSite.AddChildControl(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control childControl)
        {
            try
            {
                return _itfTafMaster.AddChildItem(ref parentContainerContext, childControl);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.AddChildControl", exc);
            }
            return false;
        }

        bool ITafTPViewSite.CloseChildControl(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control childControl)
        {
            try
            {
                // A full collection runs before the child is closed.
                GC.Collect();
                return _itfTafMaster.CloseChildItem(ref parentContainerContext, childControl);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.CloseChildControl", exc);
            }
            return false;
        }

        bool ITafTPViewSite.AddSystemChildControl(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control systemChildControl)
        {
            try
            {
                return _itfTafMaster.AddSystemChildItem(ref parentContainerContext, systemChildControl);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.AddSystemChildControl", exc);
            }
            return false;

        }

        bool ITafTPViewSite.CloseSystemChildControl(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control systemChildControl)
        {
            try
            {
                GC.Collect();
                return _itfTafMaster.CloseSystemChildItem(ref parentContainerContext, systemChildControl);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "", exc);
            }
            return false;

        }

        /// <summary>
        /// An empty string comes back when the master throws, so it cannot be told apart from a
        /// button that has no text.
        /// </summary>
        string ITafTPViewSite.GetTaskBarButtonText(ref TacContainerContext parentContainerContext)
        {
            try
            {
                return _itfTafMaster.GetTaskBarButtonText(ref parentContainerContext);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.GetTaskBarButtonText", exc);
            }
            return String.Empty;
        }

        bool ITafTPViewSite.SetTaskBarButtonText(ref TacContainerContext parentContainerContext, string text)
        {
            try
            {
                return _itfTafMaster.SetTaskBarButtonText(ref parentContainerContext, text);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.SetTaskBarButtonText", exc);
            }
            return false;
        }

        void ITafTPViewSite.UpdateCloseButton(System.Windows.Forms.Control item, bool value)
        {
            try
            {
                _itfTafMaster.UpdateCloseButton(item, value);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPViewSite.UpdateCloseButton", exc);
            }
        }

        #endregion ITafTPViewSite

        #region ITafTPDialogSite 

        /// <summary>
        /// Read from the master on each access, with no exception handling unlike the other
        /// members.
        /// </summary>
        bool ITafTPDialogSite.SystemDialogOpen
        {
            get
            {
                return _itfTafMaster.IsSystemDialogOpen;
            }
        }

        bool ITafTPDialogSite.OpenDialog(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control dialogControl, out TacDialogStatus status)
        {
            bool retVal = false;
            // status keeps the value 0 unless AddSystemDialog assigns it.
            status = 0;

            try
            {
                if (dialogControl != null)
                {
                    // Only controls that implement ITacDialog reach the master; null or any other
                    // control returns false without a call.
                    if (dialogControl is Taf.Base.ITacDialog)
                    {
                        retVal = _itfTafMaster.AddSystemDialog(ref parentContainerContext, dialogControl, out status);
                        if (retVal)
                        {
                            // These two TafReflector calls run only after the master has accepted
                            // the dialog.
                            DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflector.CloseAnyTafForms();
                            DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflector.CloseTpsViewStatus();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPDialogSite.OpenDialog", exc);
            }
            return retVal;
        }

        bool ITafTPDialogSite.CloseDialog(ref TacContainerContext parentContainerContext, System.Windows.Forms.Control dialogControl, out object dialogResultObject)
        {
            dialogResultObject = null;
            bool retVal = false;
            try
            {
                // Mirrors OpenDialog: only ITacDialog controls are passed to the master, and for
                // any other control dialogResultObject stays null and false is returned.
                if (dialogControl != null && dialogControl is Taf.Base.ITacDialog)
                {
                    retVal = _itfTafMaster.CloseSystemDialog(dialogControl, out dialogResultObject);
                }
                else
                {
                    dialogResultObject = null;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafTPDialogSite.CloseDialog", exc);
            }
            return retVal;
        }


        #endregion ITafTPDialogSite


        #region ITafMisc

        void ITafMisc.SetNewBackgroundImage(string imgFile)
        {
            // There is no exception handling here; while no main frame exists, the call does
            // nothing.
            MainFrame f = TafApp.MainFrame;
            if (f != null)
            {
                f.ImageFile = imgFile;
            }
        }


        #endregion ITafMisc


        #region ITafVCSite

        void ITafVCSite.SetOptionSearchPaths(System.Collections.ArrayList arrList)
        {
            try
            {
                // If the component manager does not implement ITafVCSite, the as-cast yields null
                // and the next line throws NullReferenceException, which lands in the catch.
                ITafVCSite itfTafVCSite = _itfComponentManager as ITafVCSite;
                itfTafVCSite.SetOptionSearchPaths(arrList);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ITafVCSite.SetOptionSearchPaths", exc);
            }
        }

        #endregion ITafVCSite

        #region ITpsViewLaunchServices

        void ITpsViewLaunchServices.CloseView(object cookie)
        {

            try
            {
                // The cookie must be the context that LaunchView handed out; a cookie of another
                // type throws at this cast and is traced like any other failure.
                TacContainerContext containerContext = (TacContainerContext)cookie;
                GC.Collect();

                _itfTafMaster.CloseItem(ref containerContext);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.CloseView", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.CloseView", exc);
            }
        }

        bool ITpsViewLaunchServices.LaunchView(string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie)
        {
            // cookie is set to null first so it is defined even when LaunchViewEx throws.
            cookie = null;
            try
            {
                return LaunchViewEx(assemblyName, controlType, initData, createNewInstance, out cookie);
            }
            catch (Robotics.GeneralException exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.LaunchView", exc);
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.LaunchView", exc);
                return false;
            }
        }

        bool ITpsViewLaunchServices.LaunchView(FpStandardView view, object initData, bool createNewInstance, out object cookie)
        {
            cookie = null;
            try
            {
                // Each supported standard view maps to a fixed assembly and type name; for
                // example, Jogging launches TpsViewJogging.dll. Only Rapid receives initData, the
                // others launch with null, and any other enum value returns false with cookie
                // null.
                switch (view)
                {
                    case FpStandardView.BackupAndRestore:
                        return LaunchViewEx("TpsViewBackupAndRestore.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewBackupAndRestore", null, createNewInstance, out cookie);
                    case FpStandardView.Jogging:
                        return LaunchViewEx("TpsViewJogging.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewJogging", null, createNewInstance, out cookie);
                    case FpStandardView.RapidData:
                        return LaunchViewEx("TpsViewRapidData.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewRapidData", null, createNewInstance, out cookie);
                    case FpStandardView.Rapid:
                        return LaunchViewEx("TpsViewRapid.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewRapid", initData, createNewInstance, out cookie);
                    case FpStandardView.UAS:
                        return LaunchViewEx("TpsViewUAS.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewUAS", null, createNewInstance, out cookie);
                    default:
                        return false;
                }
            }
            catch (Robotics.GeneralException exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.LaunchView", exc);
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "ITpsViewLaunchServices.LaunchView", exc);
                return false;
            }
        }

        /// <summary>
        /// Shared by both LaunchView overloads. It gets launch info, applies the caller's instance
        /// and init choices, asks the master to create the item, and on success returns its
        /// container context as the cookie.
        /// </summary>
        private bool LaunchViewEx(string assemblyName, string controlType, object initData, bool createNewInstance, out object cookie)
        {

            TacLaunchInfo info = null;
            cookie = null;
            try
            {
                // Going through the ITafSite member means that both a missing component manager
                // and a failed lookup arrive here as null.
                info = ((ITafSite)this).GetTacLaunchInfo(assemblyName, controlType);
                if (info == null)
                {
                    // The fallback info carries only the assembly and type names; every other
                    // setting keeps its default.
                    info = new TacLaunchInfo();
                    info.AssemblyName = assemblyName;
                    info.ControlType = controlType;
                }
                // These two values are written over any returned info, so the caller's choices
                // always win.
                info.CreateNewInstance = createNewInstance;
                info.InitData = initData;
                TacContainerContext containerContext;
                // When launches are suspended or CreateItem returns false, control falls through
                // to return false with cookie still null.
                if (!_suspendTPAppControlLaunch) 
                    if (_itfTafMaster.CreateItem(ref info, out containerContext))
                    {
                        // The container context itself is the cookie, and CloseView casts it back.
                        cookie = containerContext;
                        return true;
                    }
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "LaunchViewEx", exc);
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHelp.TraceHandledSystemExceptions(this, "LaunchViewEx", exc);
                return false;
            }

            return false;
        }

        #endregion ITpsViewLaunchServices

        #region ITafUIEnableStates

        void ITafUIEnableStates.SetEnabledStates(System.Windows.Forms.Control caller, EnableStates eState)
        {
            // There is no exception handling here; the caller's enable state is dropped while no
            // main frame exists.
            MainFrame f = TafApp.MainFrame;
            if (f != null)
            {
                f.Enable(caller, eState);
            }
        }

        #endregion ITafUIEnableStates


    }
}
