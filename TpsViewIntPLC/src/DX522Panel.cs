/*
 * Builds the digital panel for one slot with eight inputs in the first column and eight outputs in
 * the second. Each field holds a controlled signal and a feedback signal read for display. A
 * failed lookup throws InvalidSignalException out of the constructor. Inputs take list positions
 * 0-7 and outputs 8-15.
 */
namespace TpsViewIntPLC
{
  using System.Drawing;

  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::DX522Panel
  //
  //

  public class DX522Panel : DigitalPanel
  {
    // Constants

    private const string InputFormat = "I{0:D}";
    private const string OutputFormat = "R{0:D}";
    private const int MaxSignals = 8;
    

    // Constructor

    public DX522Panel(SlotID slot, IOSystem ioSystem) : base(slot)
    {
      this.fields = new System.Collections.Generic.List<DigitalField>(2 * MaxSignals);

      InitializeFields(ioSystem);
    }


    // Instance properties

    public override PanelType Type
    {
      get { return PanelType.DX522; }
    }


    // Private methods

    private void InitializeFields(IOSystem ioSystem)
    {
      try
      {
        DigitalField field;
        string name;

        for (int i = 0; i < MaxSignals; i++)
        {
          field = new DigitalField();

          field.Bounds = new Rectangle(
            OffsetColumn1, OffsetRow1 + (SpaceRow * i), FieldWidth, FieldHeight);
          // Group 1 with the row as subindex: i = 3 gives Bounds (17, 90, 75, 27), Index "1.3" and
          // Text "I3", and looks up signal number 4.
          field.Index = string.Format(IndexFormat, 1, i);
          field.Text = string.Format(InputFormat, i);

          name = string.Format(SignalNames.DigitalInput, this.slot, i + 1);
          field.Signal = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.DigitalInput, name);

          name = string.Format(SignalNames.DigitalFBInput, this.slot, i + 1);
          field.SigToDisp = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.SigToDisp == null)
            throw new InvalidSignalException(SignalType.DigitalInput, name);

          this.fields.Add(field);
        }

        for (int i = 0; i < MaxSignals; i++)
        {
          field = new DigitalField();

          // Column 2 at x = 103 sits one SpaceColumn to the right of the inputs; i = 3 gives Index
          // "2.3" and Text "R3".
          field.Bounds = new Rectangle(
            OffsetColumn2, OffsetRow1 + (SpaceRow * i), FieldWidth, FieldHeight);
          field.Index = string.Format(IndexFormat, 2, i);
          field.Text = string.Format(OutputFormat, i);

          name = string.Format(SignalNames.DigitalOutput, this.slot, i + 1);
          field.Signal = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.DigitalOutput, name);

          // The display signal for an output comes from the feedback name format, not the output
          // name.
          name = string.Format(SignalNames.DigitalFBOutput, this.slot, i + 1);
          field.SigToDisp = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.SigToDisp == null)
            throw new InvalidSignalException(SignalType.DigitalOutput, name);

          this.fields.Add(field);
        }
      }
      catch (InvalidSignalException e)
      {
        // A missing signal goes to the caller. Other failures are only reported by message box.
        throw e;
      }
      catch (System.Exception e)
      {
        HandleException(this, "InitializeFields", e);
      }
    }
  }
}
