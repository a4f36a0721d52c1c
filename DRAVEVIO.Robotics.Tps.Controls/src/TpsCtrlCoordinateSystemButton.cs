/*
 * Shows the active jog coordinate system as a picture button, with a plain and a pressed image for
 * the base, world, tool and work object frames. The constructor loads all eight images through the
 * base class resource manager, sizes the button to the base image and stores the frame. Later
 * frame changes go through CoordinateSystem, which repaints. Each paint sets Image from the frame
 * and the press state and then lets the base class draw it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using Button=DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// This class implements the TP control for a picture button in Tps.
	/// </summary>
	internal class TpsCtrlCoordinateSystemButton: TpsCtrlQuicksetButton
	{
		/// <summary>
		/// TP button constructor.
		/// </summary>
		public TpsCtrlCoordinateSystemButton(CoordinateSystemType type)
		{
			try
			{
                InitializeComponent();
                // Assigned straight to the field, so no repaint is requested here.
                _coordinateSystemType = type;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlCoordinateSystemButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlCoordinateSystemButton", ex);
			}
		}
		
		/// <summary>
		/// The button is sized from the plain base image alone.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
                _imageBase = ResourceManager.GetImage ("TpsQuickSetCoordBase.gif");
                _imageBasePressed = ResourceManager.GetImage ( "TpsQuickSetCoordBaseSel.gif");
                _imageWorld = ResourceManager.GetImage ("TpsQuickSetCoordWorld.gif");
                _imageWorldPressed = ResourceManager.GetImage ("TpsQuickSetCoordWorldSel.gif");
                _imageTool = ResourceManager.GetImage ("TpsQuickSetCoordTool.gif");
                _imageToolPressed = ResourceManager.GetImage ("TpsQuickSetCoordToolSel.gif");
                _imageWorkObject = ResourceManager.GetImage ("TpsQuickSetCoordWobj.gif");
                _imageWorkObjectPressed = ResourceManager.GetImage ("TpsQuickSetCoordWobjSel.gif");
                Size = _imageBase.Size;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}
		
        public CoordinateSystemType CoordinateSystem
		{
			get
			{
				return _coordinateSystemType;
			}
			set
			{
				try
				{
					// Repaints only on a real change.
					if (_coordinateSystemType != value)
					{
					    _coordinateSystemType=value;
				        Invalidate();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set CoordinateSystem", ex);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
                Image = _imageBase;

                // World, Tool and Work have their own images; every other value, such as Global,
                // falls to the default branch and shows the base frame.
                switch (_coordinateSystemType)
				{
                    case CoordinateSystemType.World:
					    // Pressed images apply while the left mouse button is held with the
					    // pointer inside the button, or while the button is selected.
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _imageWorldPressed;
                        else
                            Image = _imageWorld;
                        break;

					case CoordinateSystemType.Tool:
					    if ((ButtonDown && MouseIn)  || ButtonSelected )
                            Image = _imageToolPressed;
                        else
                            Image = _imageTool;
                        break;

					case CoordinateSystemType.Work:
					    if ((ButtonDown && MouseIn) || ButtonSelected )
                            Image = _imageWorkObjectPressed;
                        else
                            Image = _imageWorkObject;
                        break;

					default:
                        if ((ButtonDown && MouseIn)  || ButtonSelected )
                            Image = _imageBasePressed;
                        else
                            Image = _imageBase;
                        break;
                }
                base.OnPaint(paintEventData);
			}
			catch (Exception ex)
			{
				// Paint failures go to HandleException instead of GenerateException.
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}
        }
        private Image _imageBase;
        private Image _imageBasePressed;
		private Image _imageWorld;
        private Image _imageWorldPressed;
        private Image _imageTool;
        private Image _imageToolPressed;
        private Image _imageWorkObject;
        private Image _imageWorkObjectPressed;
		private CoordinateSystemType _coordinateSystemType;
	}
}
