using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// InfoBarBase
	/// </summary>
	internal class InfoBarBase : TpsControl
	{
		#region definitions

		/// <summary>
		/// Symbolic  States for the lower left and the center of the InfoBar   
		/// </summary>
		public enum InfoBarState
		{
			Welcome,
			ModeChange,
			MastershipRequested,
			MastershipGranted,
			Info
		};

		#endregion

		#region internal variables
	
		private MastershipPrivilegesArgs _privileges;
		/// <summary>
		/// This is null whenever no mode change dialog is open. ShowOpModeChange and the close
		/// methods rely on that.
		/// </summary>
		private TpsCtrlOpModeChange _tpsCtrlOPModeChange;
		/// <summary>
		/// This is set and cleared together with _privileges.
		/// </summary>
		private TpsCtrlMasterShip _tpsCtrlMasterShip;
		private TacContainerContext _tacContainerContxt;
		private ITafSite _iTafSite;
		private Controller _dclController;
		/// <summary>
		/// This is updated by OnRefreshData and ShowStatusInfo.
		/// </summary>
		private InfoBarState currentOPState;
		private object _parent;				
		
		//used for synchronizing the event handlers, see 
		//http://docs.ms-news.net/default.aspx?sid=3aeb9uc9kshl3am54s8qr8&fg=511546118ad427a9d3a246e10e3ccd43&gid=4e98b1ba4b6a6863f9f3e8425b62d0ff&mid=256e1491a052b8b4f96ad1f74b559242&MSpace=.CHL.MSFT.KB1&tid=d8e0a543-d92d-46ab-9d6d-66a45f7faa5f&Type=msnews
		private object _eLock = new object();
		private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _tpsRM;

		#endregion

		#region constructors

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="Parent"></param>
		/// <param name="tafSite"></param>
		/// <param name="dclController"></param>
		public InfoBarBase(object Parent, ITafSite tafSite, Controller dclController)
		{
			try
			{
				// The handlers below marshal dialog work through base.Invoke, which needs a window
				// handle, so on desktop Windows the handle is created here. CreateControl is
				// looked up by reflection, and if it is not found nothing is done.
				if (Environment.OSVersion.Platform != PlatformID.WinCE)
				{
					MethodInfo createControl = GetType().GetMethod("CreateControl");
					if (null != createControl)
						createControl.Invoke(this, null);
				}

				_tpsRM = new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager();
				_parent = Parent;
				_iTafSite = tafSite;
				_dclController = dclController;

				// Subscriptions and the pending-request check happen only for a controller that is
				// not closed, but the operating mode below is read in either case. The pending
				// request is checked after subscribing, so a request raised between the two steps
				// is still seen. A request reported both ways is shown once, because
				// ShowMastershipDlg closes any open dialog first.
				if (_dclController.State != StateType.Closed)
				{
					_dclController.MasterShipOtherClient +=
						new MastershipPrivilegesHandler(OnMasterShipOtherClient);
					_dclController.OperatingModeChange +=
						new OperatingModeChangeHandler(OnOpModeChange);
					CheckRMMPRequest();
				}

				// Only Automatic and ManualFullSpeed claim both mastership resources at start.
				// Other modes leave mastership as it is.
				switch (_dclController.OperatingMode)
				{
					case OperatingModeType.Automatic:
					case OperatingModeType.ManualFullSpeed:
						RequestMaster();
						break;				
				}

				Size = new System.Drawing.Size(640, 390);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "InfoBarBase", gze);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "InfoBarBase", e);
			}
		}

		#endregion // constructors



		#region event handling

		/// <summary>
		/// This single delegate backs both events declared below.
		/// </summary>
		private System.EventHandler d;
		/// <summary>
		/// RefreshData event implementation
		/// </summary>
		private event System.EventHandler _refreshDataInt
		{
			add
			{
				lock (this)
				{
					d += value;
				}
			}
			remove
			{
				lock (this)
				{
					d -= value;
				}
			}
		}

		/// <summary>
		/// RefreshData event
		/// </summary>
		public event System.EventHandler RefreshData
		{
			add
			{
				lock (_eLock) // monitors enter/exit on _eLock
				{
					d += value;
				}
			}

			remove
			{
				lock (_eLock) // monitors enter/exit on _eLock
				{
					d -= value;
				}
			}
		}

		/// <summary>
		/// Fires the RefreshData event when there is a state change in InfoBar
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnRefreshData(StatusRefreshArgs e)
		{
			try
			{
				// The state is stored before any listener runs, even if no listener is attached or
				// a listener throws.
				currentOPState = e.State;     
				
				// Handlers run while _eLock is held. Another thread adding or removing a
				// RefreshData handler waits until they return. If one handler throws, the handlers
				// after it in the list do not run, and the exception goes to HandleException.
				lock (_eLock) // monitors enter/exit on _eLock
				{
					if (d != null)
					{
						d(this, e);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnRefreshData", ex);
			}
		}

		#endregion // event handling
      
		#region event handler

		/// <summary>
		/// static InfoBarargs 
		/// </summary>
		public class StatusRefreshArgs : System.EventArgs
		{
			const String classFileName = "InfoBarbase.cs";
			/// <summary>
			/// symbolic statusArg field
			/// </summary>
			public static readonly StatusRefreshArgs Welcome;
			/// <summary>
			/// symbolic statusArg field
			/// </summary>
			public static readonly StatusRefreshArgs ModeChange;
			/// <summary>
			/// symbolic statusArg field
			/// </summary>
			public static readonly StatusRefreshArgs MastershipRequested;
			/// <summary>
			/// symbolic statusArg field
			/// </summary>
			public static readonly StatusRefreshArgs MastershipGranted;
			/// <summary>
			/// symbolic statusArg field
			/// </summary>
			public static readonly StatusRefreshArgs Info;

			static StatusRefreshArgs()
			{
				try
				{
					Welcome = new StatusRefreshArgs(InfoBarState.Welcome);
					ModeChange = new StatusRefreshArgs(InfoBarState.ModeChange);
					MastershipRequested = new StatusRefreshArgs(InfoBarState.MastershipRequested);
					MastershipGranted = new StatusRefreshArgs(InfoBarState.MastershipGranted);
					Info = new StatusRefreshArgs(InfoBarState.Info);

				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(classFileName, "StatusRefreshArgs", e);
				}
			}

			InfoBarState _st;
			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="st"></param>
			public StatusRefreshArgs(InfoBarState st)
			{
				_st = st;
			}

			/// <summary>
			/// state
			/// </summary>
			/// <value>InfoBarState</value>
			public InfoBarState State
			{
				get
				{
					return _st;
				}
			}

		} // end of class StausargsClass

		#endregion // event handler

		#region public methods

		/// <summary>
		/// shows the status info in the info bar.
		/// </summary>
		public void ShowStatusInfo()
		{
			try
			{
				// Only the stored state changes here; RefreshData is not raised.
				currentOPState = InfoBarState.Info;
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ShowStatusInfo", exp);
			}

		} // end of ShowStatusInfo


		/// <summary>
		/// 
		/// </summary>
		/// <param name="opModeArgs"></param>
		internal void ShowOpModeChange(DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs opModeArgs)
		{
			try
			{
				if (null == opModeArgs)
					throw new System.ArgumentNullException(" opModeArgs is null! ");

				// Only AutoTest and ManualFullSpeedTest are accepted; any other mode throws. A
				// dialog is opened only when none is open already. OnOpModeChange still does
				// nothing while TpsCtrlStatusBar.Active is false.
				if (opModeArgs.OperatingMode == DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.AutoTest ||
					opModeArgs.OperatingMode == DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ManualFullSpeedTest) {

					if (null == _tpsCtrlOPModeChange)
						OnOpModeChange(this, opModeArgs);
				}
				else {
					throw new System.ArgumentException(" opModeArgs.OperatingMode is not of type AutoChange or ManualFullSpeedChange! ");
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "ShowOpModeChange", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ShowOpModeChange", exp);
			}

		} // end of ShowOpModeChange


		#endregion public methods

		#region protected methods

		/// <summary>
		/// Clean up any resources being used. Unregister from the controller events
		/// and release the mastership.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// if this control has not yet been disposed:
				if (!base.IsDisposed) 
				{
					if (disposing)
					{
						if (null != _tpsCtrlMasterShip)
						{
							_tpsCtrlMasterShip.Dispose();
							_tpsCtrlMasterShip = null;
						}

						if (null != _tpsCtrlOPModeChange)
						{
							_tpsCtrlOPModeChange.Dispose();
							_tpsCtrlOPModeChange = null;
						}

						if (null != _dclController)
						{
							// The field is cleared before unsubscribing and releasing. This way
							// OnMasterShipOtherClient, which checks _dclController for null,
							// ignores events that arrive meanwhile.
							Controller controller = _dclController;
							_dclController = null;

							// de-register from events
							controller.MasterShipOtherClient -=
								new MastershipPrivilegesHandler(
								this.OnMasterShipOtherClient);

							controller.OperatingModeChange -=
								new OperatingModeChangeHandler(
								this.OnOpModeChange);

							// The release is forced so both resources are given up when the
							// control goes away.
							ReleaseMaster(controller, true);
						}
					} // end if(disposing)
				} // end if(!IsDisposed)

				base.Dispose(disposing);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "Dispose", exp);
			}

		} // end of Dispose

		private void RequestMaster()
		{
			try
			{
				// UserInterface is requested before HighOutputSignals. If the first request
				// throws, the second is not attempted.
				_dclController.RequestMaster(MastershipResource.UserInterface);
				_dclController.RequestMaster(MastershipResource.HighOutputSignals);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "RequestMaster", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "RequestMaster", exp);
			}
		}

		private void ReleaseMaster(Controller c, bool forced)
		{
			try
			{
				// A null controller is ignored, so Dispose and the mode handlers may pass whatever
				// they hold.
				if (null != c)
				{
					c.ReleaseMaster(MastershipResource.UserInterface, forced);
					c.ReleaseMaster(MastershipResource.HighOutputSignals, forced);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "ReleaseMaster", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ReleaseMaster", exp);
			}
		}

		/// <summary>
		/// this routine is invoked when another client has 
		/// get RMMP or cancle RMMP
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMasterShipOtherClient(
			object sender, MastershipPrivilegesArgs e)
		{
			// in some generic events there is no direct check if these event may
			//	be used by other object instances.
			if (TpsCtrlStatusBar.Active && null != _dclController)
			{
				try
				{
					// This runs both from controller events and from CheckRMMPRequest. Dialog work
					// is sent to the UI thread with base.Invoke, which waits for it to finish.
					switch (_dclController.OperatingMode)
					{
						case OperatingModeType.ManualFullSpeed:
						case OperatingModeType.Automatic:
							if (e.RequestType) // true: Want mastership
							{
								base.Invoke(new System.EventHandler(ShowMastershipDlg),
									new object [] {this, e});
							}
							else // false: Withdraw request
							{
								// Try to request master in both modes.
								RequestMaster();
								base.Invoke(new System.EventHandler(CloseMastershipDlg),
									new object [] {this, e});
							}
							break;

						// If mastership is granted, MMRequest is an illegal state.
						// This is done to prevent hang up when a mastership request
						// is denied coming from "power up" in SafeMove.
						// The other case where this is the case, would be
						// when RAPID program changes OperatingMode by "disablePP",
						// since we are not allowed to panic.
						// Or if we have pressed Exit before this event comes to the queue.
						default:
							base.Invoke(new System.EventHandler(CloseMastershipDlg),
								new object [] {this, e});
							if (e.RequestType)
							{
								_dclController.DenyManualModePrivileges(e.UserID);
							}
							break;
					} // end switch
				}
				catch (DRAVEVIO.Robotics.GeneralException gze)
				{
					ExceptionHelp.HandleException(this, "OnMasterShipOtherClient", gze);
				}
				catch (Exception exp)
				{
					ExceptionHelp.HandleException(this, "OnMasterShipOtherClient", exp);
				}
			} // end if(TpsCtrlStatusBar.Active...)
		} // end of OnMasterShipOtherClient

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnOpModeChange(object sender, DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs e)
		{
			if (TpsCtrlStatusBar.Active)
			{
				try
				{
					// The two test modes replace any open mode dialog with a new one. Automatic
					// and ManualFullSpeed close the dialog and then claim mastership. Manual
					// releases mastership before closing the dialog. Any other mode is ignored.
					switch (e.OperatingMode)
					{
						case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.AutoTest:
							base.Invoke(new System.EventHandler(CloseAndShow), new object [] {this, e});
							break;
						case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ManualFullSpeedTest:
							base.Invoke(new System.EventHandler(CloseAndShow), new object [] {this, e});
							break;
						case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Automatic:
							base.Invoke(new System.EventHandler(CloseOPModeDlg), new object [] {this, System.EventArgs.Empty});
							RequestMaster();
							break;
						case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Manual:
							ReleaseMaster(_dclController, true);
							base.Invoke(new System.EventHandler(CloseOPModeDlg), new object [] {this, System.EventArgs.Empty});
							break;
						case DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ManualFullSpeed:
							base.Invoke(new System.EventHandler(CloseOPModeDlg), new object [] {this, System.EventArgs.Empty});
							RequestMaster();
							break;
					} // end switch
				}
				catch (DRAVEVIO.Robotics.GeneralException gze)
				{
					ExceptionHelp.HandleException(this, "OnOpModeChange", gze);
				}
				catch (Exception exp)
				{
					ExceptionHelp.HandleException(this, "OnOpModeChange", exp);
				}
			} // end of if(TpsCtrlStatusBar.Active)
		} // end of OnOpModeChange

 

		#endregion protected methods

		#region private routines
	   
		Control _getTabControl()
		{
			Control ctrl = null;

			try
			{
				ctrl = this.Parent;
				// This walks up the parents until one is at least 640 x 390, the size this control
				// sets for itself. If no ancestor is that large, the walk reaches a null parent,
				// and the exception goes to GenerateException.
				while (ctrl.Width < 640 || ctrl.Height < 390)
				{ // Don't save bandwidth, but be strictly true.
                    ctrl = ctrl.Parent;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "_getTabControl", e);
			}
			return ctrl;
		}

		#endregion private methods

		#region private methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ShowOPModeDlg(object sender, System.EventArgs e)
		{
			try
			{
				// Instantiate tpsCtrlOPModeChange
				OperatingModeTypeArgs args = e as OperatingModeTypeArgs;
				// The event args must be OperatingModeTypeArgs. Anything else leaves args null,
				// and the exception goes to GenerateException. The field is overwritten here, so
				// callers close any earlier dialog first.
				_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(args.OperatingMode, _iTafSite, args.AutoConditions, args.ExecutionCycle);
                // An AutoTest dialog acknowledges the auto change. Every other mode, in practice
                // ManualFullSpeedTest, acknowledges the full speed change.
                if (args.OperatingMode == OperatingModeType.AutoTest)
                {
                    _tpsCtrlOPModeChange.OpModeChangeAcknowledged += new System.EventHandler(OnOpModeChangeAutoAcknowledged);
                }
                else
                {
				    _tpsCtrlOPModeChange.OpModeChangeAcknowledged += new System.EventHandler(OnOpModeChangeFullAcknowledged);
                }

                //Show the user control as taf control
                this._iTafSite.GetContainerContext(this._parent, out _tacContainerContxt);
                TacDialogStatus tacDialogStatus;
                ((ITafTPDialogSite)this._iTafSite).OpenDialog(
                    ref this._tacContainerContxt,
                    this._tpsCtrlOPModeChange,
                    out tacDialogStatus);

				OnRefreshData(StatusRefreshArgs.ModeChange);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "ShowOPModeDlg", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "ShowOPModeDlg", exp);
			}
		}
      
			
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseOPModeDlg(object sender, System.EventArgs e)
		{
			try
			{
				//Close the user control
				if (this._tpsCtrlOPModeChange != null)
				{
					this._iTafSite.GetContainerContext(this._parent, out this._tacContainerContxt);
					object result;
					((ITafTPDialogSite)this._iTafSite).CloseDialog(ref this._tacContainerContxt,
                    this._tpsCtrlOPModeChange,
                    out result);
					this._tpsCtrlOPModeChange.Dispose();
					this._tpsCtrlOPModeChange = null;
				}

				OnRefreshData(StatusRefreshArgs.Welcome);			
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "CloseOPModeDlg", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "CloseOPModeDlg", exp);
			}
			
		}		

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseAndShow(object sender, System.EventArgs e)
		{
			try
			{
				// CloseOPModeDlg always raises Welcome, even with no dialog open. Listeners
				// therefore see Welcome and then ModeChange.
				CloseOPModeDlg(sender, System.EventArgs.Empty);
				ShowOPModeDlg(sender, e);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.ReThrowException(this, "CloseAndShow", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this, "CloseAndShow", exp);
			}
		}	
		
	    /// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnOpModeChangeAutoAcknowledged(object sender, System.EventArgs e)
		{
			try
			{
				// The confirmation dialog is closed and disposed before the controller is asked to
				// acknowledge.
				if (null != this._tpsCtrlOPModeChange)
				{
					this._iTafSite.GetContainerContext(this._parent, out this._tacContainerContxt);
					object result;
					((ITafTPDialogSite)this._iTafSite).CloseDialog(ref this._tacContainerContxt, 
						this._tpsCtrlOPModeChange, 
						out result);
                    
					this._tpsCtrlOPModeChange.Dispose();
					this._tpsCtrlOPModeChange = null;
				}
			

				// If acknowledging fails, a new AutoTest dialog without auto conditions is opened
				// to show the error. It reuses the container context fetched above. No RefreshData
				// is raised for it.
				try
				{
					// Acknowledge the automatic change.
					_dclController.AcknowledgeAutoChange();
				}
				catch (DRAVEVIO.Robotics.GeneralException gze)
				{
					// Set error conditions.
					this._tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
						OperatingModeType.AutoTest, 
						this._iTafSite, 
						null, 
						ExecutionCycle.NotAvailable);
					
					int errorCode = gze.HResult;
					
					// This error code gets its own text and is not traced. Every other failure
					// shows the generic text followed by the exception message.
					if (errorCode == -1073445881)// DCLE_AUTOACK_REJECTED
					{
						this._tpsCtrlOPModeChange.ErrMsg 
							= _tpsRM.GetString("STBOPM_TXT_AUTOACK_REJECTED");
					}
					else
					{
						this._tpsCtrlOPModeChange.ErrMsg 
							= String.Format("{0}\n\n{1}", 
							_tpsRM.GetString("STBOPM_TXT_AUTOACK_FAILED"),
							gze.Message);
						
						// Since we have a user friendly error message, the error does not need to 
						// be reported to the DOK.
						ExceptionHelp.TraceHandledSystemExceptions(this, 
							"OnOpModeChangeAutoAcknowledged", gze);
					}
					TacDialogStatus tacDialogStatus;
					((ITafTPDialogSite)this._iTafSite).OpenDialog(ref this._tacContainerContxt, 
						this._tpsCtrlOPModeChange, 
						out tacDialogStatus);				
				}
				catch (Exception ex)
				{
					// Set error conditions.
					this._tpsCtrlOPModeChange = new TpsCtrlOpModeChange(OperatingModeType.AutoTest, this._iTafSite, null, ExecutionCycle.NotAvailable);
					
					this._tpsCtrlOPModeChange.ErrMsg 
						= String.Format("{0}\n\n{1}", 
						_tpsRM.GetString("STBOPM_TXT_AUTOACK_FAILED"),
						ex.Message);
					
					// Since we have a user friendly error message, the error does not need to 
					// be reported to the DOK.
					ExceptionHelp.TraceHandledSystemExceptions(
						this, "OnOpModeChangeAutoAcknowledged", ex);
					TacDialogStatus tacDialogStatus;
					((ITafTPDialogSite)this._iTafSite).OpenDialog(
						ref this._tacContainerContxt, this._tpsCtrlOPModeChange, out tacDialogStatus);
				}
			} // end of try
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.HandleException(this,
					"OnOpModeChangeAutoAcknowledged", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this,
					"OnOpModeChangeAutoAcknowledged", exp);
			}
		}  // end of OnOpModeChangeAutoAcknowledged


	   	private void OnOpModeChangeFullAcknowledged(object sender, System.EventArgs e)
		{
			try
			{
				if (null != this._tpsCtrlOPModeChange)
				{
					this._iTafSite.GetContainerContext(this._parent, out this._tacContainerContxt);
					object result;
					((ITafTPDialogSite)this._iTafSite).CloseDialog(ref this._tacContainerContxt,
                    this._tpsCtrlOPModeChange,
                    out result);
					this._tpsCtrlOPModeChange.Dispose();
					this._tpsCtrlOPModeChange = null;
				}
			
				// A failure here only goes to HandleException. Unlike the auto case, no error
				// dialog is shown.
				this._dclController.AcknowledgeManualFullSpeedChange();
			} // end of try
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.HandleException(this,
					"OnOpModeChangeFullAcknowledged", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this,
					"OnOpModeChangeFullAcknowledged", exp);
			}
		} // end of OnOpModeChangeFullAcknowledged

		
		void CheckRMMPRequest()
		{
			try
			{
				if (null != this._dclController)
				{
					OnMasterShipOtherClient(this,
						this._dclController.GetPendingRMMPRequest());
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this, "CheckRMMPRequest", e);
			}
		} // end of CheckRMMPRequest

   		private void ShowMastershipDlg(object sender, System.EventArgs e)
		{
			try
			{
				CloseMastershipDlg(sender, e);//ALWAYS HAS TO END UP IN THIS FUNCTION
				
				// The request args are kept until the dialog closes, so the Grant or Deny answer
				// can pass the requesting user's ID and privileges to the controller.
				this._privileges = (MastershipPrivilegesArgs)e;
				this._tpsCtrlMasterShip = new TpsCtrlMasterShip(_privileges.UserAlias,_privileges.Location,_privileges.Appl);

				this._tpsCtrlMasterShip.ManualModeRequest 
					+= new System.EventHandler(this.OnMastershipRequest);

				this._iTafSite.GetContainerContext(this._parent, out this._tacContainerContxt);
				TacDialogStatus tacDialogStatus;
				((ITafTPDialogSite)this._iTafSite).OpenDialog(ref this._tacContainerContxt, 
					this._tpsCtrlMasterShip, 
					out tacDialogStatus);
							
				// CloseMastershipDlg above has already raised Welcome, so listeners see Welcome
				// and then MastershipRequested.
				OnRefreshData(StatusRefreshArgs.MastershipRequested);			
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.HandleException(this, "ShowMastershipDlg", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "ShowMastershipDlg", exp);
			}
		}

		private void CloseMastershipDlg(object sender, System.EventArgs e)
		{

			try
			{
				if (null != this._tpsCtrlMasterShip)
				{
					this._iTafSite.GetContainerContext(this._parent, out this._tacContainerContxt);
					object result;
					((ITafTPDialogSite)this._iTafSite).CloseDialog(ref this._tacContainerContxt,
                    this._tpsCtrlMasterShip,
                    out result);

					// The handler is detached before disposing, so the disposed dialog cannot call
					// OnMastershipRequest.
					this._tpsCtrlMasterShip.ManualModeRequest -= new System.EventHandler(this.OnMastershipRequest);
					this._tpsCtrlMasterShip.Dispose();
					this._tpsCtrlMasterShip = null;
					// With _privileges cleared, a late answer skips the deny and grant calls.
					this._privileges = null;
				}

				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.HandleException(this, "CloseMastershipDlg", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "CloseMastershipDlg", exp);
			}

						
		}		
		
		private void OnMastershipRequest(object sender, System.EventArgs e)
		{
			try
			{
				TpsCtrlMasterShip.ManualModeRequestArgs args
					= ((TpsCtrlMasterShip.ManualModeRequestArgs)e);

				// Answers other than Deny and Grant are ignored.
				if (args.Answer == TpsCtrlMasterShip.ManualModeRequestAnswer.Deny)
				{
					// This part must be done before any popups is showed, cause other requests may be recived
					this.RequestMaster();
					
					// Deny/Grant manual mode access.
					if (null != this._privileges)
						this._dclController.DenyManualModePrivileges(this._privileges.UserID);
					
					// CloseMastershipDlg already raises Welcome, so listeners receive Welcome
					// twice on a deny.
					this.CloseMastershipDlg(sender, e);

					OnRefreshData(StatusRefreshArgs.Welcome);

				}
				else if (args.Answer == TpsCtrlMasterShip.ManualModeRequestAnswer.Grant)
				{
					// Both resources are released before manual mode privileges are granted to the
					// requesting user.
					ReleaseMaster(_dclController, true);
					
					if (null != this._privileges)
						_dclController.GrantManualModePrivileges(this._privileges.UserID, 
							this._privileges.Privileges);

					// Do not close the dialog until RRAPI has loaded.
					OnRefreshData(StatusRefreshArgs.MastershipGranted);
				}
			} // end of try
			catch (DRAVEVIO.Robotics.GeneralException gze)
			{
				ExceptionHelp.HandleException(this, "OnMastershipRequest", gze);
			}
			catch (Exception exp)
			{
				ExceptionHelp.HandleException(this, "OnMastershipRequest", exp);
			}
		}

		#endregion private methods


	} // end of class InfoBarBase
} // end of namespace
