/*
 * Base for digital module panels. Subclasses fill the field list, and each field pairs a signal
 * that clicks act on with a separate signal whose state is shown. EventsEnabled attaches to the
 * display signal's Changed event. Each event is marshalled to the control's thread, turned into an
 * on/off value for the matching field, and sets the repaint flag. A click on an output field
 * inverts its controlled signal, and the LED changes only when the display signal reports back.
 */
namespace TpsViewIntPLC
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  using DRAVEVIO.Robotics;
  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
  using DRAVEVIO.Robotics.Tps.Windows.Forms;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::DigitalPanel
  //
  //

  public abstract class DigitalPanel : IOPanel
  {
    // Nested types

    protected class DigitalField : SignalField, IDisposable
    {
      // Instance fields

      private DigitalSignal signal;
      private DigitalSignal sigToDisp;
      private bool value;

      // Instance properties

      public DigitalSignal Signal
      {
        get { return this.signal; }
        set { this.signal = value; }
      }

      public DigitalSignal SigToDisp
      {
        get { return this.sigToDisp; }
        set { this.sigToDisp = value; }
      }

      public bool Value
      {
        get { return this.value; }
        set { this.value = value; }
      }


      // Instance methods

      public void Dispose()
      {
        if (this.Signal != null)
        {
          this.Signal.Dispose();
          this.Signal = null;
        }
        if (this.SigToDisp != null)
        {
          this.SigToDisp.Dispose();
          this.SigToDisp = null;
        }
      }
    }


    // Constants

    protected const int FieldWidth = 75;
    protected const int FieldHeight = 27; // 26 + 1;

    /// <summary>
    /// Places the LED in the right part of the 75-pixel button, ending at X + 71.
    /// </summary>
    private const int LEDOffsetX = 58; // FieldWidth - 17;
    private const int LEDOffsetY = 4;
    private const int LEDWidth = 13; // 12 + 1;
    private const int LEDHeight = 19; // 18 + 1;
    private const int LEDBorder = 2;


    // Instance fields

    protected List<DigitalField> fields;


    // Constructor

    protected DigitalPanel(SlotID slot) : base(slot)
    {
    }


    // Destructor

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Field signals are released only on an explicit dispose that has not run yet, before the
        // base releases drawing resources.
        if (!IsDisposed)
        {
          if (disposing)
          {
            if (this.fields != null)
            {
              foreach (DigitalField field in this.fields)
              {
                field.Dispose();
              }
              this.fields.Clear();
              this.fields = null;
            }
          }
        }
        base.Dispose(disposing);
      }
      catch (GeneralException e)
      {
        HandleException(this, "Dispose", e);
      }
    }


    // Instance properties

    public override bool EventsEnabled
    {
      get { return this.events; }
      set
      {
        // Subscribes to SigToDisp, not Signal, so the LED tracks the feedback state. The flag
        // changes only if every field succeeded.
        if (this.events != value)
        {
          try
          {
            foreach (DigitalField field in this.fields)
            {
              if (value)
              {
                field.SigToDisp.Changed +=
                  new SignalChangedEventHandler(SignalChanged);
              }
              else
              {
                field.SigToDisp.Changed -=
                  new SignalChangedEventHandler(SignalChanged);
              }
            }
            this.events = value;
          }
          catch (Exception e)
          {
            HandleException(this, "EnableEvents", e);
          }
        }
      }
    }


    // Event handlers

    protected override void OnMouseDown(MouseEventArgs args)
    {
      try
      {
        foreach (DigitalField field in this.fields)
        {
          // Input fields never react. The first output field containing the point is inverted and
          // the search stops.
          if (field.Signal.Type == SignalType.DigitalOutput)
          {
            if (field.Bounds.Contains(args.X, args.Y))
            {
              field.Signal.Invert();
              break;
            }
          }
        }

        base.OnMouseDown(args);
      }
      catch (GeneralException e)
      {
        // Only GeneralException is reported here; other exceptions from the click propagate to the
        // caller.
        HandleException(this, "OnMouseDown", e);
      }
    }


    private void SignalChanged(
      object sender, SignalChangedEventArgs args)
    {
      // Runs the update on the control's thread and blocks the raising thread until it is done.
      Invoke(
        new SignalChangedEventHandler(SignalPanel2_Invoked),
        new object[] { sender, args });
    }


    private void SignalPanel2_Invoked(object sender, SignalChangedEventArgs args)
    {
      try
      {
        foreach (DigitalField field in this.fields)
        {
          if (field.SigToDisp == sender)
          {
            // Only a state of exactly 1.0 counts as on; any other value turns the LED off.
            if (args.NewSignalState.Value == 1.0F)
            {
              field.Value = true;
            }
            else
            {
              field.Value = false;
            }
            Invalidate(field.Bounds);
            this.repaint = true;
            break;
          }
        }
      }
      catch (Exception e)
      {
        HandleException(this, "SignalChanged", e);
      }
    }


    protected override void DrawContent(Graphics graphics)
    {
      // Draw the bitmap background for the input/output menu form.
      graphics.DrawImage(this.backImage, 0, 0);

      Rectangle bounds;
      SizeF size;

      foreach (DigitalField field in this.fields)
      {
        // Draw the button for activating any of the outputs.

        bounds = field.Bounds;

        // Draws a 2-pixel border around the button's background.
        graphics.FillRectangle(this.foreBrush, bounds);

        bounds.Inflate(-BorderSize, -BorderSize);

        graphics.FillRectangle(this.backBrush, bounds);

        // Draw output value shown by the LED to the buttons.

        bounds = field.Bounds;
        bounds = new Rectangle(
          bounds.X + LEDOffsetX, field.Bounds.Y + LEDOffsetY,
          LEDWidth, LEDHeight);

        graphics.FillRectangle(this.foreBrush, bounds);

        bounds.Inflate(-LEDBorder, -LEDBorder);

        graphics.FillRectangle(field.Value ? this.ledOnBrush : this.ledOffBrush, bounds);

        // Write out the buttons output index and text with proper location.

        size = graphics.MeasureString(field.Index, NormalFont);

        // The index text sits 4 pixels from the button's left edge, vertically centered.
        graphics.DrawString(field.Index, NormalFont,
          this.foreBrush, field.Bounds.X + 4, field.Bounds.Y + (FieldHeight - size.Height) / 2);

        size = graphics.MeasureString(field.Text, BoldFont);

        // bounds is now the LED interior at X + 60, so the label ends 3 pixels to its left, at X +
        // 57.
        graphics.DrawString(field.Text, BoldFont,
          this.foreBrush, bounds.X - size.Width - 3, field.Bounds.Y + (FieldHeight - size.Height) / 2);
      }
    }
  }
}
