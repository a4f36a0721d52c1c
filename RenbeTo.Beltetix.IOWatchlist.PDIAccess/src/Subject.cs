namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    using System;
    using System.Collections.Generic;

    /// <summary>Abstract base class for observing instance</summary>

    public abstract class Subject
    {
        private List<IObserver> observers = new List<IObserver>();

        /// Adds an observer to the observer list
        /// 
        /// <param name="observer">Observer object</param>
        public void AddObserver(IObserver observer)
        {
            lock (this)
            {
                this.observers.Add(observer);
            }
        }

        /// Removes an observer from the observer list
        /// 
        /// <param name="observer">Observer object</param>
        public void RemoveObserver(IObserver observer)
        {
            lock (this)
            {
                this.observers.Remove(observer);
            }
        }

        /// Notify all observers
        protected void NotifyObservers(Object param)
        {
            lock(this)
            {
                // Observers run while the lock is held. The lock is re-entrant on the same thread,
                // so an observer may call back into the subject. Adding or removing an observer
                // from Notify, though, changes the list during the foreach and throws
                // InvalidOperationException.
                foreach (IObserver observer in this.observers)
                {
                    observer.Notify(param);
                }
            }
        }
    }
}
