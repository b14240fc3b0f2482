/*
 * Declares the callback signature for navigation requests carried in NavigateEventArgs.
 */
using Raldevan.Base.Enums;

namespace Raldevan.Base.Events
{
    public delegate void NavigateEventHandler(NavigateEventArgs args);
}
