/*
 * Paints a small CPU-load indicator whose colors depend on the current load level. The Value
 * setter stores a new level only when it differs; OnValueChanged then repaints at once and raises
 * ValueChanged. OnPaint picks one color for each drawn piece from parallel four-entry tables
 * indexed by the level. Subscribers are kept in a private delegate field behind explicit
 * add/remove accessors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Controls;
namespace TpsViewIntPLC
{
	public class CPULoadBar : TpsControl
	{
		/// <summary>
		/// The setter is internal, so code outside the assembly can only read the level.
		/// </summary>
		public CPULoad Value
		{
			get
			{
				return _loadLevel;
			}
			internal set
			{
				// Assigning the same level again is ignored, so repeated reports of one level
				// cause no redraw and no event.
				if (_loadLevel != value)
				{
					_loadLevel = value;
					// The field is updated before notification, so handlers that read Value see
					// the new level.
					OnValueChanged(EventArgs.Empty);
				}
			}
		}
		public event EventHandler ValueChanged
		{
			add
			{
				_valueChanged += value;
			}
			remove
			{
				_valueChanged -= value;
			}
		}
		private void OnValueChanged(EventArgs args)
		{
			// Refresh redraws synchronously, so the bar already shows the new level when handlers
			// run.
			this.Refresh();
			// The field is null while no handler is subscribed.
			if (_valueChanged != null)
			{
				_valueChanged(this, args);
			}
		}
		protected override void OnPaint(PaintEventArgs args)
		{
			// The level cast to int must lie in 0..3, because every table has four entries, and
			// any other value throws IndexOutOfRangeException. For example, level 2 gives
			// LineColors2[2], which is (128,232,0), on the next line.
			this.Draw(args.Graphics, LineColors1[(int)_loadLevel], 1, 4, 11, 2);
			this.Draw(args.Graphics, LineColors2[(int)_loadLevel], 1, 6, 9, 2);
			this.Draw(args.Graphics, LineColors3[(int)_loadLevel], 0, 0, 7, 2);
			this.Draw(args.Graphics, PixelColors1[(int)_loadLevel], 9, 2, 2, 2);
			this.Draw(args.Graphics, PixelColors2[(int)_loadLevel], 15, 4, 3, 2);
			this.Draw(args.Graphics, PixelColors3[(int)_loadLevel], 15, 6, 3, 2);
			this.Draw(args.Graphics, PixelColors4[(int)_loadLevel], 15, 8, 3, 2);
			this.Draw(args.Graphics, LineColors4[(int)_loadLevel], 19, 0, 4, 4);
			this.Draw(args.Graphics, LineColors5[(int)_loadLevel], 22, 3, 1, 7);
			this.Draw(args.Graphics, PixelColors5[(int)_loadLevel], 21, 0, 2, 2);
			this.Draw(args.Graphics, PixelColors6[(int)_loadLevel], 17, 7, 2, 3);
			Color color;
			this.Draw(args.Graphics, color = LineColors6[(int)_loadLevel], 4, 0, 16, 2);
			// The base call raises the Paint event after the bar is drawn.
			base.OnPaint(args);
		}
		/// <summary>
		/// Index i of every table holds a color for level i. At index 0 every table is gray
		/// (124,126,126) except LineColors2, which is (197,198,196).
		/// </summary>
		private readonly Color[] LineColors1 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(199, 237, 173),
			Color.FromArgb(214, 244, 198),
			Color.FromArgb(214, 244, 198)
		};
		private readonly Color[] LineColors2 = new Color[]
		{
			Color.FromArgb(197, 198, 196),
			Color.FromArgb(88, 209, 0),
			Color.FromArgb(128, 232, 0),
			Color.FromArgb(119, 232, 0)
		};
		private readonly Color[] LineColors3 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(231, 248, 231),
			Color.FromArgb(252, 255, 233)
		};
		private readonly Color[] LineColors4 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(231, 248, 231),
			Color.FromArgb(252, 255, 233)
		};
		/// <summary>
		/// LineColors5 and PixelColors5 stay gray through index 2 and change only at index 3.
		/// </summary>
		private readonly Color[] LineColors5 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(255, 255, 209)
		};
		private readonly Color[] LineColors6 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(231, 248, 231),
			Color.FromArgb(252, 255, 233)
		};
		private readonly Color[] PixelColors1 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(197, 198, 196),
			Color.FromArgb(139, 239, 42),
			Color.FromArgb(239, 255, 66)
		};
		private readonly Color[] PixelColors2 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(197, 198, 196),
			Color.FromArgb(119, 232, 30),
			Color.FromArgb(232, 248, 66)
		};
		private readonly Color[] PixelColors3 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(197, 198, 196),
			Color.FromArgb(210, 246, 100),
			Color.FromArgb(255, 255, 154)
		};
		private readonly Color[] PixelColors4 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(197, 198, 196),
			Color.FromArgb(139, 239, 42),
			Color.FromArgb(255, 255, 154)
		};
		private readonly Color[] PixelColors5 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(255, 255, 154)
		};
		private readonly Color[] PixelColors6 = new Color[]
		{
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(124, 126, 126),
			Color.FromArgb(210, 246, 100),
			Color.FromArgb(255, 255, 154)
		};
		/// <summary>
		/// Until Value is set, this holds the enum's zero value, which selects index 0 of each
		/// table.
		/// </summary>
		private CPULoad _loadLevel;
		private EventHandler _valueChanged;
	}
}
