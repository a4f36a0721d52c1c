/*
 * Shows the active mechanical unit as an icon on a quick-bar button, opens a selection form for
 * it, and blinks a frame around the button while the unit is coordinated. Jogging events arrive on
 * whatever thread raises them and are passed through _guiControl.Invoke to handlers that set the
 * button images and call CheckCoordination. CheckCoordination turns the frame, the button's
 * IsCoordinated flag and the blink timer on or off together. Each timer tick hands a static phase
 * flag to the form and the parent's DrawCoordRect, then flips it. TpsMechUnitImage loads the
 * button images on first use and caches them in static fields shared by every instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Quick set entry for the active mechanical unit.
	/// </summary>
	internal class TpsMecUnit : TpsQuickObject
	{
		private TpsResourceManager _tpsRM;

		/// <summary>
		/// Built from the jogging object in the constructor, handed to the selection form, and
		/// disposed here.
		/// </summary>
		private TpsCoordMechUnits _mecCoord;
		/// <summary>
		/// Blink timer, also handed to the form, which can switch it itself; it runs only while
		/// coordination exists.
		/// </summary>
		private Timer _timer;
		/// <summary>
		/// Static, so all instances share one blink phase; it flips on every tick, and the public
		/// setter lets other code choose the phase of the next tick.
		/// </summary>
		private static bool _updateOnTimerEvent = true;
		/// <summary>
		/// Created once, by the first CreateOption call, and kept after closing; while it is null
		/// the jogging handlers do nothing.
		/// </summary>
		private TpsMecUnitForm _qfrm;

		private Controller _dclController=null;
		private Jogging _dclJogging=null;
		/// <summary>
		/// Cast to IMrsAdaptions wherever it is used; a parent without that interface throws, and
		/// the exception goes to ExceptionHelp.
		/// </summary>
		private Control _parentControl;

		/// <summary>
		/// Created here only so that jogging events can call Invoke on it.
		/// </summary>
		TpsControl _guiControl;

		/// <summary>
		/// Passed to the form when it is built and copied back from the form's Mode in CloseOption.
		/// </summary>
		TpsQuickSetBase.TpsQuickFormModes _displayMode = TpsQuickSetBase.TpsQuickFormModes.Small;

		Color _coordColor = Color.Green;

		private Pen _penCoordRect;

		public TpsMecUnit(Jogging dclJogging, Controller dclController, Control parentControl)
		{
			try
			{
				_tpsRM          = new TpsResourceManager();
				_guiControl     = new TpsControl();

				_penCoordRect = new Pen(_coordColor);

				_mecCoord = new TpsCoordMechUnits(dclJogging);

				_timer = new Timer();
				// At 800 ms per tick, one full on/off blink cycle takes 1600 ms.
				_timer.Interval = 800;
				_timer.Tick += new EventHandler(TimerEvent);
				// Starts off; AddActiveUpAndDownImage or CheckCoordination enables it.
				_timer.Enabled = false;

				_dclJogging = dclJogging;
				_dclController = dclController;

				_parentControl = parentControl;
				// Dispose removes both handlers; removing a new delegate works because delegates
				// compare equal when their target and method match.
				_dclJogging.ActiveMechUnitChanged += new EventHandler(Jogging_ActiveMechUnitChanged);
				_dclJogging.ActiveMechUnitDataChanged += new DRAVEVIO.Robotics.Dcl.Motion.MechUnitDataEventHandler(this.Jogging_ActiveMechUnitDataChanged);
			}
			catch(GeneralException gex)
			{
				// GeneralException goes to ReThrowException; every other exception goes to
				// GenerateException. The same pattern recurs through the file.
				ExceptionHelp.ReThrowException(this, "TpsMechUnit", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsMechUnit", ex);
			}
		}

		public static bool UpdateOnTimerEvent
		{
			get
			{
				return _updateOnTimerEvent;
			}
			set
			{
				_updateOnTimerEvent = value;
			}
		}

		/// <summary>
		/// Picks the button images from the active unit's type. Any type other than multiple or
		/// single axes gets the robot images. It then starts the timer only if coordination exists;
		/// the frame is first drawn on the next tick.
		/// </summary>
		public override void AddActiveUpAndDownImage()
		{

			try
			{
				// The finally block always restores the default cursor, even when a step throws.
				Cursor.Current = Cursors.WaitCursor;

				MechUnitInfo muInfo = _dclJogging.ActiveMechUnit;

				switch(muInfo.Type) 
				{
					case MechanicalUnitType.MultipleAxes: 

						UpImage = TpsMechUnitImage.ExtMultiAxisButtonImage(false);
						DownImage = TpsMechUnitImage.ExtMultiAxisButtonImage(true);

						break;

					case MechanicalUnitType.SingleAxis: 

						UpImage = TpsMechUnitImage.ExtSingleAxisButtonImage(false);
						DownImage = TpsMechUnitImage.ExtSingleAxisButtonImage(true);

						break;

					default:

						UpImage = TpsMechUnitImage.TCPRobotButtonImage(false);
						DownImage = TpsMechUnitImage.TCPRobotButtonImage(true);

						break;
				}



				_timer.Enabled = _dclJogging.CoordinationExist;

			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "AddActiveUpAndDownImage", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "AddActiveUpAndDownImage", ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		#region IMenu
		public override void Init()
		{
		}

		/// <summary>
		/// Builds the form on the first call only; later calls return that same form and ignore
		/// sender and QuickB. Worked offset: a button at screen Y 400 that is 60 high, with
		/// QuickB.Top at 100, gives 400 + 30 - 100 = 330.
		/// </summary>
		public override TpsQuickSetBase CreateOption(Control sender, Control QuickB)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				if(_qfrm == null)
				{
					Rectangle r = new Rectangle(0,0,0,0);
					r = sender.RectangleToScreen(sender.ClientRectangle);
					//set top to form half height of button height
					int formOffset = r.Y + (sender.Height / 2) - QuickB.Top;

					TpsQuickSetBase.TpsQuickBarInfo _quickBarInfo = new TpsQuickSetBase.TpsQuickBarInfo(
						formOffset, QuickB.Left, QuickB.Top, 384);

					_qfrm = new TpsMecUnitForm(_dclJogging, _dclController, _displayMode, _quickBarInfo, _mecCoord, _timer);

					_qfrm.TimerEnabledChanged += new EventHandler(_qfrm_TimerEnabledChanged);
					// The sender must be a TpsCtrlPicButtonEx; any other control makes this cast
					// throw.
					_qfrm.QuickBarButton = (TpsCtrlPicButtonEx)sender;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "CreateOption", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateOption", ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			
			return _qfrm;
		}

		/// <summary>
		/// Saves the form's unit list and mode before the base close runs, so the next form built
		/// gets the last mode.
		/// </summary>
		public override void CloseOption()
		{
			try
			{
				if(_qfrm!=null)
				{
					_qfrm.StoreMechUnitList();
					_displayMode = _qfrm.Mode;
				}

				base.CloseOption();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "CloseOption", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CloseOption", ex);
			}
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Draws two nested one-pixel frames in the pen colour. For a 40x30 image, the outer frame
		/// covers x 0–39 and y 0–28, and the inner one covers x 1–38 and y 1–27. The using block
		/// disposes the Graphics object.
		/// </summary>
		public void DrawCoordRect(Bitmap img)
		{
			try
			{
				Graphics gr = Graphics.FromImage(img);

				using(gr)
				{
					gr.DrawRectangle(_penCoordRect, 0, 0, img.Width - 1, img.Height - 2);
					gr.DrawRectangle(_penCoordRect, 1, 1, img.Width - 3, img.Height - 4);
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "DrawCoordRect", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "DrawCoordRect", ex);
			}
		}

		/// <summary>
		/// Gives only the unpressed image. img is set to null first, so the out parameter is
		/// assigned even when the switch throws.
		/// </summary>
		public void RestoreImage(out Image img)
		{
			img = null;

			try
			{
				MechUnitInfo muInfo = _dclJogging.ActiveMechUnit;

				switch(muInfo.Type) 
				{
					case MechanicalUnitType.MultipleAxes: 

						img = TpsMechUnitImage.ExtMultiAxisButtonImage(false);

						break;

					case MechanicalUnitType.SingleAxis: 

						img = TpsMechUnitImage.ExtSingleAxisButtonImage(false);

						break;

					default:

						img = TpsMechUnitImage.TCPRobotButtonImage(false);

						break;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "RestoreImage", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RestoreImage", ex);
			}
		}
		
		/// <summary>
		/// Does nothing when the parent returns no button reference. Otherwise it sets the frame,
		/// the IsCoordinated flag and the timer to match CoordinationExist. Only the off branch
		/// invalidates the button, so that a frame left from blinking is repainted away.
		/// </summary>
		private void CheckCoordination()
		{
			try
			{
				if(((IMrsAdaptions)_parentControl).GetMechUnitPicBtnRef() != null)
				{
					if(_dclJogging.CoordinationExist)
					{
						((IMrsAdaptions)_parentControl).DrawCoordRect(true);

						((IMrsAdaptions)_parentControl).GetMechUnitPicBtnRef().IsCoordinated = true;
						_timer.Enabled = true;
					}
					else
					{
						((IMrsAdaptions)_parentControl).DrawCoordRect(false);

						((IMrsAdaptions)_parentControl).GetMechUnitPicBtnRef().IsCoordinated = false;
						_timer.Enabled = false;

						((TpsControl)((IMrsAdaptions)_parentControl).GetMechUnitPicBtnRef()).Invalidate();
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "CheckCoordination", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckCoordination", ex);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Uses the current phase and then inverts it. If the phase is true, the frame is drawn; on
		/// the next tick, 800 ms later, it is cleared.
		/// </summary>
		private void TimerEvent(Object sender, EventArgs e)
		{
			try
			{
				if(_qfrm != null)
				{
					_qfrm.InvokeOnTimerEvent(_updateOnTimerEvent);
				}

				((IMrsAdaptions)_parentControl).DrawCoordRect( _updateOnTimerEvent );

				_updateOnTimerEvent = !_updateOnTimerEvent;
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "TimerEvent", ex);
			}
		}


		/// <summary>
		/// Raised by the form when it switches the timer. When the timer has stopped, the frame is
		/// cleared so it does not stay visible from a half-finished blink.
		/// </summary>
		private void _qfrm_TimerEnabledChanged(object sender, EventArgs e)
		{
			try
			{
				if(!_timer.Enabled)
				{
					((IMrsAdaptions)_parentControl).DrawCoordRect(false);
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "_qfrm_TimerEnabledChanged", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_qfrm_TimerEnabledChanged", ex);
			}
		}

		/// <summary>
		/// The images are chosen on the thread that raised the event. Only assigning them to the
		/// button and checking coordination run through Invoke.
		/// </summary>
		private void Jogging_ActiveMechUnitChanged(object sender, EventArgs args)
		{
			try
			{
				if(_qfrm != null)
				{
					MechUnitInfo muInfo = _dclJogging.ActiveMechUnit;

					switch(muInfo.Type) 
					{
						case MechanicalUnitType.MultipleAxes:
							UpImage = TpsMechUnitImage.ExtMultiAxisButtonImage(false);
							DownImage = TpsMechUnitImage.ExtMultiAxisButtonImage(true);

							break;

						case MechanicalUnitType.SingleAxis: 
							UpImage = TpsMechUnitImage.ExtSingleAxisButtonImage(false);
							DownImage = TpsMechUnitImage.ExtSingleAxisButtonImage(true);

							break;

						default:
							UpImage = TpsMechUnitImage.TCPRobotButtonImage(false);
							DownImage = TpsMechUnitImage.TCPRobotButtonImage(true);

							break;
						}

					_guiControl.Invoke(new EventHandler(_Jogging_ActiveMechUnitChanged), new object[] { null, null });
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Jogging_ActiveMechUnitChanged", ex);
			}
		}

		private void _Jogging_ActiveMechUnitChanged(object sender, EventArgs args)
		{
			try
			{
				if(_qfrm != null)
				{
					// Button can be null here, and then only the coordination check runs.
					if(Button != null)
					{
						((TpsCtrlPicButtonEx)Button).UpImage = UpImage;
						((TpsCtrlPicButtonEx)Button).DownImage = DownImage;
					}

					CheckCoordination();
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_Jogging_ActiveMechUnitChanged", ex);
			}
		}

		/// <summary>
		/// Reacts only to changes in coordination state; every other reason is ignored.
		/// </summary>
		private void Jogging_ActiveMechUnitDataChanged(MechUnit sender, MechUnitDataEventArgs args)
		{
			try
			{
				// Only coordination-state changes trigger a refresh. The UI handler reevaluates
				// the frame whether or not the selection panel has been created.
				if( args.Reason == MechanicalUnitDataChangeReason.CoordinationStateChange )
				{
					_guiControl.Invoke(new EventHandler(_Jogging_ActiveMechUnitDataChanged), new object[] { null, null });
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Jogging_ActiveMechUnitDataChanged", ex);
			}
			finally
			{
				// Restores the cursor even when no Invoke took place.
				Cursor.Current = Cursors.Default;
			}
		}

		private void _Jogging_ActiveMechUnitDataChanged(object sender, EventArgs args)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				CheckCoordination();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Jogging_ActiveMechUnitDataChanged", ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		#endregion
		#region IDisposable Members

		/// <summary>
		/// Removes the event handlers first, so no jogging event reaches members that are being
		/// released. The timer is stopped and its Tick handler removed before it is disposed.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if(_dclJogging != null)
				{
					_dclJogging.ActiveMechUnitChanged -= new EventHandler(Jogging_ActiveMechUnitChanged);
					_dclJogging.ActiveMechUnitDataChanged -= new MechUnitDataEventHandler(this.Jogging_ActiveMechUnitDataChanged);
				}

				if(_timer != null)
				{
					_timer.Enabled = false;
					_timer.Tick -= new EventHandler(TimerEvent);
					_timer.Dispose();
				}

				if(_mecCoord != null)
				{
					_mecCoord.Dispose();
					_mecCoord = null;
				}

				if(_qfrm != null)
				{
					_qfrm.Dispose();
					_qfrm = null;
				}

				if(_penCoordRect != null)
				{
					_penCoordRect.Dispose();
					_penCoordRect = null;
				}

				// Clearing the references after the handlers are removed makes any later call that
				// needs them fail inside its try block.
				_dclJogging = null;
				_dclController = null;
				
				if(_guiControl != null)
					_guiControl.Dispose();
				_guiControl = null;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}


		#endregion
	}

	/// <summary>
	/// Six images, pressed and unpressed for three unit kinds, each loaded on first request. They
	/// are kept in static fields for the life of the process and shared by all TpsMecUnit
	/// instances.
	/// </summary>
	internal static class TpsMechUnitImage
	{
		/// <summary>
		/// Static members have no instance to report, so this name is passed to the exception
		/// helpers as the source.
		/// </summary>
		private const string THIS = "TpsCtrlQuickSet.TpsMechUnitForm.TpsMechUnitImage";

		static Image _imageRobot;
		static Image _imageRobotPressed;

		static Image _imageExtSingleAxis;
		static Image _imageExtSingleAxisPressed;
		static Image _imageExtMultiAxis;
		static Image _imageExtMultiAxisPressed;

		private static TpsResourceManager _tpsRM;

		/// <summary>
		/// Creates one resource manager on first access and reuses it after that.
		/// </summary>
		private static TpsResourceManager TpsRM
		{
			get
			{
				try
				{
					if(_tpsRM == null)
					{
						_tpsRM = new TpsResourceManager();
					}
				}
				catch(GeneralException gex)
				{
					ExceptionHelp.ReThrowException(THIS, "TpsRM", gex);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(THIS, "TpsRM", ex);
				}
				return _tpsRM;
			}
		}

		/// <summary>
		/// true returns the pressed variant used as the down image. A null result from GetImage is
		/// not cached, so the next call tries loading again.
		/// </summary>
		public static Image TCPRobotButtonImage(bool bPressed)
		{
			Image im = null;
			try
			{
				if(bPressed)
				{
					if(_imageRobotPressed == null)
					{
						_imageRobotPressed = TpsRM.GetImage("TpsQuickSetMechUnitRobotSel.gif");
					}
					im = _imageRobotPressed;
				}
				else
				{
					if(_imageRobot == null)
					{
						_imageRobot = TpsRM.GetImage("TpsQuickSetMechUnitRobot.gif");
					}
					im = _imageRobot;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(THIS, "TCPRobotButtonImage", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(THIS, "TCPRobotButtonImage", ex);
			}
			return im;
		}

		/// <summary>
		/// Same lazy caching as TCPRobotButtonImage, for units of type MultipleAxes.
		/// </summary>
		public static Image ExtMultiAxisButtonImage(bool bPressed)
		{
			Image im = null;
			try
			{
				if(bPressed)
				{
					if(_imageExtMultiAxisPressed == null)
					{
						_imageExtMultiAxisPressed = TpsRM.GetImage("TpsQuickSetMechUnitExternalMultiSel.gif");
					}
					im = _imageExtMultiAxisPressed;
				}
				else
				{
					if(_imageExtMultiAxis == null)
					{
						_imageExtMultiAxis = TpsRM.GetImage("TpsQuickSetMechUnitExternalMulti.gif");
					}
					im = _imageExtMultiAxis;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(THIS, "ExtMultiAxisButtonImage", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(THIS, "ExtMultiAxisButtonImage", ex);
			}
			return im;
		}
		
		/// <summary>
		/// Same lazy caching, for units of type SingleAxis.
		/// </summary>
		public static Image ExtSingleAxisButtonImage(bool bPressed)
		{
			Image im = null;
			try
			{
				if(bPressed)
				{
					if(_imageExtSingleAxisPressed == null)
					{
						_imageExtSingleAxisPressed = TpsRM.GetImage("TpsQuickSetMechUnitExternalSingleSel.gif");
					}
					im = _imageExtSingleAxisPressed;
				}
				else
				{
					if(_imageExtSingleAxis == null)
					{
						_imageExtSingleAxis = TpsRM.GetImage("TpsQuickSetMechUnitExternalSingle.gif");
					}
					im = _imageExtSingleAxis;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(THIS, "ExtSingleAxisButtonImage", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(THIS, "ExtSingleAxisButtonImage", ex);
			}
			return im;
		}
	}
}
