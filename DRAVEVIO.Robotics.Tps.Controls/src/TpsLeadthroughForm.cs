/*
 * Builds a quick-set panel that switches lead-through motion on or off and lets the user pick a
 * mechanical unit. The constructor first collects the coordinated robots and manipulators from a
 * MotionServer into _mechUnits. It then reads the MOC configuration to check that lead-through is
 * enabled and to choose the captions. Last, it adds the unit, On and Off buttons. A message is
 * shown and GeneralException is raised when no robot or manipulator is found, or when the
 * configuration disables lead-through. The On and Off buttons carry their target MotionSwitchState
 * in Tag, which the click handler writes to the motion server; GetMechUnit looks up a collected
 * unit by name.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsLeadthroughForm : TpsQuickSetBase, IMechUnitsCached
	{
		private TpsResourceManager _tpsRM;
		private Controller _dclController;

		/// <summary>
		/// Supplies the mechanical units and holds the lead-through activation state that the On
		/// and Off buttons change.
		/// </summary>
		MotionServer _dclMotSrv = null;

		/// <summary>
		/// Holds TpsMechUnitDisplay entries filled by _getMec; entry 0 becomes the unit button's
		/// Tag and decides the caption.
		/// </summary>
		ArrayList _mechUnits;

		private TpsCtrlPicButtonEx _cmdMechUnit;

		private TpsCtrlPicButtonEx _cmdOn;
		private TpsCtrlPicButtonEx _cmdOff;

		public TpsLeadthroughForm(Controller dclController, 
			TpsQuickFormModes mode, TpsQuickBarInfo qBarInfo) : base(mode, qBarInfo) 
		{
			try 
			{
				_tpsRM = new TpsResourceManager();

				_dclMotSrv = new MotionServer();
				_dclController = dclController;

				// Must run before _createControlsAndAdjustDerived, which reads _mechUnits[0];
				// _getMec throws on an empty list, so that index is never reached with no units.
				_getMec();
				_createControlsAndAdjustDerived();
				CmdHalfOrDoubleVisible = false;
				Init();
			}
			catch(GeneralException e) 
			{
				ExceptionHelp.ReThrowException(this, "TpsLeadthroughForm", e);
			} 
			catch(Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "TpsLeadthroughForm", ex);
			}
		}

		protected override void Dispose( bool disposing )
		{
			try
			{ 
				// The IsDisposed check keeps a second call from disposing the buttons again, and
				// each field is nulled after its button is disposed.
				if (!IsDisposed) 
				{
					if (disposing)
					{
						DclConsole.WriteLine("[TpsLeadthroughForm]::Dispose !!!");

						if (_cmdOn != null)
							_cmdOn.Dispose();
						_cmdOn = null;

						if (_cmdOff != null)
							_cmdOff.Dispose();
						_cmdOff = null;

						if (_cmdMechUnit != null)
							_cmdMechUnit.Dispose();
						_cmdMechUnit = null;
					}
					// Runs for both disposing true and false, as long as the form is not yet
					// disposed.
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

		private void _getMec() 
		{
			MotionDomain motd = new MotionDomain(_dclController);
			_mechUnits = new ArrayList();
			string coordDisp;

		
			// Add robots and manipulators
			foreach (MechUnit mcu in _dclMotSrv.MechanicalUnits) 
			{
				// Non-coordinated units are skipped before the cast to
				// MotionDomain.CoordinatedMechUnit below.
				if (mcu.Info.CoordinatesType != MechUnitCoordinatesCode.COORDINATED) 
					continue; 
				coordDisp= ((MotionDomain.CoordinatedMechUnit) mcu).CoordinateSystem;

				// Robots pass their coordinate system as display text, manipulators an empty
				// string; units of any other type stay out of the list.
				switch (mcu.Info.MechUnitType)
				{
					case MechUnitTypeCode.ROBOT:
						TpsTeachHelper.AddMechUnitsDisplayAndGetCurrent(_mechUnits,
							mcu.Info, (MotionDomain.CoordinatedMechUnit) mcu, 
							TpsMechUnitDisplay.ClassTypes.Robot,
							false,false,coordDisp);
						break;
					case MechUnitTypeCode.MANIPULATOR:
						TpsTeachHelper.AddMechUnitsDisplayAndGetCurrent(_mechUnits,
							mcu.Info, (MotionDomain.CoordinatedMechUnit) mcu, 
							TpsMechUnitDisplay.ClassTypes.Manipulator,
							false,false,"");
						break;
				}
			}

			// With no robot or manipulator the user sees the message and GeneralException ends
			// construction of the form.
			if (_mechUnits.Count == 0)
			{
                string strText = _tpsRM.GetString(TpsResourceKeys.TPSRM_NOROBMANIPOS);
                GTPUMessageBox.Show(this, null, strText, string.Empty, MessageBoxIcon.Information);
                throw new GeneralException(strText);
            }
		}

		/// <summary>
		/// Linear search by name: returns the unit of the first matching entry, or null when no
		/// entry has that name.
		/// </summary>
		public MechUnit GetMechUnit(MechUnitInfo muInfo) 
		{
			MechUnit mu = null;

			foreach (TpsMechUnitDisplay mud in _mechUnits) 
			{
				if (mud.MechUnitName == muInfo.Name) 
				{
					mu = mud.MechUnit;
					break;
				}
			}
			return mu;
		}

		private void _createControlsAndAdjustDerived() 
		{
			try 
			{
				CfgDomain.CfgTransaction tr = null;
				int safetyBoxCount;
				try
				{
					// The transaction only reads, and the finally block aborts it, so it is closed
					// whether the reads succeed or the disabled check throws.
					tr = _dclController.BeginReadTransaction(CfgDomain.ConfDomainPath("MOC"));
					CfgDomain.CfgAttribute att = tr.ReadAttributeDef(CfgDomain.ConfTypePath("MOC", "SCSYS"),
						CfgDomain.ConfAttributePath("MOC", "SCSYS", "MOI", "SAFETY_BOX_COUNT"));
					// The safety box count decides the left caption further down.
					safetyBoxCount = (int)att.Value;	
					att = tr.ReadAttributeDef(CfgDomain.ConfTypePath("MOC", "SCSYS"),
						CfgDomain.ConfAttributePath("MOC", "SCSYS", "SE_ESTOP", "SP_LEADTHRU_ENABLED"));
					string swOpFlag = (string)att.Value;
				
					// Compared in upper case, so any casing of the disabled value counts; the
					// message is shown and the exception leaves through the outer catch.
					if (swOpFlag.ToUpper() == "DISABLED")
					{
						string errMsg = _tpsRM.GetString(TpsResourceKeys.TPSQS_TXT_LEADTHRUON_ERROR);
                        GTPUMessageBox.Show(this, null, errMsg, string.Empty, MessageBoxIcon.Exclamation);

                        throw new GeneralException(errMsg);
					}
				} 
				finally 
				{
					if (tr != null)
					{
						tr.Abort();
					}
				}


                // The unit button takes text from the controller's message tables and sits over
                // the quick bar button at the parent button position with the same size.
                var uiMessageTables = _dclController.IOSystem.GetMessageTables();
				_cmdMechUnit = new TpsCtrlPicButtonEx();
				QuickBarButton.Controls.Add(_cmdMechUnit);
				_cmdMechUnit.Location = _tpsQuickBarInfo.ParentButtonPos;
				_cmdMechUnit.Size = QuickBarButton.Size;
				_cmdMechUnit.Visible = true; 
				_cmdMechUnit.Font = new System.Drawing.Font(_cmdMechUnit.Font.Name, 8F);
				_cmdMechUnit.BackColor = Color.Azure;
				_cmdMechUnit.Text = uiMessageTables.TranslateText(15124865);

				_cmdMechUnit.Click += new EventHandler(_OnMecSelect_ButtonClick);
				// Starts on the first collected unit.
				_cmdMechUnit.Tag = (TpsMechUnitDisplay)_mechUnits[0];

				// Start y-position
				int yPos = TopBorderOffset + 5;
				int ySpace = 10;
				 
				_cmdOn = new TpsCtrlPicButtonEx();
				_cmdOn.UpImage = _tpsRM.GetImage(TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHON_UP);
				_cmdOn.DownImage = _tpsRM.GetImage(TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHON_DOWN);
				// The On image height sets the vertical step; with TopBorderOffset 30 and a
				// 60-pixel image, On sits at y 35 and Off at 35 + 60 + 2*10 = 115.
				int yStep = _cmdOn.UpImage.Height;
				_cmdOn.Text = _tpsRM.GetString(TpsResourceKeys.TPSQS_TXT_LEADTHRUON);
				// Centred in a 250-pixel band: a button 80 wide gets x = (250 - 80) / 2 = 85.
				_cmdOn.Location = new Point((250-_cmdOn.Width)/2, yPos);
				_cmdOn.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdOn.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdOn.ConnectionLineWidth = BorderWidth;
				_cmdOn.ConnectionLineColor = BackColor;
				_cmdOn.Click += new EventHandler(_OnLeadThroughStateChange);
                // The state this button requests, read back by _OnLeadThroughStateChange.
                _cmdOn.Tag = MotionSwitchState.SWITCH_ON;
				AnchorRightAdd(_cmdOn);
				Controls.Add(_cmdOn);


				_cmdOff = new TpsCtrlPicButtonEx();
				_cmdOff.UpImage = _tpsRM.GetImage(TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHOFF_UP);
				_cmdOff.DownImage = _tpsRM.GetImage(TpsResourceKeys.TPSQS_BMP_LEADTHRAUGHOFF_DOWN);
				_cmdOff.Text = _tpsRM.GetString(TpsResourceKeys.TPSQS_TXT_LEADTHRUOFF);
				_cmdOff.Location = new Point((250-_cmdOff.Width)/2, (yPos + yStep + 2*ySpace));
				_cmdOff.TextPos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExTextPos.pos_text_bottom;
				_cmdOff.ConnectionLinePos = TpsCtrlPicButtonEx.TpsCtrlPicButtonExConnectionLinePos.connect_line_right_middle;
				_cmdOff.ConnectionLineWidth = BorderWidth;
				_cmdOff.ConnectionLineColor = BackColor;
				_cmdOff.Click += new EventHandler(_OnLeadThroughStateChange);
                _cmdOff.Tag = MotionSwitchState.SWITCH_OFF;
				AnchorRightAdd(_cmdOff);
				Controls.Add(_cmdOff);


				string strCaption;
				MechUnitInfo muInfo = ((TpsMechUnitDisplay)_mechUnits[0]).MechUnit.Info;
				// With safety boxes configured, the caption depends on whether the first unit is a
				// robot or a manipulator; with none, one fixed caption is used.
				if (safetyBoxCount > 0)
				{
					if (muInfo.MechUnitType == MechUnitTypeCode.ROBOT)
						strCaption = _tpsRM.GetString(TpsResourceKeys.TPSQS_SELROB_CAPT);
					else
						strCaption = _tpsRM.GetString(TpsResourceKeys.TPSQS_SELMANI_CAPT);
				}
				else
					strCaption =  _tpsRM.GetString(TpsResourceKeys.TPSQS_LEADTHROUGH_INSIDE);
                LeftCaption = strCaption;

				RightCaption = _tpsRM.GetString(TpsResourceKeys.TPSQS_LEADTHROUGH_TITLE);
			} 
			catch (Exception e) 
			{
				ExceptionHelp.GenerateException(this, "_createControlsAndAdjustDerived", e);
			}
		}

		private void _OnLeadThroughStateChange(object sender, EventArgs e)
		{
			try
			{
                // Both buttons share this handler and the target state comes from the sender's
                // Tag. The state is written and applied only when it differs from the current one,
                // so pressing On while already on does nothing.
                MotionSwitchState state = (MotionSwitchState) ((TpsCtrlPicButtonEx)sender).Tag;
				if (state == MotionSwitchState.SWITCH_ON &&
					_dclMotSrv.LeadThroughMotionActivationState != MotionSwitchState.SWITCH_ON)
				{
					_dclMotSrv.LeadThroughMotionActivationState = state;
					_dclMotSrv.ApplyConfigurationChanges();				
				}
				else if (state == MotionSwitchState.SWITCH_OFF &&
					_dclMotSrv.LeadThroughMotionActivationState != MotionSwitchState.SWITCH_OFF)
				{
					_dclMotSrv.LeadThroughMotionActivationState = state;
					_dclMotSrv.ApplyConfigurationChanges();	
				}
			}
			catch (Exception ex)
			{
                ExceptionHelp.ReThrowException(this, "_OnLeadThroughStateChange", ex);
			}
		}
		
		private void _OnMecSelect_ButtonClick(object sender, EventArgs e)
		{				
			try 
			{
				TpsPickAMechUnitForm pform;
				pform = new TpsPickAMechUnitForm(_mechUnits);
				
				// The picker opens only when there is a choice; with exactly one unit nothing
				// happens, and with none the form is disposed and _onError is called.
				if (pform.Count > 1) 
				{	
					pform.AddCancelButon();
					// pform is disposed once TpsLaunchMechForm returns.
					TpsLaunchMechForm(pform, _cmdMechUnit);
					pform.Dispose();
				}
				else if (pform.Count == 0) 
				{
					pform.Dispose();
					_onError();	// No robots on the list
				}
			} 
			catch (DRAVEVIO.Robotics.GeneralException ge) 
			{
				ExceptionHelp.ReThrowException(this, "_OnMecSelect_ButtonClick", ge);
			} 
			catch (Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "_OnMecSelect_ButtonClick", ex);
			}
		}
	} //Class
} //Namespace
