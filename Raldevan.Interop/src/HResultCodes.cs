/*
 * Holds HRESULT constants as signed ints, with helpers that view a code as unsigned, take its low
 * 16 bits, or format it as hex.
 */
namespace Raldevan.Interop;

public static class HResultCodes
{
    public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
    public const int E_ABORT = unchecked((int)0x80004004);
    public const int RPC_E_CALL_REJECTED = unchecked((int)0x80010001);
    public const int RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);
    public const int RPC_E_WRONG_THREAD = unchecked((int)0x8001010E);
    public const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
    public const int RPC_S_CALL_FAILED = unchecked((int)0x800706be);
    public const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
    public const int MAPI_E_OBJECT_CHANGED = unchecked((int)0x80040109);

    public static uint ToUInt(int hresult) => unchecked((uint)hresult);

    /// <summary>
    /// Drops the facility and severity bits, so 0x8004010F gives 0x010F, which is 271.
    /// </summary>
    public static int LowWord(int hresult) => unchecked(hresult & 0xFFFF);

    public const int LOWWORD_MOVED_OR_DELETED = 266;

    public static string Hex(int hresult)
    {
        unchecked
        {
            // X8 pads to eight digits, so E_ABORT prints as 0x80004004.
            return $"0x{ToUInt(hresult):X8}";
        }
    }
}
