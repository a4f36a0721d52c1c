/*
 * Shows a popup form of four list views (left, right, lock and restart) built from a list of menu
 * item records, where each record's ItemTag picks its list. Activating an entry sends the form
 * back, raises the custom closed notification and asks the site to launch the entry's control,
 * logging any launch exception. SetSysFailState rebuilds the lists so that entries not enabled in
 * system failure are greyed out. Painting is double-buffered: background erase is suppressed, and
 * OnPaint fills an offscreen bitmap, frames it with eight border images and copies it to the
 * screen in one call.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using SortOrder = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder;


namespace DRAVEVIO.Robotics.Tps.Controls
{
  #region DRAVEVIOMenuItem
  /// <summary>
  /// One menu entry, filled by the panel from a start panel info. Text is both the displayed text
  /// and the key checked for the logout entry.
  /// </summary>
  internal class DRAVEVIOMenuItem
  {
    public string Text;
    public string AssemblyName;    
    /// <summary>
    /// The menu's switch handles Left, Right, Lock and Restart, sending each to the list of the
    /// same position.
    /// </summary>
    public TacStartPanelItemTag ItemTag;
    /// <summary>
    /// When false, the entry is disabled if the menu is built in the SystemFailure state.
    /// </summary>
    public bool EnabledInSysFail;
    public string ControlType;
    /// <summary>
    /// Optional icon; when null the entry gets no image index.
    /// </summary>
    public Image Image;
    public string ResourceAssembly;
    public string ResourceBaseName;
    /// <summary>
    /// Copied into TacLaunchInfo.NoCloseBtn when the entry is launched.
    /// </summary>
    public bool NoCloseBtn;

  }
  #endregion

  #region TpsDRAVEVIOMenu
  /// <summary>
  /// Summary description for TpsDRAVEVIOMenu.
  /// </summary>
  internal class TpsDRAVEVIOMenu : TafFormBase
	{
		#region Member variables
    /// <summary>
    /// Reused on every paint; its color is reset to BackColor each time before filling.
    /// </summary>
    private SolidBrush _solidBrush;
    /// <summary>
    /// Color key that turns pure white pixels of the frame images transparent.
    /// </summary>
    private ImageAttributes _imageAttribute;
    private ListView  _lvLeftPanel,_lvRightPanel,_lvLockPanel,_lvRestartPanel;    
    private ImageList _ilLeftPanel,_ilRightPanel,_ilLockPanel,_ilRestartPanel;        
    private ITafSite  _itafSite;
    private ArrayList _dravevioMenuItems;

    /// <summary>
    /// Scratch rectangle reused for each of the eight frame pieces.
    /// </summary>
    private Rectangle   _destRect;
    private TpsResourceManager _tpsRM;
    /// <summary>
    /// Kept so SetSysFailState can rebuild the logout entry text with the same user name.
    /// </summary>
    private string _user;

    /// <summary>
    /// The eight frame pieces: DrawFrame places 1, 3, 5 and 7 at the top-left, top-right,
    /// bottom-right and bottom-left corners, and 2, 4, 6 and 8 along the top, right, bottom and
    /// left edges.
    /// </summary>
    private Image _img1;
    private Image _img2;
    private Image _img3;
    private Image _img4;
    private Image _img5;
    private Image _img6;
    private Image _img7;
    private Image _img8;
    #endregion
    
    #region Constructor
    /// <summary>
    /// Order matters: the resource manager must exist before images are loaded and the logout text
    /// is formatted, and the lists must be created before they are named and filled. _initDrawing
    /// also reads the BackColor that InitializeComponent sets. The site is stored last; it is only
    /// used on activation.
    /// </summary>
    public TpsDRAVEVIOMenu(ArrayList dravevioMenuItems, string user, Controller.StateType state, ITafSite itafSite)
    {
      try
      {
        _user = user;
        _dravevioMenuItems = dravevioMenuItems;
        _tpsRM = new TpsResourceManager();
        InitializeComponent();
        DRAVEVIOInitialize();
        _initDrawing();
        _itafSite = itafSite;
        AddItemsToDRAVEVIOMenu(_user, state);
        Name = "DRAVEVIOMenuWnd";        
      }
      catch ( GeneralException ge )
      {
        // GeneralException goes through ReThrowException; any other exception goes through
        // GenerateException.
        ExceptionHelp.ReThrowException( this, "TpsDRAVEVIOMenu", ge );
      }
      catch ( Exception e )
      {
        ExceptionHelp.GenerateException( this, "TpsDRAVEVIOMenu", e );
      }
    }
		#endregion

    #region InitializeComponent
    /// <summary>
    /// On a 600x390 client area, the two 270x320 main lists sit at x 25 and 294, y 15, and the
    /// 270x40 lock and restart lists sit below them at y 334. All four share one activation
    /// handler.
    /// </summary>
    private void InitializeComponent()
    {
      // Create new image lists
      _ilLeftPanel = new ImageList();
      _ilRightPanel = new ImageList();
      _ilLockPanel = new ImageList();
      _ilRestartPanel = new ImageList();
      //Create listviews         
      _lvLeftPanel     = new ListView();
      _lvRightPanel    = new ListView();
      _lvLockPanel     = new ListView();
      _lvRestartPanel  = new ListView();

      // Small image lists. 
      _ilLeftPanel.ImageSize = new System.Drawing.Size(32,32);
      _ilRightPanel.ImageSize = new System.Drawing.Size(32,32);      
      _ilLockPanel.ImageSize = new System.Drawing.Size(32,32);
      _ilRestartPanel.ImageSize = new System.Drawing.Size(32,32);

      //_lvLeftPanel
      _lvLeftPanel.Location = new Point(25, 15);
      _lvLeftPanel.Size = new System.Drawing.Size(270, 320);                  
      _lvLeftPanel.SmallImageList = _ilLeftPanel;      
      _lvLeftPanel.ItemActivate += new EventHandler(ListView_ItemActivated);      
      _lvLeftPanel.View = View.List;       
      _lvLeftPanel.SelectionEnabledOverScrollbuttons = true;            
      _lvLeftPanel.ItemHeigth = 40;


      //_lvRightPanel
      _lvRightPanel.Location = new Point(294, 15);
      _lvRightPanel.Size = new System.Drawing.Size(270, 320);                  
      _lvRightPanel.SmallImageList = _ilRightPanel;
      _lvRightPanel.ItemActivate += new EventHandler(ListView_ItemActivated);      
      _lvRightPanel.View = View.List;
      _lvRightPanel.SelectionEnabledOverScrollbuttons = true;            
      _lvRightPanel.ItemHeigth = 40;


      //_lvLockPanel
      _lvLockPanel.Location = new System.Drawing.Point(25, 334);
      _lvLockPanel.Size = new System.Drawing.Size(270, 40);                        
      _lvLockPanel.SmallImageList = _ilLockPanel;
      _lvLockPanel.ItemActivate += new EventHandler(ListView_ItemActivated);      
      _lvLockPanel.View = View.List;       
      _lvLockPanel.SelectionEnabledOverScrollbuttons = true;                  
      _lvLockPanel.ItemHeigth = 39;
            
      //_lvRestartPanel
      _lvRestartPanel.SmallImageList = _ilRestartPanel;
      _lvRestartPanel.Location = new Point(294, 334);					 
      _lvRestartPanel.Size = new System.Drawing.Size(270, 40);                                            
      _lvRestartPanel.ItemActivate += new EventHandler(ListView_ItemActivated);      
      _lvRestartPanel.View = View.List;       
      _lvRestartPanel.SelectionEnabledOverScrollbuttons = true;                  
      _lvRestartPanel.ItemHeigth = 38; 
                                                             
      //This form("TafForm_MenuWindow")                          
      BackColor = Color.White;
      ClientSize = new System.Drawing.Size(600, 390);               
      Controls.Add(_lvLeftPanel);      
      Controls.Add(_lvRightPanel);      
      Controls.Add(_lvRestartPanel);      
      Controls.Add(_lvLockPanel);      
    }
    #endregion  

    #region DRAVEVIOInitialize
    /// <summary>
    /// Fixed names for the four lists, in line with the form's own Name set in the constructor.
    /// </summary>
    private void DRAVEVIOInitialize()
    {
      _lvLeftPanel.Name = "DRAVEVIOMenuLeft";
      _lvRightPanel.Name = "DRAVEVIOMenuRight";
      _lvRestartPanel.Name = "DRAVEVIOMenuRestart";
      _lvLockPanel.Name = "DRAVEVIOMenuLock";          
    }
    #endregion

    #region SetSysFailState
    /// <summary>
    /// Rebuilds every list as if in SystemFailure, using the user saved at construction. The panel
    /// calls this through Invoke, so it runs on the control's thread.
    /// </summary>
    public void SetSysFailState()
    {
      try
      {
        AddItemsToDRAVEVIOMenu(this._user, Controller.StateType.SystemFailure);        
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SetSysFailState", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetSysFailState", e );
      } 
    }
    #endregion  

    #region _initDrawing
    /// <summary>
    /// The brush starts with BackColor, which is white here. Because the color key maps white to
    /// white, white frame pixels let the filled background show through.
    /// </summary>
    private void _initDrawing()
    {
      try
      {
        _solidBrush = new SolidBrush(BackColor);
        _imageAttribute = new ImageAttributes();
        _imageAttribute.SetColorKey(Color.White, Color.White);

        _img1 = _tpsRM.GetImage("TpsDRAVEVIOMenuLeftUpper.gif");
        _img2 = _tpsRM.GetImage("TpsDRAVEVIOMenuMidUpper.gif");
        _img3 = _tpsRM.GetImage("TpsDRAVEVIOMenuRightUpper.gif");
        _img4 = _tpsRM.GetImage("TpsDRAVEVIOMenuRightMid.gif");
        _img5 = _tpsRM.GetImage("TpsDRAVEVIOMenuRightLower.gif");
        _img6 = _tpsRM.GetImage("TpsDRAVEVIOMenuMidLower.gif");  
        _img7 = _tpsRM.GetImage("TpsDRAVEVIOMenuLeftLower.gif");  
        _img8 = _tpsRM.GetImage("TpsDRAVEVIOMenuLeftMid.gif");            
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "_initDrawing", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "_initDrawing", e );
      }
    }
    #endregion
    
    #region DrawFrame
    /// <summary>
    /// Edges are drawn first, then corners. With imgSize 15 and a 600x390 client area, the top edge
    /// is (15,0,570,15), the right edge is (585,15,15,360), the left edge is (0,15,15,360) and the
    /// bottom edge is (15,375,570,15). Source and destination sizes match, so pixels map one to
    /// one.
    /// </summary>
    private void DrawFrame(Graphics gxOffScreen, PaintEventArgs e)
    {
      try
      {
        const int imgSize = 15;
        _destRect = new Rectangle(imgSize, 0, ClientRectangle.Width - (imgSize * 2), imgSize);
        gxOffScreen.DrawImage(_img2, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);               
        _destRect = new Rectangle(ClientRectangle.Width - imgSize, imgSize, imgSize, ClientRectangle.Height - (2 * imgSize));
        gxOffScreen.DrawImage(_img4, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);

        _destRect = new Rectangle(0, imgSize, imgSize, ClientRectangle.Height - (2 * imgSize));
        gxOffScreen.DrawImage(_img8, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);        
        _destRect = new Rectangle(imgSize, ClientRectangle.Height - imgSize, ClientRectangle.Width - (2 * imgSize), imgSize);
        gxOffScreen.DrawImage(_img6, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);

        _destRect = new Rectangle(0, 0, imgSize, imgSize);
        gxOffScreen.DrawImage(_img1, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);        
        _destRect = new Rectangle(ClientRectangle.Width - imgSize, 0, imgSize, imgSize);
        gxOffScreen.DrawImage(_img3, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);
        _destRect = new Rectangle(ClientRectangle.Width - imgSize, ClientRectangle.Height - imgSize, imgSize, imgSize);
        gxOffScreen.DrawImage(_img5, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);
        _destRect = new Rectangle(0, ClientRectangle.Height - imgSize, imgSize, imgSize);
        gxOffScreen.DrawImage(_img7, _destRect, 0, 0, _destRect.Width, _destRect.Height, GraphicsUnit.Pixel, _imageAttribute);
      }
      catch(Exception exc)
      {
        ExceptionHelp.GenerateException(this, "DrawFrame", exc );
      }
    }
    #endregion

    #region ListView_ItemActivated
    /// <summary>
    /// Shared by all four lists; the sender tells which list was activated.
    /// </summary>
    private void ListView_ItemActivated(object sender, EventArgs e)
    {
      try
      {
        ListView listV = (ListView)sender;                
        // An activation with no selected item does nothing.
        if (listV.SelectedItem != null)
        {
          // Trace
          TafConsole.WriteLine("[TpsDRAVEVIOPanel] (DRAVEVIOMenuItem)_dravevioMenuItems[index].assemblyName pressed - Ticks (" + TafTimer.GetTickCount + ")");

          // Close DRAVEVIO Menu
          if (InvokeRequired == false)
          {
            // SendToBack is called only on the UI thread, but the closed notification is raised
            // either way, before the launch.
            SendToBack();
          }
          OnCustomClosed(EventArgs.Empty);
             
          // Launch selected MenuItem                    
          DRAVEVIOMenuItem dravevioMenuItem = (DRAVEVIOMenuItem)listV.SelectedItem.Tag;
          // The entry record is read from the item's Tag, which AddItemsToDRAVEVIOMenu sets.
          // LaunchData is passed by ref, so the site may replace it before the failure trace and
          // log read it.
          TacLaunchInfo LaunchData = new TacLaunchInfo(dravevioMenuItem.AssemblyName, dravevioMenuItem.ControlType, null, true, null);
          LaunchData.ResourceAssembly = dravevioMenuItem.ResourceAssembly;
          LaunchData.ResourceBaseName = dravevioMenuItem.ResourceBaseName;
          LaunchData.NoCloseBtn = dravevioMenuItem.NoCloseBtn;
          try
          {
            TacContainerContext tcCont;
            // A false return is only traced. An exception is written to FPLog with resource keys
            // and the exception text, then traced, and is not rethrown. The Launched trace follows
            // in both cases.
            if( ! this._itafSite.LaunchTPAppControl( ref LaunchData, out tcCont ) )
            {
              TafConsole.WriteLine( "LaunchTPAppControl failed of {0}", LaunchData.AssemblyName.ToString() );
            }
          }
          catch( Exception exc )
          {
            FPLogMsg logMsg = new FPLogMsg();
            logMsg.TitleResource = "STBEVT_TXT_STARTVIEWPRBLM";
            logMsg.Title = null;
            logMsg.DescriptionInfoResource = "STBEVT_TXT_ERRORCREATEOBJECT";
            logMsg.DescriptionInfo = LaunchData.ControlType + " (" + LaunchData.AssemblyName + ")";
            logMsg.ExtendedInfoResource = "STBEVT_TXT_ADDTNFO";
            logMsg.ExtendedInfo = exc.ToString();
            FPLog.Add(logMsg);
            ExceptionHelp.TraceHandledSystemExceptions( this, "ListView_ItemActivated", exc );
          }                
          TafConsole.WriteLine("[TpsDRAVEVIOPanel] (DRAVEVIOMenuItem)_dravevioMenuItems[index].assemblyName Launched - Ticks (" + TafTimer.GetTickCount + ")");                                    
        }
      }
      catch(Exception exc)
      {        
        // As an event handler, any remaining exception goes to HandleException.
        ExceptionHelp.HandleException( this, "ListView_ItemActivated", exc );
      }
    }
    #endregion

    #region AddItemsToDRAVEVIOMenu
    /// <summary>
    /// Rebuilds all four lists from _dravevioMenuItems. Clearing the lists and image lists first
    /// lets SetSysFailState call it again without doubling rows or images.
    /// </summary>
    private void AddItemsToDRAVEVIOMenu(string user, Controller.StateType state)
    {
      try
      {
        // Items and images are cleared together, so that image indexes restart at 0 for each list.
        _lvLeftPanel.Items.Clear();
        _lvRightPanel.Items.Clear();
        _lvLockPanel.Items.Clear();
        _lvRestartPanel.Items.Clear();
        _ilLeftPanel.Images.Clear();
        _ilRightPanel.Images.Clear();
        _ilLockPanel.Images.Clear();
        _ilRestartPanel.Images.Clear();
      
        foreach( DRAVEVIOMenuItem dravevioMenuItem in _dravevioMenuItems )
        {
          ListViewItem lvItem = new ListViewItem();
          lvItem.Text = dravevioMenuItem.Text;    
          // ItemName keeps the raw key even when the shown text is replaced below.
          lvItem.ItemName = dravevioMenuItem.Text;
          // Only the logout key is changed: it shows the localized string for the key followed by
          // the user in brackets.
          if( lvItem.Text.Equals( "VIEWUAS_TXT_LOGOUT" ))
          {
            lvItem.Text = String.Format("{0} ({1})", _tpsRM.GetString(dravevioMenuItem.Text), user);           
          }                    
          lvItem.Tag = dravevioMenuItem;

          // The switch picks a list and its matching image list, because ImageIndex refers to the
          // list's own SmallImageList.
          ImageList ilImageList= null;
          ListView lvListView = null;
          switch (dravevioMenuItem.ItemTag)
          {
            case TacStartPanelItemTag.Left:
            {
              lvListView = _lvLeftPanel;
              ilImageList=_ilLeftPanel;
              break;
            }                        
            case TacStartPanelItemTag.Right:
            {
              lvListView = _lvRightPanel;
              ilImageList=_ilRightPanel;
              break;
            }                        
            case TacStartPanelItemTag.Lock:
            {
              lvListView = _lvLockPanel;
              ilImageList=_ilLockPanel;
              break;
            }                        
            case TacStartPanelItemTag.Restart:
            {
              lvListView = _lvRestartPanel;
              ilImageList=_ilRestartPanel;
              break;
            }                                                 }          
          if (dravevioMenuItem.Image != null)
          {
            ilImageList.Images.Add(dravevioMenuItem.Image);                 
            // The index is that of the image just appended. For example, the third left entry that
            // has an image gets index 2; entries without an image take no index.
            lvItem.ImageIndex = ilImageList.Images.Count-1;
          }          
          // Disabled only when both conditions hold; otherwise Enabled keeps its default.
          if ((state == Controller.StateType.SystemFailure) &&             
              (dravevioMenuItem.EnabledInSysFail == false))
          {
            lvItem.Enabled = false;
          }    
          lvListView.Items.Add(lvItem);
        }
        // Only the two main lists are sorted; Lock and Restart keep the order of
        // _dravevioMenuItems.
        _lvLeftPanel.Sorting= SortOrder.Ascending;
        // Sorting is set after all items are added.
        _lvRightPanel.Sorting= SortOrder.Ascending;
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "AddItemsToDRAVEVIOMenu", ge );
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "AddItemsToDRAVEVIOMenu", e );
      }
    }
    #endregion  


    #region Dispose & System events
    /// <summary>
    /// Disposes the brush and the four lists when disposing, then always calls the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {      
      try
      {
        if (disposing == true)
        {
          _solidBrush.Dispose();
          _lvLeftPanel.Dispose();
          _lvRightPanel.Dispose();
          _lvLockPanel.Dispose();
          _lvRestartPanel.Dispose();
        }
        base.Dispose (disposing);
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "Dispose", e );      
      }
    }
    #endregion  

    #region OnPaintBackground
    /// <summary>
    /// Left empty so that no background erase happens; OnPaint covers the whole client area itself.
    /// </summary>
    protected override void OnPaintBackground (PaintEventArgs paintg)
    {
    }
    #endregion
    
    #region OnPaint
    /// <summary>
    /// Everything is drawn into a bitmap first and then copied with one DrawImage call.
    /// </summary>
    protected override void OnPaint ( PaintEventArgs e )
    {
      Bitmap offscreenImage = null;
      Graphics gxOffScreen = null;
      try
      {
        // A Bitmap cannot have a zero width or height, so a 10x10 bitmap is used for an empty
        // client area.
        if ((ClientSize.Width == 0) || (ClientSize.Height == 0))
        {
          offscreenImage = new Bitmap(10, 10);        
        }
        else
        {
          offscreenImage = new Bitmap(ClientSize.Width, ClientSize.Height);        
        }
        gxOffScreen = Graphics.FromImage(offscreenImage);                
        // Refreshed each time in case BackColor changed since the brush was created.
        _solidBrush.Color = BackColor;
        gxOffScreen.FillRectangle(_solidBrush, ClientRectangle);      
        DrawFrame(gxOffScreen, e);     
        e.Graphics.DrawImage(offscreenImage, 0, 0);                          
      }
      catch(Exception exc)
      {
        ExceptionHelp.GenerateException(this, "OnPaint", exc );      
      }
      finally
      {
        // Runs even when painting failed, so the bitmap and its Graphics are released on every
        // paint.
        if (offscreenImage != null)
        {
          offscreenImage.Dispose();
          offscreenImage = null;
        }
        if (gxOffScreen != null)
        {
          gxOffScreen.Dispose();
          gxOffScreen = null;
        }
      }
    }
    #endregion
  }
  #endregion

}
