using System;
using System.Collections;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Diagnostics
{
	/// <summary>
	/// Keeps a weak reference to each object added, so that LogCurrentObjects can trace how many
	/// of each type are still alive (after a user switch, for example) without keeping any alive.
	/// </summary>
	public abstract class ObjectTracker
	{
		private static ArrayList _objects = new ArrayList();

		/// <summary>
		/// The list is pruned of collected entries whenever it reaches this size, which then
		/// doubles the live count, so event arguments added all day do not pile up.
		/// </summary>
		private static int _pruneAt = 1024;

		public static void Add(object obj)
		{
			lock (_objects.SyncRoot)
			{
				if (_objects.Count >= _pruneAt)
				{
					for (int x = _objects.Count - 1; x >= 0; x--)
					{
						if (!((WeakReference) _objects[x]).IsAlive)
						{
							_objects.RemoveAt(x);
						}
					}
					_pruneAt = Math.Max(1024, 2 * _objects.Count);
				}
				_objects.Add(new WeakReference(obj));
			}
		}

		/// <summary>
		/// Drops the collected entries and traces one line per type of the live ones, with its
		/// count.
		/// </summary>
		public static void LogCurrentObjects()
		{
			SortedList counts = new SortedList();
			int alive;
			lock (_objects.SyncRoot)
			{
				for (int x = _objects.Count - 1; x >= 0; x--)
				{
					object obj = ((WeakReference) _objects[x]).Target;
					if (obj == null)
					{
						_objects.RemoveAt(x);
					}
					else
					{
						string name = obj.GetType().FullName;
						counts[name] = counts.ContainsKey(name) ? (int) counts[name] + 1 : 1;
					}
				}
				alive = _objects.Count;
			}

			NetTrace.Write("[ObjectTracker] {0} tracked objects alive\n", alive);
			foreach (DictionaryEntry entry in counts)
			{
				NetTrace.Write("[ObjectTracker] {0}: {1}\n", entry.Key, entry.Value);
			}
		}
	}
}
