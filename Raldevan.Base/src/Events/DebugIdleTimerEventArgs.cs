/*
 * Event data pairing an idle time, which may be null, with a system state, both readonly and set
 * once.
 */
using System;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Events;

public class DebugIdleTimerEventArgs : EventArgs
{
    public readonly DateTime? CurrentIdleTime;
    public readonly SystemState SystemState;

    public DebugIdleTimerEventArgs(DateTime? currentIdleTime, SystemState systemState)
    {
        CurrentIdleTime = currentIdleTime;
        SystemState = systemState;
    }
}
