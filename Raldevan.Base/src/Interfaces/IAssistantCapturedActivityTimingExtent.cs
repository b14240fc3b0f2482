/*
 * A settable Start and Stop DateTime pair. Lists of these accompany session uploads.
 */
using System;

namespace Raldevan.Base.Interfaces
{
    public interface IAssistantCapturedActivityTimingExtent
    {
        DateTime Start { get; set; }
        DateTime Stop { get; set; }
    }
}
