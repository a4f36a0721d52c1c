/*
 * Builds the digital panel for one slot with sixteen inputs and sixteen outputs, each group laid
 * out as two columns of eight. Every field gets the signal it controls and a second signal whose
 * changes DigitalPanel displays. If either lookup fails, the constructor throws
 * InvalidSignalException. Inputs fill list positions 0-15 and outputs 16-31.
 */
namespace TpsViewIntPLC
{
  using System.Drawing;

  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::DC532Panel
  //
  //

  public class DC532Panel : DigitalPanel
  {
    // Constants

    private const string InputFormat = "I{0:D}";
    private const string OutputFormat = "C{0:D}";
    private const int MaxSignals = 16;


    // Constructor

    public DC532Panel(SlotID slot, IOSystem ioSystem) : base(slot)
    {
      // Capacity covers all thirty-two fields.
      this.fields = new System.Collections.Generic.List<DigitalField>(2 * MaxSignals);

      InitializeFields(ioSystem);
    }


    // Instance properties

    public override PanelType Type
    {
      get { return PanelType.DC532; }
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
            OffsetColumn1 + (SpaceColumn * (i >> 3)), OffsetRow1 + (SpaceRow * (i % 8)),
            FieldWidth, FieldHeight);
          // i >> 3 selects the column and i % 8 the row: i = 10 gives Bounds (103, 64, 75, 27),
          // Index "2.2" and Text "I10".
          field.Index = string.Format(IndexFormat, (i >> 3) + 1, i % 8);
          field.Text = string.Format(InputFormat, i);

          name = string.Format(SignalNames.DigitalInput, this.slot, i + 1);
          field.Signal = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.DigitalInput, name);

          // The feedback signal is watched for display and uses the same 1-based number as the
          // input signal.
          name = string.Format(SignalNames.DigitalFBInput, this.slot, i + 1);
          field.SigToDisp = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.SigToDisp == null)
            throw new InvalidSignalException(SignalType.DigitalInput, name);

          this.fields.Add(field);
        }

        for (int i = 0; i < MaxSignals; i++)
        {
          field = new DigitalField();

          field.Bounds = new Rectangle(
            OffsetColumn3 + (SpaceColumn * (i >> 3)), OffsetRow1 + (SpaceRow * (i % 8)),
            FieldWidth, FieldHeight);
          // Outputs start in column 3, so i = 10 gives X 275, Index "4.2" and Text "C26", numbered
          // after the sixteen inputs.
          field.Index = string.Format(IndexFormat, (i >> 3) + 3, i % 8);
          field.Text = string.Format(OutputFormat, i + MaxSignals);

          name = string.Format(SignalNames.DigitalOutput, this.slot, i + 1);
          field.Signal = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.DigitalOutput, name);

          name = string.Format(SignalNames.DigitalFBOutput, this.slot, i + 1);
          field.SigToDisp = (DigitalSignal) ioSystem.GetSignal(name);
          if (field.SigToDisp == null)
            throw new InvalidSignalException(SignalType.DigitalOutput, name);

          this.fields.Add(field);
        }
      }
      catch (InvalidSignalException e)
      {
        // A missing signal goes to the caller. Other failures are only reported, leaving a partial
        // field list.
        throw e;
      }
      catch (System.Exception e)
      {
        HandleException(this, "InitializeFields", e);
      }
    }
  }
}
