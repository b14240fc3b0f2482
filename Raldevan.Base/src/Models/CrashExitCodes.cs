namespace Raldevan.Base.Models
{
    /// <summary>
    /// Well-known Windows NTSTATUS / exit codes representing crashes and faults.
    /// </summary>
    public static class CrashExitCodes
    {
        /// <summary>Unhandled access violation.</summary>
        public const int AccessViolation = unchecked((int)0xC0000005);

        /// <summary>Stack buffer overrun detected (GS cookie / stack smash).</summary>
        public const int StackBufferOverrun = unchecked((int)0xC0000409);

        /// <summary>Exit code of an intentionally triggered crash.</summary>
        public const int ManualCrash = unchecked((int)0xDEADDEAD);

        /// <summary>Guard page violation.</summary>
        public const int GuardPageViolation = unchecked((int)0x80000001);

        /// <summary>Heap corruption.</summary>
        public const int HeapCorruption = unchecked((int)0xC0000374);
    }
}
