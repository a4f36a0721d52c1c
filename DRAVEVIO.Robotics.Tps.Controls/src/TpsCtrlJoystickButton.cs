/*
 * Shows the jog motion mode as a picture button, with plain and pressed images for axes 1-3, 4-6
 * and 7-9 and for linear, reorient and arm modes. The constructor loads the twelve images, sizes
 * the button to the axes 1-3 image and stores the starting mode given by the caller. MotionMode
 * changes the mode later and repaints. JogButton reads MotionMode back to report which mode its
 * tile stands for.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using Button=DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// This class implements the TP control for a picture button in Tps.
	/// </summary>
	internal class TpsCtrlJoystickButton: TpsCtrlQuicksetButton
	{
		/// <summary>
		/// TP button constructor.
		/// </summary>
		public TpsCtrlJoystickButton(MotionModeType mode)
		{
			try
			{
                InitializeComponent();
                // Written to the field after loading, so construction itself requests no repaint.
                _motionModeType=mode;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlJoystickButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlJoystickButton", ex);
			}
		}
		
		private void InitializeComponent()
		{
			try
			{
                _imageAxes1_3 = ResourceManager.GetImage ("TpsQuickSetMotionAxis13.jpg");
                _imageAxes1_3Pressed = ResourceManager.GetImage ("TpsQuickSetMotionAxis13Sel.jpg");
                _imageAxes4_6 = ResourceManager.GetImage ("TpsQuickSetMotionAxis46.jpg" );
                _imageAxes4_6Pressed = ResourceManager.GetImage ("TpsQuickSetMotionAxis46Sel.jpg" );
                _imageAxes7_9 = ResourceManager.GetImage ("TpsQuickSetMotionAxis79.jpg");
                _imageAxes7_9Pressed= ResourceManager.GetImage ("TpsQuickSetMotionAxis79Sel.jpg");
                _imageLinear = ResourceManager.GetImage ("TpsQuickSetMotionLinear.jpg");
                _imageLinearPressed= ResourceManager.GetImage ("TpsQuickSetMotionLinearSel.jpg");
                _imageReorient= ResourceManager.GetImage ("TpsQuickSetMotionReorient.jpg");
                _imageReorientPressed= ResourceManager.GetImage ("TpsQuickSetMotionReorientSel.jpg");
                _imageArm= ResourceManager.GetImage ("TpsQuickSetMotionArm.jpg");
                _imageArmPressed= ResourceManager.GetImage ("TpsQuickSetMotionArmSel.jpg");
				Size = _imageAxes1_3.Size;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		
		public MotionModeType MotionMode
		{
			get
			{
				return _motionModeType;
			}
			set
			{
				try
				{
					// Repaints only when the mode changes.
					if (_motionModeType != value)
					{
					    _motionModeType=value;
				        Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set MotionMode", ex);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
                // The switch has no default branch, so a mode value not listed keeps the plain
                // linear image, even while pressed or selected.
                Image = _imageLinear;

                switch (_motionModeType)
				{
                    case MotionModeType.LinearMode : 
					    // Each case shows its pressed image when the left button is held with the
					    // pointer inside, or when the button is selected.
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _imageLinearPressed;
                        else
                            Image = _imageLinear;
                        break;

                    case MotionModeType.ReorientMode: 
                        if ((ButtonDown && MouseIn) || ButtonSelected)
                            Image = _imageReorientPressed;
                        else
                            Image = _imageReorient;
                        break;

                    case MotionModeType.Axes1_3: 
					    if ((ButtonDown && MouseIn)  || ButtonSelected )
                            Image = _imageAxes1_3Pressed;
                        else
                            Image = _imageAxes1_3;
                        break;

					case MotionModeType.Axes4_6: 
					    if ((ButtonDown && MouseIn)  || ButtonSelected )
                            Image = _imageAxes4_6Pressed;
                        else
                            Image = _imageAxes4_6;
                        break;

					case MotionModeType.Axes7_9: 
					    if ((ButtonDown && MouseIn)  || ButtonSelected )
                            Image = _imageAxes7_9Pressed;
                        else
                            Image = _imageAxes7_9;
                        break;

					// Arm mode has its own pair of images, handled the same way.
					case MotionModeType.ArmMode:
                        if ((ButtonDown && MouseIn) || ButtonSelected)
						    Image = _imageArmPressed;
					    else
						    Image = _imageArm;
					    break;
                }
                base.OnPaint(paintEventData);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}
		}
        private Image _imageAxes1_3;
        private Image _imageAxes1_3Pressed;
		private Image _imageAxes4_6;
        private Image _imageAxes4_6Pressed;
        private Image _imageAxes7_9;
        private Image _imageAxes7_9Pressed;
        private Image _imageLinear;
        private Image _imageLinearPressed;
        private Image _imageReorient;
        private Image _imageReorientPressed;
        private Image _imageArm;
        private Image _imageArmPressed;

		private MotionModeType _motionModeType;
	}
}
