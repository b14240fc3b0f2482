/*
 * Event data carrying one session item in a readonly field that only the constructor sets.
 */
using System;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;

namespace Raldevan.Base.Events;

public class DebugCurrentSessionEventArgs : EventArgs
{
    public readonly ISessionItem Session;

    public DebugCurrentSessionEventArgs(ISessionItem session)
    {
        Session = session;
    }
}
