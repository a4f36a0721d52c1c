/*
 * Builds a quick-set panel with four buttons that set the RAPID execution mode to step in, step
 * out, step over or next move. Each button carries its ExecutionMode in Tag. Clicking one copies
 * its images to the quick bar button, sets Rapid.ExecutionMode and moves the highlighted
 * connection line from the previously active button to the clicked one. The constructor creates
 * the buttons before drawing the line for the mode already active, because the active-button
 * lookup returns the button fields. Erasing a line means repainting the same path in the back
 * colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsStepModeForm : TpsQuickSetBase
	{
		private Controller.Grant _grantDEBUG;
		private TpsResourceManager _tpsRM;
		private Rapid _dclRapid;
		private Controller _dclController;

		/// <summary>
		/// Button that was active before the last click; null at construction, so the first draw
		/// erases nothing.
		/// </summary>
		private TpsCtrlPicButtonEx _prevCtrl = null;
		private TpsCtrlPicButtonEx _cmdStepOver = null;
		private TpsCtrlPicButtonEx _cmdStepOut = null;
		private TpsCtrlPicButtonEx _cmdNextMove = null;
		private TpsCtrlPicButtonEx _cmdStepIn = null;

		public TpsStepModeForm(Rapid dclRapid, Controller dclController,
			TpsQuickFormModes mode, TpsQuickBarInfo qBarInfo) : base(mode, qBarInfo) 
		{
			try 
			{
				_tpsRM = new TpsResourceManager();
				_dclRapid  = dclRapid; 
				_dclController = dclController;
				_grantDEBUG = _dclController.CheckUASRights("UAS_RAPID_DEBUG");

                // Must come before _GetActiveButton below, which returns these button fields and
                // would find them all null otherwise.
                _createControlsAndAdjustDerived();
				CmdHalfOrDoubleVisible = false;
				Init();
				// Highlights the button for the current execution mode with no previous line to
				// erase.
				_DrawLineAndErasePrev(_prevCtrl, _GetActiveButton());
			}
			catch(GeneralException e) 
			{
				ExceptionHelp.ReThrowException(this, "TpsStepModeForm", e);
			} 
			catch(Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "TpsStepModeForm", ex);
			}
		}
		protected override void Dispose( bool disposing )
		{
			try
			{ 
				// The IsDisposed check keeps a second call from disposing the buttons again;
				// base.Dispose runs for both disposing values.
				if (!IsDisposed) 
				{
					if (disposing)
					{
						DclConsole.WriteLine("[TpsStepModeForm]::Dispose !!!");

						//Display Controls
                        if (_cmdStepIn != null)
                            _cmdStepIn.Dispose();
                        _cmdStepIn = null;
                        if (_cmdStepOut != null)
                            _cmdStepOut.Dispose();
                        _cmdStepOut = null;
                        if (_cmdStepOver != null)
                            _cmdStepOver.Dispose();
                        _cmdStepOver = null;
                        if (_cmdNextMove != null)
                            _cmdNextMove.Dispose();
                        _cmdNextMove = null;
                    }
					base.Dispose(disposing);
				} 
			}
			catch(GeneralException e) 
			{
				ExceptionHelp.ReThrowException(this, "Dispose", e);
			} 
			catch(Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
 
		private void _DrawLineAndErasePrev(TpsCtrlPicButtonEx ctrlPrev, TpsCtrlPicButtonEx ctrlCur)
		{
			try 
			{
				// A null button, as returned for a mode without a button, is skipped on either
				// side.
				if (ctrlPrev != null) 
				{
					ctrlPrev.ConnectionLineColor = this.BackColor;
					_ConnectButton(ctrlPrev, this.BackColor);
				}
				if (ctrlCur != null) 
				{
					// The active button's path is drawn in BorderColor, while every other path
					// stays in the back colour.
					ctrlCur.ConnectionLineColor = BorderColor;
					_ConnectButton(ctrlCur, BorderColor);
				}
				DrawBorderHole();
			}
			catch (Exception e) 
			{
				ExceptionHelp.GenerateException(this, "_DrawLineAndErasePrev", e);
			}
		}
		private void _ConnectButton(TpsCtrlPicButtonEx btn, Color color) 
		{
			try 
			{
				// Four-point path: right from the button to the inner border, down or up to the
				// quick bar's connect height, then out to the form edge; with Width 300,
				// RightBorderOffset 10, button point (180, 60) and QBarConnectY 200 it is
				// (180,60), (290,60), (290,200), (300,200).
				Point p1 = btn.ConnectionLineConnectPoint;
				Point p2 = new Point(
					this.Width - RightBorderOffset, p1.Y);
				Point p3 = new Point(p2.X, _tpsQuickBarInfo.QBarConnectY);
				Point p4 = new Point(this.Width, p3.Y);
				Point[] p = new Point[] {p1, p2, p3, p4};
				
				// The button's own connection line colour is set to match the drawn path.
				btn.ConnectionLineColor = color;
				DrawLine(color, p);
			}
			catch (Exception e) 
			{
                ExceptionHelp.GenerateException(this, "_ConnectButton", e);
			}
		}
	
		private TpsCtrlPicButtonEx _GetActiveButton() 
		{
			try 
			{
				TpsCtrlPicButtonEx btn = null;
				// Modes other than these four yield null, which the drawing code treats as no
				// button.
				switch (Rapid.ExecutionMode)
				{
					case ExecutionMode.stepIn:
						btn = _cmdStepIn;
						break;
					case ExecutionMode.stepOut:
						btn = _cmdStepOut;
						break;
					case ExecutionMode.nextMove:
						btn = _cmdNextMove;
						break;
					case ExecutionMode.stepOver:
						btn = _cmdStepOver;
						break;
				}
				return btn;
			}
			catch (Exception e) 
			{
				ExceptionHelp.GenerateException(this, "_GetActiveButton", e);
				// The original exception is rethrown after GenerateException, so a caller never
				// gets a value from a failed lookup.
				throw;
			}
		}

		private void _createControlsAndAdjustDerived()
		{
			try 
			{
				// Start y-position
				int yPos = TopBorderOffset + 5;
				int ySpace = 10;
				
				_cmdStepIn = new TpsCtrlPicButtonEx();
				_cmdStepIn.UpImage = _tpsRM.GetImage("stepIn62.gif");
				_cmdStepIn.DownImage = _tpsRM.GetImage("stepInDown62.gif");
				// Spacing comes from the step-in image height and is reused for all four buttons.
				int yStep = _cmdStepIn.UpImage.Height;
				_cmdStepIn.Text = _tpsRM.GetString("QUICKSE_TXT_STEPIN");
				_cmdStepIn.Location = new Point((250-_cmdStepIn.Width)/2, yPos);
				_cmdStepIn.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdStepIn.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdStepIn.ConnectionLineWidth = BorderWidth;
				_cmdStepIn.ConnectionLineColor = BackColor;
				_cmdStepIn.Click += new EventHandler(_OnStepModeButtonsClick);
				// The mode this button selects, read back by _OnStepModeButtonsClick.
				_cmdStepIn.Tag = ExecutionMode.stepIn;
				AnchorRightAdd(_cmdStepIn);
				Controls.Add(_cmdStepIn);

				_cmdStepOut = new TpsCtrlPicButtonEx();
				_cmdStepOut.UpImage = _tpsRM.GetImage("stepOut62.gif");
				_cmdStepOut.DownImage = _tpsRM.GetImage("stepOutDown62.gif");
				_cmdStepOut.Text = _tpsRM.GetString("QUICKSE_TXT_STEPOUT");
				_cmdStepOut.Location = new Point((250-_cmdStepOut.Width)/2, (yPos + yStep + 2*ySpace));
				_cmdStepOut.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdStepOut.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdStepOut.ConnectionLineWidth = BorderWidth;
				_cmdStepOut.ConnectionLineColor = BackColor;
				_cmdStepOut.Click += new EventHandler(_OnStepModeButtonsClick);
				_cmdStepOut.Tag = ExecutionMode.stepOut;
				AnchorRightAdd(_cmdStepOut);
				Controls.Add(_cmdStepOut);

				_cmdStepOver = new TpsCtrlPicButtonEx();
				_cmdStepOver.UpImage = _tpsRM.GetImage("stepOver62.gif");
				_cmdStepOver.DownImage = _tpsRM.GetImage("stepOverDown62.gif");
				_cmdStepOver.Text = _tpsRM.GetString("QUICKSE_TXT_STEPOVER");
				// Each button sits one image height plus 2*ySpace below the previous one; with a
				// 60-pixel image the offsets from yPos are 0, 80, 160 and 240.
				_cmdStepOver.Location = new Point((250-_cmdStepOver.Width)/2, (yPos + 2*yStep + 4*ySpace));
				_cmdStepOver.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdStepOver.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdStepOver.ConnectionLineWidth = BorderWidth;
				_cmdStepOver.ConnectionLineColor = BackColor;
				_cmdStepOver.Click += new EventHandler(_OnStepModeButtonsClick);
				_cmdStepOver.Tag = ExecutionMode.stepOver;
				AnchorRightAdd(_cmdStepOver);
				Controls.Add(_cmdStepOver);

				_cmdNextMove = new TpsCtrlPicButtonEx();
				_cmdNextMove.UpImage = _tpsRM.GetImage("stepNextMove62.gif");
				_cmdNextMove.DownImage = _tpsRM.GetImage("stepNextMoveDown62.gif");
				_cmdNextMove.Text = _tpsRM.GetString("QUICKSE_TXT_STEPNEXT");
				_cmdNextMove.Location = new Point((250-_cmdNextMove.Width)/2, (yPos + 3*yStep + 6*ySpace));
				_cmdNextMove.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdNextMove.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdNextMove.ConnectionLineWidth = BorderWidth;
				_cmdNextMove.ConnectionLineColor = BackColor;
				_cmdNextMove.Click += new EventHandler(_OnStepModeButtonsClick);
				_cmdNextMove.Tag = ExecutionMode.nextMove;
				AnchorRightAdd(_cmdNextMove);
				Controls.Add(_cmdNextMove);

				// The texts are wider than the images: each button takes its text's width, still centred.
				foreach (TpsCtrlPicButtonEx btn in new TpsCtrlPicButtonEx[] { _cmdStepIn, _cmdStepOut, _cmdStepOver, _cmdNextMove })
				{
					// A button 70 wide whose text measures 120 becomes 120 wide at x = (250 - 120)
					// / 2 = 65, while a text narrower than the button keeps the button's width.
					int width = Math.Max(btn.Width, TextRenderer.MeasureText(btn.Text, btn.Font).Width);
					btn.Bounds = new Rectangle((250 - width) / 2, btn.Top, width, btn.Height);
				}

				// Fixed captions for this panel.
				LeftCaption = _tpsRM.GetString("QUICKSE_TXT_SELPRG");
				RightCaption = _tpsRM.GetString("QUICKSE_TXT_STEPTITLE");
			} 
			catch (Exception e) 
			{
				ExceptionHelp.GenerateException(this, "_createControlsAndAdjustDerived", e);
			}
		}
		private void _OnStepModeButtonsClick(object sender, EventArgs e) 
		{
			try 
			{
				// Copies the clicked button's images to the quick bar button so the bar shows the
				// chosen mode; QuickBarButton must be a TpsCtrlPicButtonEx for these casts.
				TpsCtrlPicButtonEx btn = (TpsCtrlPicButtonEx) sender;
				((TpsCtrlPicButtonEx)QuickBarButton).UpImage = btn.UpImage;
				((TpsCtrlPicButtonEx)QuickBarButton).DownImage = btn.DownImage;

				// Read before the mode changes: afterwards _GetActiveButton would return the
				// clicked button and the old line would not be erased.
				_prevCtrl = _GetActiveButton();
				Rapid.ExecutionMode = (ExecutionMode) btn.Tag;
				// Erases the old path and draws the new one in a single pass.
				_DrawLineAndErasePrev(_prevCtrl,btn);
			}
			catch(GeneralException ge) 
			{
				ExceptionHelp.ReThrowException(this, "_OnStepModeButtonsClick", ge);
			} 
			catch(Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "_OnStepModeButtonsClick", ex);
			}
		}
		private void uas_listView_Click(object sender, EventArgs e)
		{
			if (_grantDEBUG == null)
			{
				GTPUMessageBox.Show(this,null,
					_tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"),
					_tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
					MessageBoxIcon.Information,
					MessageBoxButtons.OK);
			}
		}
	} //Class
} //Namespace
