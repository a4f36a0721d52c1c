/*
 * Shows the type of mechanical unit being jogged as a picture button whose images come from
 * TpsMechUnitImage rather than from loaded resources. The unit type starts as Robot; MechType
 * changes it and repaints. Each paint picks the robot TCP, multi-axis or single-axis image and its
 * pressed or plain variant. ImageUp and ImageDown give callers the plain and pressed image for the
 * current type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using Button=DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// This class implements the TP control for a picture button in Tps.
	/// </summary>
	internal class TpsCtrlJoggingButton: TpsCtrlQuicksetButton
    {
        /// <summary>
        /// Robot gives the TCP robot image, GeneralMultiAxis gives the multi-axis image, and every
        /// other type, including None, gives the single-axis image.
        /// </summary>
        public Image ImageUp
        {
            get
            {
                if (_mechUnitType == MechanicalUnitType.Robot)
                    return TpsMechUnitImage.TCPRobotButtonImage(false);
                if (_mechUnitType == MechanicalUnitType.GeneralMultiAxis)
                    return TpsMechUnitImage.ExtMultiAxisButtonImage(false);

                return TpsMechUnitImage.ExtSingleAxisButtonImage(false);
            }
        }
        /// <summary>
        /// Uses the same type mapping as ImageUp but returns the pressed variant.
        /// </summary>
        public Image ImageDown
        {
            get
            {
                if (_mechUnitType == MechanicalUnitType.Robot)
                    return TpsMechUnitImage.TCPRobotButtonImage(true);
                if (_mechUnitType == MechanicalUnitType.GeneralMultiAxis)
                    return TpsMechUnitImage.ExtMultiAxisButtonImage(true);
                
                return TpsMechUnitImage.ExtSingleAxisButtonImage(true);
            }
        }
	
		/// <summary>
		/// TP button constructor.
		/// </summary>
		public TpsCtrlJoggingButton()
		{
			try
			{
                InitializeComponent();
                // Set after InitializeComponent, whose sizing uses the robot image directly and
                // does not read this field.
                _mechUnitType = MechanicalUnitType.Robot;
                
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlJoggingButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlJoggingButton", ex);
			}
		}
			
		/// <summary>
		/// Sizes the button to the plain robot TCP image.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
                Size = TpsMechUnitImage.TCPRobotButtonImage(false).Size;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		
		
		
		
		public MechanicalUnitType MechType
		{
			get
			{
				return _mechUnitType;
			}
			set
			{
				try
				{
					// Repaints only on a real change.
					if (_mechUnitType != value)
					{
					    _mechUnitType=value;
				        Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set MechType", ex);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
                Image = null;

			    // Here None joins GeneralMultiAxis on the multi-axis image, so for None the
			    // painted image differs from the one ImageUp and ImageDown return.
			    switch (_mechUnitType)
				{
                    case MechanicalUnitType.ExtJointSingleAxis:
                        if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = TpsMechUnitImage.ExtSingleAxisButtonImage(true);
                        else
                            Image = TpsMechUnitImage.ExtSingleAxisButtonImage(false);
                        break;
                        
                    case MechanicalUnitType.None:
					case MechanicalUnitType.GeneralMultiAxis:
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = TpsMechUnitImage.ExtMultiAxisButtonImage(true);
                        else
                            Image = TpsMechUnitImage.ExtMultiAxisButtonImage(false);
                        break;

                    // Robot and any type not listed above draw the robot TCP image.
                    default:
                        if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = TpsMechUnitImage.TCPRobotButtonImage(true);
                        else
                            Image = TpsMechUnitImage.TCPRobotButtonImage(false);
                        break;
                }
                base.OnPaint(paintEventData);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}
        }
		private MechanicalUnitType _mechUnitType;
	}
}
