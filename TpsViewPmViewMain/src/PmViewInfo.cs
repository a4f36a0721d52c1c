/*
 * Shows a PickMaster project's information on the pendant as a two-column list and closes when OK
 * is pressed. The constructor stores the project, resource manager and directory. It builds the
 * designer controls, then adds the two columns and switches to details view. Last, it fills the
 * rows from the project info read for that directory. The description is word-wrapped over extra
 * rows, and a failure while filling raises an error box whose handler closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;	// TpsForm
using DRAVEVIO.Robotics.Tps.Resources;		// TpsResourceManager
using DRAVEVIO.Robotics.Processes.PickMaster;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// Summary description for PmViewInfo.
	/// </summary>
	public class PmViewInfo : TpsForm
	{
		/// <summary>
		/// Capacity of the row array: six fixed rows come first, leaving up to 14 rows for the
		/// wrapped description.
		/// </summary>
		private const int MAX_NUMBER_OF_LINES = 20;
		/// <summary>
		/// Wrap limit in characters for one description row, counting the space appended after each
		/// word.
		/// </summary>
		private const int COLUMN_WIDTH = 52;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lviewProj;// displays project information
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _mItemOK;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _colProj;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _colProjInfo;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem[] _projItemsInfo;
		private PmProject _pmProject;
		private TpsResourceManager _ResMan;
		private string _projectDir;
		private PmInfo _pmInfo;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="PmProj"></param>
		/// <param name="ResMan"></param>
		/// <param name="ProjectDirectory"></param>
		public PmViewInfo( PmProject PmProj, TpsResourceManager ResMan, string ProjectDirectory )
		{
			_pmProject = PmProj;
			_ResMan = ResMan;
			_projectDir = ProjectDirectory;
			
			// Order matters: the designer creates the list view and OK item, then the columns are
			// added, and only then are rows filled into those columns.
			InitializeComponent();
			DRAVEVIOInitialize();
			ProjectInfo();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed guard keeps a second Dispose call from touching the controls again,
			// and the finally runs the base cleanup even if a child's Dispose throws.
			if(!base.IsDisposed)
			{
				try
				{
					if(disposing)
					{
						if(_mItemOK != null)
						{
							_mItemOK.Dispose();
							_mItemOK = null;
						}
						if(_lviewProj != null)
						{
							_lviewProj.Dispose();
							_lviewProj = null;
						}
						if(_colProj != null)
						{
							_colProj.Dispose();
							_colProj = null;
						}
						if(_colProjInfo != null)
						{
							_colProjInfo.Dispose();
							_colProjInfo = null;
						}
					}
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._mItemOK = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._lviewProj = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			this.SuspendLayout();
			// 
			// _mItemOK
			// 
			this._mItemOK.Checked = false;
			this._mItemOK.DockToRight = true;
			this._mItemOK.Enabled = true;
			this._mItemOK.Image = null;
			this._mItemOK.ImageSelected = null;
			this._mItemOK.Index = 0;
			this._mItemOK.Pressed = false;
			this._mItemOK.Text = "OK";
			this._mItemOK.Width = 128;
			// 
			// _lviewProj
			// 
			this._lviewProj.BackColor = System.Drawing.Color.White;
			this._lviewProj.BorderSize = 1;
			this._lviewProj.CheckBoxes = false;
			this._lviewProj.Font = new DRAVEVIO.Robotics.Tps.Windows.Forms.DesignerFont("Font12b").Font;
			this._lviewProj.ForeColor = System.Drawing.Color.Black;
			this._lviewProj.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._lviewProj.ItemHeigth = -1;
			this._lviewProj.LargeImageList = null;
			this._lviewProj.ListViewItemSorter = null;
			this._lviewProj.Location = new System.Drawing.Point(3, 31);
			this._lviewProj.MultiSelect = false;
			this._lviewProj.Scrollable = true;
			this._lviewProj.SelectedIndex = -1;
			this._lviewProj.SelectionEnabledOverScrollbuttons = false;
			this._lviewProj.ShowNumberOfItems = false;
			this._lviewProj.ShowSelection = false;
			this._lviewProj.Size = new System.Drawing.Size(634, 310);
			this._lviewProj.SmallImageList = null;
			this._lviewProj.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
			this._lviewProj.SubItemsImageList = null;
			this._lviewProj.TabIndex = 3;
			this._lviewProj.View = System.Windows.Forms.View.LargeIcon;
			this._lviewProj.Zoomable = false;
			// 
			// PmViewInfo
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this._lviewProj);
			this.MainMenu.MenuItems.Add(this._mItemOK);
			this.Size = new System.Drawing.Size(640, 390);
			this.Controls.SetChildIndex(this._lviewProj, 0);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Initializes dynamic components
		/// </summary>
		private void DRAVEVIOInitialize()
		{
			// Any exception here is swallowed, so the form still opens, possibly without its
			// caption, OK handler or columns.
			try
			{
				this.Text = _pmProject.CaptionText( _ResMan.GetString( "OPTPM_OPENPROJ_PROJINFO" ) );

				_mItemOK.Click += new System.EventHandler(this.mitemOK_Click);

                _colProj = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				this._lviewProj.Columns.Add( this._colProj );
				this._colProj.Text = " ";
				this._colProj.Width = 180;

				this._colProjInfo = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				this._lviewProj.Columns.Add( this._colProjInfo );
				this._colProjInfo.Text = " ";
				// The second column takes the rest of the list width: 634 - 180 = 454.
				this._colProjInfo.Width = this._lviewProj.Width - this._colProj.Width;

				// Details view is set after both columns exist, so each row shows its label and
				// its value side by side.
				this._lviewProj.View = System.Windows.Forms.View.Details;
			}
			catch(System.Exception )
			{
			}
		}

		/// <summary>
		/// loads project information
		/// </summary>
		private void ProjectInfo()
		{
			try
			{
				this._lviewProj.Items.Clear();
				this._pmInfo = new PmInfo();
				this._pmInfo =  this._pmProject.ProjectInfo( this._projectDir );

				this._projItemsInfo = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem[MAX_NUMBER_OF_LINES];
			
				this._lviewProj.SuspendLayout();

				// n indexes the row being built; each fixed row is a resource label plus one value
				// subitem.
				int n = 0;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_NAME" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.ProjectName ) );
				n++;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_LINE" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.Line ) );
				n++;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_DATE" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.ProjectDate ) );
				n++;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_VERSION" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.Version ) );
				n++;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_USER" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.User ) );
				n++;
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_COMPUTER" ) ) );
				this._projItemsInfo[n].SubItems.Add( String.Format( "{0}", this._pmInfo.Computer ) );
				n++;
				// This row carries the description label, and its value is the first wrapped line
				// of the description.
				this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( String.Format( "{0}", this._ResMan.GetString( "OPTPM_VIEWPROJ_DESCR" ) ) );
		
				string projectDescr = this._pmInfo.projectDescription;

				// Break the text up into lines.
				string[] words = projectDescr.Split(' ');  //Split on blanks
				// The first word always starts the first line, even if it alone is longer than
				// COLUMN_WIDTH. An empty description splits to one empty word, giving a single row
				// holding " ".
				StringBuilder text = new StringBuilder(words[0]);
				text.Append(" ");
				for (int k = 1; k < words.Length; k++)
				{
					// Breaks when the line plus the word and its space would pass 52. For example,
					// "cell " (5) plus a 47-character word gives 5 + 47 + 1 = 53, so that word
					// starts a new row.
					if (text.Length + words[k].Length + 1 > COLUMN_WIDTH)
					{
						this._projItemsInfo[n].SubItems.Add( text.ToString() );
						text = new StringBuilder();
						text.Append(words[k]);
						text.Append(" ");
						n++;
						// Continuation rows have no label text; only the wrapped text is added as
						// their subitem.
						this._projItemsInfo[n] = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
					}
					else //Do not break
					{
						text.Append(words[k]);
						text.Append(" ");
					}
				}
				// Flushes the last partial line, which the loop never adds itself.
				this._projItemsInfo[n].SubItems.Add( text.ToString() );

				// Only slots 0 to n were filled, so the unused array entries are never added.
				for(int m = 0; m <= n; m++)
				{
					this._lviewProj.Items.Add(this._projItemsInfo[m]);
				}

				this._lviewProj.ResumeLayout();
			}
			catch(System.Exception )
			{
				// Reports the failure; once the box is dismissed, ViewProjectFailure closes this
				// form.
				GTPUMessageBox.Show(this, new MessageBoxEventHandler(ViewProjectFailure), String.Format( "PmViewInfo.ProjectInfo: \n{0}", this._ResMan.GetString( "OPTPM_COMMON_UNEXPERROR" ) ),
					_ResMan.GetString( "OPTPM_COMMON_APPERROR" ), MessageBoxIcon.Hand, MessageBoxButtons.OK);
			}
		}

		#region Event handler
		#region MenuItem event handler
		protected void mitemOK_Click(object sender, System.EventArgs e) 
		{
			this.CloseMe();
		}
		#endregion

		/// <summary>
		/// Event handler called when the user decides to close the PmViewInfo.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewProjectFailure(Object sender, MessageBoxEventArgs e)
		{
			// Closes the form after the error box, so it does not stay open with a partly filled
			// list.
			CloseMe();
		}

		#endregion
	}

}
