/*
 * Navigation requests travel as NavigateEventArgs through the static NavigateToEvent, whose
 * Navigate checks the view and then raises one shared static event. Because the event is static,
 * subscribers stay attached until they unsubscribe.
 */
using System;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Events;

public class NavigateEventArgs : EventArgs
{
    public Views View { get; }
    public string Message { get; }
    public bool IsNetworkError { get; }
    public bool IsAuthError { get; }
    public KeyModifiers Modifiers { get; }
    public bool AllowDebugWindowBypass { get; }

    public NavigateEventArgs(
        Views view,
        string message = null,
        bool isNetworkError = false,
        bool isAuthError = false,
        KeyModifiers modifiers = KeyModifiers.None,
        bool allowDebugWindowBypass = false)
    {
        View = view;
        Message = message;
        IsNetworkError = isNetworkError;
        IsAuthError = isAuthError;
        Modifiers = modifiers;
        AllowDebugWindowBypass = allowDebugWindowBypass;
    }
}

public static class NavigateToEvent
{
    public static event NavigateEventHandler NavigateEvent;

    public static void Navigate(NavigateEventArgs args)
    {
        // Enum.IsDefined rejects casts such as (Views)99, and the throw happens before any handler
        // runs.
        if (!Enum.IsDefined(typeof(Views), args.View))
        {
            throw new ArgumentOutOfRangeException(nameof(args.View), args.View, null);
        }
        // With no subscribers the null-conditional call does nothing, so the request is dropped.
        NavigateEvent?.Invoke(args);
    }
}
