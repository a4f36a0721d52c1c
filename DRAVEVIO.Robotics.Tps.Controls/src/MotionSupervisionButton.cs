/*
 * Shows motion supervision as an on/off picture button. Four images are loaded at construction. On
 * each paint, the current flag chooses the on or off pair, and the mouse and selection state
 * choose the pressed or plain image. The flag starts on, and changing it through MotionSupervision
 * triggers a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Button=DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// This class implements the TP control for a picture button in Tps.
	/// </summary>
	internal class MotionSupervisionButton: TpsCtrlQuicksetButton
    {

		/// <summary>
		/// TP button constructor.
		/// </summary>
		public MotionSupervisionButton()
		{
			try
			{
                InitializeComponent();

                _bMotionSupervision=true;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				// Library GeneralExceptions are passed to ReThrowException; any other exception
				// goes to GenerateException.
				ExceptionHelp.ReThrowException(this, "MotionSupervisionButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "MotionSupervisionButton", ex);
			}
		}
		
		/// <summary>
		/// The button takes the size of the plain on image.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
                _cmdOn = ResourceManager.GetImage("SupervisionOnUp.gif");
                _cmdOn_Pressed = ResourceManager.GetImage("SupervisionOnDown.gif");
                _cmdOff = ResourceManager.GetImage("SupervisionOffUp.gif");
                _cmdOff_Pressed = ResourceManager.GetImage("SupervisionOffDown.gif");

                Size = _cmdOn.Size;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		
		
		public bool MotionSupervision
		{
			get
			{
				return _bMotionSupervision;
			}
			set
			{
				try
				{
					// Repaints only when the value actually changes.
					if (_bMotionSupervision != value)
					{
					    _bMotionSupervision =value;
				        Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set MotionSupervision", ex);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
			   if (_bMotionSupervision == true) 
			   {
					// The pressed image shows while the left button is held with the pointer
					// inside, or whenever the button is selected.
					if ((ButtonDown && MouseIn) || ButtonSelected )
                        Image = _cmdOn_Pressed;
                    else
                        Image = _cmdOn;
			   }
               else    
			   {
					if ((ButtonDown && MouseIn)  || ButtonSelected )
                        Image = _cmdOff_Pressed;
                    else
                        Image = _cmdOff;
			   }
               // The base paint draws the Image chosen above.
               base.OnPaint(paintEventData);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}
        }
        private Image _cmdOn;
        private Image _cmdOn_Pressed;
        private Image _cmdOff;
        private Image _cmdOff_Pressed;
        private bool _bMotionSupervision;
	}
}
