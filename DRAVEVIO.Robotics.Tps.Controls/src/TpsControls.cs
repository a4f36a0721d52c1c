/*
 * Two controls for a teach pendant UI. TpsCtrlOpModeChange is a dialog that warns about an
 * operating mode change. Its constructor builds the controls, then ShowOperationalModeChange
 * writes the mode text and one line per auto condition, and ChangeMessage adds the acknowledge,
 * cancel or logoff lines after asking the controller who is logged on. With auto conditions
 * present, OK stays disabled until the acknowledge-conditions button is pressed. OK raises
 * OpModeChangeAcknowledged and may log back on as the default user. TpsCtrlProgressWnd is a
 * bordered panel centred over a TpsCtrlEventLog, and its timer starts that log's save routine
 * once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using System.Text;


using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Base;
using static DRAVEVIO.Robotics.Dcl.Controller;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.FileSystem; 
using DRAVEVIO.Robotics.Dcl.SystemInfo;
using DRAVEVIO.Robotics.Dcl.EventLog;
using DRAVEVIO.Robotics.Dcl.Tpx;

using DRAVEVIO.Robotics.Taf.Base;


using DRAVEVIO.Robotics.Tps.SystemSettings; 
using DRAVEVIO.Robotics.Tps.Resources; 
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;



namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Dialog hosted as a GTPUMasterDialog; its ITacDialog OpenDialog and CloseDialog
	/// implementations do nothing beyond returning a null result.
	/// </summary>
	internal class TpsCtrlOpModeChange:GTPUMasterDialog, Taf.Base.ITacDialog
	{
		#region variables

		WinCore.TPAppFwk.Base.ITafSite _itafSite;

		private TpsResourceManager _tpsRM;

		/// <summary>
		/// Backing delegate for OpModeChangeAcknowledged; it is null while no handler is attached,
		/// and OnOpModeChangeAcknowledged checks for that before invoking it.
		/// </summary>
		private EventHandler _fOpModeChangeAcknowledged;
		public event EventHandler OpModeChangeAcknowledged
		{
			add{_fOpModeChangeAcknowledged = (EventHandler)Delegate.Combine(_fOpModeChangeAcknowledged, value);}
			remove{_fOpModeChangeAcknowledged = (EventHandler)Delegate.Remove(_fOpModeChangeAcknowledged, value);}
		}

		private OperatingModeType _mode;

		private System.Windows.Forms.PictureBox _messageIcon;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _textBoxInformation;

		private System.Windows.Forms.Button _btn_OK;
		/// <summary>
		/// Set by ChangeMessage when the logged-on user is not "Default User" and holds the auto
		/// logoff grant; read by the OK click to decide whether to log back on.
		/// </summary>
		private bool logOutAfterAcknowledge = false;

		private System.Windows.Forms.Button _btn_ack_conditions;
		#endregion variables

		/// <summary>
		/// Write-only; replaces the whole message with the error followed by the cancel hint and
		/// hides OK, so the OK button can no longer raise the acknowledge event.
		/// </summary>
		public string ErrMsg
		{
			set
			{
				StringBuilder sb = new StringBuilder();
				sb.Append (value);
				sb.Append ("\n\n");
				sb.Append (_tpsRM.GetString ("STBOPM_TXT_OPCANCEL"));
				_textBoxInformation.Text = sb.ToString ();
				_btn_OK.Visible=false;
			}
		}

		/// <summary>
		/// Disables OK and moves it right so both buttons fit on one row: the acknowledge button
		/// spans x 100 to 250 and OK then spans 280 to 400.
		/// </summary>
		public void RequireAutoConditionAcknowledge()
		{
			_btn_OK.Enabled=false;
			_btn_ack_conditions.Visible=true;
			_btn_OK.Location=new Point(280, 248);
		}

		/// <summary>
		/// Holds the mode recorded by the last ShowOperationalModeChange call.
		/// </summary>
		public OperatingModeType OperationalModeTransitionToMode
		{
			get{ return _mode; }
		}


//***********************************************************************
		protected virtual void OnOpModeChangeAcknowledged(EventArgs e)
		{
			// Exceptions thrown by subscribers are handled here, so they don't escape into the OK
			// click handler.
			try
			{
				if(_fOpModeChangeAcknowledged!=null)
				{
					_fOpModeChangeAcknowledged(this, e);
				}
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeAcknowledged", eError);
			}
		}
		//******************************************************************
		public TpsCtrlOpModeChange(OperatingModeType mode, WinCore.TPAppFwk.Base.ITafSite itafSite, AutoCondition[] autoconditions, ExecutionCycle execuctionCycle)
		{
			try
			{
				_itafSite = itafSite;

				// Must run first because every later step writes to the controls it creates.
				InitializeComponent();

				// Created before ShowOperationalModeChange, which reads every message string
				// through it.
				_tpsRM = new TpsResourceManager();

				_messageIcon.Image = _tpsRM.GetImage ("tpu-waringSign32.gif");

				// May call RequireAutoConditionAcknowledge, which disables and moves OK; the
				// button texts below replace the resource keys that InitializeComponent set as
				// placeholder text.
				ShowOperationalModeChange (mode, autoconditions, execuctionCycle);

				this._btn_OK.Text = this._tpsRM.GetString("COMMON_TXT_OK");
				_btn_ack_conditions.Text=_tpsRM.GetString ("STBOPM_TXT_ACK_CONDITION");

				_textBoxInformation.Font=TpsFont.Font14;
				_btn_OK.Font=_textBoxInformation.Font;
				_btn_ack_conditions.Font=_textBoxInformation.Font;

				// A null array and an empty array both get the plain warning title.
				if(autoconditions!=null && autoconditions.Length>0)
				{
					Text = _tpsRM.GetString ("STBOPM_TXT_GTPUWARNING_AUTOCONDITION");
				}
				else
				{
					Text = _tpsRM.GetString ("STBOPM_TXT_GTPUWARNING");
				}
			}
			catch(GeneralException genex)
			{
				// A GeneralException goes to ReThrowException, while any other exception goes to
				// GenerateException.
				ExceptionHelp.ReThrowException(this, "TpsCtrlOpModeChange", genex);
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlOpModeChange", eError);
			}
		}
		//******************************************************************
		protected override void Dispose( bool disposing )
		{
			try
			{
				// Guards against a second dispose reaching the base class.
				if(!IsDisposed)
				{
					base.Dispose(disposing);
				}
			}
			catch (Exception eError)
			{
				ExceptionHelp.GenerateException(this, "Dispose", eError);
			}
		}

		//******************************************************************

		private void ChangeMessage (String title, bool noRestriction)
		{
			try
			{
				// Layout: title, then a blank line and the acknowledge text only when there are no
				// auto conditions, then a newline and either the logoff note or the cancel hint.
				StringBuilder sb = new StringBuilder();
				sb.Append (title);
				if(noRestriction)
				{
					sb.Append("\n\n");
					sb.Append(_tpsRM.GetString("STBOPM_TXT_ACK"));
				}
				sb.Append ("\n");
				// A new controller is opened for each call and released by the using block.
				using (Controller controller = new DRAVEVIO.Robotics.Dcl.Controller())
				{
					string user;
					controller.GetCurrentUser(out user);
					// The default user never gets the logoff note, only the cancel hint.
					if(!user.Equals("Default User"))
					{
						DRAVEVIO.Robotics.Dcl.Controller.Grant isGranted;			
						// Only a true result enables logoff after acknowledge; a false result
						// falls back to the cancel hint.
						if(controller.GetUserGrant("FP_UAS_AUTO_LOGOFF", out isGranted) == true)
						{
							sb.Append ("\n");
							sb.Append(_tpsRM.GetString("STBOPM_TXT_UAS_LOGOFF"));
							logOutAfterAcknowledge = true;
						}
						else
						{
							sb.Append (_tpsRM.GetString ("STBOPM_TXT_OPCANCEL"));
						}
					}
					else
					{
						sb.Append (_tpsRM.GetString ("STBOPM_TXT_OPCANCEL"));
					}
				}
				_textBoxInformation.Text=sb.ToString ();
			}
			catch(Exception eError)
			{
				ExceptionHelp.GenerateException(this, "ChangeMessage", eError);
			}
		}

		#region Windows Form Designer generated code
		//*************************************************************
		private void InitializeComponent()
		{
			this._messageIcon=new System.Windows.Forms.PictureBox ();
			this._textBoxInformation=new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox ();
			this._btn_OK=new System.Windows.Forms.Button();
			_btn_ack_conditions=new System.Windows.Forms.Button();
			_btn_ack_conditions.Visible=false;

			this._messageIcon.Location=new Point (10, 10);
			_messageIcon.Size=new Size (50, 50);
			this._textBoxInformation.Location=new Point(88, 10);
			_textBoxInformation.Multiline=true;
			_textBoxInformation.ScrollBars = ScrollBars.Horizontal;
			_textBoxInformation.Size=new Size(376, 210);
			_textBoxInformation.TextAlign=HorizontalAlignment.Left;
			_textBoxInformation.WordWrap=true;

			this._btn_OK.Location=new Point(176, 248);
			_btn_OK.Size=new Size(120, 45);
			_btn_OK.Text="COMMON_TXT_OK";
			_btn_OK.Click+=new EventHandler(_btn_OK_Click);

			_btn_ack_conditions.Location=new Point(100, 248);
			_btn_ack_conditions.Size=new Size(150, 45);
			_btn_ack_conditions.Text="STBOPM_TXT_ACK_CONDITION";
			_btn_ack_conditions.Click+=new EventHandler(_btn_ACK_COND_Click);


			MainPanel.Controls.Add( _messageIcon );
			MainPanel.Controls.Add(this._textBoxInformation);
			MainPanel.Controls.Add(_btn_OK);
			MainPanel.Controls.Add(_btn_ack_conditions);

			FormAppearance = true;
			Size = new Size(472, 377);
		}

		//*************************************************************
		#endregion

		//**************************************************

		public void ShowOperationalModeChange(OperatingModeType mode, AutoCondition[] autoconditions, ExecutionCycle execuctionCycle)
		{
			try
			{
				// Stored before the message is built, so the property reflects the requested mode
				// even if building the text throws.
				_mode=mode;
				// Cleared when auto conditions exist, so ChangeMessage leaves out the plain
				// acknowledge text, which the conditions acknowledge text replaces.
				bool noRestriction=true;

				StringBuilder sb = new StringBuilder();

				// Only ManualAutomatic and ManualFullSpeed have their own text; any other mode
				// gets the general text.
				switch (mode)
				{
					case OperatingModeType.ManualAutomatic :
						sb.Append (_tpsRM.GetString("STBOPM_TXT_MANAUTO"));
						break;
					case OperatingModeType.ManualFullSpeed :
						sb.Append (_tpsRM.GetString("STBOPM_TXT_MANFULL"));
						break;
					default :
						sb.Append (_tpsRM.GetString("STBOPM_TXT_GENERAL"));
						break;
				}
				if(autoconditions!=null && autoconditions.Length>0)
				{
					sb.Append("\n");
					noRestriction=false;
					// Each condition starts on a new line; an unsupported type is only traced and
					// leaves an empty line.
					for(int i=0; i<autoconditions.Length; i++)
					{
						sb.Append ("\n");
						switch(autoconditions[i].Type)
						{
							case AutoConditionType.DisabledTasks:
								if(autoconditions[i].Config==AutoConditionConfiguration.Enable)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_DISABLEDTASKS_ENABLED"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_DISABLEDTASKS_KEPT"));
								}
								break;
							case AutoConditionType.BlockedSignals:
								if(autoconditions[i].Config==AutoConditionConfiguration.SimulationIO)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_BLOCKEDSIGNALS_REMOVED_SIMULATION"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_BLOCKEDSIGNALS_KEPT"));
								}
								break;
							case AutoConditionType.IllegalEntryPointMsg:
								if(autoconditions[i].Config==AutoConditionConfiguration.MovePP)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_ILLEGALENTRYPOINTMSG_MOVE_PP"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_ILLEGALENTRYPOINTMSG_KEPT"));
								}
								break;
							case AutoConditionType.SpeedOverride:
								if(autoconditions[i].Config==AutoConditionConfiguration.Remove)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_SPEED_OVERRIDE"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_SPEED_KEPT"));
								}
								break;
							// Ignores the condition's Config and chooses the text from the
							// execution cycle, with a generic run mode text for any cycle other
							// than Once or Forever.
							case AutoConditionType.UntilStop:
								if(execuctionCycle==ExecutionCycle.Once)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE_ONCE"));
								}
								else if(execuctionCycle==ExecutionCycle.Forever)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE_FOREVER"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE"));
								}
								break;
							case AutoConditionType.StopAtBreakPoints:
								if(autoconditions[i].Config==AutoConditionConfiguration.Started)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_STEXEC_STARTED"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_STEXEC_KEPT"));
								}
								break;
							case AutoConditionType.RapidSpyTrace:
								if(autoconditions[i].Config==AutoConditionConfiguration.On)
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_RAPIDSPY_OFF"));
								}
								else
								{
									sb.Append(_tpsRM.GetString("STBOPM_TXT_RAPIDSPY_ON"));
								}
								break;
							default:
								NetTrace.Write("TpsCtrlStatusBar::TpsCtrlOpModeChange Unsupported autocondition {0}\n", autoconditions[i].Type.ToString());
								break;
						}
					}
					// Runs after the loop, so OK stays disabled until the operator presses the
					// acknowledge-conditions button.
					RequireAutoConditionAcknowledge();
					sb.Append ("\n\n");
					sb.Append (_tpsRM.GetString ("STBOPM_TXT_OP_ACK_COND"));
				}
				// Example: ManualFullSpeed, no conditions, user "Default User" gives the MANFULL
				// text, a blank line, the ACK text, a newline, then the OPCANCEL text.
				ChangeMessage (sb.ToString(), noRestriction);
			}
			catch(GeneralException genex)
			{
				ExceptionHelp.ReThrowException(this, "ShowOperationalModeChange", genex);
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.GenerateException(this, "ShowOperationalModeChange", eError);
			}
		}

		//*****************************************************
		private void _btn_OK_Click (object sender, EventArgs e)
		{
			try
			{
				// Raise an Acknowledged event
				OnOpModeChangeAcknowledged (e);

				// Subscribers have already run at this point, and only then is the logon request
				// sent.
				if(logOutAfterAcknowledge)
				{
					Cursor.Current = Cursors.WaitCursor;
					// Sends a UAS Logon request through TafReflector with LogonInfo for "Default
					// User"; a wait cursor is shown first.
					TafReflectionMessage reflectionMessage = new TafReflectionMessage("UAS", "Logon");

					reflectionMessage.Data = new LogonInfo("Default User", "<default-user-password>");
					TafReflector.SendTafReflectorMessage(reflectionMessage);
				}				
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.HandleException(this, "_btn_OK_Click", eError);
			}
		}

		//****************************************************
		private void _btn_ACK_COND_Click (object sender, EventArgs e)
		{
			// One-way switch: after this click, OK is usable and the acknowledge-conditions button
			// stays disabled.
			try
			{
				// Enable the Ok button
				_btn_OK.Enabled=true;
				// Disable the Acknowledge conditions button
				_btn_ack_conditions.Enabled=false;
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.HandleException(this, "_btn_ACK_COND_Click", eError);
			}
		}
		//*************************************************
		void ITacDialog.OpenDialog ()
		{
		}

		void ITacDialog.CloseDialog (out object dialogResultObject)
		{
			// No result object is returned to the caller.
			dialogResultObject = null;
		}

	}

	//*********************************************
	//*********************************************

	public class TpsCtrlProgressWnd : TpsControl
	{

		#region Variabeldeklaration

		private System.Windows.Forms.Label _lbAction;
		private System.Windows.Forms.Label _lbWait;
		private TpsResourceManager _tpsRM;
		private TpsCtrlTitlePanel _pnlTitle;
		private SolidBrush _brush;
		/// <summary>
		/// Internal so other classes in the assembly can reach the bar; created in the constructor
		/// rather than in InitializeComponent.
		/// </summary>
		internal System.Windows.Forms.ProgressBar _pBar;
		private TpsCtrlEventLog _tpsEvLlog;
		internal System.Windows.Forms.Timer _timer;

		/// <summary>
		/// Built in ShowMe from the event log's _startSaveLogThread; it is called by the timer.
		/// </summary>
		private delstartSaveLog _dStartSaveLog;

		#endregion

		//***********************************
		public TpsCtrlProgressWnd()
		{
			try
			{
				_tpsRM = new TpsResourceManager ();
				_brush = new SolidBrush (System.Drawing.Color.Black);
				
				// Must exist before InitializeComponent, which positions the bar and adds it to
				// Controls.
				_pBar = new System.Windows.Forms.ProgressBar();
				_pBar.Visible = true;
				_pBar.Maximum = 150;
				_pBar.Minimum = 0;
				
				InitializeComponent();
				_lbAction.Font=TpsFont.Font14;
				_lbWait.Font=TpsFont.Font14;
			}
			catch(GeneralException genex)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlProgressWnd", genex);
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlProgressWnd", eError);
			}
		}

		//*********************************
		// ***** property for overriding TpsCtrlTitlePanel Title
		public override string Text
		{
			get
			{
				// Redirected to the title panel, so the "Progress Window" text set in
				// InitializeComponent appears in the title bar and not in the control's own Text.
				return _pnlTitle.Text;
			}
			set
			{
				_pnlTitle.Text = value;
			}
		}

		//***********************************
		// ***** property for TpsCtrlProgressWind ActionStrings
		public string ActionText
		{
			get
			{
				return _lbAction.Text;
			}
			set
			{
				_lbAction.Text = value;
			}
		}

		//***********************************
		// ***** property for TpsCtrlProgressWind WaitString
		public string WaitText
		{
			get
			{
				return _lbWait.Text;
			}
			set
			{
				_lbWait.Text = value;
			}
		}

		//**********************************
		// ***** property for TpsCtrlProgressWind Maximum
		public int Maximum
		{
			set
			{
				// Write-only; the tick handler wraps the bar back to zero once Value reaches this
				// maximum.
				_pBar.Maximum = value;
			}
		}

		//******************************
		// ***** public functions
		/// <summary>
		/// Shows and starts the Progress Window
		/// </summary>
		internal void ShowMe (TpsCtrlEventLog newParent)
		{
			try
			{
				// Must run before the timer first ticks, because the tick handler uses this field
				// and the delegate.
				_tpsEvLlog = newParent;

				_dStartSaveLog = new delstartSaveLog (newParent._startSaveLogThread);
				

				// Centres over the parent, for example a 640 by 480 parent and a 288 by 152 window
				// give a location of 176, 164.
				Location = new Point ((newParent.Width - Width)/2, (newParent.Height - Height)/2);

				_pBar.Visible = true;
				// A new timer is created on every call and ticks every 100 ms.
				_timer = new System.Windows.Forms.Timer ();
				_timer.Tick += new EventHandler (_timer_Tick);
				_timer.Interval = 100;
				_timer.Enabled = true;
				_pBar.Value = 0;

				// Being added as a child and brought to the front makes the window cover the log
				// view.
				newParent.Controls.Add (this);
				BringToFront ();
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.GenerateException(this, "ShowMe", eError);
			}
		}
	
		///<summary>	
		/// The _timer_Tick function checks every interval period whether to reset 
		/// the progressbar or begin saving the logfiles async (this is done only once). 
		/// </summary>

		//**********************************
		// ***** private functions
		private void _timer_Tick (object sender, EventArgs e)
		{
			try
			{
				if(_pBar.Value >= _pBar.Maximum)
				{
					_pBar.Value = 0; 
				}

				// A false SaveLogFile means saving hasn't started; the delegate is called directly
				// on the timer's thread and the flag is then set, so later ticks skip it.
				if(!_tpsEvLlog.SaveLogFile)
				{
					_dStartSaveLog();
					_tpsEvLlog.SaveLogFile = true;
				}
			}
			catch (Exception eError)
			{
				// An ArgumentException only resets the bar, while any other exception stops the
				// timer.
				if (eError is ArgumentException)
				{
					_pBar.Value = 0;
				}
				else _timer.Enabled = false;
			}
		}


		//***********************************
		// ***** TpsCtrl member methods
		
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!IsDisposed)
				{
					// Child controls, the brush and the timer are released only on an explicit
					// dispose, and the fields are nulled afterwards.
					if(disposing)
					{
						if(_brush != null) 
							_brush.Dispose();
						_brush = null;

						if(_pnlTitle != null) 
							_pnlTitle.Dispose();
						_pnlTitle = null;

						if(_lbAction != null) 
							_lbAction.Dispose();
						_lbAction = null;

						if(_lbWait != null) 
							_lbWait.Dispose();
						_lbWait = null;

						if(_pBar != null) 
							_pBar.Dispose();
						_pBar = null;

						if(_timer != null) 
							_timer.Dispose();
						_timer = null;
					}
					base.Dispose(disposing);
				}
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.GenerateException(this, "Dispose", eError);
			}
		}

		//***********************************
		// ***** TpsCtrl member event handlers

		///<summary>Repaints the control window (border)
		///</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Draws a one-pixel black border with four filled rectangles along the edges before
			// the base paint runs.
			try
			{
				//top line
				e.Graphics.FillRectangle(_brush, 0, 0, Width, 1);
				//right line
				e.Graphics.FillRectangle(_brush, Width-1, 0, 1, Height);
				//bottom line
				e.Graphics.FillRectangle(_brush, 0, Height-1, Width,1);
				//left line
				e.Graphics.FillRectangle(_brush, 0, 0, 1, Height);

				base.OnPaint (e);
			}
			catch(System.Exception eError)
			{
				ExceptionHelp.HandleException(this, "OnPaint", eError);
			}
		}

		//***********************************
		#region Component Designer generated code

		private void InitializeComponent()
		{
			this._lbWait = new System.Windows.Forms.Label();
			this._lbAction = new System.Windows.Forms.Label();
			this._pnlTitle = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsCtrlTitlePanel();
			// 
			// lbAction
			// 
			this._lbAction.Location = new System.Drawing.Point(8, 40);
			this._lbAction.Size = new System.Drawing.Size(272, 30);
			this._lbAction.Text = _tpsRM.GetString("VIEWELOG_TXT_PRGWINDMSG");
			this._lbAction.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lbWait
			// 
			this._lbWait.Location = new System.Drawing.Point(8, 80);
			this._lbWait.Size = new System.Drawing.Size(272, 30);
			this._lbWait.Text =_tpsRM.GetString("COMMON_TXT_PLEASEWAIT");
			this._lbWait.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pnlTitle
			// 
			this._pnlTitle.Text = "Title";
			this._pnlTitle.Bounds = new System.Drawing.Rectangle(0, 0, 639, 25);
			this._pnlTitle.FormAppearance = true; 
			//
			// pbar
			//
			this._pBar.Location = new System.Drawing.Point (8, 120);
			this._pBar.Size = new System.Drawing.Size (272,20);
			// 
			// Progress
			// 
			this.Controls.Add(this._lbWait);
			this.Controls.Add(this._lbAction);
			this.Controls.Add(this._pnlTitle);
			this.Controls.Add(this._pBar);
			this.Text = "Progress Window";
			this.Size = new System.Drawing.Size(288,152);
		}
		#endregion

		/// <summary>
		/// Parameterless void signature that _startSaveLogThread must match for ShowMe to bind it.
		/// </summary>
		private delegate void delstartSaveLog();

	}//end of public class TpsCtrlProgressWnd
}//end of namespace DRAVEVIO.Robotics.Tps.Controls
