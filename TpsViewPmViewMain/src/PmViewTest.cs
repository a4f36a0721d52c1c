/*
 * Builds a test dialog with a one-column list on the left and, on the right, a current-step
 * caption above a group box with a Single Step / Continuous choice and two image buttons captioned
 * Start and Confirm. A View menu with four entries drives the list: View_Click relabels the column
 * header and the first three items. For Patterns, View_Click also adds items 4 to 18. All eighteen
 * items are created once in CreateDesktopLayout and reused, so switching views changes their Text
 * and list membership but never creates new items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using RadioButton = System.Windows.Forms.RadioButton;
using Label = System.Windows.Forms.Label;
using View = System.Windows.Forms.View;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	public partial class PmViewTest : GTPUMasterDialog
	{
		/// <summary>
		/// Order matters: DRAVEVIOInitialize creates _ResMan, which CreateDesktopLayout needs for the
		/// button images, and CreateDesktopLayout creates the items and header that ReadData fills.
		/// </summary>
		public PmViewTest()
		{
			DRAVEVIOInitialize();
			CreateDesktopLayout();
			ReadData();
		}

		private void CreateDesktopLayout()
		{
			//columnHeader
			_columnHeader1 = new ColumnHeader();
			_columnHeader1.Text = "";
			// Same width as the list view, so the single column fills the list.
			_columnHeader1.Width = 200;
				
			//listView
			_listView1 = new ListView();
			_listView1.Columns.Add(_columnHeader1);
			_listView1.Location = new Point(0,0);
			_listView1.Size = new Size(200,325);
			_listView1.View = View.Details;
			_listView1.ShowSelection = true;
			MainPanel.Controls.Add(_listView1);

			// Only items 1 to 3 go into the list here; items 4 to 18 exist off-list until AddItems
			// inserts them for the Patterns view.
			_listViewItem1 = new ListViewItem();
			_listViewItem2 = new ListViewItem();
			_listViewItem3 = new ListViewItem();
			_listViewItem4 = new ListViewItem();
			_listViewItem5 = new ListViewItem();
			_listViewItem6 = new ListViewItem();
			_listViewItem7 = new ListViewItem();
			_listViewItem8 = new ListViewItem();
			_listViewItem9 = new ListViewItem();
			_listViewItem10 = new ListViewItem();
			_listViewItem11 = new ListViewItem();
			_listViewItem12 = new ListViewItem();
			_listViewItem13 = new ListViewItem();
			_listViewItem14 = new ListViewItem();
			_listViewItem15 = new ListViewItem();
			_listViewItem16 = new ListViewItem();
			_listViewItem17 = new ListViewItem();
			_listViewItem18 = new ListViewItem();

			_listView1.Items.Add(_listViewItem1);
			_listView1.Items.Add(_listViewItem2);
			_listView1.Items.Add(_listViewItem3);
				
			
			//groupBox Test
			_groupBoxTest = new GroupBox();
			_groupBoxTest.Size = new Size(400, 150);
			_groupBoxTest.Location = new Point(220, 150);
			MainPanel.Controls.Add(_groupBoxTest);

			// The images come from _ResMan, so DRAVEVIOInitialize must have run first. The same
			// Down and Up image files serve both buttons, so the captions below are what tell them
			// apart.
			_bmpStartTestDown= new Bitmap(_ResMan.GetImage("PmEmptyButtonDown.gif"));
			_bmpStartTestUp= new Bitmap(_ResMan.GetImage("PmEmptyButtonUp.gif"));
			_bmpConfirmDown= new Bitmap(_ResMan.GetImage("PmEmptyButtonDown.gif"));
			_bmpConfirmUp= new Bitmap(_ResMan.GetImage("PmEmptyButtonUp.gif"));
			
			//picBoxStartTest
			_picStartTest= new Button();
			// Each button takes its size from its bitmap, so the clickable area matches the image.
			_picStartTest.Size = _bmpStartTestDown.Size;
			_picStartTest.BackgroundImage = _bmpStartTestDown;
			_picStartTest.Location = new Point(200, 40);
			// Locations of controls inside the group box are relative to the box, not to
			// MainPanel.
			_groupBoxTest.Controls.Add(_picStartTest);

			//picBoxConfirm
			_picConfirmTest = new Button();
			_picConfirmTest.Size = _bmpConfirmDown.Size;
			_picConfirmTest.BackgroundImage = _bmpConfirmDown;
			_picConfirmTest.Location = new Point(320, 40);
			_groupBoxTest.Controls.Add(_picConfirmTest);

			//radioButton
			_radioBtnSingleStep = new RadioButton();
			_radioBtnSingleStep.Text = "Single Step";
			_radioBtnSingleStep.Font = TpsFont.Font10b;
			_radioBtnSingleStep.Size = new Size(150, 20);
			_radioBtnSingleStep.Location = new Point(20, 40);
			// Both radio buttons share _groupBoxTest as parent, so they act as one exclusive pair;
			// Single Step is the default.
			_radioBtnSingleStep.Checked = true;
			_groupBoxTest.Controls.Add(_radioBtnSingleStep);

			_radioBtnContinuous = new RadioButton();
			_radioBtnContinuous.Text = "Continuous";
			_radioBtnContinuous.Font = TpsFont.Font10b;
			_radioBtnContinuous.Size = new Size(150, 20);
			_radioBtnContinuous.Location = new Point(20, 90);
			_groupBoxTest.Controls.Add(_radioBtnContinuous);

			//label start
			_lblStartTest = new Label();
			_lblStartTest.Text = "Start";
			_lblStartTest.Font = TpsFont.Font8b;
			_lblStartTest.Size = new Size(62, 20);
			// Puts the caption 65 pixels below the button's top edge, starting at the button's
			// left edge. With Y = 40 the caption sits at Y = 105 and is centred within its
			// 62-pixel width.
			_lblStartTest.Location = new Point(_picStartTest.Location.X,_picStartTest.Location.Y+65);
			_lblStartTest.TextAlign = ContentAlignment.TopCenter;
			_groupBoxTest.Controls.Add(_lblStartTest);
			
			//label Confirm
			_lblConfirm = new Label();
			_lblConfirm.Text = "Confirm";
			_lblConfirm.Font = TpsFont.Font8b;
			_lblConfirm.Size = new Size(62, 20);
			_lblConfirm.Location = new Point(_picConfirmTest.Location.X,_picConfirmTest.Location.Y+65);
			_lblConfirm.TextAlign = ContentAlignment.TopCenter;
			_groupBoxTest.Controls.Add(_lblConfirm);

			_lblCurrentStep = new Label();
			_lblCurrentStep.Text = "Pattern10 Position5";
			_lblCurrentStep.Font = TpsFont.Font14;
			_lblCurrentStep.Size = new Size(400, 20);
			_lblCurrentStep.Location = new Point(220, 65);
			_lblCurrentStep.TextAlign = ContentAlignment.TopCenter;
			
			// Added to MainPanel rather than the group box, at Y = 65, which keeps it above the
			// box that starts at Y = 150.
			MainPanel.Controls.Add(_lblCurrentStep);
		}
	
		private void DRAVEVIOInitialize()
		{
			// Loads the named string resources from the texts assembly; CreateDesktopLayout reads
			// its button images through this manager.
			_ResMan = new TpsResourceManager("DRAVEVIO.Robotics.Processes.PickMaster.strings", DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("PmFlexPendantTexts.dll"));
			
			Menu = new MainMenu();
			CancelItemEnabled = true;
			// Turns on the dialog's built-in cancel item and relabels it as the way to close the
			// dialog.
			CancelItem.Text = "Close";

			_mitemView = new MenuItem ("View");
			_mitemWobj = new MenuItem ("Wobj");
			_mitemTool = new MenuItem ("Tool");
			_mitemPath = new MenuItem ("Path");
			_mitemPattern = new MenuItem ("Pattern");
			_mitemView.MenuItems.Add (_mitemWobj);
			_mitemView.MenuItems.Add (_mitemTool);
			_mitemView.MenuItems.Add (_mitemPath);
			_mitemView.MenuItems.Add (_mitemPattern);

			Menu.MenuItems.Add (_mitemView);

			// All four entries share one handler, which tells them apart by their position in the
			// View submenu.
			_mitemWobj.Click+= new EventHandler(View_Click);
			_mitemTool.Click+= new EventHandler(View_Click);
			_mitemPath.Click+= new EventHandler(View_Click);
			_mitemPattern.Click+= new EventHandler(View_Click);

			this.Text = "RobotWare PickMaster-Test";
		}

		private void View_Click(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			// Index is the entry's position in _mitemView.MenuItems, set by the order of the Add
			// calls above: Wobj 0, Tool 1, Path 2, Pattern 3. Reordering those calls changes which
			// branch each entry runs.
			if(item.Index == 0) //workobjects
			{
				// Every branch first removes items 4 to 18, so leaving the Patterns view brings
				// the list back to three entries.
				RemoveItems();
				_listViewItem1.Text = "Wobj1";
				_listViewItem2.Text = "Wobj2";
				_listViewItem3.Text = "Wobj3";
				_columnHeader1.Text = "Workobjects";
			}
			else if (item.Index == 1) //tools
			{
				RemoveItems();
				_listViewItem1.Text = "Tool1";
				_listViewItem2.Text = "Tool2";
				_listViewItem3.Text = "Tool3";
				_columnHeader1.Text = "Tools";
			}
			else if (item.Index == 2) //path
			{
				RemoveItems();
				_listViewItem1.Text = "Path1";
				_listViewItem2.Text = "Path2";
				_listViewItem3.Text = "Path3";
				_columnHeader1.Text = "Paths";
			}
			else if (item.Index == 3) //patterns
			{
				// RemoveItems runs before AddItems, so a second Pattern click starts from the
				// three-item list instead of inserting items 4 to 18 again. Afterwards the list
				// shows Pattern1 to Pattern18.
				RemoveItems();
				AddItems();
				_listViewItem1.Text = "Pattern1";
				_listViewItem2.Text = "Pattern2";
				_listViewItem3.Text = "Pattern3";
				_columnHeader1.Text = "Patterns";
			}
		}

		/// <summary>
		/// Gives the initial list the same contents as the Wobj menu entry. No RemoveItems call is
		/// needed, since only three items are in the list at this point.
		/// </summary>
		private void ReadData()
		{
			_listViewItem1.Text = "Wobj1";
			_listViewItem2.Text = "Wobj2";
			_listViewItem3.Text = "Wobj3";
			_columnHeader1.Text = "Workobjects";
		}

		/// <summary>
		/// Removes exactly the items that AddItems inserts, leaving items 1 to 3, which every view
		/// relabels.
		/// </summary>
		private void RemoveItems()
		{
			_listView1.Items.Remove(_listViewItem4);
			_listView1.Items.Remove(_listViewItem5);
			_listView1.Items.Remove(_listViewItem6);
			_listView1.Items.Remove(_listViewItem7);
			_listView1.Items.Remove(_listViewItem8);
			_listView1.Items.Remove(_listViewItem9);
			_listView1.Items.Remove(_listViewItem10);
			_listView1.Items.Remove(_listViewItem11);
			_listView1.Items.Remove(_listViewItem12);
			_listView1.Items.Remove(_listViewItem13);
			_listView1.Items.Remove(_listViewItem14);
			_listView1.Items.Remove(_listViewItem15);
			_listView1.Items.Remove(_listViewItem16);
			_listView1.Items.Remove(_listViewItem17);
			_listView1.Items.Remove(_listViewItem18);
		}

		/// <summary>
		/// Items are appended after items 1 to 3, so the list order runs from Pattern1 to
		/// Pattern18. Their texts are set after insertion, and they keep those texts while off the
		/// list until the next Pattern click.
		/// </summary>
		private void AddItems()
		{
			_listView1.Items.Add(_listViewItem4);
			_listView1.Items.Add(_listViewItem5);
			_listView1.Items.Add(_listViewItem6);
			_listView1.Items.Add(_listViewItem7);
			_listView1.Items.Add(_listViewItem8);
			_listView1.Items.Add(_listViewItem9);
			_listView1.Items.Add(_listViewItem10);
			_listView1.Items.Add(_listViewItem11);
			_listView1.Items.Add(_listViewItem12);
			_listView1.Items.Add(_listViewItem13);
			_listView1.Items.Add(_listViewItem14);
			_listView1.Items.Add(_listViewItem15);
			_listView1.Items.Add(_listViewItem16);
			_listView1.Items.Add(_listViewItem17);
			_listView1.Items.Add(_listViewItem18);

			_listViewItem4.Text = "Pattern4";
			_listViewItem5.Text = "Pattern5";
			_listViewItem6.Text = "Pattern6";
			_listViewItem7.Text = "Pattern7";
			_listViewItem8.Text = "Pattern8";
			_listViewItem9.Text = "Pattern9";
			_listViewItem10.Text = "Pattern10";
			_listViewItem11.Text = "Pattern11";
			_listViewItem12.Text = "Pattern12";
			_listViewItem13.Text = "Pattern13";
			_listViewItem14.Text = "Pattern14";
			_listViewItem15.Text = "Pattern15";
			_listViewItem16.Text = "Pattern16";
			_listViewItem17.Text = "Pattern17";
			_listViewItem18.Text = "Pattern18";
		}

		protected override void Dispose( bool disposing )
		{
			// Passes disposal on to the base dialog only while the dialog is not yet marked as
			// disposed.
			if( !IsDisposed )
			{
				base.Dispose( disposing );
			}
		}
	}
}
