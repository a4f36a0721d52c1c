/*
 * Common control base for the module panels. It holds the slot, the brushes, the background image
 * and double-buffered painting, and a factory picks the concrete panel for a module type. OnPaint
 * calls the subclass's DrawContent into an off-screen bitmap only when the repaint flag is set or
 * the buffer was recreated, then copies the bitmap to the screen. EventsEnabled and Type are
 * virtual defaults that the panels override. Errors in painting and disposal are shown to the user
 * through HandleException rather than rethrown.
 */
namespace TpsViewIntPLC
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using DRAVEVIO.Robotics.Controllers;
  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
  using DRAVEVIO.Robotics.Tps.Windows.Forms;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::IOPanel
  //
  //

  public abstract class IOPanel : TpsControl
  {
    // Constants

    protected const string IndexFormat = "{0:D}.{1:D}";
    protected const int PanelWidth = 368;
    protected const int PanelHeight = 300;

    /// <summary>
    /// Columns sit SpaceColumn (86) apart at 17, 103 and 189; rows start at 12 and step by 26.
    /// </summary>
    protected const int OffsetColumn1 = 17;
    protected const int OffsetColumn2 = 103;
    protected const int OffsetColumn3 = 189;
    protected const int OffsetRow1 = 12;
    protected const int SpaceColumn = 86;
    protected const int SpaceRow = 26;
    protected const int BorderSize = 2;

    protected static readonly Color PanelColor = Color.FromArgb(231, 227, 231);
    protected static readonly Font NormalFont = TpsFont.Font10;
    protected static readonly Font BoldFont = TpsFont.Font10b;

    // Nested types

    protected abstract class SignalField
    {
      // Instance fields

      private Rectangle bounds;
      private string index;
      private string text;

      // Instance properties

      public Rectangle Bounds
      {
        get { return bounds; }
        set { bounds = value; }
      }

      public String Index
      {
        get { return index; }
        set { index = value; }
      }

      public String Text
      {
        get { return text; }
        set { text = value; }
      }
    }

    /// <summary>
    /// Each name takes the slot as {0} and the 1-based signal number as {1}.
    /// </summary>
    protected static class SignalNames
    {
      // Constants

      public const string DigitalInput
        = "PLC_FWDSIG_IN_{0}_DI{1:D}";
      public const string DigitalFBInput
        = "PLC_FWDSIG_IN_{0}_DI{1:D}";
      public const string DigitalOutput
        = "PLC_FWDSIG_OUT_{0}_DO{1:D}";
      public const string DigitalFBOutput
        = "PLC_FBSIG_IN_{0}_DO{1:D}";
      public const string AnalogInput
        = "PLC_FWDSIG_IN_{0}_AI{1:D}";
      public const string AnalogOutput
        = "PLC_FWDSIG_OUT_{0}_AO{1:D}";
    }


    // Instance fields

    protected SlotID slot;
    /// <summary>
    /// events records whether field handlers are attached; repaint tells OnPaint to redraw the
    /// buffer before copying it.
    /// </summary>
    protected bool events;
    protected bool repaint;

    protected SolidBrush backBrush;
    protected SolidBrush foreBrush;
    protected SolidBrush ledOffBrush;
    protected SolidBrush ledOnBrush;

    protected Image backImage;
    /// <summary>
    /// Off-screen bitmap and the Graphics that draws into it, recreated whenever the client size
    /// changes.
    /// </summary>
    private Bitmap bufferImage;
    private Graphics offScreen;


    // Creator

    public static IOPanel Create(
      PanelType type, SlotID slot, IOSystem ioSystem)
    {
      // Returns null for any other type, including None. The panel constructors can throw
      // InvalidSignalException when a signal is missing.
      switch (type)
      {
        case PanelType.DC532:
          return new DC532Panel(slot, ioSystem);

        case PanelType.DX522:
          return new DX522Panel(slot, ioSystem);

        case PanelType.AX521:
          return new AX521Panel(slot, ioSystem);
      }
      return null;
    }


    // Constructor

    protected IOPanel(SlotID slot)
    {
      this.slot = slot;
      this.events = false;
      this.repaint = false;

      this.backBrush = new SolidBrush(PanelColor);
      this.foreBrush = new SolidBrush(PanelColors.Black);
      this.ledOffBrush = new SolidBrush(PanelColors.Gray);
      this.ledOnBrush = new SolidBrush(PanelColors.Orange);

      // Every panel starts from the same module background image, which DrawContent draws first.
      this.backImage = Images.IOModule;
    }


    // Destructor

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Managed resources are released only on explicit disposal and only once; base.Dispose
        // runs either way.
        if (!IsDisposed)
        {
          if (disposing)
          {
            if (this.backBrush != null)
            {
              this.backBrush.Dispose();
            }
            if (this.foreBrush != null)
            {
              this.foreBrush.Dispose();
            }
            if (this.ledOffBrush != null)
            {
              this.ledOffBrush.Dispose();
            }
            if (this.ledOnBrush != null)
            {
              this.ledOnBrush.Dispose();
            }

            if (this.backImage != null)
            {
              this.backImage.Dispose();
            }
            if (this.bufferImage != null)
            {
              this.bufferImage.Dispose();
            }
            if (this.offScreen != null)
            {
              this.offScreen.Dispose();
            }
          }
        }
        base.Dispose(disposing);
      }
      catch (Exception e)
      {
        HandleException(this, "Dispose", e);
      }
    }


    // Instance properties

    public SlotID Slot
    {
      get { return this.slot; }
    }

    public virtual PanelType Type
    {
      // Base panels report None; each concrete panel returns its own type.
      get { return PanelType.None; }
    }

    public virtual bool EventsEnabled
    {
      get { return this.events; }
      // The setter ignores the value, so a panel that does not override it never subscribes to
      // anything.
      set
      {
      }
    }


    // Instance methods

    protected void HandleException(object obj, string method, Exception ex)
    {
      // The message box is owned by the grandparent control when there is one, else by none.
      GTPUMessageBox.Show((Parent != null && Parent.Parent != null) ? Parent.Parent : null, null,
        string.Format("A fatal exception has occured in {0} of {1}, {2})",
        method, obj.GetType().ToString(), ex.Message));
    }


    // Event handlers

    protected override void OnPaint(PaintEventArgs args)
    {
      try
      {
        // Create buffers if it's a resize or first call.

        if ((this.bufferImage == null) || (this.bufferImage.Size != ClientSize))
        {
          // The old bitmap and Graphics are disposed before replacement. The new buffer has no
          // content yet, so repaint is set to force a full draw.
          if (this.bufferImage != null)
          {
            this.bufferImage.Dispose();
          }
          if (this.offScreen != null)
          {
            this.offScreen.Dispose();
          }

          this.bufferImage = new Bitmap(ClientSize.Width, ClientSize.Height);
          this.offScreen = Graphics.FromImage(this.bufferImage);

          this.repaint = true;
        }

        // Paint contents in off screen (buffer) graphics.

        if (this.repaint)
        {
          // Without this flag OnPaint only copies the existing buffer, so any change to field data
          // must set repaint as well as invalidate.
          this.repaint = false;
          DrawContent(this.offScreen);
        }

        // Blit image buffer to window graphics.

        args.Graphics.DrawImage(this.bufferImage, 0, 0);

        base.OnPaint(args);
      }
      catch (Exception e)
      {
        HandleException(this, "OnPaint", e);
      }
    }


    /// <summary>
    /// Left empty so the background is not erased before the buffer is copied over the whole client
    /// area.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }


    // Override methods

    protected virtual void DrawContent(Graphics graphics)
    {
    }
  }
}
