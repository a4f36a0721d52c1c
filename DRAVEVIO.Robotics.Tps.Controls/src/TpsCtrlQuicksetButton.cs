/*
 * Base for the picture buttons. Subclasses choose Image in their own OnPaint and then call this
 * OnPaint, which draws it over the client area and overlays a red cross when the button is
 * crossed. It also tracks mouse state for them. ButtonDown is set only by the left button, and
 * MouseIn follows the pointer while that button is held, repainting on each crossing so subclasses
 * can swap between pressed and plain images. ButtonSelected and Crossed also repaint, and Crossed
 * disables the button.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using Button=DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// This class implements the TP control for a picture button in Tps.
	/// </summary>
	internal abstract class TpsCtrlQuicksetButton: Button
	{
		/// <summary>
		/// TP button constructor.
		/// </summary>
		public TpsCtrlQuicksetButton()
		{
			try
			{
				// Created in the base constructor, which runs before any subclass constructor, so
				// subclass InitializeComponent methods can load images through ResourceManager.
				_tpsRM= new TpsResourceManager();
				
				_penCrossed = new Pen(Color.Red);

                InitializeComponent();
                _image=null;
				
				_imageAttribute = new ImageAttributes();
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)    
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlQuicksetButton", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlQuicksetButton", ex);
			}
		}
		
		protected TpsResourceManager ResourceManager
		{
			get
			{
				return _tpsRM;
			}
		}		
		
		/// <summary>
		/// Holds whatever image the subclass last chose; this class only draws it.
		/// </summary>
		protected Image Image
		{
			get
			{
				return _image;
			}
			set
			{
				_image=value;
			}
		}
		/// <summary>
		///  Imposes the restriction that the user should not be able to run the functions for the buttons that are
		///  Crossed. Setting it disables the button, clears the selected field and repaints the button.
		/// </summary>
 		public bool Crossed
 		{
 			set
 			{
 				_crossed=value;	
 				Enabled=!value;
 				ButtonSelected=false;
 				Invalidate();
 				
 			}
 			get
 			{
 				return _crossed;
 			}
 		}

      	void InitializeComponent()
        {
        }

		public bool ButtonSelected
		{
			get
			{
				return _buttonSelected;
			}
			set
			{
				try
				{
					// Repaints on every assignment, even when the value is unchanged.
					_buttonSelected=value;
					Invalidate();
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set ButtonSelected", ex);
				}
			}
		}
		
		
		protected bool MouseIn{get{return _mouseIn;}}
		protected bool ButtonDown{get{return _buttonDown;}}
		protected override void OnMouseDown(MouseEventArgs mouseEventArgs)
		{
			try
			{
				// Only the left mouse button counts as a press; the pointer is taken to be inside
				// because the event arrived on this control.
				_buttonDown=(mouseEventArgs.Button == System.Windows.Forms.MouseButtons.Left);
				_mouseIn=true;
				base.OnMouseDown(mouseEventArgs);
			}
			catch ( Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnMouseDown", ex);
			}
		}
		protected override void OnMouseUp(MouseEventArgs mouseEventArgs)
		{
			try
			{
				// Release clears both flags wherever the pointer is, so the next paint shows the
				// plain image.
				_buttonDown=false;
				_mouseIn=false;
				base.OnMouseUp(mouseEventArgs);
			}
			catch ( Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnMouseUp", ex);
			}
		}
		protected override void OnMouseMove(MouseEventArgs mouseEventArgs)
		{
			try
			{
				// Pointer position is checked only during a left-button press, and a repaint is
				// requested only when the pointer crosses the edge, not on every move.
				if (_buttonDown==true)
				{
					bool mouseIn=ClientRectangle.Contains(mouseEventArgs.X,mouseEventArgs.Y);
					if (mouseIn!=_mouseIn)
					{
						_mouseIn=mouseIn;
						Invalidate();
					}
				}
				base.OnMouseMove(mouseEventArgs);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnMouseMove", ex);
			}
		}
		protected override void OnPaint(PaintEventArgs paintEventData)
		{
			try
			{
				base.OnPaint(paintEventData);
				Graphics graphics = paintEventData.Graphics;
				
				if (_image!=null)
				{
					// Only the top-left 62 by 55 pixel region of the image is scaled into the
					// client rectangle. A 124 by 110 button draws that region at twice its size,
					// and any part of a larger image outside it is not drawn.
					graphics.DrawImage(_image, ClientRectangle, 0, 0, 62, 55, GraphicsUnit.Pixel, _imageAttribute );
				}
				if (_crossed==true)
				{	
					// Two diagonals from corner to corner, drawn after the image so they lie on
					// top of it.
					graphics.DrawLine(_penCrossed, 0, 0, Width, Height );
					graphics.DrawLine(_penCrossed, 0, Height, Width, 0 );
				}	
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnPaint", ex);
			}        
		}
		protected override void Dispose(bool disposing) 
		{
			try 
			{
				// The IsDisposed check keeps a repeated Dispose from disposing the pen or calling
				// the base again.
				if (!IsDisposed)
				{
					if (disposing) 
					{
						if (_penCrossed != null) 
						{
							_penCrossed.Dispose();
							_penCrossed=null;
						}
					} 
					base.Dispose(disposing);
				}
			}
			catch (Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
		private ImageAttributes _imageAttribute;
		private TpsResourceManager _tpsRM;
		private Image _image;
		private bool _crossed;
		private Pen _penCrossed;
		private bool _buttonDown;
		private bool _mouseIn;
		private bool _buttonSelected;
	}
}
