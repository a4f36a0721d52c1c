using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// A signal of an equipment that is named otherwise on this controller.
	/// </summary>
	public class ChangedSignal
	{
		public string defaultName;
		public string physicalSignal;

		public ChangedSignal(string defaultName, string physicalSignal)
		{
			this.defaultName = defaultName;
			this.physicalSignal = physicalSignal;
		}
	}

	/// <summary>
	/// The signal names changed from their defaults (aoEqu1F1, doEqu1Gun1, ...), read from
	/// DispenseSignals.xml beside this assembly: &lt;Signal default="..." physical="..."/&gt;
	/// elements. A bad file throws XmlException.
	/// </summary>
	public class SigNamesConfig
	{
		private const string ConfigFile = "DispenseSignals.xml";
		private ArrayList _changedSignals = new ArrayList();

		public SigNamesConfig()
		{
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Path.GetDirectoryName(typeof(SigNamesConfig).Assembly.Location), ConfigFile));
			foreach(XmlElement signal in config.DocumentElement.SelectNodes("Signal"))
				_changedSignals.Add(new ChangedSignal(signal.GetAttribute("default"), signal.GetAttribute("physical")));
		}

		public bool ChangesExist
		{
			get { return _changedSignals.Count > 0; }
		}

		public ArrayList ChangedSignals
		{
			get { return _changedSignals; }
		}
	}
}
