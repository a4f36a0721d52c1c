using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// This is a treeview control.
	/// </summary>
	public class TreeView:TpsControl
	{
		/// <summary>
		/// Occurs after a tree node is selected.
		/// </summary>
        public new event TreeViewEventHandler AfterSelect;
		private ImageList _imgList;

		private TpsResourceManager _tpsRM;

		private SolidBrush _brush; 

		private int _nSelectedImageIndex=-1;
		private Image _imgScrollUp;
		private Image _imgScrollDown;
		private ImageAttributes _imageAttribute;
		private int _nDefaultImageIndex;
		/// <summary>
		/// Line width of plus or minus button
		/// </summary>
		private int _nPlusMinusLineWidth=2;
		
		/// <summary>
		/// Rectangle width of plus or minus button
		/// </summary>
		private int _nPlusMinusRectWidth=26;

		/// <summary>
		/// Plus or minus width
		/// </summary>
		private int _nPlusMinusWidth=20;
		
		/// <summary>
		/// Whether to show plus or minus sign in the tree view
		/// </summary>
		private bool _bShowPlusMinus=false;

		/// <summary>
		/// Underlying system windows forms treeview
		/// </summary>
		private System.Windows.Forms.TreeView _treeView; 

		/// <summary>
		/// Selected color of the treeview node (default to blue)
		/// </summary>
		private Color _clSelectionColor=Color.Blue;
		/// <summary>
		/// Foreground color of the selected node (default to white)
		/// </summary>
		private Color _clSelectionForeColor=Color.White;



		/// <summary>
		/// Indentation width for the nodes of the tree view
		/// </summary>
		private int _nNodeIndent=20;

		/// <summary>
		/// Border width of the treeview control
		/// </summary>
		private int _nBorderWidth=1;

		/// <summary>
		/// Height of the node row
		/// </summary>
		private int _nNodeHeight=32;

		/// <summary>
		/// Space between the image and text
		/// </summary>
		private int _nSpaceBtwnImgAndText=15;
		
		/// <summary>
		/// All the tree nodes of the treeview control
		/// </summary>
		private TreeNodeCollection _nodes;
		/// <summary>
		/// Whether to draw the scrolldown button
		/// </summary>
		private bool _bDrawScrollDown;
		/// <summary>
		/// The destiny rectangle of the scrollUp button
		/// </summary>
		private Rectangle _destRectScrollUp; 
		/// <summary>
		/// The destiny rectangle of the scrollDown button
		/// </summary>
		private Rectangle _destRectScrollDown; 
		/// <summary>
		/// All the tree nodes expanded
		/// </summary>
		private ArrayList _alVisibleNodes;
		/// <summary>
		/// The top off set
		/// </summary>
		private int _nTopOffSet;
		/// <summary>
		/// Space between the top of the node and the text
		/// </summary>
		private float _nSpaceBtwnTextTopAndNodeTop;
		/// <summary>
		/// Border type of the treeview control
		/// </summary>
		private System.Windows.Forms.BorderStyle _borderStyle=System.Windows.Forms.BorderStyle.FixedSingle;

		private bool _bFireEvents;
		private bool _bBeginUpdate; 

	    /// <summary>
		/// Create a instance of treeview object
		/// </summary>
		public TreeView()
		{
			try
			{
				_tpsRM=new TpsResourceManager();

				_imageAttribute=new ImageAttributes();
				_imageAttribute.SetColorKey(Color.Magenta,Color.Magenta);
				// The hidden control only holds the nodes and their selection and expand state.
				// This control does all the drawing.
				_treeView=new System.Windows.Forms.TreeView(); 
				_treeView.Visible=false; 
				this.Controls.Add(_treeView); 
				_nodes=_treeView.Nodes; 
				_alVisibleNodes=new ArrayList(); 
				_brush=new SolidBrush(this.ForeColor);
			
	
				_imgScrollDown=_tpsRM.GetImage("TpsRapidEditorScrollDown.bmp");
				_imgScrollUp=_tpsRM.GetImage("TpsRapidEditorScrollUp.bmp");
				this.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
			}
			catch(Exception x)
            {
                ExceptionHelp.GenerateException(this, "TreeView", x);
            }
		}

		/// <summary>
		/// clean up all resources and dispose of resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Makes a second call to Dispose do nothing.
			if (!base.IsDisposed)
			{
				if (disposing)
				{
					

					if(_treeView!=null)
					{
						_treeView.Dispose();

					}//if

					_treeView=null;
					
					
					
					if(_brush!=null)
					{
						_brush.Dispose();

					}//if
					
					_brush=null;

				}//if

				base.Dispose(disposing);
	
			}//if

		}//Dispose

		/// <summary>
		/// ShowPlusMinus
		/// </summary>
		public bool ShowPlusMinus
		{
			get{return _bShowPlusMinus;} 
			set{
				_bShowPlusMinus=value;
			}//set
		}

		/// <summary>
		/// ImageIndex
		/// </summary>
		public int ImageIndex 
		{
			get{return _nDefaultImageIndex;} 
			set{
				_nDefaultImageIndex=value;
			}//set
		}

		/// <summary>
		/// SelectedImageIndex
		/// </summary>
		public int SelectedImageIndex 
		{
			get{return _nSelectedImageIndex;} 
			set{
				_nSelectedImageIndex=value;
			}//set
		}

		/// <summary>
		/// ImageList
		/// </summary>
		public ImageList ImageList 
		{
			get{return _imgList;} 
			set{
				_imgList=value;
			}//set
		}

		/// <summary>
		/// SelectedNode
		/// </summary>
		public System.Windows.Forms.TreeNode SelectedNode
		{
			get
			{
				return _treeView.SelectedNode;
			}//get
			set
			{
				_treeView.SelectedNode = value;
				if(_treeView.SelectedNode != null)
				{
					// Expanding every ancestor puts the node among the drawn rows, but it can
					// still be scrolled out of view.
					for(TreeNode parent = _treeView.SelectedNode.Parent ; parent != null ; parent = parent.Parent)
					{
						parent.Expand();
					}//for
				}//if
				this.Invalidate();
			}//set
		}

		/// <summary>
		/// Nodes
		/// </summary>
		public TreeNodeCollection Nodes
		{
			get{return _nodes;} 
		}

		/// <summary>
		/// BorderStyle
		/// </summary>
		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get{return _borderStyle;} 
			set
			{
				// Fixed3D is ignored, and the previous style is kept.
				if(value != _borderStyle && value != BorderStyle.Fixed3D)
				{
					_borderStyle=value;
					this.Invalidate();
				}//if
			
			}//set
		}
		
		/// <summary>
		/// OnResize
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				// Both buttons sit 5 pixels in from the right edge, one 1 pixel below the top and
				// the other 1 pixel above the bottom. They move with every resize.
				_destRectScrollUp=new Rectangle(this.Width-_imgScrollUp.Width-5,1,_imgScrollUp.Width,_imgScrollUp.Height);
				_destRectScrollDown=new Rectangle(this.Width-_imgScrollDown.Width-5,this.Height-_imgScrollDown.Height-1,_imgScrollDown.Width,_imgScrollDown.Height);
				base.OnResize(e);
				this.Invalidate();
			}//try
			catch
			{
			}
		}

		/// <summary>
		/// OnPaint event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap img=null; 
			Graphics gxOfScreen=null;
			
			// A single flag, not a count: one EndUpdate restores painting however many BeginUpdate
			// calls came before it.
			if(_bBeginUpdate) return;

			try
			{ 
				// A Bitmap cannot be created with a zero width or height, so a 1x1 image stands in
				// while the control has no size.
				if(this.ClientSize.Width==0||this.ClientSize.Height==0)
				{
					img=new Bitmap(1,1); 
				}//if
				else
				{
					img=new Bitmap(this.ClientSize.Width,this.ClientSize.Height); 
				}//else
					
			
				gxOfScreen=Graphics.FromImage(img); 
				float fHeight=gxOfScreen.MeasureString("A",this.Font).Height;
				// Centres text vertically in the row. Example: a row of 32 and text 20 high give
				// 6.
				this._nSpaceBtwnTextTopAndNodeTop=(this._nNodeHeight-fHeight)/2f;

				_alVisibleNodes.Clear(); 

				gxOfScreen.Clear(this.BackColor);
				if(_borderStyle==BorderStyle.FixedSingle)
				{
					_brush.Color=Color.Black; 
					gxOfScreen.FillRectangle(_brush,0,0,this.Width,_nBorderWidth);
					gxOfScreen.FillRectangle(_brush,this.Width-_nBorderWidth,0,_nBorderWidth,this.Height);
					gxOfScreen.FillRectangle(_brush,0,this.Height-_nBorderWidth,this.Width,_nBorderWidth);
					gxOfScreen.FillRectangle(_brush,0,0,_nBorderWidth,this.Height);
				}//if

				if (_nodes!=null) 
				{ 
					DrawNodes(gxOfScreen,_nodes,_nNodeIndent,_nTopOffSet); 
					// Because the partly cut row is listed, any overflow shows the button.
					// Example: height 100 and rows of 32 list rows at 0, 32, 64 and 96, and 4*32 =
					// 128 > 100.
					if(_alVisibleNodes.Count*_nNodeHeight>this.Height)
					{
						_bDrawScrollDown=true;
					}//if
					else
					{
						_bDrawScrollDown=false;
					}//else
				}//if
				if(_nTopOffSet<0)
				{
					gxOfScreen.DrawImage(_imgScrollUp,_destRectScrollUp,0,0,_imgScrollUp.Width,_imgScrollUp.Height,GraphicsUnit.Pixel,_imageAttribute);
				}//if
				
				if(_bDrawScrollDown)
				{
					gxOfScreen.DrawImage(_imgScrollDown,_destRectScrollDown,0,0,_imgScrollDown.Width,_imgScrollDown.Height,GraphicsUnit.Pixel,_imageAttribute);
				}//if
				

				Rectangle destRect=new Rectangle(0,0,img.Width,img.Height);
				// Any magenta pixel drawn into the off-screen image is keyed out here and not
				// copied to the screen.
				e.Graphics.DrawImage(img,destRect,0,0,img.Width,img.Height,GraphicsUnit.Pixel,_imageAttribute);
				
				
				base.OnPaint (e);
			}//try  
			catch(Exception x)
            {
                ExceptionHelp.HandleException(this, "OnPaint", x);
            }
			finally
			{
				if(img!=null) 
				{ 
					img.Dispose();
					img=null;
				}//if
				if(gxOfScreen!=null)
				{ 
					gxOfScreen.Dispose();
					gxOfScreen=null;
				}//if
			}//finally
		}//OnPaint

		/// <summary>
		/// OnPaintBackground event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//empty
		}

		/// <summary>
		/// OnMouseDown event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Scroll buttons are tested before rows, so a tap on a button never selects the row
			// under it. Scrolling up is allowed only while the offset is below zero, so it never
			// goes positive.
			if(_destRectScrollUp.Contains(e.X,e.Y)==true&&_nTopOffSet<0)
			{
				_nTopOffSet+=_nNodeHeight;
				this.Invalidate();
				return;
			}//if

			if(_destRectScrollDown.Contains(e.X,e.Y)==true&&_bDrawScrollDown==true)
			{
				_nTopOffSet-=_nNodeHeight;
				this.Invalidate();
				return;
			}//if

			// Rows map to taps by position: _nTopOffSet only moves in whole steps of _nNodeHeight,
			// so every listed row starts at a multiple of it. Example: with offset -64 and height
			// 32, the rows at -64 and -32 are not listed, the row at 0 is index 0, and a tap at
			// Y=70 picks index 2.
			int iSeq=e.Y/_nNodeHeight;
			if(iSeq >=0 && iSeq < _alVisibleNodes.Count)
			{
				NodeInfo ni=(NodeInfo)_alVisibleNodes[iSeq];
	
				_treeView.SelectedNode=ni.Node; 
				
				// The hit zone is strictly between the two X values. Without plus/minus boxes it
				// is (-1,-1), which no tap can fall in, so nodes are then never toggled by
				// tapping.
				if(e.X>ni.ImageLeftAndRight.X&&e.X<ni.ImageLeftAndRight.Y)
				{
					if(ni.Node.IsExpanded==true)
					{
						ni.Node.Collapse(); 
					}//if
					else
					{
						if(ni.Node.Nodes.Count>0)
						{
							ni.Node.Expand();
						}//if
					}//else
				}//if
				
				// AfterSelect is raised on the following mouse up, once per tap on a row. It is
				// raised even when the tapped node was already selected. Taps on buttons or empty
				// space never raise it.
				_bFireEvents=true;
		
			}//if

			
			base.OnMouseDown (e);
			this.Invalidate() ;
		}//OnMouseDown

		/// <summary>
		/// OnMouseUp event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(this._treeView.SelectedNode!=null&&_bFireEvents==true)
			{
				OnAfterSelect(new TreeViewEventArgs(_treeView.SelectedNode,TreeViewAction.Unknown));
				_bFireEvents=false;
			}//if

			base.OnMouseUp (e);
		}//OnMouseUp

		/// <summary>
		/// Begin update
		/// </summary>
		public void BeginUpdate()
		{
			_bBeginUpdate=true;
		}//BeginUpdate

		/// <summary>
		/// End update
		/// </summary>
		public void EndUpdate()
		{
			_bBeginUpdate=false;
			this.Invalidate();
		}//EndUpdate

		/// <summary>
		/// OnAfterSelect
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAfterSelect(TreeViewEventArgs e) 
		{
			try	
			{	
				// The wait cursor is restored in finally even when a handler throws.
				Cursor.Current = Cursors.WaitCursor;		
				if (AfterSelect!= null)
				{
					AfterSelect(this,e);
				}//if
			
			}//try
			catch(Exception x)
            {
                ExceptionHelp.GenerateException(this, "OnAfterSelect", x);
            }
			finally
			{				
				Cursor.Current = Cursors.Default;
			}//finally
		}//OnAfterSelect

		/// <summary>
		/// Struct that contains the information of a tree node
		/// </summary>
		private struct NodeInfo
		{
			/// <summary>
			/// Treeview node
			/// </summary>
			public TreeNode  Node;
			/// <summary>
			/// Image left and image right
			/// </summary>
			public Point ImageLeftAndRight;

			/// <summary>
			/// New NodeInfo
			/// </summary>
			/// <param name="n"></param>
			/// <param name="imageLeftAndRight"></param>
			public NodeInfo(TreeNode n,Point imageLeftAndRight) 
			{
				Node=n;
				ImageLeftAndRight=imageLeftAndRight; 
			}//NodeInfo
		}//NodeInfo

		/// <summary>
		/// Show plus or minus sign
		/// </summary>
		/// <param name="gxOfScreen"></param>
		/// <param name="bPlus"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		private void DrawPlusOrMinus(Graphics gxOfScreen,bool bPlus,int x,int y)
		{
			try
			{
				_brush.Color=Color.Black; 
				gxOfScreen.FillRectangle(_brush,x,y,_nPlusMinusRectWidth,1); 
				gxOfScreen.FillRectangle(_brush,x+_nPlusMinusRectWidth-1,y,1,this._nPlusMinusRectWidth);
				gxOfScreen.FillRectangle(_brush,x,y+_nPlusMinusRectWidth-1,_nPlusMinusRectWidth,1); 
				gxOfScreen.FillRectangle(_brush,x,y,1,this._nPlusMinusRectWidth);
				// Centres both bars in the box. Example: with a box of 26, bars of 20 and line
				// width 2, the horizontal bar is drawn at (x+3, y+12) with size 20x2 and the
				// vertical bar at (x+12, y+3) with size 2x20.
				gxOfScreen.FillRectangle(_brush,x+(_nPlusMinusRectWidth-_nPlusMinusWidth)/2,y+(_nPlusMinusRectWidth-_nPlusMinusLineWidth)/2,this._nPlusMinusWidth,this._nPlusMinusLineWidth); //horiz line
				if(bPlus==true)
				{ 
					gxOfScreen.FillRectangle(_brush,x+(_nPlusMinusRectWidth-_nPlusMinusLineWidth)/2,y+(_nPlusMinusRectWidth-_nPlusMinusWidth)/2,_nPlusMinusLineWidth,_nPlusMinusWidth);//vert line
				}//if
			}//try
			catch(Exception x2)
            {
                ExceptionHelp.GenerateException(this, "DrawPlusOrMinus", x2);
            } 
		}//DrawPlusOrMinus

		/// <summary>
		/// Draw the tree nodes and plus or minus signs
		/// </summary>
		/// <param name="gxOfScreen"></param>
		/// <param name="nodes"></param>
		/// <param name="indent"></param>
		/// <param name="y"></param>
		private int DrawNodes(Graphics gxOfScreen,TreeNodeCollection nodes,int indent,int y)
		{
			try
			{
				foreach(TreeNode node in nodes)
				{
					SizeF sizeNode=gxOfScreen.MeasureString(node.Text,this.Font); 
					int nTextLeft=0;
					Point imageLeftAndRight;
					if(this._bShowPlusMinus==true)
					{
                        
						if(node.Nodes.Count > 0)
						{
							// Centres the box in the row: (32-26)/2 puts it 3 pixels below the row
							// top.
							DrawPlusOrMinus(gxOfScreen,!node.IsExpanded,indent,y+(_nNodeHeight-_nPlusMinusRectWidth)/2);
						}//if
						nTextLeft=indent+this._nPlusMinusRectWidth+this._nSpaceBtwnImgAndText;
						imageLeftAndRight=new Point(indent,indent+this._nPlusMinusRectWidth);
					}//if
					else
					{
						nTextLeft=indent; 
						imageLeftAndRight=new Point(-1,-1);

					}//else

					if(_treeView.SelectedNode!=null&&_treeView.SelectedNode.Equals(node))
					{
						if(this._imgList!=null&&_nSelectedImageIndex>=0&&_nSelectedImageIndex<_imgList.Images.Count)
						{
							Image img=_imgList.Images[this._nSelectedImageIndex];
							int nImageTop=(int)(this._nNodeHeight-img.Height)/2; 
							gxOfScreen.DrawImage(_imgList.Images[this._nSelectedImageIndex],nTextLeft,y+nImageTop);
							nTextLeft+=img.Width+this._nSpaceBtwnImgAndText;
							img.Dispose();
						}//if
										
						int nWidth=(int)(sizeNode.Width); 
						_brush.Color=_clSelectionColor;
						// The highlight pads the text by 5 on each side and leaves 2 pixels above
						// and below inside the row.
						gxOfScreen.FillRectangle(_brush,nTextLeft-5,y+2,nWidth+10,this._nNodeHeight-4);
						// This brush colour is left set on purpose, because DrawString below uses
						// it for the selected text.
						_brush.Color=this._clSelectionForeColor;

					}//if
					else
					{
						if(this._imgList!=null&&_nDefaultImageIndex>=0&&_nDefaultImageIndex<_imgList.Images.Count)
						{
							Image img=_imgList.Images[this._nDefaultImageIndex];
							int nImageTop=(int)(this._nNodeHeight-img.Height)/2; 
							gxOfScreen.DrawImage(_imgList.Images[this._nDefaultImageIndex],nTextLeft,y+nImageTop);
							nTextLeft+=img.Width+this._nSpaceBtwnImgAndText;
							img.Dispose();
						}//if

						_brush.Color=this.ForeColor;

					}//else

					gxOfScreen.DrawString(node.Text,this.Font,_brush,(float)nTextLeft,(float)(y+_nSpaceBtwnTextTopAndNodeTop));
					
					
					// Only rows starting at or below the top edge are listed, so index 0 of
					// _alVisibleNodes is always the topmost shown row.
					if(y>=0)
					{
						_alVisibleNodes.Add(new NodeInfo(node,imageLeftAndRight)); 
					}//if
					y=y+this._nNodeHeight;
					if(node.IsExpanded==true)
					{
						y=DrawNodes(gxOfScreen,node.Nodes,indent+this._nNodeIndent,y); 
					}//if

					// The returned y carries on into the parent loop, which hits the same test and
					// stops too. The row that crosses the bottom edge is still drawn and listed.
					if(y>this.Height)
					{
						break;
					}//if
				}//foreach
			}//try
			catch(Exception x2)
            {
                ExceptionHelp.GenerateException(this, "DrawNodes", x2);
            }
			return y;
		}//DrawNodes

	}//TreeView
}//namespace DRAVEVIO.Robotics.Tps.Windows.Forms
