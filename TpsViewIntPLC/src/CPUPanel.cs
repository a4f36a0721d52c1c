/*
 * Draws a PLC processor module and keeps its LEDs, load bars and small LCD display in step with
 * controller I/O signals, while its buttons pulse or write output signals back to the PLC. The
 * constructor builds the child controls, assigns their images, then has InitializeSignals fetch
 * every signal, read the starting values and subscribe five Changed handlers. Each handler queues
 * work onto the UI thread, where the value goes through the Load, Battery or RunMode setters or
 * straight to the error LED. The shown run mode depends on both the IsConnected output and the
 * RunMode input, so the handlers for either signal read the other one. The diagnosis button steps
 * through the error detail signals, which are read only when pressed, and Esc or Ok returns the
 * display to the run mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
namespace TpsViewIntPLC
{
	/// <summary>
	/// Mirrors the PLC system signals on a drawn processor module. Signal handlers never touch
	/// controls directly; each queues its work onto the UI thread with BeginInvoke.
	/// </summary>
	public class CPUPanel : TpsControl
	{
		/// <summary>
		/// type is stored only so OnPaint can draw its name. ioSystem is used only during
		/// construction and is not kept, so signals cannot be fetched again later.
		/// </summary>
		public CPUPanel(CPUType type, IOSystem ioSystem)
		{
			// Starts true because InitializeSignals attaches the five handlers itself.
			// EventsEnabled only attaches or detaches them when the flag actually changes.
			this._events = true;
			// White brush used only to draw the type name in OnPaint; Dispose releases it.
			this._brush = new SolidBrush(Color.White);
			// Placeholder until InitializeSignals reads the real role from
			// PLC_SYSSIG_OUT_IsMaster.
			this._appRole = ApplicationRole.Master;
			this._cpuType = type;
			// Reseted, no error and no diagnosis level are starting values; InitializeSignals
			// replaces the run mode from live signal values.
			this._runMode = RunMode.Reseted;
			this._errorState = ErrorState.None;
			this._diagLevel = DiagnosisLevel.None;
			// Must run before InitializeSignals, which sets RunMode and batteryBar and so needs
			// the child controls to exist.
			this.InitializeComponent();
			// Needs the buttons and display from InitializeComponent, because it assigns their
			// Image and BackColor.
			this.InitializeImages();
			this.InitializeSignals(ioSystem);
		}
		/// <summary>
		/// The brush and signals are released only when disposing is true and the control is not
		/// yet marked disposed; otherwise only base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!base.IsDisposed && disposing)
				{
					if (this._brush != null)
					{
						this._brush.Dispose();
					}
					// Detaches each subscribed handler before disposing that signal.
					this.DisposeSignals();
				}
				// Any exception here is shown through HandleException, which needs Parent.Parent
				// to still be set.
				base.Dispose(disposing);
			}
			catch (Exception e)
			{
				this.HandleException(this, "Dispose", e);
			}
		}
		public CPUType Type
		{
			get
			{
				return this._cpuType;
			}
		}
		/// <summary>
		/// Until the first CpuLoad change arrives, _cpuLoad holds the enum's default value and the
		/// bar shows CPULoad.None from InitializeComponent.
		/// </summary>
		public CPULoad Load
		{
			get
			{
				return this._cpuLoad;
			}
			internal set
			{
				// A repeated value neither repaints the bar nor raises LoadChanged.
				if (this._cpuLoad != value)
				{
					this._cpuLoad = value;
					this.loadBar.Value = value;
					this.OnLoadChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// InitializeSignals writes the bar but not _batteryLoad, so the field keeps the enum
		/// default. The first Changed event therefore normally passes the equality check and raises
		/// BatteryChanged, even when the bar already shows that level.
		/// </summary>
		public BatteryLoad Battery
		{
			get
			{
				return this._batteryLoad;
			}
			internal set
			{
				if (this._batteryLoad != value)
				{
					this._batteryLoad = value;
					this.batteryBar.Value = value;
					this.OnBatteryChanged(EventArgs.Empty);
				}
			}
		}
		public ApplicationRole Role
		{
			get
			{
				return this._appRole;
			}
			// The IsMaster output is written first: 1 for Master, 0 for Slave. If that signal is
			// missing, only the local field changes.
			set
			{
				if (this._appRole != value)
				{
					if (this._outputIsMaster != null)
					{
						// The float written is 1 for Master and 0 for Slave.
						this._outputIsMaster.Value = (float)((value == ApplicationRole.Master) ? 1 : 0);
					}
					this._appRole = value;
				}
			}
		}
		public RunMode RunMode
		{
			get
			{
				return this._runMode;
			}
			// There is no equality check, so every assignment redraws the display. This relies on
			// the enum order Reseted < Stopped < Running. The power LED is lit in Stopped and
			// Running, the mode LED only in Running.
			internal set
			{
				this.powerBox.State = (value >= RunMode.Stopped);
				this.modeBox.State = (value >= RunMode.Running);
				// Also runs while a diagnosis page is on screen, replacing that text; _diagLevel
				// itself is not reset here.
				this.display.ShowRunMode(value);
				this._runMode = value;
			}
		}
		public bool EventsEnabled
		{
			get
			{
				return this._events;
			}
			// Toggles only the five handlers that InitializeSignals attaches. The error detail
			// signals are read on demand and never subscribed.
			set
			{
				if (this._events != value)
				{
					this._events = value;
					if (value)
					{
						// Subscribes the same five handlers, in the same order, that
						// InitializeSignals attaches.
						this._outputIsConnected.Changed += this.OutputIsConnected_Changed;
						this._inputRunMode.Changed += this.InputRunMode_Changed;
						this._inputBattLoad.Changed += this.InputBattLoad_Changed;
						this._inputCpuLoad.Changed += this.InputCpuLoad_Changed;
						this._inputErrorState.Changed += this.InputErrorState_Changed;
						// Returning here skips the detach block below.
						return;
					}
					this._outputIsConnected.Changed -= this.OutputIsConnected_Changed;
					this._inputRunMode.Changed -= this.InputRunMode_Changed;
					this._inputBattLoad.Changed -= this.InputBattLoad_Changed;
					this._inputCpuLoad.Changed -= this.InputCpuLoad_Changed;
					this._inputErrorState.Changed -= this.InputErrorState_Changed;
				}
			}
		}
		/// <summary>
		/// Custom accessors store the handlers in _loadChanged, and OnLoadChanged invokes them.
		/// They are raised from the Load setter, which runs on the UI thread when called from the
		/// CpuLoad handler.
		/// </summary>
		public event EventHandler LoadChanged
		{
			add
			{
				this._loadChanged = (EventHandler)Delegate.Combine(this._loadChanged, value);
			}
			remove
			{
				this._loadChanged = (EventHandler)Delegate.Remove(this._loadChanged, value);
			}
		}
		public event EventHandler BatteryChanged
		{
			add
			{
				this._batteryChanged = (EventHandler)Delegate.Combine(this._batteryChanged, value);
			}
			remove
			{
				this._batteryChanged = (EventHandler)Delegate.Remove(this._batteryChanged, value);
			}
		}
		/// <summary>
		/// Each missing signal throws InvalidSignalException, which escapes the constructor. Any
		/// other failure is shown in a message box, and the signals not yet fetched stay null.
		/// </summary>
		private void InitializeSignals(IOSystem ioSystem)
		{
			try
			{
				// If GetSignal returns a signal of another type, this cast throws
				// InvalidCastException. The general catch below turns that into a message box, and
				// every signal after that point stays null.
				this._outputIsMaster = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_IsMaster");
				if (this._outputIsMaster == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_IsMaster");
				}
				// Only an exact 1 means Master; any other value gives Slave.
				this._appRole = ((this._outputIsMaster.Value == 1f) ? ApplicationRole.Master : ApplicationRole.Slave);
				this._outputIsConnected = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_IsConnected");
				if (this._outputIsConnected == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_IsConnected");
				}
				// Subscribed before the initial run mode is computed, so a change after this line
				// still reaches the handler.
				this._outputIsConnected.Changed += this.OutputIsConnected_Changed;
				this._inputRunMode = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_RunMode");
				if (this._inputRunMode == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_RunMode");
				}
				this._inputRunMode.Changed += this.InputRunMode_Changed;
				// Both IsConnected and RunMode must be fetched before this point. A disconnected
				// PLC shows Reseted whatever the run input says.
				if (this._outputIsConnected.Value == 0f)
				{
					this.RunMode = RunMode.Reseted;
				}
				else
				{
					if (this._inputRunMode.Value == 0f)
					{
						this.RunMode = RunMode.Stopped;
					}
					else
					{
						this.RunMode = RunMode.Running;
					}
				}
				// BattLoad, CpuLoad and the error signals are cast to GroupSignal and read through
				// Value or GroupValue, not as single bits.
				this._inputBattLoad = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_BattLoad");
				if (this._inputBattLoad == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_BattLoad");
				}
				this._inputBattLoad.Changed += this.InputBattLoad_Changed;
				// The raw group value is shifted by one: raw 0 gives (BatteryLoad)1, raw 2 gives
				// 3. This writes the bar directly, so _batteryLoad and BatteryChanged are not
				// updated at startup.
				this.batteryBar.Value = (BatteryLoad)((int)this._inputBattLoad.Value + 1);
				this._inputCpuLoad = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_CpuLoad");
				if (this._inputCpuLoad == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_CpuLoad");
				}
				this._inputCpuLoad.Changed += this.InputCpuLoad_Changed;
				// Start, stop and the two reset outputs are never subscribed; they are only pulsed
				// by the button handlers.
				this._outputProgStart = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_ProgStart");
				if (this._outputProgStart == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_ProgStart");
				}
				this._outputProgStop = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_ProgStop");
				if (this._outputProgStop == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_ProgStop");
				}
				this._outputResetWarm = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_ResetWarm");
				if (this._outputResetWarm == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_ResetWarm");
				}
				this._outputResetCold = (DigitalSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_ResetCold");
				if (this._outputResetCold == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_ResetCold");
				}
				this._inputErrorState = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrState");
				if (this._inputErrorState == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrState");
				}
				this._inputErrorState.Changed += this.InputErrorState_Changed;
				// The class, component, device, module, channel and code signals are read only in
				// DiagButton_Click.
				this._inputErrorClass = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrClass");
				if (this._inputErrorClass == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrClass");
				}
				this._inputErrorComp = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrComp");
				if (this._inputErrorComp == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrComp");
				}
				this._inputErrorDevice = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrDevice");
				if (this._inputErrorDevice == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrDevice");
				}
				this._inputErrorModule = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrModule");
				if (this._inputErrorModule == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrModule");
				}
				this._inputErrorChannel = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrChannel");
				if (this._inputErrorChannel == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrChannel");
				}
				this._inputErrorCode = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_IN_ErrCode");
				if (this._inputErrorCode == null)
				{
					throw new InvalidSignalException(SignalType.DigitalInput, "PLC_SYSSIG_IN_ErrCode");
				}
				// Written only by OkButton_Click.
				this._outputErrorState = (GroupSignal)ioSystem.GetSignal("PLC_SYSSIG_OUT_ErrState");
				if (this._outputErrorState == null)
				{
					throw new InvalidSignalException(SignalType.DigitalOutput, "PLC_SYSSIG_OUT_ErrState");
				}
			}
			catch (InvalidSignalException e)
			{
				// Rethrown so a missing signal reaches the constructor's caller instead of being
				// shown in a message box.
				throw e;
			}
			catch (Exception e2)
			{
				this.HandleException(this, "InitializeSignals", e2);
			}
		}
		/// <summary>
		/// Up and down get the NoButton image and stay disabled. The background image is painted in
		/// OnPaint, not set as a control property.
		/// </summary>
		private void InitializeImages()
		{
			this._backImage = Images.CpuModule;
			runButton.Image = Images.RunButton;
			diagButton.Image = Images.DiagButton;
			valueButton.Image = Images.WarmButton;
			configButton.Image = Images.ColdButton;
			escButton.Image = Images.ESCButton;
			okButton.Image = Images.OKButton;
			upButton.Image = Images.NoButton;
			downButton.Image = Images.NoButton;
			// Same grey as the panel background, so the LCD display blends into the drawn module.
			this.display.BackColor = this.PanelColor;
		}
		/// <summary>
		/// Creates and places the 14 child controls at fixed pixel positions, with scaling based on
		/// 96 DPI. Button images are null here and set later in InitializeImages. The up and down
		/// buttons are disabled and have no Click handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.display = new LCDDisplay();
			this.loadBar = new CPULoadBar();
			this.batteryBar = new BatteryBar();
			this.configButton = new Button();
			this.valueButton = new Button();
			this.downButton = new Button();
			this.upButton = new Button();
			this.okButton = new Button();
			this.escButton = new Button();
			this.diagButton = new Button();
			this.errorBox = new LEDBox();
			this.powerBox = new LEDBox();
			this.modeBox = new LEDBox();
			this.runButton = new Button();
			base.SuspendLayout();
			this.display.Location = new Point(77, 51);
			this.display.Size = new Size(106, 30);
			this.loadBar.Location = new Point(23, 43);
			this.loadBar.Name = "loadBar";
			this.loadBar.Size = new Size(24, 8);
			this.loadBar.Value = CPULoad.None;
			this.batteryBar.Location = new Point(52, 143);
			this.batteryBar.Name = "batteryPack";
			this.batteryBar.Size = new Size(11, 26);
			this.batteryBar.Value = BatteryLoad.None;
			this.configButton.BackColor = SystemColors.ControlDark;
			this.configButton.BackgroundImage = null;
			this.configButton.BorderStyle = BorderStyle.None;
			this.configButton.Font = TpsFont.Font12b;
			this.configButton.Image = null;
			this.configButton.Location = new Point(144, 166);
			this.configButton.Size = new Size(32, 24);
			this.configButton.TabIndex = 17;
			this.configButton.Text = "";
			this.configButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.configButton.Click += this.ConfigButton_Click;
			this.valueButton.BackColor = SystemColors.ControlDark;
			this.valueButton.BackgroundImage = null;
			this.valueButton.BorderStyle = BorderStyle.None;
			this.valueButton.Font = TpsFont.Font12b;
			this.valueButton.Image = null;
			this.valueButton.Location = new Point(96, 166);
			this.valueButton.Size = new Size(32, 24);
			this.valueButton.TabIndex = 16;
			this.valueButton.Text = "";
			this.valueButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.valueButton.Click += this.ValueButton_Click;
			this.downButton.BackColor = SystemColors.ControlDark;
			this.downButton.BackgroundImage = null;
			this.downButton.BorderStyle = BorderStyle.None;
			this.downButton.Font = TpsFont.Font12b;
			this.downButton.Image = null;
			this.downButton.Location = new Point(144, 225);
			this.downButton.Size = new Size(32, 24);
			this.downButton.TabIndex = 15;
			this.downButton.Text = "";
			this.downButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.downButton.Enabled = false;
			this.upButton.BackColor = SystemColors.ControlDark;
			this.upButton.BackgroundImage = null;
			this.upButton.BorderStyle = BorderStyle.None;
			this.upButton.Font = TpsFont.Font12b;
			this.upButton.Image = null;
			this.upButton.Location = new Point(144, 195);
			this.upButton.Size = new Size(32, 24);
			this.upButton.TabIndex = 14;
			this.upButton.Text = "";
			this.upButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.upButton.Enabled = false;
			this.okButton.BackColor = SystemColors.ControlDark;
			this.okButton.BackgroundImage = null;
			this.okButton.BorderStyle = BorderStyle.None;
			this.okButton.Font = TpsFont.Font12b;
			this.okButton.Image = null;
			this.okButton.Location = new Point(96, 225);
			this.okButton.Size = new Size(32, 24);
			this.okButton.TabIndex = 13;
			this.okButton.Text = "";
			this.okButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.okButton.Click += this.OkButton_Click;
			this.escButton.BackColor = SystemColors.ControlDark;
			this.escButton.BackgroundImage = null;
			this.escButton.BorderStyle = BorderStyle.None;
			this.escButton.Font = TpsFont.Font12b;
			this.escButton.Image = null;
			this.escButton.Location = new Point(96, 195);
			this.escButton.Size = new Size(32, 24);
			this.escButton.TabIndex = 12;
			this.escButton.Text = "";
			this.escButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.escButton.Click += this.EscButton_Click;
			this.diagButton.BackColor = SystemColors.ControlDark;
			this.diagButton.BackgroundImage = null;
			this.diagButton.BorderStyle = BorderStyle.None;
			this.diagButton.Font = TpsFont.Font12b;
			this.diagButton.Image = null;
			this.diagButton.Location = new Point(144, 136);
			this.diagButton.Size = new Size(32, 24);
			this.diagButton.TabIndex = 8;
			this.diagButton.Text = "";
			this.diagButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.diagButton.Click += this.DiagButton_Click;
			this.errorBox.Location = new Point(156, 119);
			this.errorBox.Name = "errorBox";
			this.errorBox.Size = new Size(9, 11);
			this.errorBox.ForeColor = PanelColors.Red;
			this.powerBox.Location = new Point(64, 119);
			this.powerBox.Name = "powerBox";
			this.powerBox.Size = new Size(9, 11);
			this.powerBox.ForeColor = PanelColors.Green;
			this.modeBox.Location = new Point(108, 119);
			this.modeBox.Name = "modeBox";
			this.modeBox.Size = new Size(9, 11);
			this.modeBox.ForeColor = PanelColors.Green;
			this.runButton.BackColor = SystemColors.ControlDark;
			this.runButton.BackgroundImage = null;
			this.runButton.BorderStyle = BorderStyle.None;
			this.runButton.Font = TpsFont.Font12b;
			this.runButton.Image = null;
			this.runButton.Location = new Point(96, 136);
			this.runButton.Size = new Size(32, 24);
			this.runButton.TabIndex = 7;
			this.runButton.Text = "";
			this.runButton.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;
			this.runButton.Click += this.RunButton_Click;
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Name = "CPUPanel";
			this.Size = new Size(297, 273);
			base.BackColor = Color.FromArgb(223, 223, 223);
			base.Controls.Add(this.display);
			base.Controls.Add(this.loadBar);
			base.Controls.Add(this.batteryBar);
			base.Controls.Add(this.configButton);
			base.Controls.Add(this.valueButton);
			base.Controls.Add(this.downButton);
			base.Controls.Add(this.upButton);
			base.Controls.Add(this.okButton);
			base.Controls.Add(this.escButton);
			base.Controls.Add(this.diagButton);
			base.Controls.Add(this.errorBox);
			base.Controls.Add(this.powerBox);
			base.Controls.Add(this.modeBox);
			base.Controls.Add(this.runButton);
			base.ResumeLayout(true);
		}
		/// <summary>
		/// Every field is null-checked, because InitializeSignals can stop partway and leave later
		/// signals unfetched. Only the five subscribed signals have handlers to detach.
		/// </summary>
		private void DisposeSignals()
		{
			if (this._outputIsMaster != null)
			{
				this._outputIsMaster.Dispose();
			}
			if (this._outputIsConnected != null)
			{
				this._outputIsConnected.Changed -= this.OutputIsConnected_Changed;
				this._outputIsConnected.Dispose();
			}
			if (this._inputRunMode != null)
			{
				this._inputRunMode.Changed -= this.InputRunMode_Changed;
				this._inputRunMode.Dispose();
			}
			if (this._inputBattLoad != null)
			{
				this._inputBattLoad.Changed -= this.InputBattLoad_Changed;
				this._inputBattLoad.Dispose();
			}
			if (this._inputCpuLoad != null)
			{
				this._inputCpuLoad.Changed -= this.InputCpuLoad_Changed;
				this._inputCpuLoad.Dispose();
			}
			if (this._outputProgStart != null)
			{
				this._outputProgStart.Dispose();
			}
			if (this._outputProgStop != null)
			{
				this._outputProgStop.Dispose();
			}
			if (this._outputResetWarm != null)
			{
				this._outputResetWarm.Dispose();
			}
			if (this._outputResetCold != null)
			{
				this._outputResetCold.Dispose();
			}
			if (this._inputErrorState != null)
			{
				this._inputErrorState.Changed -= this.InputErrorState_Changed;
				this._inputErrorState.Dispose();
			}
			if (this._inputErrorClass != null)
			{
				this._inputErrorClass.Dispose();
			}
			if (this._inputErrorComp != null)
			{
				this._inputErrorComp.Dispose();
			}
			if (this._inputErrorDevice != null)
			{
				this._inputErrorDevice.Dispose();
			}
			if (this._inputErrorModule != null)
			{
				this._inputErrorModule.Dispose();
			}
			if (this._inputErrorChannel != null)
			{
				this._inputErrorChannel.Dispose();
			}
			if (this._inputErrorCode != null)
			{
				this._inputErrorCode.Dispose();
			}
			if (this._outputErrorState != null)
			{
				this._outputErrorState.Dispose();
			}
		}
		/// <summary>
		/// args is captured by the closure, so the queued work uses the state from this event
		/// rather than re-reading the signal.
		/// </summary>
		private void OutputIsConnected_Changed(object sender, SignalChangedEventArgs args)
		{
			// The SDK raises Changed away from the UI thread. BeginInvoke queues the update where
			// controls may be touched.
			base.BeginInvoke(new EventHandler(delegate(object e, EventArgs y)
			{
				try
				{
					// Any value other than exactly 1 counts as disconnected.
					if (args.NewSignalState.Value != 1.0)
					{
						// Reseted turns off both the power and mode LEDs.
						this.RunMode = RunMode.Reseted;
						
					}
					else
					{
						// Reads the run input's current value. Exactly 1 gives Running and any
						// other value gives Stopped.
						if (this._inputRunMode.Value != 1.0)
						{
							this.RunMode = RunMode.Stopped;
						}
						else
						{
							this.RunMode = RunMode.Running;
						}
					}
				}
				catch (Exception e2)
				{
					this.HandleException(this, "OutputIsConnnected_Changed", e2);
				}
			}));
		}
		/// <summary>
		/// The level goes through the Load setter, so the bar repaints and LoadChanged fires only
		/// when the level differs.
		/// </summary>
		private void InputCpuLoad_Changed(object sender, SignalChangedEventArgs args)
		{
			base.BeginInvoke(new EventHandler(delegate(object e, EventArgs y)
			{
				try
				{
					// Shifted by one like the battery value. The load bar has four colour entries,
					// so only raw values 0..2 (levels 1..3) can be painted.
					this.Load = (CPULoad)(args.NewSignalState.GroupValue + 1u);
				}
				catch (Exception e2)
				{
					this.HandleException(this, "InputCpuLoad_Changed", e2);
				}
			}));
		}
		private void InputBattLoad_Changed(object sender, SignalChangedEventArgs args)
		{
			base.BeginInvoke(new EventHandler(delegate(object e, EventArgs y)
			{
				try
				{
					// Raw 1 becomes (BatteryLoad)2. Going through the Battery setter updates the
					// bar and raises BatteryChanged only on a change.
					this.Battery = (BatteryLoad)(args.NewSignalState.GroupValue + 1u);
				}
				catch (Exception e2)
				{
					this.HandleException(this, "InputBattLoad_Changed", e2);
				}
			}));
		}
		/// <summary>
		/// _errorState is written only here. DiagButton_Click checks the ErrState signal directly
		/// instead of this field.
		/// </summary>
		private void InputErrorState_Changed(object sender, SignalChangedEventArgs args)
		{
			base.BeginInvoke(new EventHandler(delegate(object e, EventArgs y)
			{
				try
				{
					// The raw group value is cast directly. The red LED is lit only for Occured.
					this._errorState = (ErrorState)args.NewSignalState.GroupValue;
					this.errorBox.State = (this._errorState == ErrorState.Occured);
				}
				catch (Exception e2)
				{
					this.HandleException(this, "InputErrorState_Changed", e2);
				}
			}));
		}
		/// <summary>
		/// Mirrors the IsConnected handler from the other side, so either signal's change
		/// recomputes the same three-way run mode.
		/// </summary>
		private void InputRunMode_Changed(object sender, SignalChangedEventArgs args)
		{
			base.BeginInvoke(new EventHandler(delegate(object e, EventArgs y)
			{
				try
				{
					// Reads the current IsConnected value, because a disconnected PLC overrides
					// the run input.
					if (this._outputIsConnected.Value == 0f)
					{
						this.RunMode = RunMode.Reseted;
					}
					else
					{
						// Here only an exact 0 gives Stopped; any other run value gives Running.
						if (args.NewSignalState.Value == 0f)
						{
							this.RunMode = RunMode.Stopped;
						}
						else
						{
							this.RunMode = RunMode.Running;
						}
					}
				}
				catch (Exception e2)
				{
					this.HandleException(this, "InputRunMode_Changed", e2);
				}
			}));
		}
		/// <summary>
		/// Does nothing while Reseted. Stopped pulses the start output and Running pulses the stop
		/// output, both with the same 400 as PulseTime.
		/// </summary>
		private void RunButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Uses the cached _runMode, last set from the signal handlers or
				// InitializeSignals, not a fresh signal read.
				switch (this._runMode)
				{
				case RunMode.Reseted:
					break;
				case RunMode.Stopped:
					this._outputProgStart.Pulse(400);
					break;
				case RunMode.Running:
					this._outputProgStop.Pulse(400);
					break;
				default:
					break;
				}
			}
			catch (Exception e2)
			{
				this.HandleException(this, "RunButton_Click", e2);
			}
		}
		private void EscButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Outside diagnosis this is a no-op. Inside it, leaves diagnosis and restores the
				// run-mode display.
				if (this._diagLevel > DiagnosisLevel.None)
				{
					// Redraws from the cached run mode, because RunMode changes during diagnosis
					// may have overwritten the display.
					this.display.ShowRunMode(this._runMode);
					this._diagLevel = DiagnosisLevel.None;
				}
			}
			catch (Exception e2)
			{
				this.HandleException(this, "EscButton_Click", e2);
			}
		}
		private void OkButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Like Esc, but also writes 2 to the ErrState output.
				if (this._diagLevel > DiagnosisLevel.None)
				{
					this.display.ShowRunMode(this._runMode);
					this._diagLevel = DiagnosisLevel.None;
					// The value 2 is written only when leaving diagnosis with Ok. Esc leaves
					// without writing anything.
					this._outputErrorState.GroupValue = 2u;
				}
			}
			catch (Exception e2)
			{
				this.HandleException(this, "OkButton_Click", e2);
			}
		}
		private void ValueButton_Click(object sender, EventArgs e)
		{
			try
			{
				// The pulse is sent in every run mode; no state check is made.
				this._outputResetWarm.Pulse(400);
			}
			catch (Exception e2)
			{
				this.HandleException(this, "UpButton_Click", e2);
			}
		}
		private void ConfigButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Like the warm reset, this pulses whatever the run mode is.
				this._outputResetCold.Pulse(400);
			}
			catch (Exception e2)
			{
				this.HandleException(this, "DownButton_Click", e2);
			}
		}
		/// <summary>
		/// Acts only while the error state is nonzero. Each press moves one step: Error shows class
		/// + 1 and the code, then Level1..Level4 show component, device, module and channel. After
		/// Level4 the level returns to None, so the next press starts again at Error.
		/// </summary>
		private void DiagButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Reads the live ErrState signal. With no error, a press does nothing and
				// _diagLevel stays where it was.
				if (this._inputErrorState.GroupValue > 0u)
				{
					// Stepping with += 1 requires None, Error and Level1..Level4 to be consecutive
					// enum values.
					this._diagLevel += 1;
					switch (this._diagLevel)
					{
					case DiagnosisLevel.Error:
						// The class is shown plus one and the code raw. For example, class 0 with
						// code 12 shows 1 and 12.
						this.display.ShowDiagError(this._inputErrorClass.GroupValue + 1u, this._inputErrorCode.GroupValue);
						break;
					case DiagnosisLevel.Level1:
						// The number shown is the enum value minus one.
						this.display.ShowDiagLevel((uint)this._diagLevel - 1u, this._inputErrorComp.GroupValue);
						break;
					case DiagnosisLevel.Level2:
						this.display.ShowDiagLevel((uint)this._diagLevel - 1u, this._inputErrorDevice.GroupValue);
						break;
					case DiagnosisLevel.Level3:
						this.display.ShowDiagLevel((uint)this._diagLevel - 1u, this._inputErrorModule.GroupValue);
						break;
					case DiagnosisLevel.Level4:
						this.display.ShowDiagLevel((uint)this._diagLevel - 1u, this._inputErrorChannel.GroupValue);
						// Reset after drawing, so the Level4 page stays on screen until the next
						// press shows the Error page.
						this._diagLevel = DiagnosisLevel.None;
						break;
					default:
						break;
					}
				}
			}
			catch (Exception e2)
			{
				this.HandleException(this, "DiagButton_Click", e2);
			}
		}
		/// <summary>
		/// The background is drawn first and the type name second. base.OnPaint runs last, so Paint
		/// handlers draw on top.
		/// </summary>
		protected override void OnPaint(PaintEventArgs args)
		{
			try
			{
				// Drawn at its own size from the top-left corner, beneath the child controls.
				args.Graphics.DrawImage(this._backImage, 0, 0);
				// The coordinates match TypeOffsetX and TypeOffsetY.
				args.Graphics.DrawString(this._cpuType.ToString(), this.TypeFont, this._brush, 206f, 8.5f);
				base.OnPaint(args);
			}
			catch (Exception e)
			{
				this.HandleException(this, "OnPaint", e);
			}
		}
		/// <summary>
		/// Uses the grandparent control as owner when there is one, else none. It is also
		/// reached from Dispose and OnPaint.
		/// </summary>
		private void HandleException(object obj, string method, Exception ex)
		{
			// The message box has no owner unless this panel sits at least two levels deep in the
			// control tree.
			Control owner = (base.Parent != null && base.Parent.Parent != null) ? base.Parent.Parent : null;
			// The exception is not rethrown, so the calling method returns normally after the box
			// is shown.
			GTPUMessageBox.Show(owner, null, string.Format("A fatal exception has occured in {0} of {1}, {2})", method, obj.GetType().ToString(), ex.Message), new object[0]);
		}
		private void OnLoadChanged(EventArgs args)
		{

			// Handlers run synchronously on the thread that set Load, which is the UI thread when
			// called from InputCpuLoad_Changed.
			if (this._loadChanged != null)
			{
				this._loadChanged(this, args);
			}
		}
		private void OnBatteryChanged(EventArgs args)
		{
			if (this._batteryChanged != null)
			{
				this._batteryChanged(this, args);
			}
		}
		private const float TypeOffsetX = 206f;
		private const float TypeOffsetY = 8.5f;
		private const int PulseTime = 400;
		/// <summary>
		/// Same RGB as the BackColor set in InitializeComponent; used for the LCD display
		/// background.
		/// </summary>
		private readonly Color PanelColor = Color.FromArgb(223, 223, 223);
		/// <summary>
		/// Font for the type name drawn in OnPaint.
		/// </summary>
		private readonly Font TypeFont = TpsFont.Font11b;
		private LCDDisplay display;
		private CPULoadBar loadBar;
		private BatteryBar batteryBar;
		private LEDBox errorBox;
		private LEDBox powerBox;
		private LEDBox modeBox;
		private Button configButton;
		private Button valueButton;
		private Button downButton;
		private Button upButton;
		private Button okButton;
		private Button escButton;
		private Button diagButton;
		private Button runButton;
		/// <summary>
		/// Signal fields are null until InitializeSignals fetches them and stay null if it stops
		/// early.
		/// </summary>
		private DigitalSignal _outputIsMaster;
		private DigitalSignal _outputIsConnected;
		private DigitalSignal _inputRunMode;
		private GroupSignal _inputBattLoad;
		private GroupSignal _inputCpuLoad;
		private DigitalSignal _outputProgStart;
		private DigitalSignal _outputProgStop;
		private DigitalSignal _outputResetWarm;
		private DigitalSignal _outputResetCold;
		private GroupSignal _inputErrorState;
		private GroupSignal _inputErrorClass;
		private GroupSignal _inputErrorComp;
		private GroupSignal _inputErrorDevice;
		private GroupSignal _inputErrorModule;
		private GroupSignal _inputErrorChannel;
		private GroupSignal _inputErrorCode;
		private GroupSignal _outputErrorState;
		private Image _backImage;
		/// <summary>
		/// Tracks whether the five Changed handlers are attached. It starts true because
		/// InitializeSignals attaches them.
		/// </summary>
		private bool _events;
		private SolidBrush _brush;
		private ApplicationRole _appRole;
		private CPUType _cpuType;
		private CPULoad _cpuLoad;
		private BatteryLoad _batteryLoad;
		private RunMode _runMode;
		private ErrorState _errorState;
		/// <summary>
		/// None means the display shows the run mode. Any other level means a diagnosis page is on
		/// screen and Esc or Ok will leave it.
		/// </summary>
		private DiagnosisLevel _diagLevel;
		private EventHandler _loadChanged;
		private EventHandler _batteryChanged;
		/// <summary>
		/// These strings duplicate the literals in InitializeSignals; a rename must be made in both
		/// places.
		/// </summary>
		public static class SignalNames
		{
			public const string OutputIsConnected = "PLC_SYSSIG_OUT_IsConnected";
			public const string OutputIsMaster = "PLC_SYSSIG_OUT_IsMaster";
			public const string InputRunMode = "PLC_SYSSIG_IN_RunMode";
			public const string InputProcessLoad = "PLC_SYSSIG_IN_CpuLoad";
			public const string InputBatteryLoad = "PLC_SYSSIG_IN_BattLoad";
			public const string OutputProgramStart = "PLC_SYSSIG_OUT_ProgStart";
			public const string OutputProgramStop = "PLC_SYSSIG_OUT_ProgStop";
			public const string OutputResetWarm = "PLC_SYSSIG_OUT_ResetWarm";
			public const string OutputResetCold = "PLC_SYSSIG_OUT_ResetCold";
			public const string InputModuleCpu = "PLC_SYSSIG_IN_ModuleCpu";
			/// <summary>
			/// A composite format string: string.Format with 3 gives PLC_SYSSIG_IN_Module3.
			/// </summary>
			public const string InputModuleSlot = "PLC_SYSSIG_IN_Module{0}";
			public const string InputErrorState = "PLC_SYSSIG_IN_ErrState";
			public const string InputErrorClass = "PLC_SYSSIG_IN_ErrClass";
			public const string InputErrorComponent = "PLC_SYSSIG_IN_ErrComp";
			public const string InputErrorDevice = "PLC_SYSSIG_IN_ErrDevice";
			public const string InputErrorModule = "PLC_SYSSIG_IN_ErrModule";
			public const string InputErrorChannel = "PLC_SYSSIG_IN_ErrChannel";
			public const string InputErrorCode = "PLC_SYSSIG_IN_ErrCode";
			public const string OutputErrorState = "PLC_SYSSIG_OUT_ErrState";
		}
	}
}
