/*
 * Pause requests flow as PauseCaptureEventArgs through the static PauseCaptureEvent, which passes
 * them unchanged to the shared PauseEvent.
 */
using System;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Events;

public class PauseCaptureEventArgs : EventArgs
{
    public DateTime StartDateTime { get; }
    public PauseCaptureSettings PauseCaptureSettings { get; }
    public DateTime EndDateTime { get; }

    public PauseCaptureEventArgs(DateTime startDateTime, PauseCaptureSettings pauseCaptureSettings, DateTime endDateTime)
    {
        StartDateTime = startDateTime;
        PauseCaptureSettings = pauseCaptureSettings;
        EndDateTime = endDateTime;
    }
}

public static class PauseCaptureEvent
{
    public static event PauseCaptureEventHandler PauseEvent;

    public static void PauseCapture(PauseCaptureEventArgs args)
    {
        // Unlike Navigate, no argument check happens here, and with no subscribers the request is
        // dropped.
        PauseEvent?.Invoke(args);
    }
}
