/*
 * Shared base for analog module panels. Subclasses fill a list of fields, each pairing an analog
 * signal with a cached value and a screen rectangle. Signal Changed events, attached through
 * EventsEnabled, are marshalled to the control's thread and copied into the matching field, and
 * they set the repaint flag so the off-screen buffer is redrawn. Clicks on the left frame of an
 * output field step the signal down, up or to zero, writing both the signal and the cached value.
 * DrawContent paints every field as a value frame, an index frame and an LED that lights while the
 * value is not zero.
 */
namespace TpsViewIntPLC
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Globalization;
  using System.Windows.Forms;

  using DRAVEVIO.Robotics;
  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::AnalogPanel
  //
  //

  public abstract class AnalogPanel : IOPanel
  {
    // Nested types

    protected class AnalogField : SignalField, IDisposable
    {
      // Instance fields

      private AnalogSignal signal;
      private float value;

      // Instance properties

      public AnalogSignal Signal
      {
        get { return this.signal; }
        set { this.signal = value; }
      }

      public float Value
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
      }
    }


    // Constants

    protected const int FieldWidth = 162; // FrameWidth * 2 + 12;
    protected const int FieldHeight = 27; // 26 + 1;

    private const int FrameOffset = 86;
    private const int FrameWidth = 75;

    private const int LEDOffsetX = 144;
    private const int LEDOffsetY = 4;
    private const int LEDWidth = 13; // 12 + 1;
    private const int LEDHeight = 19; // 18 + 1;
    private const int LEDBorder = 2;

    private const int SignWidth = 8;
    private const int SignHeight = 2;
    private const int SignOffset = 5;

    /// <summary>
    /// Width of the decrease and increase click zones at each end of the value frame.
    /// </summary>
    private const int ClickWidth = 24;


    // Instance fields

    protected List<AnalogField> fields;
    private NumberFormatInfo format;


    // Constructor

    protected AnalogPanel(SlotID slot) : base(slot)
    {
      // A fixed "." separator keeps displayed values independent of the current culture.
      this.format = new NumberFormatInfo();
      this.format.NumberDecimalSeparator = ".";
    }


    // Destructor

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Field signals are disposed only on an explicit dispose that has not already run. The
        // base class then releases brushes and buffers.
        if (!IsDisposed)
        {
          if (disposing)
          {
            if (this.fields != null)
            {
              foreach (AnalogField field in this.fields)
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
        // Only a change of state touches subscriptions, so the same handler is not added twice. If
        // a subscription throws partway, the flag keeps its old value.
        if (this.events != value)
        {
          try
          {
            foreach (AnalogField field in this.fields)
            {
              if (value)
              {
                field.Signal.Changed +=
                  new SignalChangedEventHandler(SignalChanged);
              }
              else
              {
                field.Signal.Changed -=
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
        foreach (AnalogField field in this.fields)
        {
          // Only the value frame of an output field reacts. With Bounds.X = 189, a click at X 200
          // decreases, at 260 increases and at 230 zeroes. A click at exactly 213 or 240 changes
          // nothing but still repaints. The loop does not stop at a match.
          if (field.Bounds.Contains(args.X, args.Y))
          {
            if (args.X < field.Bounds.X + FrameWidth)
            {
              if (field.Signal.Type == SignalType.AnalogOutput)
              {
                if (args.X < field.Bounds.X + ClickWidth)
                {
                  DecreaseValue(field);
                }
                else if (args.X > field.Bounds.X + FrameWidth - ClickWidth)
                {
                  IncreaseValue(field);
                }
                else if (args.X > field.Bounds.X + ClickWidth)
                {
                  if (args.X < field.Bounds.X + FrameWidth - ClickWidth)
                  {
                    SetZeroValue(field);
                  }
                }
                Invalidate(field.Bounds);
                // Sets the flag so OnPaint redraws the buffer instead of copying the old image
                // again.
                this.repaint = true;
              }
            }
          }
        }

        base.OnMouseDown(args);
      }
      catch (Exception e)
      {
        HandleException(this, "OnMouseDown", e);
      }
    }


    /// <summary>
    /// Change events may arrive off the UI thread. Invoke runs the update on the control's thread
    /// and blocks until it finishes.
    /// </summary>
    private void SignalChanged(
      object sender, SignalChangedEventArgs args)
    {
      Invoke(
        new SignalChangedEventHandler(SignalPanel_Invoked),
        new object[] { sender, args });
    }


    private void SignalPanel_Invoked(object sender, SignalChangedEventArgs args)
    {
      try
      {
        foreach (AnalogField field in this.fields)
        {
          // Matches by reference to the signal object that raised the event. Only the first
          // matching field is updated.
          if (field.Signal == sender)
          {
            field.Value = args.NewSignalState.Value;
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
      string value;
      SizeF size;

      foreach (AnalogField field in this.fields)
      {
        // Draw the analog field opening/closing button for changing analog
        // value for input and output signal.

        bounds = field.Bounds;
        // Left frame: a 2-pixel foreBrush border around a backBrush interior.
        bounds = new Rectangle(bounds.X, field.Bounds.Y,
          FrameWidth, FieldHeight);

        graphics.FillRectangle(this.foreBrush, bounds);

        bounds.Inflate(-BorderSize, -BorderSize);

        graphics.FillRectangle(this.backBrush, bounds);

        // Output fields get a minus sign near the left edge and a plus sign near the right edge of
        // the value frame, marking the click zones.
        if (field.Signal.Type == SignalType.AnalogOutput)
        {
          bounds = field.Bounds;
          bounds = new Rectangle(
            bounds.X + SignOffset, field.Bounds.Y + SignOffset + 4,
            SignWidth, SignWidth);

          graphics.FillRectangle(this.foreBrush,
            bounds.X, bounds.Y + 3, SignWidth, SignHeight);

          // Moves the sign box from X + 5 to X + 62 (75 - 10 - 8 = 57 further). There a horizontal
          // bar and a 2-pixel vertical bar at X + 65 form the plus.
          bounds.X += FrameWidth - 2 * SignOffset - SignWidth;

          graphics.FillRectangle(this.foreBrush,
            bounds.X, bounds.Y + 3, SignWidth, SignHeight);
          graphics.FillRectangle(this.foreBrush,
            bounds.X + 3, bounds.Y, 2, SignWidth);
        }

        // The value text is centered within the left frame.
        value = WriteFieldValue(field);
        size = graphics.MeasureString(value, NormalFont);

        graphics.DrawString(value, NormalFont, this.foreBrush,
          field.Bounds.X + (FrameWidth - size.Width) / 2,
          field.Bounds.Y + (FieldHeight - size.Height) / 2);

        // Draw the analog value - this is the backdrop of the analog value
        // field with at proper location for the analog value field.

        bounds = field.Bounds;
        bounds = new Rectangle(
          bounds.X + FrameOffset, field.Bounds.Y, FrameWidth, FieldHeight);

        graphics.FillRectangle(this.foreBrush, bounds);

        bounds.Inflate(-BorderSize, -BorderSize);

        graphics.FillRectangle(this.backBrush, bounds);

        // Draw the LED to the analog value field if the analog to value field
        // has a value different from zero. This shows to
        // the user that he or she must return the analog value to zero.

        bounds = field.Bounds;
        // LED at X + 144, inside the right frame that spans X + 86 to X + 161.
        bounds = new Rectangle(
          bounds.X + LEDOffsetX, field.Bounds.Y + LEDOffsetY,
          LEDWidth, LEDHeight);

        graphics.FillRectangle(this.foreBrush, bounds);

        bounds.Inflate(-LEDBorder, -LEDBorder);

        graphics.FillRectangle(
          field.Value != 0 ? this.ledOnBrush : this.ledOffBrush, bounds);

        // Write out the analog value field index and text with proper
        // location.

        size = graphics.MeasureString(field.Index, NormalFont);

        graphics.DrawString(field.Index, NormalFont, this.foreBrush,
          field.Bounds.X + FrameOffset + 4,
          field.Bounds.Y + (FieldHeight - size.Height) / 2);

        size = graphics.MeasureString(field.Text, BoldFont);

        // bounds is now the LED interior at X + 146, so the bold label ends at X + 144,
        // right-aligned against the LED.
        graphics.DrawString(field.Text, BoldFont, this.foreBrush,
          bounds.X - size.Width -2,
          field.Bounds.Y + (FieldHeight - size.Height) / 2);
      }
    }


    // Private methods

    private string WriteFieldValue(AnalogField field)
    {
      // Picks the limit on the same side of zero as the value.
      float maxValue =
        field.Value >= 0 ? field.Signal.MaxValue : field.Signal.MinValue;

      // Larger limits get fewer decimal digits: a limit of 10 gives 2, 500 gives 1 and 2000 gives
      // 0.
      if (maxValue < 10.0F)
      {
        this.format.NumberDecimalDigits = 3;
      }
      else if (maxValue < 100.0F)
      {
        this.format.NumberDecimalDigits = 2;
      }
      else if (maxValue < 1000.0F)
      {
        this.format.NumberDecimalDigits = 1;
      }
      else
      {
        this.format.NumberDecimalDigits = 0;
      }

      // "G5" keeps at most five significant digits with the panel's "." separator, e.g. 3.14159
      // prints as "3.1416".
      return field.Value.ToString("G5", this.format);
    }


    private void SetZeroValue(AnalogField field)
    {
      float value = 0;

      // Writes the signal first, then the cached value that DrawContent shows.
      field.Signal.Value = value;
      field.Value = value;
    }


    private void IncreaseValue(AnalogField field)
    {
      // Each step is 1% of MaxValue. With MaxValue 10, a value of 9.95 would become 10.05, which
      // is not below the limit, so nothing is written.
      float value = field.Value + (field.Signal.MaxValue / 100.0F);

      if (value < field.Signal.MaxValue)
      {
        field.Signal.Value = value;
        field.Value = value;
      }
    }


    private void DecreaseValue(AnalogField field)
    {
      // Adds 1% of MinValue, which moves the value down when MinValue is negative; MinValue -10
      // gives a step of -0.1. The result is written only if it stays above MinValue.
      float value = field.Value + (field.Signal.MinValue / 100.0F);

      if (value > field.Signal.MinValue)
      {
        field.Signal.Value = value;
        field.Value = value;
      }
    }
  }
}
