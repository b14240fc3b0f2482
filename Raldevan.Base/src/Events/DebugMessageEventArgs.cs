using System;

namespace Raldevan.Base.Events;

/// <summary>
/// Message transport for debug messages
/// </summary>
public class DebugMessageEventArgs : EventArgs
{
    public readonly string Message;
    public readonly bool IsMemCache;
    /// <summary>
    /// Optional payload; null when the caller gives none.
    /// </summary>
    public readonly object DataObject;

    /// <param name="message">Message to be displayed in debug window and rolling log file.</param>
    /// <param name="isMemCache">Flag to dictate if message is displayed in debug window.</param>
    /// <param name="dataObject">Data Object.</param>
    public DebugMessageEventArgs(string message, bool isMemCache, object dataObject = null)
    {
        Message = message;
        IsMemCache = isMemCache;
        DataObject = dataObject;
    }
}
