using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.EventLog;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The event log view: the controller's event-log categories, the messages of the chosen one,
	/// the details of an opened message, and saving the logs into a folder while the progress
	/// window runs.
	/// </summary>
	[TacAttribute(TacContainerType.Task, "VIEWEVT_TXT_TAF_ABBMENU", "tpu-EventLog32.gif")]
	public class TpsCtrlEventLog : TpsControl, ITacSetup
	{
		private EventLog _dclEventLog;
		private System.Windows.Forms.ListBox _lbCategories;
		private System.Windows.Forms.ListView _lvMessages;
		private System.Windows.Forms.TextBox _tbDetails;
		private System.Windows.Forms.Button _btnSave;
		private TpsCtrlProgressWnd _progressWnd;
		private GTPUFolderBrowserDialog _browserDlg;
		private string _saveFolder;
		private string _savedFile;
		private bool _saveLogFile = true;

		public TpsCtrlEventLog()
		{
			_lbCategories = new System.Windows.Forms.ListBox();
			_lbCategories.Bounds = new Rectangle(4, 4, 150, 330);
			_lbCategories.SelectedIndexChanged += new EventHandler(_lbCategories_SelectedIndexChanged);
			_lvMessages = new System.Windows.Forms.ListView();
			_lvMessages.Bounds = new Rectangle(160, 4, 472, 200);
			_lvMessages.View = View.Details;
			_lvMessages.FullRowSelect = true;
			_lvMessages.Columns.Add("Code", 70, HorizontalAlignment.Left);
			_lvMessages.Columns.Add("Type", 100, HorizontalAlignment.Left);
			_lvMessages.Columns.Add("Title", 290, HorizontalAlignment.Left);
			_lvMessages.ItemActivate += new EventHandler(_lvMessages_ItemActivate);
			_lvMessages.SelectedIndexChanged += new EventHandler(_lvMessages_ItemActivate);
			_tbDetails = new System.Windows.Forms.TextBox();
			_tbDetails.Bounds = new Rectangle(160, 210, 472, 124);
			_tbDetails.Multiline = true;
			_tbDetails.ReadOnly = true;
			_btnSave = new System.Windows.Forms.Button();
			_btnSave.Bounds = new Rectangle(4, 340, 150, 40);
			_btnSave.Text = "Save all logs as...";
			_btnSave.Click += new EventHandler(_btnSave_Click);
			Controls.AddRange(new Control[] { _lbCategories, _lvMessages, _tbDetails, _btnSave });
			Size = new Size(640, 390);
		}

		public bool Install(object tafSite, object initData)
		{
			try
			{
				_dclEventLog = new EventLog();
				_lbCategories.Items.AddRange(_dclEventLog.GetCategories());
				if (_lbCategories.Items.Count > 0)
					_lbCategories.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Install", ex);
			}
			return true;
		}

		public void Uninstall()
		{
			if (_dclEventLog != null)
				_dclEventLog.Dispose();
			_dclEventLog = null;
		}

		/// <summary>
		/// False while the progress window has yet to start the save.
		/// </summary>
		internal bool SaveLogFile
		{
			get { return _saveLogFile; }
			set { _saveLogFile = value; }
		}

		/// <summary>
		/// The file of the last finished save, else null.
		/// </summary>
		public string SavedFile
		{
			get { return _savedFile; }
		}

		public string Details
		{
			get { return _tbDetails.Text; }
		}

		/// <summary>
		/// Shows the messages of a category.
		/// </summary>
		public void ShowCategory(string category)
		{
			_lbCategories.SelectedItem = category;
		}

		/// <summary>
		/// Opens the message at index of the listed messages: its details are shown.
		/// </summary>
		public void OpenMessage(int index)
		{
			EventLogMessage m = (EventLogMessage)_lvMessages.Items[index].Tag;
			_tbDetails.Text = string.Format("{0} {1}: {2}\r\n\r\n{3}", m.Type, m.Number, m.Title, m.Description);
		}

		public int MessageCount
		{
			get { return _lvMessages.Items.Count; }
		}

		/// <summary>
		/// Saves the logs into folder (a controller path or a folder of this machine) while the
		/// progress window shows.
		/// </summary>
		public void SaveLogs(string folder)
		{
			_saveFolder = folder;
			_savedFile = null;
			_progressWnd = new TpsCtrlProgressWnd();
			_progressWnd.Text = "Event log";
			_saveLogFile = false;
			_progressWnd.ShowMe(this);
		}

		/// <summary>
		/// Started once by the progress window: writes the logs on a worker thread, then closes it.
		/// </summary>
		internal void _startSaveLogThread()
		{
			Thread t = new Thread(delegate ()
			{
				string file = null;
				try
				{
					file = _dclEventLog.SaveLogs(_saveFolder);
				}
				catch (Exception ex)
				{
					ExceptionHelp.TraceHandledSystemExceptions(this, "_startSaveLogThread", ex);
				}
				BeginInvoke(new MethodInvoker(delegate { SaveFinished(file); }));
			});
			t.IsBackground = true;
			t.Start();
		}

		private void SaveFinished(string file)
		{
			if (_progressWnd != null)
			{
				Controls.Remove(_progressWnd);
				_progressWnd.Dispose();
				_progressWnd = null;
			}
			_savedFile = file;
			_tbDetails.Text = file != null ? "Saved: " + file : "The logs could not be saved.";
		}

		private void _lbCategories_SelectedIndexChanged(object sender, EventArgs e)
		{
			_lvMessages.Items.Clear();
			_tbDetails.Text = string.Empty;
			if (_lbCategories.SelectedItem == null || _dclEventLog == null)
				return;
			foreach (EventLogMessage m in _dclEventLog.GetMessages((string)_lbCategories.SelectedItem))
			{
				System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(new string[] { m.Number.ToString(), m.Type, m.Title });
				item.Tag = m;
				_lvMessages.Items.Add(item);
			}
		}

		private void _lvMessages_ItemActivate(object sender, EventArgs e)
		{
			if (_lvMessages.SelectedIndices.Count > 0)
				OpenMessage(_lvMessages.SelectedIndices[0]);
		}

		private void _btnSave_Click(object sender, EventArgs e)
		{
			string home = string.Empty;
			using (Controller c = new Controller())
				c.GetEnvVariable("HOME", ref home);
			using (FileSystem fs = new FileSystem())
				home = fs.ConvertFilePath(home);
			_browserDlg = new GTPUFolderBrowserDialog();
			_browserDlg.InitialDirectory = home;
			_browserDlg.Title = "Save all logs in";
			_browserDlg.Closed += delegate
			{
				if (_browserDlg.DialogResult == DialogResult.OK)
					SaveLogs(_browserDlg.SelectedPath);
				_browserDlg = null;
			};
			_browserDlg.ShowMe(this);
		}
	}
}
