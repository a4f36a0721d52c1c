/*
 * Builds a jog selector tile. The tile is a panel holding one image button, either a
 * coordinate-system button or a joystick motion-mode button depending on the constructor overload,
 * with a caption label along its bottom edge. Every constructor ends in CreateItems, which builds
 * the panel and label and fixes the tile at 72 by 75. OnResize then stretches the panel, pins the
 * label to the bottom and places the button at the MarginX/MarginY offset. Click handlers and the
 * crossed and selected states are passed to the inner button, and selection also recolours the
 * panel and caption.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for JogButton.
	/// </summary>
	internal class JogButton : TpsControl
	{
		/// <summary>
		/// Height of the caption strip; in the 75-pixel-high tile from CreateItems the label sits
		/// at y = 59.
		/// </summary>
		private const int LabelHeight = 16;

        private TpsCtrlQuicksetButton       _btn;
        private Panel                       _panel;
        private Label                       _label;
        /// <summary>
        /// Chains to the single-argument constructor first, so _label already exists when Text is
        /// assigned.
        /// </summary>
        public JogButton(CoordinateSystemType type, string text) : this(type)
        {
            Text = text;
        }
        /// <summary>
        /// Default 5-pixel inset of the inner button from the tile's top-left corner, horizontally
        /// and vertically.
        /// </summary>
        private int _offsetX = 5;
        private int _offsetY = 5;

        private bool _valid=true;
        
        public JogButton(CoordinateSystemType type)
        {
            _btn = new TpsCtrlCoordinateSystemButton(type);
            CreateItems();
        }
        
        public JogButton(MotionModeType mode, string text, bool visible) : this(mode, text) 
        {
            Visible = visible;
        }
        public JogButton(MotionModeType mode, string text) : this(mode) 
        {
            Text = text;
        }
        public JogButton(MotionModeType mode)
        {
            _btn = new TpsCtrlJoystickButton(mode);
            CreateItems();
        }
        
        /// <summary>
        /// The panel and label are created before Size is assigned because OnResize reads both of
        /// them, together with _btn, which the calling constructor sets beforehand. Colours go
        /// through the private BackColor and ForeColor properties, so the panel and label start
        /// white with black text.
        /// </summary>
        private void CreateItems()
        {
            _panel = new Panel();
            _label = new Label();

            Size = new Size(72, 75);
            _panel.Location = new System.Drawing.Point(0, 0);
            _label.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            _label.Font = TpsFont.Font10b;
            BackColor = Color.White;
            ForeColor = Color.Black;
            Controls.Add(_panel);

            _panel.Controls.Add(_btn);
            _panel.Controls.Add(_label);
        }
        /// <summary>
        /// Handlers are attached to the inner button only, so clicks on the caption or the panel
        /// margin do not raise them.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                _btn.Click += value;
            }
            remove
            {
                _btn.Click -= value;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Example: a 72 by 75 tile with default margins gets a 72 by 16 label at (0, 59) and
            // the button at (5, 5).
            _panel.Size = Size;
            _label.Size = new Size(Width, LabelHeight);
            _label.Location = new System.Drawing.Point(0, Height - _label.Height);
            _btn.Location = new System.Drawing.Point(_offsetX, _offsetY);
            base.OnResize(e);
        }

        public string Text
        {
            get{return _label.Text;}
            set
            {
                _label.Text = value;
                // The caption is hidden when the text is null or empty.
                _label.Visible = _label.Text != null && _label.Text.Length > 0;
            }
        }
        public int MarginX
        {
            get{return _offsetX;}
            set
            {
                _offsetX = value;
                // Re-runs the layout so the button moves at once rather than on the next resize.
                OnResize(EventArgs.Empty);
            }
        }
        public int MarginY
        {
            get{return _offsetY;}
            set
            {
                _offsetY = value;
                OnResize(EventArgs.Empty);
            }
        }

		public bool Valid
		{
			get{return _valid;}
			set
			{
				_valid = value;
			}
		}

        public bool Crossed
        {
            set 
            {
                _btn.Crossed = value;
				// A crossed tile is also deselected through Selected, which resets the panel to
				// white; the inner button clears its own selection as well.
				if (value == true) 
				{
					Selected = false;
				}
            }
        }
        private Color BackColor
        {
            get{return _panel.BackColor;}
            set{_panel.BackColor = _label.BackColor = value;}
        }
        private Color ForeColor
        {
            get{return _label.ForeColor;}
            set{_label.ForeColor = value;}
        }
        public MotionModeType MotionMode
        {
            get
            {
                // A tile built around a coordinate-system button reports Axes1_3.
                MotionModeType mode = MotionModeType.Axes1_3;                        
                if (_btn is TpsCtrlJoystickButton)
                {
                    mode = ((TpsCtrlJoystickButton) _btn).MotionMode;
                }
                return mode;
            }
        }
        public CoordinateSystemType CoordinateSystem
        {
            get
            {
                // A tile built around a joystick button reports Global.
                CoordinateSystemType type = CoordinateSystemType.Global;                        
                if (_btn is TpsCtrlCoordinateSystemButton)
                {
                    type = ((TpsCtrlCoordinateSystemButton) _btn).CoordinateSystem;
                }
                return type;
            }
        }
        public bool Selected
        {
            get{return _btn.ButtonSelected;}
            set
            {
                _btn.ButtonSelected = value;
                // Selected tiles show white text on blue; unselected ones show black text on
                // white.
                BackColor = value ? Color.Blue : Color.White;
                ForeColor = value ? Color.White : Color.Black;
            }
        }
	}
}
