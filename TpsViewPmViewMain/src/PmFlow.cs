using System;
using System.Collections;
using System.Xml;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// A flow of the open project: its master workarea and slaves, and the flow and job state last
	/// reported by the runtime.
	/// </summary>
	public class PmFlow
	{
		public enum FlowStates { Created, Connected, Running, FinishingCycle, FinishingLayer, FinishingPallet, Stopped, Paused, Error, EmptyPallet, Ready, Destroyed }
		public enum JobStates { StoppedNoJob, RunningJob, StoppingJob }
		public enum StopOptions { NoOption, FinishCycle, FinishLayer, FinishPallet, Custom }

		private string _name;
		private short _master;
		private ArrayList _slaves = new ArrayList();

		internal PmFlow(XmlElement e)
		{
			_name = e.GetAttribute("name");
			_master = short.Parse(e.GetAttribute("master"));
			foreach (string s in e.GetAttribute("slaves").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				_slaves.Add(short.Parse(s.Trim()));
			CurrentQueueIndex = _master;
		}

		public string Name { get { return _name; } }
		public short Master { get { return _master; } }
		/// <summary>The indexes of the slave workareas.</summary>
		public ArrayList Slaves { get { return _slaves; } }
		public FlowStates State { get; internal set; }
		public JobStates JobState { get; internal set; }
		/// <summary>How the flow stops on the next stop request.</summary>
		public StopOptions StopOption { get; set; }
		/// <summary>The workarea queue a layer or pallet restart starts from.</summary>
		public short CurrentQueueIndex { get; set; }
	}

	/// <summary>
	/// The flows of the open project in their project order.
	/// </summary>
	public class PmFlowCollection : IEnumerable
	{
		private ArrayList _flows = new ArrayList();

		internal void Add(PmFlow flow)
		{
			_flows.Add(flow);
		}

		internal void Clear()
		{
			_flows.Clear();
		}

		public int Count { get { return _flows.Count; } }

		public PmFlow Item(int index)
		{
			return (PmFlow)_flows[index];
		}

		/// <summary>The flow of that name, or null.</summary>
		public PmFlow Item(string name)
		{
			foreach (PmFlow f in _flows)
				if (f.Name == name)
					return f;
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return _flows.GetEnumerator();
		}
	}

	/// <summary>A workarea (target queue) and the queue state last reported.</summary>
	public class PmWorkarea
	{
		internal PmWorkarea(XmlElement e)
		{
			Index = int.Parse(e.GetAttribute("index"));
			Name = e.GetAttribute("name");
			Signal = e.GetAttribute("signal");
			EventSignal = e.GetAttribute("eventSignal");
			QueueState = PMRC_TGTQUEUE_STATE.PMRC_TGTQ_INVALID;
		}

		public int Index { get; private set; }
		public string Name { get; private set; }
		public string Signal { get; private set; }
		public string EventSignal { get; private set; }
		public PMRC_TGTQUEUE_STATE QueueState { get; set; }
	}

	/// <summary>An operation set (a job) of a workarea.</summary>
	public class PmOperationSet
	{
		internal PmOperationSet(XmlElement e)
		{
			Id = int.Parse(e.GetAttribute("id"));
			WorkareaIndex = short.Parse(e.GetAttribute("workarea"));
			Name = e.GetAttribute("name");
			Pick = e.GetAttribute("pick") == "true";
		}

		public int Id { get; private set; }
		public short WorkareaIndex { get; private set; }
		public string Name { get; private set; }
		/// <summary>True for a pick operation, false for a place.</summary>
		public bool Pick { get; private set; }
	}

	public class PmProduct
	{
		internal PmProduct(XmlElement e)
		{
			Index = int.Parse(e.GetAttribute("index"));
			Name = e.GetAttribute("name");
		}

		public int Index { get; private set; }
		public string Name { get; private set; }
	}

	/// <summary>A gripper and the group output that selects its tools.</summary>
	public class PmGripper
	{
		internal PmGripper(string groupOutput, bool inRC)
		{
			GroupOutput = groupOutput;
			GroupOutputNotConfigured = groupOutput.Length == 0;
			GroupOutputNotInRC = !GroupOutputNotConfigured && !inRC;
		}

		public string GroupOutput { get; private set; }
		public bool GroupOutputNotConfigured { get; private set; }
		/// <summary>The group output is named but the controller has no such signal.</summary>
		public bool GroupOutputNotInRC { get; private set; }
	}

	/// <summary>The description of a project.</summary>
	public class PmInfo
	{
		public string ProjectName;
		public string Line;
		public string ProjectDate;
		public string Version;
		public string User;
		public string Computer;
		public string projectDescription;
	}

	/// <summary>A project the runtime holds.</summary>
	public class PmRcProject
	{
		public string Name;
		public string Description;
	}

	/// <summary>The projects available on the runtime.</summary>
	public class PmAvailableProjects
	{
		private PmRuntime _runtime;

		internal PmAvailableProjects(PmRuntime runtime)
		{
			_runtime = runtime;
		}

		public PmRcProject[] RcProjects()
		{
			string[][] list = _runtime.Projects();
			PmRcProject[] projects = new PmRcProject[list.Length];
			for (int i = 0; i < list.Length; i++)
			{
				projects[i] = new PmRcProject();
				projects[i].Name = list[i][0];
				projects[i].Description = list[i][1];
			}
			return projects;
		}
	}
}
