using System;
using System.Collections;
using System.Globalization;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// How one equipment is shown, from the record dp_gui_equ{n} (type dpguidata) in module DPBASE of
	/// the task: [view_eq, name, view_fl1, fl1_name, view_fl2, fl2_name, no_of_guns]. An equipment
	/// without such a record is not shown (ViewEq false).
	/// </summary>
	public class GuiConfig_Equipment : IDisposable
	{
		private int _eqNo;
		private bool _viewEq;
		private string _name = string.Empty;
		private bool _viewFlow1;
		private string _flow1Name = string.Empty;
		private bool _viewFlow2;
		private string _flow2Name = string.Empty;
		private int _noOfGuns;

		public GuiConfig_Equipment(int eqNo, DispensingTask task, Rapid rapid)
		{
			_eqNo = eqNo;
			RapidData rd;
			try
			{
				rd = rapid.GetRapidData(task.TaskName, "DPBASE", string.Format("dp_gui_equ{0}", eqNo));
			}
			catch(ArgumentException)
			{
				return;
			}
			string[] parts = SplitRecord(rd.Value.ToString());
			rd.Dispose();
			_viewEq = IsTrue(parts[0]);
			_name = parts[1];
			_viewFlow1 = IsTrue(parts[2]);
			_flow1Name = parts[3];
			_viewFlow2 = IsTrue(parts[4]);
			_flow2Name = parts[5];
			_noOfGuns = (int)double.Parse(parts[6], NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public int EqNo { get { return _eqNo; } }
		public bool ViewEq { get { return _viewEq; } }
		public string Name { get { return _name; } }
		public bool ViewFlow1 { get { return _viewFlow1; } }
		public string Flow1Name { get { return _flow1Name; } }
		public bool ViewFlow2 { get { return _viewFlow2; } }
		public string Flow2Name { get { return _flow2Name; } }
		public int NoOfGuns { get { return _noOfGuns; } }

		private static bool IsTrue(string text)
		{
			return text.Trim().ToUpper() == "TRUE";
		}

		/// <summary>
		/// The components of a flat RAPID record "[a,"b,c",d]": a, b,c, d (quotes removed unless
		/// keepQuotes).
		/// </summary>
		internal static string[] SplitRecord(string value, bool keepQuotes = false)
		{
			ArrayList parts = new ArrayList();
			string s = value.Trim().TrimStart('[');
			if(s.EndsWith("]"))
				s = s.Substring(0, s.Length - 1);
			bool quoted = false;
			int start = 0;
			for(int i = 0; i <= s.Length; i++)
			{
				if(i < s.Length && s[i] == '"')
					quoted = !quoted;
				else if(i == s.Length || (!quoted && s[i] == ','))
				{
					string part = s.Substring(start, i - start).Trim();
					parts.Add(keepQuotes ? part : part.Replace("\"", ""));
					start = i + 1;
				}
			}
			return (string[])parts.ToArray(typeof(string));
		}

		public void Dispose()
		{
		}
	}
}
