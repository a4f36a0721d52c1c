/*
 * Shows the target, spot data names and gun names of the latest spot instruction in the selected
 * spot task, and opens a data view for "spotdata" or "gundata" from two arrow buttons. Each
 * Update*Data method reads SpotViewStatus.SelectedSpotTask and caches a display string in a _curr
 * field. Each Update*Gui method copies that cached string into its value label. Only one
 * SpotViewData dialog is held at a time in _dataShortcut, and whether its Closing event is hooked
 * is tracked by _isSubscribingDialogClosing. UpdateGunData also sets the shared active-gun count
 * in SpotViewStatus.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Processes.Spot;


namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary>
	/// Fixed-size 335x120 panel holding a group box with three caption/value label pairs and two
	/// buttons that open data views.
	/// </summary>
	internal class SpotInstruction : TpsControl
	{
		private TpsResourceManager				_tpsRm;
		private SpotSystem						_spotSystem;
		private SpotViewData                   _dataShortcut;
        private TpsCtrlGroupBox					_groupBox;
		private TpsLabel						_lblTarget;
		private TpsLabel						_lblTargetValue;
		private TpsLabel						_lblSpotName;
		private TpsLabel						_lblSpotNameValue;
		private TpsLabel						_lblGunName;
		private TpsLabel						_lblGunNameValue;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button	_btnSpotName;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button	_btnGunName;
		/// <summary>
		/// True while OnSpotDialogClosing is attached to _dataShortcut.Closing; it keeps
		/// SubscribeDialogClosing and UnSubscribeDialogClosing from adding or removing the handler
		/// twice.
		/// </summary>
		private bool							_isSubscribingDialogClosing = false;

		/// Info about the target being executed - are only updated by a change in program
		private string							_currTarget = string.Empty;
		/// <summary>
		/// Joined, comma-separated display text built by UpdateSpotData; _currGun below is built
		/// the same way by UpdateGunData from resolved gun names.
		/// </summary>
		private string							_currSpot   = string.Empty;
		private string							_currGun    = string.Empty;

        /// <summary>
        /// The order matters: InitializeComponent must create the labels before UpdateGui fills
        /// them, and CheckCurrentValue reads the gun label that UpdateGui has just set.
        /// </summary>
        public SpotInstruction(SpotSystem spotSys, TpsResourceManager tpsRM) : base()
		{
			this._spotSystem = spotSys;
            this._tpsRm = tpsRM;
			InitializeComponent();
			this.UpdateGui();
			this.CheckCurrentValue();
			this.ShiftModeAppearance();
		}

        /// <summary>
        /// Initialize the component
        /// </summary>
        private void InitializeComponent()
        {
            this._groupBox = new TpsCtrlGroupBox();
            this._lblTarget = new TpsLabel();
            this._lblTargetValue = new TpsLabel();
            this._lblSpotName = new TpsLabel();
            this._lblSpotNameValue = new TpsLabel();
            this._lblGunName = new TpsLabel();
            this._lblGunNameValue = new TpsLabel();
            this._btnSpotName = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this._btnGunName = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();

            //
            // groupBox
            //
            this._groupBox.Size = new System.Drawing.Size(335, 120);
            this._groupBox.Text = this._tpsRm.GetString("SPOTSTAT_TXT_LATESPOTINST");
            this._groupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                this._lblTarget, this._lblSpotName, this._lblGunName, this._btnSpotName, this._btnGunName,
                    this._lblTargetValue, this._lblSpotNameValue, this._lblGunNameValue });
            
            //
            // lblTarget
            //
            this._lblTarget.Font = TpsFont.Font10b;
            this._lblTarget.Location = new System.Drawing.Point(20, 20);
            this._lblTarget.Size = new System.Drawing.Size(90, 20);
            this._lblTarget.Text = this._tpsRm.GetString("SPOTSTAT_TXT_TARGET");

            //
            // lblGun
            //
            this._lblGunName.Font = TpsFont.Font10b;
            this._lblGunName.Location = new System.Drawing.Point(20, 83);
            this._lblGunName.Size = new System.Drawing.Size(90, 20);
            this._lblGunName.Text = this._tpsRm.GetString("SPOT_COMMON_TXT_GUN:");
            
            //
            // lblSpotData
            //
            this._lblSpotName.Font = TpsFont.Font10b;
            this._lblSpotName.Location = new System.Drawing.Point(20, 45);
            this._lblSpotName.Size = new System.Drawing.Size(90, 20);
            this._lblSpotName.Text = this._tpsRm.GetString("SPOTSTAT_COMMON_TXT_SPOTDATA");

            //
            // lblTargetValue
            //
            this._lblTargetValue.Font = TpsFont.Font10b;
            this._lblTargetValue.Location = new System.Drawing.Point(110, 20);
            this._lblTargetValue.Size = new System.Drawing.Size(180, 20);
            
            //
            // lblGunValue
            //
            this._lblGunNameValue.Font = TpsFont.Font10b;
            this._lblGunNameValue.Location = new System.Drawing.Point(110, 83);
            this._lblGunNameValue.Size = new System.Drawing.Size(180, 20);
            
            //
            // lblSpotValue
            //
            this._lblSpotNameValue.Font = TpsFont.Font10b;
            this._lblSpotNameValue.Location = new System.Drawing.Point(110, 45);
            this._lblSpotNameValue.Size = new System.Drawing.Size(180, 20);
            
            //
            // stdBtnGunName
            //
           	this._btnGunName.Location = new System.Drawing.Point(290, 78);
            this._btnGunName.Size = new System.Drawing.Size(33, 30);
            this._btnGunName.BackgroundImage = _tpsRm.GetImage("spotArrowG16.gif");
            this._btnGunName.Click += new System.EventHandler(this.btnGun_Clicked);
            
            //
            // stdBtnSpotName
            //
            this._btnSpotName.Location = new System.Drawing.Point(290, 40);
            this._btnSpotName.Size = new System.Drawing.Size(33, 30);
            this._btnSpotName.BackgroundImage = _tpsRm.GetImage("spotArrowG16.gif");
            this._btnSpotName.Click += new System.EventHandler(this.btnSpot_Clicked);

             //
            // Instruction
            //
            this.Controls.Add(this._groupBox);
            this.BackColor = System.Drawing.Color.White;
            this.Size = new System.Drawing.Size(335, 120);
        }

		// inform the user when no latest spot instruction (gun) is known
		public void CheckCurrentValue() 
		{
			// An empty gun label means UpdateGunData resolved no gun, so the user gets an
			// information box instead of a blank field.
			if (this._lblGunNameValue.Text == "")
			{
				GTPUMessageBox.Show(	this.Parent,
										null,
										this._tpsRm.GetString("SPOTSTAT_TXT_ERR_NOLATESTSPOTINSTR"),
										this._tpsRm.GetString("SPOT_TXT_INFO"), 
										MessageBoxIcon.Asterisk, 
										MessageBoxButtons.OK);
			}
		}
		
		/// <summary>
		/// Opens a SpotViewData for "spotdata" in the selected task; the click does nothing while
		/// the spot label is empty.
		/// </summary>
		private void btnSpot_Clicked(object sender, System.EventArgs e) 
		{
			try 
			{
				if ((this._lblSpotNameValue.Text != null) && (this._lblSpotNameValue.Text.Length > 0)) 
				{
					Cursor.Current = Cursors.WaitCursor;
					// Any earlier dialog is unhooked and disposed first, so at most one data view
					// is held and handled.
					if (this._dataShortcut != null) 
					{
						this.UnSubscribeDialogClosing();
						this._dataShortcut.Dispose();
						this._dataShortcut = null;
					}
					this._dataShortcut = new SpotViewData(	this._spotSystem,
                                                            this._tpsRm,
															this._spotSystem.GlobalState.OperatingMode,
															"spotdata",
															SpotViewStatus.SelectedTask);
					// Hooked before ShowMe so that closing the dialog is always seen by
					// OnSpotDialogClosing.
					this.SubscribeDialogClosing();
					// The dialog is owned by this control's grandparent, not by its direct parent.
					this._dataShortcut.ShowMe(this.Parent.Parent);
				}
			} 
			catch (Exception Ex) 
			{
				GTPUMessageBox.Show(	this.Parent.Parent,
										null,
										String.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), Ex.ToString()),
										this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
										MessageBoxIcon.Error, 
										MessageBoxButtons.OK);
			} 
			finally 
			{
				// Runs on success and on failure, so the wait cursor set above never stays on.
				Cursor.Current = Cursors.Default;
			}
		}
		
		/// <summary>
		/// Same flow as btnSpot_Clicked, but the view is opened for "gundata" and is gated on the
		/// gun label.
		/// </summary>
		private void btnGun_Clicked(object sender, System.EventArgs e) 
		{
			try 
			{
				if ((this._lblGunNameValue.Text != null) && (this._lblGunNameValue.Text.Length > 0)) 
				{
					Cursor.Current = Cursors.WaitCursor;
					if (this._dataShortcut != null) 
					{
						this.UnSubscribeDialogClosing();
						this._dataShortcut.Dispose();
						this._dataShortcut = null;
					}
					this._dataShortcut = new SpotViewData(	this._spotSystem,
                                                            this._tpsRm,
															this._spotSystem.GlobalState.OperatingMode,
															"gundata",
															SpotViewStatus.SelectedTask);
					this.SubscribeDialogClosing();
					this._dataShortcut.ShowMe(this.Parent.Parent);
				}
			} 
			catch (Exception Ex) 
			{
				GTPUMessageBox.Show(this.Parent.Parent, null, 
                                       String.Format(this._tpsRm.GetString("SPOT_MSGBOX_TXT_OPENDATAVIEW"), Ex.ToString()), 
                                       this._tpsRm.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"), 
                                       MessageBoxIcon.Error, MessageBoxButtons.OK);
			} 
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		/// <summary>
		/// The dialog window has been closed and we want to remove the reference in the data members
		/// </summary>
		/// <param name="sender"></param>
		private void OnSpotDialogClosing(object sender, CancelEventArgs args) 
		{
			// The handler detaches itself, clears the flag, then closes and disposes the dialog.
			// _dataShortcut still points to it, and because the flag is now false a later
			// UnSubscribeDialogClosing on it does nothing.
			if (sender != null) 
			{
				GTPUMasterDialog dlg = (GTPUMasterDialog)sender;
				dlg.Closing -= new CancelEventHandler(this.OnSpotDialogClosing);
				this._isSubscribingDialogClosing = false;
				dlg.CloseMe();
				if (dlg != null) 
				{
					dlg.Dispose();
					dlg = null;
				}
			}
		}

		internal void ShiftModeAppearance() 
		{
			try 
			{
				// Both buttons are enabled only when AutoAppearance is true; any exception while
				// reading it leaves them as they were.
				bool ShiftMode = SpotViewStatus.AutoAppearance;
				this._btnGunName.Enabled = ShiftMode;
				this._btnSpotName.Enabled = ShiftMode;
			} 
			catch (Exception) 
			{
			}
		}

	
		/// <summary>
		/// Each field's data is read before its label is set. An exception from any step is
		/// swallowed and skips all the steps after it.
		/// </summary>
		internal void UpdateGui() 
		{
			try 
			{
				this.UpdateTargetData();
				this.UpdateTargetGui();

				this.UpdateSpotData();
				this.UpdateSpotGui();

				this.UpdateGunData();
				this.UpdateGunGui();
			} 
			catch (Exception) 
			{
			}
		}

		internal void UpdateTargetData() 
		{
			try 
			{
				// if the current range data is not updated - update it
				if (!SpotViewStatus.SelectedSpotTask.Updated) 
				{
					// Each Update*Data method repeats this check so that it can also be called on
					// its own.
					SpotViewStatus.SelectedSpotTask.UpdateTaskData();
				}
				this._currTarget = SpotViewStatus.SelectedSpotTask.CurrentTarget;

				
			} catch (Exception Ex) 
			{
				bool ind = SpotSystem.AbortInit;
				throw Ex;
			}
		}

		internal void UpdateTargetGui() 
		{
			SpotViewStatus.AddLabelText(this._lblTargetValue, this._currTarget);
		}

		internal void UpdateSpotData() 
		{
			try 
			{
				// if the current range data is not updated - update it
				if (!SpotViewStatus.SelectedSpotTask.Updated) 
				{
					SpotViewStatus.SelectedSpotTask.UpdateTaskData();
				}
				bool noComma;
				// Joins non-empty names with ", "; null or empty entries are skipped without a
				// separator.
				string[] SpotNameArray = SpotViewStatus.SelectedSpotTask.CurrentSpotName;
				StringBuilder SpotNames = new StringBuilder();
				noComma = true;

				if (SpotNameArray != null) 
				{
					for (int i = 0; i < SpotNameArray.GetLength(0); i++) 
					{
						if ((SpotNameArray[i] != null) && (SpotNameArray[i].Length > 0)) 
						{
							if (!(noComma)) 
							{
								SpotNames.Append(", ");
							}
							// This marker is never shown. It discards everything gathered so far,
							// including any separator just appended.
							if (SpotNameArray[i] == "curr_spotdata") 
							{
								SpotNames.Remove(0, (SpotNames.Length));
							}
							else 
							{
								SpotNames.Append(SpotNameArray[i]);
							}
							noComma = false;
						}
					}
				}
				this._currSpot = SpotNames.ToString();
				SpotNames = null;
			} catch (Exception Ex) 
			{
				bool ind = SpotSystem.AbortInit;
				throw Ex;
			}
		}

		internal void UpdateSpotGui() 
		{
			SpotViewStatus.AddLabelText(this._lblSpotNameValue, this._currSpot);
		}

		internal void UpdateGunData() 
		{
			Gun curGun = null;
			// Reset the current number of active guns
			SpotViewStatus.UpdateNumberOfActiveGuns(-1);
			try 
			{
				// if the current range data is not updated - update it
				if (!SpotViewStatus.SelectedSpotTask.Updated) 
				{
					SpotViewStatus.SelectedSpotTask.UpdateTaskData();
				}

				bool noComma;
				string[] GunNameArray = SpotViewStatus.SelectedSpotTask.CurrentGunName;
				// The count is rebuilt from zero below, one increment per gun that resolves.
				SpotViewStatus.ActiveGuns = 0;
				StringBuilder GunNames = new StringBuilder();
				noComma = true; 
				
				if (GunNameArray != null) 
				{
					for (int i = 0; i < GunNameArray.GetLength(0); i++) 
					{
						if ((GunNameArray[i] != null) && (GunNameArray[i].Length > 0)) 
						{
							// The entry is first looked up as a gun name. Only if that fails is it
							// tried as a numbered reference.
							curGun = SpotViewStatus.SelectedSpotTask.FindGun(GunNameArray[i]);

							// if "name instruction" e.g. G1 or G2
							if (curGun == null) 
							{
								// Regex: Try to find G1 or G2 as the whole name
								Regex wildcard = new Regex("(^G[0-9]{1}$){1}", RegexOptions.Compiled);
								Match m = wildcard.Match(GunNameArray[i]);
								if (m.Success) 
								{
									try 
									{
										int Index = -1;
										// For "G2", Substring(1,1) gives "2" and the gun is looked
										// up by index 2. Any failure in parsing or lookup leaves
										// curGun null, so the entry is skipped.
										Index = Int32.Parse(GunNameArray[i].Substring(1, 1));
										curGun = SpotViewStatus.SelectedSpotTask.FindGun(Index);
									} 
									catch 
									{
										curGun = null;
									}
								}
							}
								
							if (curGun != null) 
							{
								if (!(noComma)) 
								{
									GunNames.Append(", ");
								}
								noComma = false;
								// The label shows the gun's RapidName rather than the text written
								// in the instruction, so a numbered reference is shown by its real
								// name.
								GunNames.Append(curGun.RapidName);

								// A gun listed twice is counted twice and reported twice.
								SpotViewStatus.ActiveGuns += 1;
								SpotViewStatus.UpdateNumberOfActiveGuns(curGun.GunNum);
							}
						}
					}
				}
				// If no gun resolved, one active gun is assumed, taken from the first equipment's
				// GunNumber. The label stays empty, which is what CheckCurrentValue reports.
				if (GunNames.Length == 0) 
				{
					SpotViewStatus.ActiveGuns = 1;
					SpotViewStatus.UpdateNumberOfActiveGuns(((Equipment)this._spotSystem.Equipments[0]).GunNumber);
				}
				this._currGun = GunNames.ToString();
				GunNames = null;	
				curGun=null;
			} catch (Exception Ex) 
			{
				bool ind = SpotSystem.AbortInit;
				throw Ex;
			}
		}

		internal void UpdateGunGui() 
		{
            SpotViewStatus.AddLabelText(this._lblGunNameValue, this._currGun);
		}

		/// <summary>
		/// Event-handler overload that only rewrites the labels from the cached strings; it does
		/// not read the task again.
		/// </summary>
		internal void UpdateGui(object sender, System.EventArgs e) 
		{
			try 
			{
				this.UpdateTargetGui();
				this.UpdateSpotGui();
				this.UpdateGunGui();
			} 
			catch (Exception) 
			{
			}
		}

		private void SubscribeDialogClosing() 
		{
			// Requires a current dialog and no existing subscription, so the handler is attached
			// at most once.
			if ((this._isSubscribingDialogClosing == false) && (this._dataShortcut != null)) 
			{
				this._dataShortcut.Closing += new CancelEventHandler(this.OnSpotDialogClosing);
				this._isSubscribingDialogClosing = true;
			}
		}

		private void UnSubscribeDialogClosing() 
		{
			// Only removes a handler that this control attached, and only while a dialog reference
			// exists.
			if ((this._isSubscribingDialogClosing == true) && (this._dataShortcut != null)) 
			{
                this._dataShortcut.Closing -= new CancelEventHandler(this.OnSpotDialogClosing);
				this._isSubscribingDialogClosing = false;
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">True if disposing is desired</param>
		protected override void Dispose(bool disposing)
		{
			// The IsDisposed guard makes a second Dispose call do nothing.
			if(!this.IsDisposed)
			{
				if(disposing)
				{
					if(this._btnGunName != null) 
					{
						// The click handlers are detached before the buttons themselves are
						// disposed through the group box below.
						this._btnGunName.Click -= new System.EventHandler(this.btnGun_Clicked);
					}

					if(this._btnSpotName != null) 
					{
						this._btnSpotName.Click -= new System.EventHandler(this.btnSpot_Clicked);
					}

					// disposal of the group box will get rid of all the children
					if(this._groupBox != null)
					{
						for (int i = 0; i < this._groupBox.Controls.Count; i++)        
						{
							if (this._groupBox.Controls[i] != null && this._groupBox.Controls[i] != null)
							{
								this._groupBox.Controls[i].Dispose();
							}     
						}
						this._groupBox.Dispose();
						this._groupBox = null;
					}

					this._lblTarget = null;
					this._lblTargetValue = null;
					this._lblSpotName = null;
					this._lblSpotNameValue = null;
					this._lblGunName = null;
					this._lblGunNameValue = null;

					this._btnSpotName = null;
					this._btnGunName = null;

					// The open dialog is unhooked before disposal so that its Closing cannot call
					// back into this disposed control.
					if(this._dataShortcut != null)
					{
						this.UnSubscribeDialogClosing();
						this._dataShortcut.Dispose();
						this._dataShortcut = null;
					}	
					this._spotSystem = null;
					this._tpsRm = null;
				}

				base.Dispose(disposing);
			}
		}
	}
}
