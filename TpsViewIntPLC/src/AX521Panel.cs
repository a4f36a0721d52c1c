/*
 * Builds the analog panel for one slot with four input fields in the first column and four output
 * fields in the third column. Each field is bound to a signal looked up by name in the I/O system.
 * Inputs take list positions 0-3 and outputs 4-7, and AnalogPanel draws and hit-tests them in that
 * order.
 */
namespace TpsViewIntPLC
{
  using System.Drawing;

  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;


  ////////////////////////////////////////////////////////////
  //
  // TpsViewIntPLC::AX521Panel
  //
  //

  public class AX521Panel : AnalogPanel
  {
    // Constants

    private const string InputFormat = "I{0:D}+";
    private const string OutputFormat = "O{0:D}+";
    private const int MaxSignals = 4;


    // Constructor

    public AX521Panel(SlotID slot, IOSystem ioSystem) : base(slot)
    {
      // Capacity covers all eight fields: four inputs plus four outputs.
      this.fields = new System.Collections.Generic.List<AnalogField>(2 * MaxSignals);

      InitializeFields(ioSystem);
    }


    // Instance properties

    public override PanelType Type
    {
      get { return PanelType.AX521; }
    }


    // Private methods

    private void InitializeFields(IOSystem ioSystem)
    {
      try
      {
        AnalogField field;
        string name;

        for (int i = 0; i < MaxSignals; i++)
        {
          field = new AnalogField();

          field.Bounds = new Rectangle(OffsetColumn1,
            OffsetRow1 + (SpaceRow * i), FieldWidth, FieldHeight);
          // For i = 2 this gives Bounds (17, 64, 162, 27), Index "2.2" and Text "I2+". The signal
          // number in the name is 1-based, so i = 2 looks up AI3.
          field.Index = string.Format(IndexFormat, 2, i);
          field.Text = string.Format(InputFormat, i);

          name = string.Format(SignalNames.AnalogInput, this.slot, i + 1);
          field.Signal = (AnalogSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.AnalogInput, name);

          this.fields.Add(field);
        }

        for (int i = 0; i < MaxSignals; i++)
        {
          field = new AnalogField();

          field.Bounds = new Rectangle(OffsetColumn3,
            OffsetRow1 + (SpaceRow * i), FieldWidth, FieldHeight);
          // Outputs use column 3 at x = 189 and group 4, so i = 0 gives Index "4.0" and Text
          // "O0+".
          field.Index = string.Format(IndexFormat, 4, i);
          field.Text = string.Format(OutputFormat, i);

          name = string.Format(SignalNames.AnalogOutput, this.slot, i + 1);
          field.Signal = (AnalogSignal) ioSystem.GetSignal(name);
          if (field.Signal == null)
            throw new InvalidSignalException(SignalType.AnalogOutput, name);

          this.fields.Add(field);
        }
      }
      catch (InvalidSignalException e)
      {
        // A missing signal is passed on to the caller, so the constructor fails. Any other failure
        // is only reported by message box, and the fields built so far are kept.
        throw e;
      }
      catch (System.Exception e)
      {
        HandleException(this, "InitializeFields", e);
      }
    }
  }
}
