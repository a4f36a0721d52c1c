using System.Drawing;
using System.Windows.Forms;

namespace StdPlot
{
    partial class PlotterDock
    {
        private System.ComponentModel.IContainer components = null;
        private Button buttonZoomY;
        private Button buttonZoomX;
        private ToolTip toolTip;

        protected override void Dispose(bool disposing)
        {
            if (drawBrush != null)
            {
                drawBrush.Dispose();
                drawBrush = null;
            }
            
            if (drawFont != null)
            {
                drawFont.Dispose();
                drawFont = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            
            toolTip = new System.Windows.Forms.ToolTip(components);
            this.buttonZoomY = new System.Windows.Forms.Button();
            this.buttonZoomX = new System.Windows.Forms.Button();
            this.textBoxChangeLimit = new System.Windows.Forms.TextBox();
            this.plotter = new StdPlot.Plotter();            

            this.SuspendLayout();
            // 
            // buttonZoomY
            // 
            this.buttonZoomY.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom)));
            this.buttonZoomY.Image = global::StdPlot.Properties.Resources.ZoomY;
            this.buttonZoomY.Location = new System.Drawing.Point(188, 151);
            this.buttonZoomY.Name = "buttonZoomY";
            this.buttonZoomY.Size = new System.Drawing.Size(23, 23);
            this.buttonZoomY.TabIndex = 1;
            this.toolTip.SetToolTip(buttonZoomY, "Zoom Y");
            this.buttonZoomY.UseVisualStyleBackColor = true;
            this.buttonZoomY.Click += new System.EventHandler(this.buttonZoomY_Click);
            // 
            // buttonZoomX
            // 
            this.buttonZoomX.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom)));
            this.buttonZoomX.Image = global::StdPlot.Properties.Resources.ZoomX;
            this.buttonZoomX.Location = new System.Drawing.Point(188, 122);
            this.buttonZoomX.Name = "buttonZoomX";
            this.buttonZoomX.Size = new System.Drawing.Size(23, 23);
            this.buttonZoomX.TabIndex = 0;
            this.toolTip.SetToolTip(buttonZoomX, "Zoom X");
            this.buttonZoomX.UseVisualStyleBackColor = true;
            this.buttonZoomX.Click += new System.EventHandler(this.buttonZoomX_Click);
            // 
            // textBoxChangeLimit
            // 
            this.textBoxChangeLimit.Location = new System.Drawing.Point(163, 191);
            this.textBoxChangeLimit.Name = "textBoxChangeLimit";
            this.textBoxChangeLimit.Size = new System.Drawing.Size(48, 20);
            this.textBoxChangeLimit.TabIndex = 2;
            this.textBoxChangeLimit.Visible = false;
            this.textBoxChangeLimit.Leave += new System.EventHandler(this.textBoxChangeLimit_Leave);
            this.textBoxChangeLimit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxChangeLimit_KeyPress);
            // 
            // plotter
            // 
            this.plotter.BackColor = System.Drawing.SystemColors.Control;
            this.plotter.Cursor = System.Windows.Forms.Cursors.Default;
            this.plotter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotter.Location = new System.Drawing.Point(50, 50);
            this.plotter.Name = "plotter";
            this.plotter.PreviousScale = null;
            this.plotter.Size = new System.Drawing.Size(132, 124);
            this.plotter.TabIndex = 0;
            this.plotter.TabStop = false;
            // 
            // PlotterDock
            // 
            this.Controls.Add(this.textBoxChangeLimit);
            this.Controls.Add(this.buttonZoomY);
            this.Controls.Add(this.buttonZoomX);
            this.Controls.Add(this.plotter);
            this.Name = "PlotterDock";
            this.Padding = new System.Windows.Forms.Padding(50);
            this.Size = new System.Drawing.Size(232, 224);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.Click += new System.EventHandler(this.PlotterDock_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private TextBox textBoxChangeLimit;
    }
}
