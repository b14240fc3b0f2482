/*
 * Event data carrying a completed session and a new session together, both read-only and set once
 * by the constructor.
 */
using System;
using Raldevan.Base.Interfaces;

namespace Raldevan.Base.Events;

public class OutlookEventArgs : EventArgs
{
    public ISessionItem CompletedSession { get; }
    public ISessionItem NewSession { get; }

    public OutlookEventArgs(ISessionItem completedSession, ISessionItem newSession)
    {
        CompletedSession = completedSession;
        NewSession = newSession;
    }
}
