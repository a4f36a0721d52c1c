/*
 * Builds the main start-panel view: a centred banner image and a row of four image buttons with
 * captions (open project, production, IO, tune), each of which opens a child dialog for the shared
 * PmProject. Button enable states and images follow the project's CurrentState:
 * ValidateEnableStates recomputes them after layout, after each child dialog closes, and after
 * each project state change. Project events arrive through subscriptions made in Activate and
 * removed in Deactivate, and are marshalled to the UI thread with Invoke before touching controls.
 * Startup failures and failed state requests show a message box whose acknowledgement covers the
 * view with an error panel.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
  /// <summary>
  /// Registers the view as a start panel entry, giving its assembly, full type name and 32x32
  /// image; the second attribute supplies the 16x16 icon for the start panel container.
  /// </summary>
  [TacStartPanelInfo("PickMaster","TpsViewPmViewMain.dll","DRAVEVIO.Robotics.Processes.PickMaster.TpsViewPmViewMain",
    ItemTag = TacStartPanelItemTag.Both, ImagePath = "PickMaster5 32x32.bmp")]
  [Tac(TacContainerType.StartPanel,   "PickMaster","PickMaster5 16x16.bmp")]
  public class TpsViewPmViewMain : GTPUMasterDialog, ITacActivation, ITacSetup
  {

		// Global variables
		private TpsResourceManager _ResMan;
		/// <summary>
		/// Child dialogs, at most one live instance of each; a click disposes any earlier instance
		/// before creating a new one, and all of them share _pmProject and _ResMan.
		/// </summary>
		private	PmViewOpenProject _pmViewOpenProject;
		private	PmViewRunProject _pmViewRunProject;
		private	PmViewProduction _pmViewProduction;
		private	PmViewIO _pmViewIO;
		private	PmViewTune _pmViewTune;
		private	PmProject _pmProject;

		/// <summary>
		/// Desktop buttons and their captions; CreateDesktopLayout keeps them in _picBoxArray and
		/// _lblArray at matching indexes, in the order open project, production, IO, tune.
		/// </summary>
		private	Button _picOpenProject, _picProduction, _picIO, _picTune;
    private PictureBox _picRobotWarePickMaster;
		private	Label _lblOpenProject, _lblProduction, _lblIO, _lblTune;
		private	ArrayList _picBoxArray = new ArrayList();
		private	ArrayList _lblArray = new ArrayList();
		/// <summary>
		/// Fixed top edge, in pixels, of every desktop button; the captions sit 75 pixels lower.
		/// </summary>
		private	int _ySpacing = 145;
		/// <summary>
		/// Horizontal gap between buttons, computed in CreateDesktopLayout from the dialog width.
		/// </summary>
		private	int _xSpacing;
		/// <summary>
		/// Nominal button width used only to work out the spare width; the actual placement steps
		/// by each button's real image width.
		/// </summary>
		private int _iconWidth = 72;
		/// <summary>
		/// White overlay added by StartUpFailure to hide the desktop after an error has been
		/// acknowledged.
		/// </summary>
		private Panel _errorPanel;
		/// <summary>
		/// True while a child dialog's Closing event is hooked to OnPmDialogClosing; Dispose checks
		/// it before unhooking the child dialogs.
		/// </summary>
		private bool _bisSubscribingDialogClosing;

		public TpsViewPmViewMain()
		{
		  // Resources, title and project are set up in this order because the layout and the
		  // enable-state logic both need _ResMan and _pmProject; if any step throws, later fields
		  // stay null.
		  try
		  {
				// Set up resource file
				_ResMan = new TpsResourceManager("DRAVEVIO.Robotics.Processes.PickMaster.strings", Taf.Base.TafAssembly.Load("PmFlexPendantTexts.dll"));

				// Set dialoge title
				Text = _ResMan.GetString("OPTPM_COMMON_PM");

				// Create a instance of PmProject
                _pmProject = new PmProject(_ResMan);

				CreateDesktopLayout();
			}
			catch (XmlException xe)
			{
				// The message box title falls back to an empty string when the failure happened
				// before the resource manager existed; acknowledging the box runs StartUpFailure.
				GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure), string.Format("{0}", xe.Message),
					_ResMan != null ? _ResMan.GetString("OPTPM_COMMON_APPERROR") : string.Empty, MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			// Unexpeceted exception during load of PickMaster
			catch (Exception e)
			{
				GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure), string.Format("{0}", e.Message),
					_ResMan != null ? _ResMan.GetString("OPTPM_COMMON_APPERROR") : string.Empty, MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
    }

		/// <summary>
		/// Create the PickMaster desktop layout.
		/// </summary>
        private void CreateDesktopLayout()
        {

			// Create the PickMaster desktop layout.
			_picRobotWarePickMaster = new PictureBox();
			// Centres the banner horizontally at y = 40, for example a 640 wide panel and a 400
			// wide image give x = 320 - 200 = 120.
			_picRobotWarePickMaster.Size = _ResMan.GetImage("RobotWarePickMaster.jpg").Size;
			_picRobotWarePickMaster.Location = new System.Drawing.Point((MainPanel.Width / 2) - (_ResMan.GetImage("RobotWarePickMaster.jpg").Width / 2),40);
			_picRobotWarePickMaster.Image = _ResMan.GetImage("RobotWarePickMaster.jpg");
			_picOpenProject = new Button();
			_picProduction = new Button();
			_picIO = new Button();
			_picTune = new Button();
			_lblOpenProject = new Label();
			_lblProduction = new Label();
			_lblIO = new Label();
			_lblTune = new Label();
			MainPanel.Controls.Add(_picOpenProject);
			MainPanel.Controls.Add(_picProduction);
			MainPanel.Controls.Add(_picIO);
			MainPanel.Controls.Add(_picTune);
			MainPanel.Controls.Add(_picRobotWarePickMaster);
			MainPanel.Controls.Add(_lblOpenProject);
			MainPanel.Controls.Add(_lblProduction);
			MainPanel.Controls.Add(_lblIO);
			MainPanel.Controls.Add(_lblTune);
			// The insertion order below fixes the left-to-right order on screen, and both lists
			// must stay the same length because the layout loop indexes them together.
			_picBoxArray = new ArrayList();
			_lblArray = new ArrayList();
			_picBoxArray.Add(_picOpenProject);
			_picBoxArray.Add(_picProduction);
			_picBoxArray.Add(_picIO);
			_picBoxArray.Add(_picTune);
			_lblArray.Add(_lblOpenProject);
			_lblArray.Add(_lblProduction);
			_lblArray.Add(_lblIO);
			_lblArray.Add(_lblTune);

			// Create IO button.
			_picIO.BackgroundImage = _ResMan.GetImage("IO_dn72.gif");
			// Each button takes the size of its bitmap; the background set here is only initial,
			// since ValidateEnableStates at the end of layout swaps in the up or down image for
			// the current state without resizing.
			_picIO.Size = _ResMan.GetImage("IO_dn72.gif").Size;
			_picIO.Click += new EventHandler(PmDesktopClicked);
			_lblIO.BackColor = System.Drawing.Color.Transparent;
			_lblIO.Font = TpsFont.Font13b;
			_lblIO.ForeColor = System.Drawing.Color.Black;
			_lblIO.Size = new System.Drawing.Size(_ResMan.GetImage("IO_dn72.gif").Size.Width + 70, 50);
			_lblIO.Text = _ResMan.GetString("OPTPM_MAIN_IOTEXT");
			_lblIO.TextAlign = ContentAlignment.TopCenter;

			// Create Production button.
			_picProduction.BackgroundImage = _ResMan.GetImage("pla-main-production-dn.gif");
			_picProduction.Size = _ResMan.GetImage("pla-main-production-up.gif").Size;
			_picProduction.Click += new EventHandler(PmDesktopClicked);
			_lblProduction.BackColor = System.Drawing.Color.Transparent;
			_lblProduction.Font = TpsFont.Font13b;
			_lblProduction.ForeColor = System.Drawing.Color.Black;
			_lblProduction.Size = new System.Drawing.Size(_ResMan.GetImage("pla-main-production-dn.gif").Size.Width + 70, 50);
			_lblProduction.Text = _ResMan.GetString("OPTPM_MAIN_PRODTEXT");
			_lblProduction.TextAlign = ContentAlignment.TopCenter;

			// Create Pick Master Tuning button.
			_picTune.BackgroundImage = _ResMan.GetImage("PmTuneDown72.gif");
			_picTune.Size = _ResMan.GetImage("PmTuneDown72.gif").Size;
			_picTune.Click += new EventHandler(PmDesktopClicked);
			_lblTune.BackColor = System.Drawing.Color.Transparent;
			_lblTune.Font = TpsFont.Font13b;
			_lblTune.ForeColor = System.Drawing.Color.Black;
			_lblTune.Size = new System.Drawing.Size(_picTune.BackgroundImage.Size.Width + 70, 50);
			_lblTune.Text = _ResMan.GetString("OPTPM_TUNE_TUNE");
			_lblTune.TextAlign = ContentAlignment.TopCenter;

			// Create Open Project button.
			_picOpenProject.BackgroundImage = _ResMan.GetImage("pla-main-load-up.gif");
			_picOpenProject.Size = _ResMan.GetImage("pla-main-load-dn.gif").Size;
			_picOpenProject.Click += new EventHandler(PmDesktopClicked);
			_lblOpenProject.BackColor = System.Drawing.Color.Transparent;
			_lblOpenProject.Font = TpsFont.Font13b;
			_lblOpenProject.ForeColor = System.Drawing.Color.Black;
			_lblOpenProject.Size = new System.Drawing.Size(_ResMan.GetImage("pla-main-load-dn.gif").Size.Width + 70, 50);
			_lblOpenProject.Text = _ResMan.GetString("OPTPM_MAIN_OPENPROJTEXT");
			_lblOpenProject.TextAlign = ContentAlignment.TopCenter;

			// Calculate the position of PmDesktopButtons
			int extraSpace = this.Width - _iconWidth * _picBoxArray.Count;
			// Spreads the spare width into five equal gaps around four buttons using integer
			// division: if the dialog is 640 wide, extraSpace = 640 - 288 = 352 and _xSpacing =
			// 352 / 5 = 70.
			_xSpacing = extraSpace / (_picBoxArray.Count + 1);
			for (int i = 0; i <= _picBoxArray.Count - 1; i++)
			{
				Button pb;
				Label lb;
				pb = (Button) _picBoxArray[i];
				lb = (Label) _lblArray[i];
				// With 72 pixel images and a spacing of 70, buttons land at x = 70, 212, 354 and
				// 496, all at y = 145.
				pb.Location = new System.Drawing.Point(_xSpacing + ( i ) * (_xSpacing + pb.Size.Width), _ySpacing);
				// Captions are the image width plus 70 pixels wide and shifted 36 to the left, so
				// a 142 wide caption under a 72 wide button is roughly centred, 75 pixels below
				// the button top.
				lb.Location = new System.Drawing.Point(pb.Location.X - 36, pb.Location.Y + 75);
			}
			// Must run after the controls and images exist, because it reads
			// _pmProject.CurrentState and replaces the button backgrounds.
			ValidateEnableStates();
		}

		/// <summary>
		/// Enables and disables all PickMaster buttons.
		/// </summary>
		private	void ValidateEnableStates()
		{
			
		  // Opening a project is allowed only when no project is loaded or the loaded one is idle;
		  // each button's Enabled copies its caption's Enabled, and the up image marks enabled,
		  // the down image disabled.
		  if (_pmProject.CurrentState == StateID.PmNotLoaded || _pmProject.CurrentState == StateID.PmIdle)
		  {
				_lblOpenProject.Enabled = true;
				_picOpenProject.Enabled = _lblOpenProject.Enabled;
				if (_lblOpenProject.Enabled == true)
				{
					this._picOpenProject.BackgroundImage = _ResMan.GetImage("pla-main-load-up.gif");
				} else
				{
					this._picOpenProject.BackgroundImage = _ResMan.GetImage("pla-main-load-dn.gif");
				}
        }
        else
        {
			_lblOpenProject.Enabled = false;
			_picOpenProject.Enabled = _lblOpenProject.Enabled;
			if (_lblOpenProject.Enabled == true)
			{
				this._picOpenProject.BackgroundImage = _ResMan.GetImage("pla-main-load-up.gif");
			} else
			{
				this._picOpenProject.BackgroundImage = _ResMan.GetImage("pla-main-load-dn.gif");
			}
        }

		// Production and IO need a loaded project and are enabled in every other state, including
		// running states in which open project is disabled.
		if (_pmProject.CurrentState == StateID.PmNotLoaded)
		{
			_lblProduction.Enabled = false;
			_picProduction.Enabled = _lblProduction.Enabled;
		} else
		{
			_lblProduction.Enabled = true;
			_picProduction.Enabled = _lblProduction.Enabled;
		}

			if (_lblProduction.Enabled == true)
			{
				this._picProduction.BackgroundImage = _ResMan.GetImage("pla-main-production-up.gif");
			} else
			{
				this._picProduction.BackgroundImage = _ResMan.GetImage("pla-main-production-dn.gif");
			}

		if (_pmProject.CurrentState == StateID.PmNotLoaded)
		{
			_lblIO.Enabled = false;
			_picIO.Enabled = _lblIO.Enabled;
		} else
		{
			_lblIO.Enabled = true;
			_picIO.Enabled = _lblIO.Enabled;
		}

			if (_lblIO.Enabled == true)
			{
				this._picIO.BackgroundImage = _ResMan.GetImage("IO_up72.gif");
			} else
			{
				this._picIO.BackgroundImage = _ResMan.GetImage("IO_dn72.gif");
			}

			// Tuning follows the production button exactly, so it is also enabled whenever a
			// project is loaded.
			_lblTune.Enabled = _lblProduction.Enabled;
			_picTune.Enabled = _lblTune.Enabled;
			if (_lblTune.Enabled == true)
			{
				this._picTune.BackgroundImage = _ResMan.GetImage("PmTuneUp72.gif");
			} else
			{
				this._picTune.BackgroundImage = _ResMan.GetImage("PmTuneDown72.gif");
			}

			// Forces a repaint so the swapped background images show at once.
			Invalidate();
		}

		/// <summary>
		/// Shows failure information in case of pickmaster startup problems.
		/// </summary>
		private	void StartUpFailure(Object sender, MessageBoxEventArgs e)
		{		
			// Called as the acknowledgement callback of an error message box; it builds a caption
			// that is left empty when resources could not be loaded.
			Label label = new Label();
			label.Size = new System.Drawing.Size(540, 70);
			label.BackColor = System.Drawing.Color.LightSteelBlue;
			label.Location = new System.Drawing.Point(50,100);
			label.Font = TpsFont.Font16b;
			label.TextAlign = ContentAlignment.TopCenter;
			if (_ResMan != null)
			{
				label.Text = string.Format("{0}\n{1}", _ResMan.GetString("OPTPM_COMMON_PM"), _ResMan.GetString("OPTPM_MAIN_UNEXERROR"));
			}
			// The 640 by 390 panel at the origin covers the desktop buttons; BringToFront keeps it
			// above controls added earlier.
			_errorPanel = new Panel();
			_errorPanel.Size = new System.Drawing.Size(640,390);
			_errorPanel.Location = new System.Drawing.Point(0,0);
			_errorPanel.BackColor = System.Drawing.Color.White;
			_errorPanel.Controls.Add(label);
			MainPanel.Controls.Add(_errorPanel);
			_errorPanel.BringToFront();
		}

		/// <summary>
		/// Handles the Click event from all PickMaster buttons.
		/// </summary>
        private void PmDesktopClicked(Object sender, EventArgs e)
		{		
			// Each branch disposes any earlier instance of the same dialog, creates a new one
			// bound to the shared project, hooks its Closing event and shows it with this view as
			// owner.
			if (sender == this._picIO)
			{
				if (_pmViewIO != null) 
				{
					_pmViewIO.Dispose();
					_pmViewIO = null;
				}
				_pmViewIO = new PmViewIO(_pmProject, _ResMan);
				((GTPUMasterDialog)_pmViewIO).Closing += new CancelEventHandler(this.OnPmDialogClosing);
				_bisSubscribingDialogClosing = true;
				_pmViewIO.ShowMe(this);
			}
			else if (sender == this._picTune)
			{
				if (_pmViewTune != null)
				{
					_pmViewTune.Dispose();
					_pmViewTune = null;
				}
				_pmViewTune = new PmViewTune(_pmProject, _ResMan);
				( (GTPUMasterDialog)_pmViewTune).Closing += new CancelEventHandler(this.OnPmDialogClosing);
				_pmViewTune.ShowMe(this);
			}
			else if (sender == this._picProduction)
			{
				// Production opens the production view when the project has at least one flow, and
				// the run-project view when the flow collection is empty.
				if (_pmProject.FlowCollection.Count > 0)
				{
					if (_pmViewProduction != null)
					{
						_pmViewProduction.Dispose();
						_pmViewProduction = null;
					}
					_pmViewProduction = new PmViewProduction(_pmProject, _ResMan);
					((GTPUMasterDialog)_pmViewProduction).Closing += new CancelEventHandler(this.OnPmDialogClosing);
					_bisSubscribingDialogClosing = true;
					_pmViewProduction.ShowMe(this);
				}
				else
				{
					if(_pmViewRunProject != null)
					{
						_pmViewRunProject.Dispose();
						_pmViewRunProject = null;
					}
					_pmViewRunProject = new PmViewRunProject(_pmProject, _ResMan);
					((GTPUMasterDialog)_pmViewRunProject).Closing += new CancelEventHandler(this.OnPmDialogClosing);
					_bisSubscribingDialogClosing = true;
					_pmViewRunProject.ShowMe(this);
				}
			}
			else if (sender == this._picOpenProject)
			{
				if (_pmViewOpenProject != null) 
				{
					_pmViewOpenProject.Dispose();
					_pmViewOpenProject = null;
				}
				_pmViewOpenProject = new PmViewOpenProject(_pmProject, _ResMan);
				( (GTPUMasterDialog)_pmViewOpenProject).Closing += new CancelEventHandler(this.OnPmDialogClosing);
				_bisSubscribingDialogClosing = true;
				_pmViewOpenProject.ShowMe(this);
			}
		}

		/// <summary>
		/// Handles the Closing event from all PickMaster dialogs.
		/// </summary>
		private	void OnPmDialogClosing(Object sender, CancelEventArgs e)
		{
			// Tears down the closing dialog: the handler is unhooked first so the CloseMe call
			// below does not come back into this method, then the dialog is disposed.
			if ((GTPUMasterDialog)sender != null)
			{
				GTPUMasterDialog dialog = (GTPUMasterDialog)sender;
				dialog.Closing -= new CancelEventHandler(this.OnPmDialogClosing); 
				_bisSubscribingDialogClosing = false;
				dialog.CloseMe();
				if (dialog != null)
				{
					dialog.Dispose();
					dialog = null;
				}
			}

			// After any child dialog closes the title is refreshed, because the dialog may have
			// changed the project's running state.
			UpdateTitle();

			// When either missing-signal report is pending, its warning is shown and the enable
			// states are recomputed only after OK in that box; if both are pending, two warnings
			// appear.
			if( _pmProject.ReportMissingWorkAreaSignal || _pmProject.ReportMissingEventSignal )
			{
				if( _pmProject.ReportMissingWorkAreaSignal )
				{
					// Show warning dialog.
					ShowMissingWorkAreaSignalMessage();
				}
				if(_pmProject.ReportMissingEventSignal)
				{
					// Show warning dialog.
					ShowMissingEventSignalMessage();
				}
			}
			else
			{
				// With no warnings pending, enable states are recomputed at once.
				ValidateEnableStates();
			}
		}

		/// <summary>
		/// Updates PickMaster title including workarea status
		/// </summary>
		private	void UpdateTitle()
		{
			//Set the title bar caption to reflect the project running state.
			Text = _pmProject.CaptionText(String.Empty);
		}

		/// <summary>
		/// The ITacActivation.Deactivate implementation.
		/// </summary>
        void ITacActivation.Deactivate()
        {
			// Without a project (its start failed) there is nothing to subscribe to.
			if (_pmProject == null)
				return;
			// Removes the same handlers that Activate adds, so state changes stop updating this
			// view while it is inactive.
			_pmProject.StateChanged -= new StateUpdateEventHandler(this.PmProject_ProjectStateChanged);
			_pmProject.ProjectStateRequestFailed -= new Robotics.Processes.PickMaster.ProjectRequestFailedEventHandler(PmProject_ProjectStateRequestFailed);
		}

		/// <summary>
		/// The ITacActivation.Activate implementation.
		/// </summary>
		void ITacActivation.Activate()
		{
			// Without a project (its start failed) there is nothing to subscribe to.
			if (_pmProject == null)
				return;
			// Project events may be raised off the UI thread, so both handlers forward to a _UI
			// method through Invoke.
			_pmProject.StateChanged += new StateUpdateEventHandler(this.PmProject_ProjectStateChanged);
			_pmProject.ProjectStateRequestFailed += new Robotics.Processes.PickMaster.ProjectRequestFailedEventHandler(PmProject_ProjectStateRequestFailed);
		}

		/// <summary>
		/// Handles the ProjectRequestFailed UI event.
		/// </summary>
		private	void PmProject_ProjectStateRequestFailed_UI(object sender, EventArgs e)
		{
			// Refreshes the title, then reports the failed state request; acknowledging the box
			// runs StartUpFailure, which covers the desktop with the error panel.
			UpdateTitle();

			GTPUMessageBox.Show(this, new MessageBoxEventHandler(StartUpFailure), string.Format("{0}", _ResMan.GetString("OPTPM_MAIN_UPROJSTA")),
				_ResMan.GetString("OPTPM_COMMON_APPERROR"), MessageBoxIcon.Error, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Handles the PmProject_ProjectStateRequestFailed event.
		/// </summary>
		private	void PmProject_ProjectStateRequestFailed()
		{
			try
			{
				// Switch to the UI thread.
				base.Invoke(new EventHandler(PmProject_ProjectStateRequestFailed_UI), new object[2] {this, EventArgs.Empty });
			}
			catch (Exception e)
			{
				// Invoke failures are shown with the method name and the full exception text, with
				// no acknowledgement callback.
				GTPUMessageBox.Show(this, null, string.Format("PmProject_ProjectStateRequestFailed(): {0}", e), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Handles the ProjectStateChanged UI event.
		/// </summary>
		private	void PmProject_ProjectStateChanged_UI(object sender, EventArgs e)
		{
			// A state change can alter both the caption text and which buttons are usable, so both
			// are refreshed.
			UpdateTitle();

			ValidateEnableStates();
		}

		/// <summary>
		/// Shows the report missing work area signal message.
		/// </summary>
		private	void ShowMissingWorkAreaSignalMessage()
		{
			// Clearing the report flag right after showing the warning keeps the same warning from
			// appearing again on the next dialog close.
			GTPUMessageBox.Show(this, new MessageBoxEventHandler(ValidateEnableStatesAfterMessageAck), _ResMan.GetString("OPTPM_PROJ_LOAD_IO_WARNING_WA"),
				_ResMan.GetString("OPTPM_COMMON_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK); 
			_pmProject.ReportMissingWorkAreaSignal = false;
		}

		/// <summary>
		/// Shows the report missing event signal message.
		/// </summary>
		private	void ShowMissingEventSignalMessage()
		{
			GTPUMessageBox.Show(this, new MessageBoxEventHandler(ValidateEnableStatesAfterMessageAck), _ResMan.GetString("OPTPM_PROJ_LOAD_IO_WARNING_EVENT"),
				_ResMan.GetString("OPTPM_COMMON_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
			_pmProject.ReportMissingEventSignal = false;
		}

		/// <summary>
		/// Validates enable states.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs"/> instance containing the event data.</param>
		private	void ValidateEnableStatesAfterMessageAck(Object sender, MessageBoxEventArgs e)
		{
			// The buttons are revalidated only when the warning was acknowledged with OK.
			if( e.DialogResult == DialogResult.OK )
			{
				ValidateEnableStates();
			}
		}

		/// <summary>
		/// Handles the ProjectStateChanged event.
		/// </summary>
		private	void PmProject_ProjectStateChanged(StateUpdateArgs e)
		{
			// The StateUpdateArgs are passed through as the event argument, but the _UI handler
			// does not read them.
			try
			{
				// Swith to the UI thread.
				base.Invoke(new EventHandler(PmProject_ProjectStateChanged_UI), new object[2] { this, e });
			}
				catch (Exception exc)
			{
				GTPUMessageBox.Show(this, null, string.Format("PmProject_ProjectStateChanged(): {0}", exc), MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Uninstalls this instance.
		/// </summary>
		void ITacSetup.Uninstall()
		{
			// Stops the project's downlink before its uplink, and does nothing when the project
			// was never created.
			if (_pmProject != null)
			{
				_pmProject.StopDownlink();
				_pmProject.StopUplink();
			}
		}

		/// <summary>
		/// Installs the specified init data.
		/// </summary>
		/// <param name="tafSite">The taf site.</param>
		/// <param name="initData">The init data.</param>
		/// <returns>bool</returns>
		bool ITacSetup.Install(object tafSite, object initData)
		{
			// Installation needs no work here and always reports success.
			return true;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check keeps a second call from disposing the controls and project
			// again.
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					if (_pmViewOpenProject != null)
					{
						// Child dialogs are unhooked from OnPmDialogClosing only while the flag
						// says a subscription is active, and each reference is cleared after
						// disposal.
						if(_bisSubscribingDialogClosing)
						{
							_pmViewOpenProject.Closing -= new CancelEventHandler(this.OnPmDialogClosing); 
						}
						_pmViewOpenProject.Dispose();
						_pmViewOpenProject = null;
					}
					if (_pmViewRunProject != null)
					{
						if(_bisSubscribingDialogClosing)
						{
							_pmViewRunProject.Closing -= new CancelEventHandler(this.OnPmDialogClosing); 
						}
						_pmViewRunProject.Dispose();
						_pmViewRunProject = null;
					}
					if (_pmViewProduction != null)
					{
						if(_bisSubscribingDialogClosing)
						{
							_pmViewProduction.Closing -= new CancelEventHandler(this.OnPmDialogClosing); 
						}
						_pmViewProduction.Dispose();
						_pmViewProduction = null;
					}
					if (_pmViewIO != null)
					{
						if(_bisSubscribingDialogClosing)
						{
							_pmViewIO.Closing -= new CancelEventHandler(this.OnPmDialogClosing); 
						}
						_pmViewIO.Dispose();
						_pmViewIO = null;
					}
					// The project is disposed after the child dialogs that were created with it.
					if (_pmProject != null)
					{
						_pmProject.Dispose();
						_pmProject = null;
					}

					if (_picIO != null)
					{
						_picIO.Dispose();
						_picIO = null;
					}
					if (_picProduction != null)
					{
						_picProduction.Dispose();
						_picProduction = null;
					}
					if (_picOpenProject != null)
					{
						_picOpenProject.Dispose();
						_picOpenProject = null;
					}
					if (_lblProduction != null)
					{
						_lblProduction.Dispose();
						_lblProduction = null;
					}
					if (_lblIO != null)
					{
						_lblIO.Dispose();
						_lblIO = null;
					}
					if (_lblOpenProject != null)
					{
						_lblOpenProject.Dispose();
						_lblOpenProject = null;
					}
					if (_picTune != null)
					{
						_picTune.Dispose();
						_picTune = null;
					}
					if (_lblTune != null)
					{
						_lblTune.Dispose();
						_lblTune = null;
					}
				}
				// The base dialog is disposed last, after this view's own controls and project.
				base.Dispose(disposing);
			}
		}

  }
}
