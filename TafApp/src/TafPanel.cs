/*
 * Provides a plain control that draws an optional image at its top-left corner, unscaled, over the
 * base painting. Assigning Image triggers a repaint through Invalidate. On disposal it disposes
 * its child controls before itself, and it reports its Name as its string form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{
	internal class TafPanel : Control
	{
		private Image _img;

		public Image Image
		{
			get { return _img; }
			set
			{
				try
				{
					_img = value;
					this.Invalidate();
				}
				catch (Exception exc)
				{
					ExceptionHelp.GenerateException(this, "Set Image", exc);
				}
			}
		}

		public TafPanel()
		{
			this.Name = "TafPanel";
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				int i = 0;
				while (this.Controls.Count > 0)
				{
					this.Controls[i].Dispose();
				}
				base.Dispose(disposing);
			}
			catch (Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Dispose", exc);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				base.OnPaint(e);
				if (_img != null)
				{
					e.Graphics.DrawImage(_img, 0, 0);
				}
			}
			catch (Exception exc)
			{
				// Painting errors go to HandleException rather than GenerateException, unlike the
				// other members.
				ExceptionHelp.HandleException(this, "OnPaint", exc);
			}
		}

		public override string ToString()
		{
			return this.Name;
		}
	}
}
