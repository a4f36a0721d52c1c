/*
 * Shows the incremental jog step as a picture button, with plain and pressed images for no
 * increment and for small, medium, large and user-defined steps. Construction loads the ten
 * images, sizes the button to the no-increment image and starts in None. IncrementalMode later
 * changes the step and repaints. Each paint maps the mode to its image pair and the press state to
 * the pressed or plain image before the base class draws it.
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
	internal class TpsCtrlIncrButton: TpsCtrlQuicksetButton
	{
		/// <summary>
		/// TP button constructor.
		/// </summary>
		public TpsCtrlIncrButton()
		{
			try
			{
                InitializeComponent();
                // Assigned to the field directly, so this does not itself invalidate the button.
                _incrementalModeType = IncrementalModeType.None;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlIncrButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlIncrButton", ex);
			}
		}
		
		private void InitializeComponent()
		{
			try
			{
                _cmdNoIncr = ResourceManager.GetImage("TpsQuickSetIncrNo.gif");
                _cmdSmall = ResourceManager.GetImage("TpsQuickSetIncrSmallUp.gif");
				_cmdMedium = ResourceManager.GetImage("TpsQuickSetIncrMediumUp.gif");
				_cmdLarge = ResourceManager.GetImage("TpsQuickSetIncrLargeUp.gif");
				_cmdUserDef = ResourceManager.GetImage("TpsQuickSetIncrUserUp.gif");

                _cmdNoIncr_Pressed = ResourceManager.GetImage("TpsQuickSetIncrNoSel.gif");
                _cmdSmall_Pressed = ResourceManager.GetImage("TpsQuickSetIncrSmallDown.gif");
				_cmdMedium_Pressed = ResourceManager.GetImage("TpsQuickSetIncrMediumDown.gif");
				_cmdLarge_Pressed = ResourceManager.GetImage("TpsQuickSetIncrLargeDown.gif");
				_cmdUserDef_Pressed = ResourceManager.GetImage("TpsQuickSetIncrUserDown.gif");
				
				Size = _cmdNoIncr.Size;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		
		
		
		
		public IncrementalModeType IncrementalMode
		{
			get
			{
				return _incrementalModeType;
			}
			set
			{
				try
				{
					// Unchanged values cause no repaint.
					if (_incrementalModeType != value)
					{
					    _incrementalModeType=value;
				        Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set IncrementalModeType", ex);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
                // The switch has no default branch, so a mode outside the five listed keeps this
                // plain no-increment image, even when pressed or selected.
                Image = _cmdNoIncr;
                switch (_incrementalModeType)
				{
                    case IncrementalModeType.None: 
					    // Pressed means the left button is down with the pointer inside, or the
					    // button is selected. Dragging out of the button or releasing restores the
					    // plain image.
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _cmdNoIncr_Pressed;
                        else
                            Image = _cmdNoIncr;
                        break;

					// Fine maps to the small-step images.
					case IncrementalModeType.Fine: 
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _cmdSmall_Pressed;
                        else
                            Image = _cmdSmall;
                        break;

					case IncrementalModeType.Medium: 
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _cmdMedium_Pressed;
                        else
                            Image = _cmdMedium;
                        break;

					// Extreme maps to the large-step images.
					case IncrementalModeType.Extreme: 
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _cmdLarge_Pressed;
                        else
                            Image = _cmdLarge;
                        break;

					case IncrementalModeType.UserDefined: 
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _cmdUserDef_Pressed;
                        else
                            Image = _cmdUserDef;
                        break;
                }
                base.OnPaint(paintEventData);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}
		}
		
		
		
		
		
        private Image _cmdNoIncr;
        private Image _cmdSmall;
		private Image _cmdMedium;
		private Image _cmdLarge;
		private Image _cmdUserDef;
        
        private Image _cmdNoIncr_Pressed;
        private Image _cmdSmall_Pressed;
		private Image _cmdMedium_Pressed;
		private Image _cmdLarge_Pressed;
		private Image _cmdUserDef_Pressed;
		
		
		IncrementalModeType _incrementalModeType;
	}
}
