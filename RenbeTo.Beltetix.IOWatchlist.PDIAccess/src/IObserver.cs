namespace RenbeTo.Beltetix.IOWatchlist.PDIAccess
{
    /// <summary>
    /// Observers implementing this interface can be registered with the <see cref="PDIManager.AttachObserver"/>.
    /// If the Notify method is called the observer should rerequest/update its data (e.g. a pdi property from 
    /// the PDIManager).
    /// </summary>    
    public interface IObserver
    {
        /// <summary>
        /// Method will be called from the PDIManager. Update pdi property dependent data e.g. with controller connection.
        /// </summary>
        void Notify(object param);
    }
}
