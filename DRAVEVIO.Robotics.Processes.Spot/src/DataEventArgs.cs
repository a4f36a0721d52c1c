using System;
namespace DRAVEVIO.Robotics.Processes.Spot
{
	/// <summary> Provides data for updating on a thread </summary>
	public class DataEventArgs : EventArgs
	{
		/// <summary>
		/// Set only in the constructor and exposed read-only, so it never changes.
		/// </summary>
		private int _data;
		/// <summary> Create DataEventArgs </summary>
		/// <param name="data">The value carried by the event</param>
		public DataEventArgs( int data ) { _data = data; }
		/// <summary> Load data</summary>
		public int Value { get { return _data; } }
	}
}
