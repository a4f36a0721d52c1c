/*
 * Shows an XML configuration file as an expandable tree beside a text box that lists the selected
 * element's attributes. The viewer dialog builds a nested list view from the file path; the list
 * parses the whole file once into a tree of NodeElement objects and shows only the root row at
 * first. Activating a row toggles its icon between plus and minus, then either inserts the node's
 * children as rows just below it or removes the deeper rows that follow it. It then copies the
 * node's collected attribute text into the text box. Each row keeps its tree depth as a Level,
 * which sets both the text indentation and where OnPaint draws the icons.
 */
using System;
using System.Text;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Base;
using DRAVEVIO.Robotics.Tps.Viewer;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Resources.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
    /// <summary>
    /// Displays controller configuration info in a view
    /// for PosSafeCtrl
    /// </summary>
    public class PosSafeCtrlViewer : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog
    {
        #region Members and Variables

        /// <summary>
        /// Spaces
        /// </summary>
        internal const string ValueSpaces = "   ";
        /// <summary>
        /// TreeSpaces starts every row's text, level 0 rows included; InsertTreeListItem adds
        /// SubSpaces after it once per level of the new row, so a level 2 row starts with six plus
        /// four spaces.
        /// </summary>
        internal const string TreeSpaces = "      ";
        /// <summary>
        /// Indent added per tree level by InsertTreeListItem; OnPaint moves the icon 10 pixels per
        /// level in step with this growing indent.
        /// </summary>
        internal const string SubSpaces = "  ";

        /// <summary>
        /// Path to the configuration file
        /// </summary>
        private string _configFilePath;

        /// <summary>
        /// Textbox containing the values for the attributes of each item in treelist
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _textBox;

        /// <summary>
        /// Treelist containing the nodes
        /// </summary>
        private TpsCtrlInfoTreeList _treeList;

        #endregion Members and Variables

        #region Constructor

        /// <summary>
        /// constructor PosSafeCtrlViewer. Initializes the data members
        /// </summary>
        public PosSafeCtrlViewer(string filePath)
        {
            // GeneralException goes to ExceptionHelp.ReThrowException and any other exception to
            // GenerateException, both with this dialog and a fixed source name.
            try
            {
                // The path must be stored before InitMenu runs, because InitMenu passes it to the
                // tree list constructor, which reads and parses the file right away.
                _configFilePath = filePath;

                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                // InitMenu creates both child controls; until it has run, _treeList and _textBox
                // are null, which Dispose checks for.
                InitMenu();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "TpsControlPanelPosSafeCtrl", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsControlPanelPosSafeCtrl", ex);
            }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check makes a second Dispose call skip both the child cleanup and
                // the base call.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Child controls are disposed only when disposing is true, and their
                        // fields are nulled so a later call skips them; the tree list's own
                        // Dispose releases the parsed node tree.
                        if (_treeList != null)
                        {
                            _treeList.Dispose();
                            _treeList = null;
                        }

                        if (_textBox != null)
                        {
                            _textBox.Dispose();
                            _textBox = null;
                        }
                    }

                    // The base dialog is disposed on both paths, whether disposing is true or
                    // false, as long as this dialog was not already disposed.
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        #endregion Methods

        #region Component Designer generated code

        private void InitializeComponent()
        {
        }

        #endregion Component Designer generated code

        #region Event Handler - Master

        /// <summary>
        /// Lays the two controls out side by side in MainPanel: both are 318 by 322, and the text
        /// box starts at x 318, right where the tree list ends.
        /// </summary>
        private void InitMenu()
        {
            //
            // the Treelist control
            //
            _treeList = new TpsCtrlInfoTreeList(_configFilePath);
            _treeList.View = System.Windows.Forms.View.List;//set treelist view to List, so you get a Vertical scroll...
            _treeList.Name = "ViewInfoCtrlTreeList";
            _treeList.Size = new Size(318, 322);
            _treeList.Location = new System.Drawing.Point(0, 0);
            // Row activation, not a plain click event, drives expand, collapse and the attribute
            // display in Treelist_Click.
            _treeList.ItemActivate += new EventHandler(this.Treelist_Click);
            _treeList.ShowSelection = true;
            _treeList.SelectionEnabledOverScrollbuttons = true;

            MainPanel.Controls.Add(_treeList);

            //
            // the Textbox control
            //
            _textBox = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
            // Multiline with word wrap and a vertical scroll bar, so a long attribute list of one
            // name="value" pair per line stays readable within the fixed 322 pixel height.
            _textBox.Multiline = true;
            _textBox.Enabled = true;
            _textBox.WordWrap = true;
            _textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            _textBox.Size = new Size(318, 322);
            _textBox.Location = new System.Drawing.Point(318, 0);
            _textBox.Font = TpsFont.Font10b;

            MainPanel.Controls.Add(_textBox);

            Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

            ActionItemEnabled = true;
            Menu.MenuItems[0].Enabled = true;
        }

        /// <summary>
        /// If the + sign is clicked, expand the list with the selected subtree.
        /// Else collapse the selected subtree.
        /// Display the selected items attributes.
        /// </summary>
        private void Treelist_Click(object sender, EventArgs e)
        {
            // The row's image index doubles as its state: plus means a collapsed node with
            // children, minus means expanded, and dot means a leaf. Example: activating a plus row
            // with three children switches it to minus and inserts three rows below it; activating
            // it again switches it back and removes them.
            try
            {
                try
                {
                    // The icon is switched before Expand or Collapse runs. Expand ignores the
                    // index it is given and reads SelectedItem; Collapse starts from the index but
                    // compares levels against SelectedItem.
                    switch (_treeList.SelectedItem.ImageIndex)
                    {
                        case (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage:
                            _treeList.SelectedItem.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage;
                            _treeList.Expand(_treeList.SelectedIndex);
                            ShowAttributes((TpsCtrlInfoTreeListViewItem)_treeList.SelectedItem);
                            break;
                        case (int)TpsCtrlInfoTreeList.ImageIndexes.minusImage:
                            _treeList.SelectedItem.ImageIndex = (int)TpsCtrlInfoTreeList.ImageIndexes.plusImage;
                            _treeList.Collapse(_treeList.SelectedIndex);
                            ShowAttributes((TpsCtrlInfoTreeListViewItem)_treeList.SelectedItem);
                            break;
                        // Leaf rows only show their attributes; no rows are inserted or removed.
                        case (int)TpsCtrlInfoTreeList.ImageIndexes.dotImage:
                            ShowAttributes((TpsCtrlInfoTreeListViewItem)_treeList.SelectedItem);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the toggle, such as there being no selected row, goes to
                    // HandleException instead of leaving the handler.
                    ExceptionHelp.HandleException(this, "Treelist_Click", ex);
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Show attributes for selected Item
        /// </summary>
        private void ShowAttributes(TpsCtrlInfoTreeListViewItem item)
        {
            // Every row's Tag is the NodeElement it was built from, set in AddTreeListItem or
            // InsertTreeListItem, so the cast holds for rows made here. Attributes is still null
            // for an element with no attributes other than Pin.
            _textBox.Text = ((NodeElement)item.Tag).Attributes;
        }

        #endregion Event Handler

        #region Event Handler - Action

        /// <summary>
        /// Only defers to the base dialog's action handling.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            base.ActionItem_Click(sender, e);
        }

        #endregion Event Handler - Action

        #region Treelist class - TpsCtrlInfoTreeList

        /// <summary>
        /// Treelist class - main controller
        /// </summary>
        private class TpsCtrlInfoTreeList : DRAVEVIO.Robotics.Tps.Windows.Forms.ListView
        {
            #region Members and Variables

            /// <summary>
            /// Resource manager
            /// </summary>
            private TpsResourceManager _tpsRM;

            /// <summary>
            /// root node
            /// </summary>
            private NodeElement root;

            /// <summary>
            /// Enum ImageIndexes to be used in the ImageList
            /// </summary>
            internal enum ImageIndexes
            {
                /// <summary>
                /// The values 0, 1 and 2 double as each row's ImageIndex; Treelist_Click and
                /// OnPaint switch on them to pick the row state and the icon.
                /// </summary>
                plusImage,
                minusImage,
                dotImage
            }

            /// <summary>
            /// Icon (open subtree)
            /// </summary>
            private Image _plusIcon;

            /// <summary>
            /// Icon (hide subtree)
            /// </summary>
            private Image _minusIcon;

            /// <summary>
            /// Icon (display attributes)
            /// </summary>
            private Image _dotIcon;

            #endregion Members and Variables

            #region Constructors

            /// <summary>
            /// Contructor TpsCtrlInfoTreeList
            /// </summary>
            public TpsCtrlInfoTreeList()
            {
                // Loads the three icons once per list; OnPaint draws every row's icon from these
                // fields.
                try
                {
                    SuspendLayout();

                    _tpsRM = new TpsResourceManager();

                    _plusIcon = _tpsRM.GetImage("tree-plus.gif");
                    _minusIcon = _tpsRM.GetImage("tree-minus.gif");
                    _dotIcon = _tpsRM.GetImage("tree-dot.gif");
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "TpsCtrlInfoTreeList", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpsCtrlInfoTreeList", ex);
                }
                finally
                {
                    ResumeLayout();
                }
            }

            /// <summary>
            /// Contructor TpsCtrlInfoTreeList
            /// </summary>
            public TpsCtrlInfoTreeList(string path)
                : this()
            {
                // Runs after the parameterless constructor, so the icons are loaded before the
                // file is parsed and the root row is listed.
                try
                {
                    // Parsing happens inside the constructor, so a missing or malformed file
                    // surfaces while the list is being created, through ExceptionHelp.
                    TraverseXmlTree(path);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "TpsCtrlInfoTreeList", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TpsCtrlInfoTreeList", ex);
                }
                finally
                {
                    ResumeLayout();
                }
            }

            #endregion Constructors

            #region Tree Traversers

            /// <summary>
            /// Traverses the XML tree structure to build it up
            /// </summary>
            private void TraverseXmlTree(string path)
            {
                // Reads the file in one forward pass and rebuilds the element nesting from each
                // start element's Depth, keeping only the last placed element (node) as context.
                // Each child's ID is its parent's ID, a dot, and its position among that parent's
                // children: the root is "0", its first two children "0.0" and "0.1", and the first
                // child of "0.1" is "0.1.0". Only the root becomes a row here; the other rows
                // appear later through Expand.
                try
                {
                    XmlTextReader reader = new XmlTextReader(path);
                    // Whitespace-only text between elements is skipped, and with no resolver set
                    // the reader does not load external DTDs or entities.
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.XmlResolver = null;

                    NodeElement node = null;
                    NodeElement newNode = null;
                    NodeElement parentNode = null;

                    //root node
                    reader.MoveToContent();
                    // The first element the reader reaches becomes the root, with ID "0". Its
                    // attributes are read here because the loop below only looks at later nodes.
                    node = new NodeElement(reader.Name, reader.Depth);
                    node.ID = "0";
                    AddAttributes(reader, node);
                    root = node; // cannot have multiple roots since we started in root node
                    // The root is the only row added while parsing, at level 0 with a plus icon,
                    // even when it has no child elements.
                    AddTreeListItem(root.Name, (int)ImageIndexes.plusImage, "general", root);

                    // Read moves on from wherever AddAttributes left the reader, including an
                    // attribute of the previous element, to the next node.
                    while (reader.Read())
                    {
                        // IsStartElement first skips ahead to content and is true for both <a> and
                        // empty <a/> elements; end tags and text are ignored, because nesting is
                        // worked out from Depth rather than from closing tags.
                        if (reader.IsStartElement())
                        {
                            //create new node of element
                            newNode = new NodeElement(reader.Name, reader.Depth);
                            //Add atributes
                            AddAttributes(reader, newNode);

                            // In XML a child is exactly one level deeper than its parent, so a
                            // deeper element is a child of the element placed just before it.
                            if (newNode.Depth > node.Depth) // the new node is a child of node
                            {
                                node.AddChild(newNode);
                                // Size - 1 is the index the new child just received, because
                                // AddChild has already appended it. Example: a parent with ID 0.2
                                // gaining its third child gives 0.2.2.
                                newNode.ID = String.Format("{0}.{1}", node.ID, node.Size - 1);
                            }
                            else if (newNode.Depth == node.Depth) // the node is a child of the same parent of newNode
                            {
                                // Same depth means a sibling of the previous element; the previous
                                // element can't be the root here, since a well-formed document has
                                // one root element, so node.Parent is set.
                                node.Parent.AddChild(newNode);
                                newNode.ID = String.Format("{0}.{1}", node.Parent.ID, node.Parent.Size - 1);
                            }
                            else // the node should be added higher up in the tree structure
                            {
                                int treeDepth = node.Depth;
                                parentNode = node;

                                // Climbs one parent per level from node's depth down to the new
                                // element's depth, inclusive, which ends on the element one level
                                // above the new one. Example: node at depth 3 and a new element at
                                // depth 1 take three steps, ending at the depth 0 parent.
                                for (int i = treeDepth; i >= newNode.Depth; i--)
                                {
                                    parentNode = parentNode.Parent;
                                }
                                parentNode.AddChild(newNode);
                                newNode.ID = String.Format("{0}.{1}", parentNode.ID, parentNode.Size - 1);
                            }

                            // The new element becomes the reference for placing the next one,
                            // whichever branch placed it.
                            node = newNode;
                        }
                    }

                    //close XmlTextReader reader and set all references to null
                    reader.Close();
                    reader = null;
                    newNode = null;
                    node = null;
                    parentNode = null;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "TraverseXmlTree", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "TraverseXmlTree", ex);
                }
            }

            /// <summary>
            /// Adds attributes and matching values to the NodeElement "element". 
            /// Only adds them if reader.Name != "Pin"
            /// </summary>
            private void AddAttributes(XmlReader reader, NodeElement element)
            {
                // Builds one string for the element with a name="value" line for each attribute,
                // each line ending in a newline, and skips any attribute named Pin. With
                // attributes id=3 and Pin=7 the result is id="3" and a newline. If no attribute is
                // added, Attributes stays null. The reader is left on the last attribute, which
                // the caller's next Read moves past.
                try
                {
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name != "Pin")
                        {
                            element.Attributes =
                                element.Attributes +
                                String.Format("{0}=\"{1}\"\n", reader.Name, reader.Value);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.HandleException(this, "AddAttributes", ex);
                }
            }

            #endregion Tree Traversers

            #region Public Methods

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (disposing)
                        {
                            _tpsRM = null;

                            // root.Dispose walks the whole parsed tree, clearing every child list
                            // and parent link.
                            if (root != null)
                            {
                                // release objects referenced by this instance
                                root.Dispose();
                                root = null;
                            }
                        }

                        base.Dispose(disposing);
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "Dispose", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Dispose", ex);
                }
            }

            #endregion Public Methods

            #region Insert/Remove items methods

            /// <summary>
            /// Inserts the selected node's direct children as rows just below the selected row, one
            /// level deeper; selIndex itself is not read. Children are visited last to first
            /// because each one is inserted at SelectedIndex + 1, which pushes earlier inserts
            /// down: for children A, B, C the list goes C, then B C, then A B C. Grandchildren are
            /// not inserted; they appear when that child is expanded in turn.
            /// </summary>
            public void Expand(int selIndex)
            {
                try
                {
                    TpsCtrlInfoTreeListViewItem item = (TpsCtrlInfoTreeListViewItem)SelectedItem;
                    int imageIndex = 0;
                    List<NodeElement> children = null;

                    // The selected row's Tag is the NodeElement whose children are listed;
                    // GetChildren hands back its own list, which is only read here.
                    children = ((NodeElement)item.Tag).GetChildren();

                    NodeElement element;
                    for (int i = children.Count - 1; i >= 0; i--)
                    {
                        element = children[i];

                        // A child that has its own children gets a plus icon, so it can be
                        // expanded later; a child with none gets a dot.
                        if (element.Size != 0)
                        {//has children -> plus image
                            imageIndex = (int)ImageIndexes.plusImage;
                        }
                        else
                        {
                            imageIndex = (int)ImageIndexes.dotImage;
                        }

                        InsertTreeListItem(element.Name, imageIndex, "general", element);
                    }
                    element = null;

                    //Render elements
                    Invalidate();

                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "Expand", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Expand", ex);
                }
            }

            /// <summary>
            /// Collapse the chosen subtree
            /// </summary>
            /// <param name="selIndex">The index to the root node to collapse.</param>
            public void Collapse(int selIndex)
            {
                // Removes the run of rows directly below selIndex whose Level is greater than the
                // selected row's, stopping at the first row at or above that level or at the end
                // of the list. It recurses to the end of the run first and removes rows on the way
                // back, highest index first. Example: selected row 0 at level 0, rows 1 and 2 at
                // level 1, row 3 at level 0: the calls reach index 2, stop at row 3, then remove
                // row 2 and then row 1, leaving rows 0 and 3.
                try
                {
                    if (selIndex + 1 < Items.Count)
                    {
                        // Each recursive call still compares against SelectedItem rather than the
                        // row at selIndex, so grandchild rows and deeper rows in the run are
                        // removed too; the recursion is as deep as the number of rows removed.
                        if (((TpsCtrlInfoTreeListViewItem)SelectedItem).Level < ((TpsCtrlInfoTreeListViewItem)Items[selIndex + 1]).Level)
                        {
                            Collapse(selIndex + 1);
                            Items.RemoveAt(selIndex + 1);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Collapse", ex);
                }
            }

            /// <summary>
            /// Insert a TreeList item after the SelectedIndex
            /// </summary>
            internal void InsertTreeListItem(string sName, int imageIndex, string subtext, object Tag)
            {
                this.InsertTreeListItem(sName, imageIndex, subtext, Tag, 0);
            }

            /// <summary>
            /// Insert a TreeList item at the position of selected Index + subCount
            /// </summary>
            internal void InsertTreeListItem(string sName, int imageIndex, string subtext, object Tag, int subCount)
            {
                // The new row is always one level below the selected row and goes subCount
                // positions after it, so a row must be selected before calling; with no selection,
                // reading Level throws and the error goes to GenerateException.
                try
                {
                    StringBuilder name = new StringBuilder(TreeSpaces);

                    //each level of the tree has two whitespaces
                    for (int i = ((TpsCtrlInfoTreeListViewItem)SelectedItem).Level; i >= 0; i--)
                    {
                        name.Append(SubSpaces);
                    }
                    name.Append(sName);

                    TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(name.ToString());
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem subItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem();
                    subItem.Text = subtext;
                    item.SubItems.Add(subItem);
                    //increase level for tree depth
                    item.Level = ((TpsCtrlInfoTreeListViewItem)SelectedItem).Level + 1;
                    item.ImageIndex = imageIndex;
                    item.Tag = Tag;
                    // Example: with the selected row at index 4 and subCount 0, the new row goes
                    // in at index 5.
                    Items.Insert(SelectedIndex + 1 + subCount, item);
                    //set to null to let GC handle it
                    item = null;
                    subItem = null;
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "InsertTreeListItem", ex);
                }
            }

            /// <summary>
            /// add a TreeListItem to the list at level 0
            /// </summary>
            private void AddTreeListItem(string sName, int imageIndex, string subtext, object Tag)
            {
                // Level 0 rows get only the TreeSpaces prefix and are appended at the end rather
                // than after the selection, so this path needs no selected row.
                try
                {
                    TpsCtrlInfoTreeListViewItem item = new TpsCtrlInfoTreeListViewItem(TreeSpaces + sName);
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem subItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem();
                    subItem.Text = subtext;
                    item.SubItems.Add(subItem);
                    item.Level = 0;
                    item.ImageIndex = imageIndex;
                    item.Tag = Tag;
                    Items.Add(item);
                    //set to null to let GC handle it
                    subItem = null;
                    item = null;
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "AddTreeListItem", ex);
                }
            }

            #endregion Insert/Remove items methods

            #region OnPaint

            /// <summary>
            /// Redraw the tree icons
            /// </summary>
            protected override void OnPaint(PaintEventArgs pe)
            {
                // Draws each row's state icon over the list's own rendering, picking plus, minus
                // or dot from the row's ImageIndex. Positions assume 32-pixel rows counted from
                // TopItem: x = Level * 10 + 2 and y = (row index - top index) * 32 + 3, so a level
                // 1 row three rows below the top is drawn at (12, 99).
                try
                {
                    base.OnPaint(pe);

                    // The image starts as the plus icon, so a row with any other ImageIndex reuses
                    // the icon of the row drawn before it, or plus for the first.
                    Image image = _plusIcon;
                    Rectangle rect = new Rectangle(0, 0, 0, 0);
                    System.Drawing.Imaging.ImageAttributes iattr = new System.Drawing.Imaging.ImageAttributes();
                    // Magenta is keyed out as transparent, so magenta pixels in the GIFs do not
                    // cover the row.
                    iattr.SetColorKey(Color.Magenta, Color.Magenta);

                    int x;
                    int y;
                    foreach (TpsCtrlInfoTreeListViewItem item in Items)
                    {
                        // Rows scrolled above TopItem are skipped; rows below the visible area are
                        // still drawn and left to the control's clipping.
                        if (TopItem.Index <= item.Index)
                        {
                            switch (item.ImageIndex)
                            {
                                case (int)ImageIndexes.plusImage:
                                    image = _plusIcon;
                                    break;
                                case (int)ImageIndexes.minusImage:
                                    image = _minusIcon;
                                    break;
                                case (int)ImageIndexes.dotImage:
                                    image = _dotIcon;
                                    break;
                            }
                            x = item.Level * 10 + 2;
                            y = (item.Index - this.TopItem.Index) * 32 + 3;
                            rect.X = x;
                            rect.Y = y;
                            // The target rectangle takes the image's own size, so icons are drawn
                            // unscaled.
                            rect.Width = image.Width;
                            rect.Height = image.Height;
                            pe.Graphics.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, iattr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ex);
                }
            }

            #endregion OnPaint

        } // end TpsCtrlInfoTreeList

        #endregion Treelist class - TpsCtrlInfoTreeList

        #region Treelist class - TpsCtrlInfoTreeListViewItem

        /// <summary>
        /// Treelist class - the TreelistViewItem
        /// </summary>
        private class TpsCtrlInfoTreeListViewItem : DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem
        {
            #region Members and Variables

            /// <summary>
            /// -1 marks a row whose level was never set; AddTreeListItem sets 0 and
            /// InsertTreeListItem sets the selected row's level plus one.
            /// </summary>
            private int _level = -1;

            /// <summary>
            /// Gets or sets the tree depth of the whole tree list.
            /// </summary>
            public int Level
            {
                get { return _level; }
                set { _level = value; }
            }

            #endregion Members and Variables

            #region Constructors

            public TpsCtrlInfoTreeListViewItem(string name)
                : base(name)
            {
            }

            #endregion Constructors
        }

        #endregion Treelist class - TpsCtrlInfoTreeListViewItem

        #region Treelist class - NodeElement

        /// <summary>
        /// Treelist class - the tree items
        /// </summary>
        private class NodeElement : IDisposable
        {
            #region Members and variables

            /// <summary>
            /// Element name as read; the Name property may add a sibling number to it.
            /// </summary>
            private string name;
            /// <summary>
            /// One-based position among same-named siblings, set by the parent's SetIndex.
            /// </summary>
            private int cindex;
            /// <summary>
            /// Set to true once the parent holds at least two children with this name.
            /// </summary>
            private bool multiple;
            /// <summary>
            /// Null until AddAttributes appends the first line.
            /// </summary>
            private string attributes;

            /// <summary>
            /// Owned by this node and released by Dispose, after which it is null.
            /// </summary>
            private List<NodeElement> children;
            private NodeElement parent;
            /// <summary>
            /// The reader's Depth when the element was read; the root's depth is 0.
            /// </summary>
            private int depth;
            /// <summary>
            /// Dotted path ID assigned by TraverseXmlTree, not by the constructor.
            /// </summary>
            private string id;

            #endregion Members and variables

            #region Constructor

            /// <summary>
            /// Constructor NodeElement
            /// </summary>
            public NodeElement(string name, int depth)
            {
                this.name = name;
                this.depth = depth;
                this.cindex = 0;
                this.multiple = false;
                // The children list exists from construction, so Size and AddChild work on any
                // node until Dispose.
                this.children = new List<NodeElement>();
            }

            #endregion Constructor

            #region Public methods and properties

            /// <summary>
            /// Because multiple can become true after this node was added, rows take Name only in
            /// Expand, after parsing is finished, so every same-named sibling shows its number.
            /// Example: two Axis children show as Axis 1 and Axis 2, while a single Axis stays
            /// Axis.
            /// </summary>
            public string Name
            {
                get
                {
                    if (multiple == true)
                    {
                        return String.Format("{0} {1}", name, this.cindex.ToString());
                    }
                    return this.name;
                }
            }

            public string ID
            {
                get { return this.id; }
                set { this.id = value; }
            }

            public string Attributes
            {
                get { return this.attributes; }
                set { this.attributes = value; }
            }

            /// <summary>
            /// Count of direct children; Expand uses 0 to choose the dot icon and TraverseXmlTree
            /// uses Size - 1 as the newest child's index. It throws after Dispose, when children is
            /// null.
            /// </summary>
            public int Size
            {
                get { return this.children.Count; }
            }

            public int Depth
            {
                get { return this.depth; }
            }

            /// <summary>
            /// Null for the root and after Dispose; it is set only by the parent's AddChild.
            /// </summary>
            public NodeElement Parent
            {
                get { return this.parent; }
            }

            /// <summary>
            /// Add a NodeElement as a child of this NodeElement.
            /// </summary>
            public void AddChild(NodeElement element)
            {
                // SetIndex must run before the Add, because it scans only the children already
                // present for the same name.
                SetIndex(element);
                children.Add(element);
                element.parent = this;
            }

            /// <summary>
            /// Gets the childnode at index.
            /// </summary>
            public NodeElement GetChild(int index)
            {
                // Out-of-range indexes, negative ones included, return null instead of throwing.
                if (index >= 0 && index < children.Count)
                {
                    return children[index];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Gets all children nodes.
            /// </summary>
            public List<NodeElement> GetChildren()
            {
                // Returns the node's own list, not a copy, so a caller that changes it changes
                // this node's children.
                return children;
            }

            /// <summary>
            /// Does this node have any children.
            /// </summary>
            public bool HasChildren()
            {
                // Same test as Size != 0.
                if (children.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Traverses the tree structure for this node
            /// </summary>
            public void TraverseNode()
            {
                // Writes the subtree to the console, parent before children in child order, with
                // two spaces of indent per depth level. Example: a node at depth 2 prints four
                // spaces, its raw name, two spaces and "depth: 2".
                for (int i = 0; i < this.depth * 2; i++)
                {
                    Console.Write(" ");
                }
                Console.WriteLine(this.name + "  depth: " + depth);
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].TraverseNode();
                }
            }

            /// <summary>
            /// Dispose all children of this node. 
            /// Goes recursively through all child (and their child) nodes
            /// for this node.
            /// </summary>
            public void Dispose()
            {
                // remove reference to children (recursive call to each childs dispose)
                if (this.children != null)
                {
                    // Disposes each child's subtree before clearing this node's list, so the whole
                    // subtree loses its links. The null check on children makes a second call do
                    // nothing; parent is only cleared on the first call.
                    for (int i = 0; i < this.children.Count; i++)
                    {
                        if (this.children[i] != null)
                        {
                            this.children[i].Dispose();
                            this.children[i] = null;
                        }
                    }
                    this.children.Clear();
                    this.children = null;
                    // remove reference to parent
                    this.parent = null;
                }
            }

            #endregion Public methods and properties

            #region Private methods

            /// <summary>
            /// Sets the index value for the node being added.
            /// </summary>
            private void SetIndex(NodeElement element)
            {
                // Counts existing children with the same name, starting at 1 for the new node
                // itself, and marks each match as multiple. Example: adding a third Axis when two
                // exist gives index 3 and marks all three. For the first child with a name, the
                // index stays 1 and multiple stays false.
                int index = 1;
                for (int i = 0; i < children.Count; i++)
                {
                    if (element.name == children[i].name)
                    {
                        children[i].multiple = true;
                        index++;
                    }
                }

                if (index > 1)
                {
                    element.multiple = true;
                }
                element.cindex = index;
            }

            #endregion Private methods

        }

        #endregion Treelist class - NodeElement 
    }
}
