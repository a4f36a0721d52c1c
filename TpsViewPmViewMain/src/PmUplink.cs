using System;

namespace DRAVEVIO.Robotics.Processes.PickMaster
{
	/// <summary>
	/// The messages from the PickMaster runtime about workareas: queue states, acknowledges, recovery
	/// data and whether the last pick may be redone. They arrive on the runtime's thread.
	/// </summary>
	public class PmUplink
	{
		public delegate void AckDataEventHandler(AckDataEventArgs e);
		public delegate void WorkareaStateEventHandler(WorkareaStateEventArgs e);

		public class AckDataEventArgs : EventArgs
		{
			public AckDataEventArgs(pmrc_ack_data data) { AckData = data; }
			public pmrc_ack_data AckData { get; private set; }
		}

		public class WorkareaStateEventArgs : EventArgs
		{
			public WorkareaStateEventArgs(pmrc_queue_state state) { State = state; }
			public pmrc_queue_state State { get; private set; }
		}

		/// <summary>How a flow stopped: its master and slave workareas, the slave served last and the products left in the tool.</summary>
		public class ErrorRecDataArgs : EventArgs
		{
			public string FlowName;
			public pmrc_recovery_data Master;
			public pmrc_recovery_data[] Slaves;
			public short CurrentSlaveIndex;
			public int ProductsInTool;
		}

		public class RedoLastPickDataArgs : EventArgs
		{
			public string FlowName;
			/// <summary>Whether the controller allows the last pick to be redone.</summary>
			public bool Enabled;
		}

		public event AckDataEventHandler AckData;
		public event WorkareaStateEventHandler WorkareaState;
		public event EventHandler<ErrorRecDataArgs> ErrorRecoveryData;
		public event EventHandler<RedoLastPickDataArgs> RedoLastPickData;

		private PmrcUplink _link;

		internal PmUplink(PmrcUplink link)
		{
			_link = link;
			_link.AckData += OnAckData;
			_link.QueueState += OnQueueState;
			_link.RecoveryData += OnRecoveryData;
			_link.RedoAllowed += OnRedoAllowed;
		}

		/// <summary>No more messages are passed on.</summary>
		internal void Stop()
		{
			_link.AckData -= OnAckData;
			_link.QueueState -= OnQueueState;
			_link.RecoveryData -= OnRecoveryData;
			_link.RedoAllowed -= OnRedoAllowed;
		}

		private void OnAckData(pmrc_ack_data data)
		{
			AckDataEventHandler h = AckData;
			if (h != null)
				h(new AckDataEventArgs(data));
		}

		private void OnQueueState(pmrc_queue_state state)
		{
			WorkareaStateEventHandler h = WorkareaState;
			if (h != null)
				h(new WorkareaStateEventArgs(state));
		}

		private void OnRecoveryData(string flow, pmrc_recovery_data master, pmrc_recovery_data[] slaves, short currentSlave, int productsInTool)
		{
			EventHandler<ErrorRecDataArgs> h = ErrorRecoveryData;
			if (h == null)
				return;
			ErrorRecDataArgs e = new ErrorRecDataArgs();
			e.FlowName = flow;
			e.Master = master;
			e.Slaves = slaves;
			e.CurrentSlaveIndex = currentSlave;
			e.ProductsInTool = productsInTool;
			h(this, e);
		}

		private void OnRedoAllowed(string flow, bool allowed)
		{
			EventHandler<RedoLastPickDataArgs> h = RedoLastPickData;
			if (h == null)
				return;
			RedoLastPickDataArgs e = new RedoLastPickDataArgs();
			e.FlowName = flow;
			e.Enabled = allowed;
			h(this, e);
		}
	}
}
