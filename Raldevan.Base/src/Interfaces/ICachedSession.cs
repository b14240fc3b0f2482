/*
 * Read-only view of a session id and its list of items.
 */
using System;
using System.Collections.Generic;

namespace Raldevan.Base.Interfaces
{
    public interface ICachedSession
    {
        IList<ISessionItem> SessionItems { get; }
        Guid SessionId { get; }
    }
}
