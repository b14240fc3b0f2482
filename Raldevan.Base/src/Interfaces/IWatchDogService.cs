namespace Raldevan.Base.Interfaces
{
    /// <summary>
    /// Provides a heart-beat for the application.
    /// </summary>
    public interface IWatchDogService
    {
        /// <summary>Starts the heart-beat timer.</summary>
        void Start();

        /// <summary>
        /// Stops the heart-beat timer.
        /// </summary>
        void Stop();
    }
}
