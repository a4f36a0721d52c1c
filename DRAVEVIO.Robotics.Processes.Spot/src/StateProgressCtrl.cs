/*
 * Draws a vertical list of states as filled circles with captions beside them, over a downward
 * arrow line, and shows one selected state in its own colour. States are registered in order with
 * AddState and matched by Equals. SetState picks the highlighted entry and repaints only the
 * circle column. OnPaint recomputes the spacing from the current height and state count before
 * each draw.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Processes.Spot
{
	public class StateProgressCtrl : TpsControl
	{
		/// <summary>
		/// Immutable record pairing a state key with its caption and its highlight colour.
		/// </summary>
		private class CtrlState
		{
			private readonly object _state;
			private readonly string _caption;
			private readonly Color _selectedColor;
            public CtrlState(	object state,
								string caption,
								Color selectedColor)
			{
				this._state			= state;
				this._caption		= caption;
				this._selectedColor	= selectedColor;
			}

			public object State
			{
				get { return this._state; }
			}

            public string Caption
			{
				get { return this._caption; }
			}

            public Color SelectedColor
			{
				get { return this._selectedColor; }
			}
		}

        private ArrayList _states       = new ArrayList();
        /// <summary>
        /// -1 means nothing is selected. SetState with an unknown state also gives -1, so every
        /// circle is drawn in StateColor.
        /// </summary>
        private int _selectedIndex      = -1;
        /// <summary>
        /// Top offset of the first circle and the step between circles. Both are set in OnPaint and
        /// read by DrawStates and DrawLabels.
        /// </summary>
        private int _startIndex;
        private int _increment;

        private Size _stateSize         = new Size(16, 16);
		public Size StateSize
		{ 
			get  { return this._stateSize;  }
		}

        private Color _stateColor       = Color.LightGray;
        public Color StateColor
		{ 
			get  { return this._stateColor; }
		}

        public StateProgressCtrl()
		{
		}

        public void AddState(	object   state,
								string   text,
								Color    selectedColor)
		{
			if (state == null)
				throw new ArgumentNullException("state");

			// Keys must be distinct under Equals, because FindStateIndex returns the first match.
			if (this.FindStateIndex(state) != -1)
				throw new ArgumentException("State is already defined");

			// No repaint is requested here, so a new state appears at the next paint.
			this._states.Add(new CtrlState(state, text, selectedColor));
		}

		public void SetState(object state)
		{
			this._selectedIndex = this.FindStateIndex(state);
			// Invalidates only a strip StateSize.Width+1 pixels wide (17 by default) covering the
			// arrow and circles, since the captions do not change.
			this.Invalidate(new Rectangle(0, 0, this.StateSize.Width + 1, this.Height));
		}

		private int FindStateIndex(object state)
		{
			for (int i = 0; i < this._states.Count; i++)
			{
				if (((CtrlState)this._states[i]).State.Equals(state))
					return i;
			}

			return -1;
		}

		private void DrawArrow(PaintEventArgs e)
		{
			int centerX = this.StateSize.Width / 2;

			Rectangle clipRect = new Rectangle(centerX, 0, centerX, this.Height);
			if (e.ClipRectangle.IntersectsWith(clipRect))
			{
				using (Pen pen = new Pen(Color.Black))
				{
					e.Graphics.DrawLine(	pen,
											centerX, 0,
											centerX, this.Height);

					// These two strokes form the arrowhead, 3 pixels to each side and 7 pixels up
					// from the bottom edge.
					e.Graphics.DrawLine(	pen,
											centerX - 3, this.Height - 7,
											centerX, this.Height);

					e.Graphics.DrawLine(	pen,
											centerX + 3, this.Height - 7,
											centerX, this.Height);
				}
			}
		}

		private void DrawStates(PaintEventArgs e)
		{
			using (SolidBrush brush = new SolidBrush(this.StateColor))
			using (Pen pen = new Pen(this.ForeColor))
			{
				// Draw the state as a solid light grey spot
				int    stateY = this._startIndex;		
				for (int i = 0; i < this._states.Count; i++)
				{
					Rectangle rect = new Rectangle(	0,
													stateY,
													this.StateSize.Width,
													this.StateSize.Height);

					// Only the selected circle gets its own brush; all others share the StateColor
					// brush.
					if (i == this._selectedIndex)
					{
						using (SolidBrush stateBrush = new SolidBrush(((CtrlState)this._states[i]).SelectedColor))
							e.Graphics.FillEllipse(stateBrush, rect);
					}
					else
					{
						e.Graphics.FillEllipse(brush, rect);
					}

					stateY += this._increment;
				}
			}
		}

		private void DrawLabels(PaintEventArgs e)
		{
			const int xSpace = 10;
			// Captions start 10 pixels to the right of the circle column, at the same y as their
			// circle.
			int x = this.StateSize.Width + xSpace;

			int    labelY = this._startIndex;			
			using (SolidBrush brush = new SolidBrush(this.ForeColor))
			{
				for (int i = 0; i < this._states.Count; i++)
				{
					e.Graphics.DrawString(	((CtrlState)this._states[i]).Caption,
											this.Font,
											brush,
											x,
											labelY);

					labelY += this._increment;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// The gaps above, between and below the circles are equal. For Height 100 and 3
			// states: (100-48)/4=13 and the step is 29, so the circles sit at y 13, 42 and 71.
			// With no states, the divisor is still 1.
			this._startIndex = (this.Height - this._states.Count * this.StateSize.Height) / (this._states.Count + 1);
			this._increment = this._startIndex + this.StateSize.Height;

			// The arrow is drawn first so that the circles cover it.
			this.DrawArrow(e);
			this.DrawStates(e);
			this.DrawLabels(e);
		}
	}
}
