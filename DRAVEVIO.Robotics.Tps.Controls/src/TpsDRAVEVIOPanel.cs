/*
 * A 90x45 button control that opens the popup menu and tracks controller state, operating mode and
 * the current user. Setup runs in phases: the pre-phase creates the item list, resources and
 * button images; Install takes the site, creates the controller, reads state, mode and user and
 * subscribes to changes; the post-phase fills the item list from the site's start panel types.
 * CreateForm passes that same list, the user and the state to a new menu, and a change to
 * SystemFailure is marshalled with Invoke to rebuild the current menu. In Manual mode, OnMouseDown
 * checks the user's menu grant before passing the click on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
  /// Summary description for TpsDRAVEVIOPanel.
	/// </summary>
  [TacAttribute(TacContainerType.FrameCustomControl)]
  public class TpsDRAVEVIOPanel : TacFormLauncherBase, 
                             ITacSetup, 
                             ITacSetupPrePhase, 
                             ITacSetupPostPhase                                                      
	{
    #region Member variables
    // Reference to site    
    private ITafSite  _itafSite;

    // Graphics
    private Image _img;
    /// <summary>
    /// Drawn instead of _img while the base Pressed property is true.
    /// </summary>
    private Image _imgPressed;
    /// <summary>
    /// Cached by OnPaint and read by OnMouseDown, which skips the grant check while it is set.
    /// </summary>
    private bool  _pressed;

    //Storage of DRAVEVIO Menu Items    
    public ArrayList _dravevioMenuItems;
    /// <summary>
    /// Created in the pre-phase; it supplies the button images and message texts.
    /// </summary>
    private TpsResourceManager _tpsRM;

    //Dcl
    private Controller _dclController;                              
    /// <summary>
    /// Starts as Empty, is set from the controller in Install, and is then updated by StateChange.
    /// </summary>
    private Controller.StateType _state = Controller.StateType.Empty;
    /// <summary>
    /// Starts as Auto; the grant check in OnMouseDown runs only in Manual mode.
    /// </summary>
    private Controller.OperatingModeType _opMode = Controller.OperatingModeType.Auto;

    /// <summary>
    /// The last menu built by CreateForm; null until then, which makes InvokeSysFail do nothing.
    /// </summary>
    private TafFormBase _form;
    /// <summary>
    /// Empty until Install reads it from the controller; it is used for the logout text and the
    /// grant query.
    /// </summary>
    private string _currentUser;
    #endregion

    #region Constructor
    /// <summary>
    /// Left empty; all setup happens in the Install phases.
    /// </summary>
    public TpsDRAVEVIOPanel()
    {      
    }
    #endregion
    
    #region Dispose
    /// <summary>
    /// The IsDisposed check makes a repeated Dispose do nothing. The controller is released only
    /// when disposing is true.
    /// </summary>
    protected override void Dispose( bool disposing )
		{
      try
      {
        if (!IsDisposed)
        { 
          if (disposing == true)
          {
            if (_dclController != null)
            {
              _dclController.Dispose();
              _dclController = null;
            }           
          }
          base.Dispose(disposing);
        }
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "Dispose", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "Dispose", e );      
      }            
		}	
    #endregion

    #region InitializeComponent
    /// <summary>
    /// The same 90x45 size that OnPaint draws.
    /// </summary>
    private void InitializeComponent()
    {
      Size = new Size(90, 45);     
		}
    #endregion    
	  
    #region AddItemsToDRAVEVIOMenu
    ///<summary>
    /// 1. Query Main for all available Control Panel Containers.
    /// 2. Create an DRAVEVIOMenuItem object for all available ControlPanels whose TacStartPanelItemTag is not SectionBasedStartUP.     
    /// </summary> 
    private void AddItemsToDRAVEVIOMenu()
    {
      // Runs once, in the post-phase, after all other items are installed. The site must implement
      // ITafTPAppControlInfoSite, or the cast throws into GenerateException.
      try
      {
        DRAVEVIOMenuItem dravevioMenuItem;
        // Get all available Control Panel Containers
        ITafTPAppControlInfoSite tpAppControlInfoSite = (ITafTPAppControlInfoSite)_itafSite;
        TacStartPanelInfos tacStartPanelInfos;
        tpAppControlInfoSite.GetStartPanelTypes(out tacStartPanelInfos);
        foreach( TacStartPanelInfo tacStartPanelInfo in tacStartPanelInfos )
        {          
          // SectionBasedStartUP entries are never added to the menu.
          if(tacStartPanelInfo.ItemTag.Equals( TacStartPanelItemTag.SectionBasedStartUP ) == false)
          {                                                 
            dravevioMenuItem = new DRAVEVIOMenuItem();
            dravevioMenuItem.Text = tacStartPanelInfo.ItemDescription;            
            dravevioMenuItem.AssemblyName = tacStartPanelInfo.AssemblyName;            
            dravevioMenuItem.ControlType = tacStartPanelInfo.ControlType;            
            dravevioMenuItem.ItemTag = tacStartPanelInfo.ItemTag;
            dravevioMenuItem.EnabledInSysFail = tacStartPanelInfo.EnabledInSysFail;
            dravevioMenuItem.Image = tacStartPanelInfo.ItemImage;
            dravevioMenuItem.ResourceAssembly = tacStartPanelInfo.ResourceAssembly;
            dravevioMenuItem.ResourceBaseName = tacStartPanelInfo.ResourceBaseName;
            dravevioMenuItem.NoCloseBtn = tacStartPanelInfo.NoCloseBtn;
            // Appended to the list that CreateForm hands to the menu, so entries added here appear
            // in menus built later.
            this._dravevioMenuItems.Add(dravevioMenuItem);            
          }
        }        
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "AddItemsToDRAVEVIOMenu", e );      
      }
    }   
    #endregion

    #region InvokeSysFail
    /// <summary>
    /// Does nothing until CreateForm has built a menu, or when _form is not a TpsDRAVEVIOMenu.
    /// </summary>
    private void InvokeSysFail( object sender, EventArgs args )
    {
      try 
      {
        // Only a TpsDRAVEVIOMenu has SetSysFailState; any other form is left unchanged.
        if (_form != null)
        {          
          TpsDRAVEVIOMenu tpsDRAVEVIOMenu = _form as TpsDRAVEVIOMenu;
          if (tpsDRAVEVIOMenu != null)
          { 
            tpsDRAVEVIOMenu.SetSysFailState();          
          }
        }     
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "InvokeSysFail", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "InvokeSysFail", e );      
      }            
    }
    #endregion  

    #region StateChange
    /// <summary>
    /// Invoke runs InvokeSysFail on the control's thread and waits for it. Other states only update
    /// _state, so leaving SystemFailure does not rebuild an existing menu.
    /// </summary>
    private void StateChange(object sender, Controller.StateTypeArgs data)
    {
      try
      {                    
        _state = data.State;
        if (_state == Controller.StateType.SystemFailure)
        {
          base.Invoke(new EventHandler(this.InvokeSysFail), new object[] {this, EventArgs.Empty});
        }  
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "StateChange", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "StateChange", e );      
      }            
    }
    #endregion  

    #region OperatingModeChange
    /// <summary>
    /// Stores the mode for the next OnMouseDown check.
    /// </summary>
    private void OperatingModeChange(object sender, Controller.OperatingModeTypeArgs data)
    {
      try
      {                    
        _opMode = data.OperatingMode;          
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "OperatingModeChange", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "OperatingModeChange", e );      
      }            
    }
    #endregion

    #region OnPaint
    /// <summary>
    /// The pressed image replaces the normal one at the origin, then the base paint runs.
    /// </summary>
    protected override void OnPaint ( PaintEventArgs e )
    {
      try
      {
        Rectangle rect = new Rectangle( 0, 0, 90, 45 );
        Image img = _img;

        _pressed = Pressed;
        if(_pressed)
        {
          img = _imgPressed;
        }        
        e.Graphics.DrawImage( img, rect.X, rect.Y ); 
        base.OnPaint( e );
      }
      catch (Exception exc)
      {
        ExceptionHelp.HandleException(this, "OnPaint", exc);
      }
    }
    #endregion

    #region OnMouseDown
    /// <summary>
    /// The check runs only when the button is not pressed, the state is not SystemFailure and the
    /// mode is Manual. The first grant named FP_UAS_DRAVEVIO_MENU_ACCESS decides: the value "false"
    /// sets userHasRights and shows the access-denied box without passing the click on. Any other
    /// value, or no such grant, leads to base.OnMouseDown.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      try
      {
        bool userHasRights = false;
        if (!_pressed && _state != Controller.StateType.SystemFailure && _opMode == Controller.OperatingModeType.Manual)
        {
          Controller.Grant[] grants = this._dclController.GetUserGrants(this._currentUser); 
          foreach (Controller.Grant g in grants)
          {
            if (g.Name.Equals("FP_UAS_DRAVEVIO_MENU_ACCESS"))
            {
              if (!g.Value.Equals("false"))  //If it's Ok for user to perfom action
                break;
              userHasRights = true; //If user not have access to perform action
              break;
            }
          }
        }
        if (userHasRights)
        {
          // The message text is the localized user label, the user name and a comma, then the
          // access-denied message on a new line.
          string title = "";
          title = String.Format("{0} {1},\n{2}", _tpsRM.GetString("VIEWUAS_TXT_USER"),
                  this._currentUser, _tpsRM.GetString("VIEWUAS_TXT_ABBMENUACCDENIEDMSG"));
          
          GTPUMessageBox.Show(null, null, title, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"),
                      MessageBoxIcon.Hand, MessageBoxButtons.OK);
        }
        else
        {
          base.OnMouseDown(e);  
        }
      }
      catch (Exception exc)
      {
        ExceptionHelp.HandleException(this, "OnMouseDown end", exc);
      }
    }
    #endregion
    
    #region GetNewFormPos
    /// <summary>
    /// The form opens directly below the button. For example, a button at screen (100,0) with
    /// height 45 gives (100,45). GetTotalMemory(true) waits for a garbage collection first, and its
    /// result is discarded.
    /// </summary>
    protected override System.Drawing.Point GetNewFormPos()
    {
      Point point = new Point(0, 0);
      try
      {
        GC.GetTotalMemory(true);
        Point parentPos = this.PointToScreen(new Point(0,0));
        point = new Point(parentPos.X, parentPos.Y + this.Bounds.Height);
        
      }
      catch(System.Exception e)
      {
        ExceptionHelp.GenerateException(this, "Point", e );      
      }
      return point;
    }
    #endregion
    
    #region CreateForm
    protected override TafFormBase CreateForm()
    {
      try
      {
        // Each call builds a new menu from the shared item list and the current user and state,
        // and stores it in _form for InvokeSysFail.
        _form = new TpsDRAVEVIOMenu(_dravevioMenuItems, _currentUser, _state, _itafSite);
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "CreateForm", e );      
      }      
      return _form;
    }
    #endregion

    #region Install & Uninstall
    /// <summary>
    /// Will be called before all known items are installed.
    /// If implemented, all ITacSetupPrePhase's Install methods
    /// will be called before any other ITacSetup Install methods.
    /// Implementation of this interface is optional.
    /// </summary>
    /// <param name="tafSite">Reference to the parent window.</param>
    /// <param name="initData">Initialization data.</param>
    /// <returns>true if successful, false if something went wrong.</returns>    
    bool ITacSetupPrePhase.Install(object tafSite, object initData)
    {
      // Runs before every ITacSetup Install, so the list and resources exist before the post-phase
      // fills the list.
      try
      {   
        _form = null;
        _currentUser = String.Empty;
        _dravevioMenuItems = new ArrayList();
        _tpsRM = new TpsResourceManager();            
        InitializeComponent();
        _img = _tpsRM.GetImage("TpsDravevioButton.gif");        
        _imgPressed = _tpsRM.GetImage("TpsDravevioButtonSel.gif");               
        Name = "ABBbutton";      
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ITacSetupPrePhase.Install", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "ITacSetupPrePhase.Install", e );
      }            
      return true;
    }

    /// <summary>
    /// State and mode are each read before their handler is subscribed, so the handlers only need
    /// to track later changes.
    /// </summary>
    bool ITacSetup.Install(object tafSite, object initData)
    {      
      try
      {
        _itafSite = tafSite as ITafSite;
        _dclController = new Controller();
        _state = _dclController.State;
        _dclController.StateChange += new Controller.StateChangeHandler(this.StateChange);
        _opMode = _dclController.OperatingMode;
        _dclController.OperatingModeChange += new Controller.OperatingModeChangeHandler(this.OperatingModeChange);
        // The user is read once here; a later user change is not picked up by this control.
        _dclController.GetCurrentUser(out _currentUser);        
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ITacSetup.Install", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "ITacSetup.Install", e );      
      }            
      return true;
    }

    /// <summary>
    /// Removing with a new delegate works because delegates compare equal by target and method. The
    /// controller itself is released in Dispose.
    /// </summary>
    void ITacSetup.Uninstall()
    {
      try
      {        
        _itafSite = null;
        if (_dclController != null)
        {
          _dclController.StateChange -= new Controller.StateChangeHandler(this.StateChange);
          _dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(this.OperatingModeChange);
        }              
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ITacSetup.Uninstall", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "ITacSetup.Uninstall", e );      
      }
    }

    /// <summary>
    /// Will be called after all known items are installed.
    /// If implemented, all ITacSetupPostPhase's Install methods will 
    /// be called after any other ITacSetup Install methods. 
    /// Implementation of this interface is optional.
    /// </summary>
    /// <param name="tafSite">Reference to the parent window.</param>
    /// <param name="initData">Initialization data.</param>
    /// <returns>true if successful, false if something went wrong.</returns>
    bool ITacSetupPostPhase.Install(object tafSite, object initData)
    {
      try
      {     
        // The start panel types are complete only once all items are installed, which is why this
        // runs in the post-phase.
        AddItemsToDRAVEVIOMenu();          
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ITacSetupPostPhase.Install", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "ITacSetupPostPhase.Install", e );
      }            
      return true;
    }
    #endregion
	}
}
