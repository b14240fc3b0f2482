using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace Raldevan.Interop;

public static class ComErrorClassifier
{
    public static bool IsTransient(COMException ex)
    {
        // The HResult is compared as unsigned so it matches the set, whose entries are converted
        // the same way.
        // Any code whose low 16 bits are 266 also counts as transient, whatever its facility or
        // severity bits.
        return Transient.Contains(HResultCodes.ToUInt(ex.HResult)) || HResultCodes.LowWord(ex.HResult) == HResultCodes.LOWWORD_MOVED_OR_DELETED;
    }

    private static readonly HashSet<uint> Transient = new HashSet<uint>
    {
        HResultCodes.ToUInt(HResultCodes.RPC_S_SERVER_UNAVAILABLE),
        HResultCodes.ToUInt(HResultCodes.RPC_E_CALL_REJECTED),
        HResultCodes.ToUInt(HResultCodes.RPC_E_SERVERCALL_RETRYLATER),
        HResultCodes.ToUInt(HResultCodes.E_ABORT),
        HResultCodes.ToUInt(HResultCodes.MAPI_E_NOT_FOUND),
        HResultCodes.ToUInt(HResultCodes.MAPI_E_OBJECT_CHANGED),
        HResultCodes.ToUInt(HResultCodes.RPC_S_CALL_FAILED)
    };
}
