/*
 * Two dialogs built on a common input dialog base let the operator pick a jogging setting from a
 * row of image buttons in a TpsJoggingPropertyBrowser, with LabelItem showing the current choice.
 * The incremental dialog offers one button per increment reported by the Jogging object, and
 * writes the chosen increment back to it only when the action item is clicked. The joystick lock
 * dialog offers None plus one toggle for each of X, Y and Z. It keeps a combined lock value by
 * adding and subtracting button values, and applies it through JoyStick.Lock when the action item
 * is clicked. In both dialogs the pending choice lives in a field that the button handlers update
 * and that ActionItem_Click commits; neither dialog writes its choice anywhere else.
 * TpsJoggingJoystickLockItem is the browser item that carries the axis each lock button stands
 * for.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Robot;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Incremental jogging dialog
    /// </summary>
	internal class TpsJoggingIncrDlg : GTPUMasterDialog_Input1
	{
        #region Data

        /// <summary>
        /// Button row filled by the constructor; it is created in InitializeComponent, so that call
        /// must run before any item is added.
        /// </summary>
        private TpsJoggingPropertyBrowser _jpBrowser = null;
        /// <summary>
        /// Source of the offered increments and target of the committed one; cleared on dispose.
        /// </summary>
        private Jogging _dclJogging = null;
        /// <summary>
        /// Pending increment: seeded from the Jogging object's active increment, changed by button
        /// presses, and written back only in ActionItem_Click.
        /// </summary>
        private IncrementalModeType _currentIncrement = 0;

        /// <summary>
        /// Supplies every caption and image used by the dialog, looked up by key.
        /// </summary>
        private TpsResourceManager _tpsRM = new TpsResourceManager();

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the TpsJoggingIncrDlg class.
        /// </summary>
        /// <param name="dclJogging">Jogging object</param>
		public TpsJoggingIncrDlg(Jogging dclJogging)
		{
			// Any failure during construction is handed to ExceptionHelp.GenerateException with
			// the constructor's name.
			try
			{
                this._dclJogging = dclJogging;

				// Must run before the loop because it creates _jpBrowser and the collection the
				// items are added to.
				InitializeComponent();

                // Create text, images and events for the 5 different items since the increment setting can vary (e.g VSCx)
                TpsJoggingPropertyBrowserItem item;
                // One button is built per increment returned here, in the same order, so the row
                // shows only what this Jogging object reports; an empty array leaves the row empty
                // and LabelItem without a caption.
                IncrementalModeType[] increments = this._dclJogging.GetIncrements();
                this._currentIncrement = this._dclJogging.ActiveIncrement;
                
                for (int i = 0; i < increments.Length; i++)
                {
                    item = new TpsJoggingPropertyBrowserItem();
                    
            		// Update the label above the list to display the current increment value
                    if (this._currentIncrement == increments[i])
                    {
                        // Only the item matching the active increment sets the caption, so if the
                        // active increment is not among the returned ones, the label keeps the
                        // text it already had.
                        switch (this._currentIncrement)
                        {
                            case IncrementalModeType.None:
                                this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_INCNONE");							
                                break;
                            case IncrementalModeType.Small:
                                this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_INCSMALL");
                                break;
                            case IncrementalModeType.Medium:
                                this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_INCMEDIUM");
                                break;
                            case IncrementalModeType.Large:
                                this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_INCLARGE");
                                break;
                            case IncrementalModeType.User:
                                this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_INCUSER");
                                break;
                        }
                        // The active button starts disabled as well as pressed, the same state
                        // UnPressAllButtons(sender) gives a button after it is pressed.
                        item.Enabled = false;
                        item.Selected = true;
                        item.Pressed = true;
                    }

                	// Display existing increments
                    switch (increments[i])
                    {
                        // Each case gives the item its normal and selected images, a press
                        // handler, the increment in Tag for the handler to read back, and its
                        // caption; an increment value not listed here yields an item with none of
                        // these.
                        case IncrementalModeType.None:
                            item.image = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrNo.gif"));
                            item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrNoSel.gif"));
                            item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(this._jp_JoggingPropertyBrowserItemPressed);
                            // Store the increment type
                            item.Tag = (IncrementalModeType)IncrementalModeType.None;
                            // Set the text showed
                            item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_INCNONE");
                            break;
                        case IncrementalModeType.Small:
                            item.image = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrSmallUp.gif"));
                            item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrSmallDown.gif"));
                            item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(this._jp_JoggingPropertyBrowserItemPressed);
                            // Store the increment type
                            item.Tag = (IncrementalModeType)IncrementalModeType.Small;
                            // Set the text that will be seen to the right of the image
                            item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_INCSMALL");
                            break;
                        case IncrementalModeType.Medium:
                            item.image = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrMediumUp.gif"));
                            item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrMediumDown.gif"));
                            item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(this._jp_JoggingPropertyBrowserItemPressed);
                            // Store the increment type
                            item.Tag = (IncrementalModeType)IncrementalModeType.Medium;
                            // Set the text showed
                            item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_INCMEDIUM");
                            break;
                        case IncrementalModeType.Large:
                            item.image = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrLargeUp.gif"));
                            item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrLargeDown.gif"));
                            item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(this._jp_JoggingPropertyBrowserItemPressed);
                            // Store the increment type
                            item.Tag = (IncrementalModeType)IncrementalModeType.Large;
                            // Set the text showed
                            item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_INCLARGE");
                            break;
                        case IncrementalModeType.User:
                            item.image = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrUserUp.gif"));
                            item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsQuickSetIncrUserDown.gif"));
                            // The User increment is wired to its own handler, which does the same
                            // as the shared one: release the other buttons, update the label and
                            // store the pending increment.
                            item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(this._jp_UserDefined_JoggingPropertyBrowserItemPressed);
                            // Store the increment type
                            item.Tag = (IncrementalModeType)IncrementalModeType.User;
                            // Set the text showed
                            item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_INCUSER");
                            break;
                    }
                    
                    this._jpBrowser.TpsJoggingPropertyBrowserItems.Add(item);
                }
                
                // Names the browser control; called after all items are added and before the
                // dialog's own Name is set.
                ABBinit();
                this.Name = "JogIncr";
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsJoggingIncrDlg", e);
			}
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs only when disposing is true and the form is not yet disposed;
                // a call with disposing false does nothing here.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (this._jpBrowser != null)
                        {
                            // The browser is disposed explicitly before the Jogging reference is
                            // dropped and base disposal runs.
                            this._jpBrowser.Dispose();
                        }
                        this._dclJogging = null;

                        base.Dispose(disposing);
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Creates the browser and sets the fixed captions, menu, icon and enabled action and
        /// cancel items; LabelItem is left for the constructor, which knows the active increment.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                // Basic JoggingPropertyBrowser, which will be filled with jogging objects at run time
                this._jpBrowser = new TpsJoggingPropertyBrowser();
                this._jpBrowser.BackColor = System.Drawing.Color.White;
                this._jpBrowser.BorderColor = System.Drawing.Color.Black;
                this._jpBrowser.DisabledColor = System.Drawing.Color.White;
                this._jpBrowser.ItemPaddingX = 50;
                this._jpBrowser.Location = new System.Drawing.Point(2, -1);
                this._jpBrowser.OffsetX = 50;
                this._jpBrowser.OffsetY = 0;
                this._jpBrowser.SelectionColor = System.Drawing.Color.Blue;
                this._jpBrowser.SelectionVisible = true;
                this._jpBrowser.Size = new System.Drawing.Size(636, 224);
				this.MainPanel.Controls.Add(this._jpBrowser);
                
                // Form 
                this.Text = this._tpsRM.GetString("VIEWJOG_TXT_PROPINC");

                // Labels
                this.LabelDescription.Text = "";
                this.LabelItemType.Text = this._tpsRM.GetString("VIEWJOG_TXT_CSEL");
                this.LabelAction.Text = this._tpsRM.GetString("VIEWJOG_TXT_SELINC");
                
                // Menu
                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
                
                // Button Action
                this.CancelItemEnabled = true;
                this.ActionItemEnabled = true;
                this.Icon = this._tpsRM.GetImage("tpu-Jogging32.gif");
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", e);
			}
        }
        
        private void ABBinit()
        {
            this._jpBrowser.Name = "JogIncrBrw";
        }

		/// <summary>
		/// Shared press handler for None, Small, Medium and Large: it disables the pressed button
		/// and releases the rest, then shows the button's caption and stores its Tag as the pending
		/// increment. Nothing reaches the Jogging object until ActionItem_Click. Example: pressing
		/// Large while Small is active re-enables Small, disables Large and sets _currentIncrement
		/// to Large.
		/// </summary>
		private void _jp_JoggingPropertyBrowserItemPressed(object sender, TpsJoggingPropertyBrowserEventArgs e)
        {
            try
            {
                this.UnPressAllButtons(sender);

                this.LabelItem.Text = ((TpsJoggingPropertyBrowserItem)sender).ItemText;
                // The cast relies on every item's Tag holding an IncrementalModeType, as the
                // constructor sets for each listed case.
                this._currentIncrement = (IncrementalModeType)((TpsJoggingPropertyBrowserItem)sender).Tag;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_jp_JoggingPropertyBrowserItemPressed", ex);
            }
        }

        private void _jp_UserDefined_JoggingPropertyBrowserItemPressed(object sender, TpsJoggingPropertyBrowserEventArgs e)
        {
            try
            {
                this.UnPressAllButtons(sender);

                this.LabelItem.Text = ((TpsJoggingPropertyBrowserItem)sender).ItemText;
                this._currentIncrement = (IncrementalModeType)((TpsJoggingPropertyBrowserItem)sender).Tag;
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_jp_UserDefined_JoggingPropertyBrowserItemPressed", ex);
            }
        }

        /// <summary>
        /// Releases every item without touching its Enabled flag.
        /// </summary>
        private void UnPressAllButtons()
        {
            try
            {
                TpsJoggingPropertyBrowserItem jitem;

                for (int i = 0; i < this._jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jitem = this._jpBrowser.TpsJoggingPropertyBrowserItems[i];
                    jitem.Selected = false;
                    jitem.Pressed = false;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", e);
            }
        }

		/// <summary>
		/// Makes the sender the only disabled item and releases and re-enables all the others; the
		/// sender's own Selected and Pressed flags are left as they were.
		/// </summary>
		private void UnPressAllButtons(object sender)
        {
            try
            {
                TpsJoggingPropertyBrowserItem jitem;

                for (int i = 0; i < this._jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jitem = this._jpBrowser.TpsJoggingPropertyBrowserItems[i];                  

                    if (!jitem.Equals(sender))
                    {
                        jitem.Enabled = true;
                        jitem.Selected = false;
                        jitem.Pressed = false;
                    }
                    else
                    {
                        jitem.Enabled = false;
                    }
                    this._jpBrowser.TpsJoggingPropertyBrowserItems[i] = jitem;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", e);
            }
        }
        #endregion

        #region Event handling methods

        /// <summary>
        /// Action item clicked, set selected incremental
        /// <param name="sender">Event send</param>
        /// <param name="e">Kind of event</param>
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The pending increment is committed before the base handler runs, so the Jogging
                // object already holds it when base processing of the click starts.
                this._dclJogging.ActiveIncrement = this._currentIncrement;
                base.ActionItem_Click(sender, e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        /// <summary>
        /// User defined button pressed, does nothing in this class
        /// </summary>
        /// <param name="sender">The sender throwing the event</param>
        /// <param name="e">Event arguments</param>        
        private void UserDef_CmdBarItemPressed(object sender, EventArgs e) {
        }

        #endregion
 	}

    /// <summary>
    /// Dialog for setting joystick direction lock
    /// </summary>
    internal class TpsJoggingJoystickLockDlg : GTPUMasterDialog_Input1
    {
        #region Data

        /// <summary>
        /// Holds the None button followed by the X, Y and Z buttons, in creation order.
        /// </summary>
        private TpsJoggingPropertyBrowser _jpBrowser = null;
        /// <summary>
        /// Set by the constructor and cleared on dispose; the lock itself is applied through
        /// JoyStick, not through this object.
        /// </summary>
        private Jogging _dclJogging = null;

        /// <summary>
        /// Combined pending lock: starts as the value passed in, changes with each button press,
        /// and is applied only in ActionItem_Click.
        /// </summary>
        private TpsJoystickDirectionLockType _currentJoystickLock = TpsJoystickDirectionLockType.None;

        private TpsResourceManager _tpsRM = new TpsResourceManager();

        /// <summary>
        /// Caption of the None button, loaded once in the constructor; the press handler tells the
        /// None button apart by comparing item text with it.
        /// </summary>
        private string _noneStr;

        /// <summary>
        /// The lock chosen in the dialog.
        /// </summary>
        public TpsJoystickDirectionLockType JoystickLock
        {
            // Read by the caller after the dialog closes; it returns the pending value whether or
            // not the action item was clicked.
            get { return this._currentJoystickLock; }
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the TpsJoggingJoystickLockDlg class.
        /// </summary>
        /// <param name="dclJogging">Jogging object</param>
        /// <param name="joystickLock">Current joystick direction lock</param>
        public TpsJoggingJoystickLockDlg(Jogging dclJogging, TpsJoystickDirectionLockType joystickLock)
        {
            try
            {
                this._dclJogging = dclJogging;
                // Must be set before the CreateLockButton calls, which read it to decide which
                // buttons start pressed.
                this._currentJoystickLock = joystickLock;

                InitializeComponent();
                // Loaded before any item exists and before any press can arrive, so every later
                // text comparison has a value to compare with.
                this._noneStr = this._tpsRM.GetString("VIEWJOG_TXT_LOCKNONE");
                // Shows the incoming lock's caption; a value with no case in DisplayJoystickLock
                // leaves LabelItem unchanged.
                this.DisplayJoystickLock(this._currentJoystickLock);

                // The order of these four calls fixes the on-screen order None, X, Y, Z.
                this.CreateLockButton(TpsJoystickDirectionLockType.None);
                this.CreateLockButton(TpsJoystickDirectionLockType.XAxis);
                this.CreateLockButton(TpsJoystickDirectionLockType.YAxis);
                this.CreateLockButton(TpsJoystickDirectionLockType.ZAxis);

                this.ABBinit();
                this.Name = "JogJoyLoc";
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "TpsJoggingJoystickLockDlg", e);
            }
        }

        /// <summary>
        /// Builds one button for None or a single axis, presets it pressed when the incoming lock
        /// contains that axis, and appends it to the browser. Example: with XZAxis incoming, the X
        /// and Z buttons start pressed and the Y and None buttons do not.
        /// </summary>
        private void CreateLockButton(TpsJoystickDirectionLockType locktype)
        {
            try
            {
                TpsJoggingJoystickLockItem item = new TpsJoggingJoystickLockItem();

                switch (locktype)
                {
                    case TpsJoystickDirectionLockType.None:
                        item.image = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockUnlocked.jpg"));
                        item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockUnlockedSel.jpg"));
                        item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                        // None starts pressed only for an exact None lock; its JoyStickLock is not
                        // assigned.
                        if (this._currentJoystickLock == TpsJoystickDirectionLockType.None)
                        {
                            item.Selected = true;
                            item.Pressed = true;
                        }

                        item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_LOCKNONE");
                        break;
                    case TpsJoystickDirectionLockType.XAxis:
                        item.image = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockXaxis.jpg"));
                        item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockXaxisSel.jpg"));
                        item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                        // This axis value is what the press handler adds to or subtracts from the
                        // combined lock.
                        item.JoyStickLock = TpsJoystickDirectionLockType.XAxis;
                        // Pressed when the incoming lock is X alone or any combination that
                        // includes X.
                        if (this._currentJoystickLock == TpsJoystickDirectionLockType.XAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XYAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XZAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XYZAxis)
                        {
                            item.Selected = true;
                            item.Pressed = true;
                        }

                        item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_LOCKX");
                        break;
                    case TpsJoystickDirectionLockType.YAxis:
                        item.image = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockYaxis.jpg"));
                        item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockYaxisSel.jpg"));
                        item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                        item.JoyStickLock = TpsJoystickDirectionLockType.YAxis;
                        // Pressed when the incoming lock is Y alone or any combination that
                        // includes Y.
                        if (this._currentJoystickLock == TpsJoystickDirectionLockType.YAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XYAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.YZAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XYZAxis)
                        {
                            item.Selected = true;
                            item.Pressed = true;
                        }

                        item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_LOCKY");
                        break;
                    case TpsJoystickDirectionLockType.ZAxis:
                        item.image = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockZaxis.jpg"));
                        item.imageSelected = new Bitmap(this._tpsRM.GetImage("TpsJoystickLockZaxisSel.jpg"));
                        item.TpsJoggingPropertyBrowserItemPressed += new TpsJoggingPropertyBrowserEventHandler(Jp_JoggingPropertyBrowserItemPressed);
                        item.JoyStickLock = TpsJoystickDirectionLockType.ZAxis;
                        // Pressed when the incoming lock is Z alone or any combination that
                        // includes Z.
                        if (this._currentJoystickLock == TpsJoystickDirectionLockType.ZAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XZAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.YZAxis ||
                            this._currentJoystickLock == TpsJoystickDirectionLockType.XYZAxis)
                        {
                            item.Selected = true;
                            item.Pressed = true;
                        }

                        item.ItemText = this._tpsRM.GetString("VIEWJOG_TXT_LOCKZ");
                        break;
                }

                this._jpBrowser.TpsJoggingPropertyBrowserItems.Add(item);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreateLockButton", e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Same disposal order as the incremental dialog: browser first, then the Jogging
                // reference, then the base, only when disposing and not yet disposed.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (this._jpBrowser != null)
                        {
                            this._jpBrowser.Dispose();
                        }
                        this._dclJogging = null;
                        
                        base.Dispose(disposing);
                    }
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Same layout as the incremental dialog, except that disabled items are drawn gray and
        /// LabelItem is widened to 300.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                // Basic JoggingPropertyBrowser, which will be filled with jogging objects at run time
                this._jpBrowser = new TpsJoggingPropertyBrowser();
                this._jpBrowser.BackColor = System.Drawing.Color.White;
                this._jpBrowser.BorderColor = System.Drawing.Color.Black;
                this._jpBrowser.DisabledColor = System.Drawing.Color.Gray;
                this._jpBrowser.ItemPaddingX = 50;
                this._jpBrowser.Location = new System.Drawing.Point(2, -1);
                this._jpBrowser.OffsetX = 50;
                this._jpBrowser.OffsetY = 0;
                this._jpBrowser.SelectionColor = System.Drawing.Color.Blue;
                this._jpBrowser.SelectionVisible = true;
                this._jpBrowser.Size = new System.Drawing.Size(636, 224);
                this.LabelItem.Width = 300;
                this.MainPanel.Controls.Add(this._jpBrowser);
                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
                
                this.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTITLE");

                // Labels
                this.LabelDescription.Text = "";
                this.LabelItemType.Text = this._tpsRM.GetString("VIEWJOG_TXT_CSEL");
                this.LabelAction.Text = this._tpsRM.GetString("VIEWJOG_TXT_SELLOCK");

                this.CancelItemEnabled = true;
                this.ActionItemEnabled = true;
                this.Icon = this._tpsRM.GetImage("tpu-Jogging32.gif");
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", e);
            }
        }

        private void ABBinit()
        {
            this._jpBrowser.Name = "JogJoyLocBrw";
        }

        /// <summary>
        /// Toggle logic for the lock buttons. Pressing None releases every axis button and resets
        /// the lock to None. Pressing or releasing an axis button adds its value to, or subtracts
        /// it from, the combined lock; the None button is then shown pressed only when no axis
        /// remains locked. In either case LabelItem is refreshed from the result.
        /// </summary>
        private void Jp_JoggingPropertyBrowserItemPressed(object sender, TpsJoggingPropertyBrowserEventArgs e)
        {
            try
            {
                int currentLock = 0;
                int btnLock = 0;
                TpsJoggingJoystickLockItem noneItem = null;

                // if button = none (this is a dirty fix, because it's not possible to identify the buttons through Tag when they are created by the resourcemanager !!!
                if (((TpsJoggingJoystickLockItem)sender).ItemText == this._noneStr)
                {
                    // Releases every other button; the None button itself is then forced pressed,
                    // even if the press toggled it off.
                    this.UnPressAllButtons(sender);

                    // set display
                    this.LabelItem.Text = ((TpsJoggingJoystickLockItem)sender).ItemText;
                    ((TpsJoggingJoystickLockItem)sender).Selected = true;
                    ((TpsJoggingJoystickLockItem)sender).Pressed = true;

                    // unlock
                    this._currentJoystickLock = TpsJoystickDirectionLockType.None;
                }
                else // not none
                {
                    // find enum
                    currentLock = (int)this._currentJoystickLock;
                    // Integer arithmetic on the enum means a combined member such as XYAxis must
                    // equal the sum of its single-axis members, or the result will not match the
                    // switches in DisplayJoystickLock and ActionItem_Click. Example: XAxis plus
                    // the Y button gives XYAxis, and releasing X from XYAxis gives YAxis.
                    btnLock = (int)((TpsJoggingJoystickLockItem)sender).JoyStickLock;

                    // button was pressed
                    if (((TpsJoggingJoystickLockItem)sender).Selected)
                    {
                        // Selected is read as the item's state after the press: true means the
                        // axis was just added, false that it was just removed.
                        this._currentJoystickLock = (TpsJoystickDirectionLockType)currentLock + btnLock;
                    }
                    else // button was released
                    {
                        this._currentJoystickLock = (TpsJoystickDirectionLockType)currentLock - btnLock;
                    }


                    // find the none item
                    for (int i = 0; i < this._jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                    {
                        // Scans the whole list and keeps the last item whose caption matches
                        // _noneStr.
                        if (((TpsJoggingJoystickLockItem)this._jpBrowser.TpsJoggingPropertyBrowserItems[i]).ItemText == this._noneStr)
                        {
                            noneItem = (TpsJoggingJoystickLockItem)this._jpBrowser.TpsJoggingPropertyBrowserItems[i];
                        }
                    }


                    // now, check if the none item has to be deselected because somethings pressed
                    if ((int)this._currentJoystickLock > 0 && noneItem != null)
                    {
                        // A positive combined value means at least one axis is still locked, so
                        // None is released.
                        noneItem.Selected = false;
                        noneItem.Pressed = false;
                    }
                    else // none item has to be selected because all things are unpressed
                    {
                        // Reached when no axis remains locked, for example after releasing Z from
                        // a ZAxis lock; None is shown pressed again.
                        noneItem.Selected = true;
                        noneItem.Pressed = true;
                    }

                }

                // display lock type
                this.DisplayJoystickLock(this._currentJoystickLock);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Jp_JoggingPropertyBrowserItemPressed", ex);
            }
        }

        /// <summary>
        /// Releases all items, with no item excluded, unlike the overload below.
        /// </summary>
        private void UnPressAllButtons()
        {
            try
            {
                TpsJoggingPropertyBrowserItem jitem;

                for (int i = 0; i < this._jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jitem = this._jpBrowser.TpsJoggingPropertyBrowserItems[i];
                    jitem.Selected = false;
                    jitem.Pressed = false;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", e);
            }
        }

        /// <summary>
        /// Releases every item except the sender; unlike the incremental dialog's version it leaves
        /// Enabled alone, so every button can still be pressed.
        /// </summary>
        private void UnPressAllButtons(object sender)
        {
            try
            {
                TpsJoggingPropertyBrowserItem jitem;

                for (int i = 0; i < this._jpBrowser.TpsJoggingPropertyBrowserItems.Count; i++)
                {
                    jitem = this._jpBrowser.TpsJoggingPropertyBrowserItems[i];

                    if (!jitem.Equals(sender))
                    {
                        jitem.Selected = false;
                        jitem.Pressed = false;
                    }

                    this._jpBrowser.TpsJoggingPropertyBrowserItems[i] = jitem;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "UnPressAllButtons", e);
            }
        }

        /// <summary>
        /// Maps each of the eight lock values to its caption; a lock value with no case here leaves
        /// LabelItem unchanged.
        /// </summary>
        private void DisplayJoystickLock(TpsJoystickDirectionLockType lockType)
        {
            try
            {
                switch (lockType)
                {
                    case TpsJoystickDirectionLockType.None:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKNONE");
                        break;
                    case TpsJoystickDirectionLockType.XAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTX");
                        break;
                    case TpsJoystickDirectionLockType.YAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTY");
                        break;
                    case TpsJoystickDirectionLockType.XYAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTXY");
                        break;
                    case TpsJoystickDirectionLockType.ZAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTZ");
                        break;
                    case TpsJoystickDirectionLockType.XZAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTXZ");
                        break;
                    case TpsJoystickDirectionLockType.YZAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKTYZ");
                        break;
                    case TpsJoystickDirectionLockType.XYZAxis:
                        this.LabelItem.Text = this._tpsRM.GetString("VIEWJOG_TXT_LOCKALL");
                        break;
                }
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "DisplayJoystickLock", e);
            }
        }


        #endregion

        #region Event handling methods

        /// <summary>
        /// Action item clicked, set selected joystick lock
        /// <param name="sender">Event send</param>
        /// <param name="e">Kind of event</param>
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Each combined value becomes three flags for X, Y and Z, in that order; for
                // example, YZAxis becomes Lock(false, true, true). A value with no case skips the
                // Lock call, but the base handler still runs.
                switch (this._currentJoystickLock)
                {
                    case TpsJoystickDirectionLockType.None:
                        JoyStick.Lock(false, false, false);
                        break;
                    case TpsJoystickDirectionLockType.XAxis:
                        JoyStick.Lock(true, false, false);
                        break;
                    case TpsJoystickDirectionLockType.YAxis:
                        JoyStick.Lock(false, true, false);
                        break;
                    case TpsJoystickDirectionLockType.XYAxis:
                        JoyStick.Lock(true, true, false);
                        break;
                    case TpsJoystickDirectionLockType.ZAxis:
                        JoyStick.Lock(false, false, true);
                        break;
                    case TpsJoystickDirectionLockType.XZAxis:
                        JoyStick.Lock(true, false, true);
                        break;
                    case TpsJoystickDirectionLockType.YZAxis:
                        JoyStick.Lock(false, true, true);
                        break;
                    case TpsJoystickDirectionLockType.XYZAxis:
                        JoyStick.Lock(true, true, true);
                        break;
                }
                base.ActionItem_Click(sender, e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        #endregion
    }

    /// <summary>
    /// Class to use for joystick direction locking.
    /// </summary>
    public class TpsJoggingJoystickLockItem : TpsJoggingPropertyBrowserItem
    {
        /// <summary>
        /// The axis this button stands for; it stays at the enum's default for the None button,
        /// which is why that button is found by its text instead.
        /// </summary>
        private TpsJoystickDirectionLockType _joyStickLockType;

        /// <summary>
        /// Gets or sets the associated joystick lock flag.
        /// </summary>
        public TpsJoystickDirectionLockType JoyStickLock
        {
            get { return this._joyStickLockType; }
            set { this._joyStickLockType = value; }
        }
    }
}
