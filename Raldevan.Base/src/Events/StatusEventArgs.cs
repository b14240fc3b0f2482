/*
 * Event data pairing a system state with an idle time; unlike DebugIdleTimerEventArgs, the time
 * here is not nullable.
 */
using System;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Events;

public class StatusEventArgs : EventArgs
{
    public SystemState SystemState { get; }
    public DateTime IdleDateTime { get; }

    public StatusEventArgs(SystemState systemState, DateTime idleDateTime)
    {
        SystemState = systemState;
        IdleDateTime = idleDateTime;
    }
}
