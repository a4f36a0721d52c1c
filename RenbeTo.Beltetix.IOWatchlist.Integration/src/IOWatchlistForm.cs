/*
 * Hosts the IO watchlist control in a dialog without minimize or maximize boxes and keeps its
 * window bounds in the control's settings file. The caller fetches the control with
 * GetIOWatchlistControl to initialize it, then calls ReadSize before showing the form; ReadSize
 * restores the saved bounds and sets a flag after which every move or resize writes the current
 * bounds back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using RenbeTo.Beltetix.Misc;
using RenbeTo.Beltetix.Controls;

namespace RenbeTo.Beltetix.IOWatchlist.Integration {
    public class IOWatchlistForm : System.Windows.Forms.Form {
        private bool initialized = false;
        private System.ComponentModel.IContainer components;
        private IOWatchlistControl ioWatchlistControl;

        /// <summary>
        /// The default font is set before InitializeComponent and pushed to each child afterwards,
        /// replacing the Tahoma font the designer code gives the control.
        /// </summary>
        public IOWatchlistForm() {
            this.Font = UISettings.DefaultFont;
            InitializeComponent();

            foreach(Control control in Controls) {
                control.Font = this.Font;
            }
            MinimumSize = new Size(400, 400);
        }

        public IOWatchlistControl GetIOWatchlistControl() {
            return ioWatchlistControl;
        }

        public void ReadSize() {
            int left, top, width, height;
            if(ioWatchlistControl.ReadWindowPositionFromSettingsFile(out left, out top, out width, out height)) {
                // Saved bounds are used only when their left and top edges lie within the primary
                // screen's width and height; otherwise the form keeps its parent-centered start
                // position.
                if(Screen.PrimaryScreen.Bounds.Width > left) {
                    if(Screen.PrimaryScreen.Bounds.Height > top) {
                        this.StartPosition = FormStartPosition.Manual;
                        this.Left = left;
                        this.Top = top;
                        this.Width = width;
                        this.Height = height;
                    }
                }
            }
            initialized = true;
        }

        protected override void OnMove(EventArgs e) {
            base.OnMove(e);
            // Until ReadSize sets initialized, moves and resizes from construction and layout are
            // not saved, so they cannot overwrite the stored position.
            if(initialized)
                ioWatchlistControl.SaveWindowPositionToSettingsFile(
                    this.Left, this.Top, this.Width, this.Height);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if(initialized)
                ioWatchlistControl.SaveWindowPositionToSettingsFile(
                    this.Left, this.Top, this.Width, this.Height);
        }

        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if(components != null) {
                    components.Dispose();
                }
                if(ioWatchlistControl != null) {
                    ioWatchlistControl.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.ioWatchlistControl = new RenbeTo.Beltetix.IOWatchlist.Integration.IOWatchlistControl();
            this.SuspendLayout();
            // 
            // ioWatchlist
            // 
            this.ioWatchlistControl.AutoSize = true;
            this.ioWatchlistControl.BackColor = System.Drawing.SystemColors.Control;
            this.ioWatchlistControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ioWatchlistControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ioWatchlistControl.Location = new System.Drawing.Point(0, 0);
            this.ioWatchlistControl.Name = "ioWatchlist";
            this.ioWatchlistControl.Size = new System.Drawing.Size(410, 410);
            this.ioWatchlistControl.TabIndex = 0;
            // 
            // BCWrapperDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(410, 410);
            this.Controls.Add(this.ioWatchlistControl);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BCWrapperDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "BCWrapperDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }


}
