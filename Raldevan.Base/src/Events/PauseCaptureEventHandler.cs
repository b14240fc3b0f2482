/*
 * Callback signature for handlers that receive a PauseCaptureEventArgs and return nothing.
 */
namespace Raldevan.Base.Events
{
    public delegate void PauseCaptureEventHandler(PauseCaptureEventArgs args);
}
