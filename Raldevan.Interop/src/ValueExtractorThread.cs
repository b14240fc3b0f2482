using System;







namespace Raldevan.Interop;

// STA thread marker types for dependency injection
public sealed class ValueExtractorThread : IStaThreadTag<ValueExtractorThread>
{
    /// <summary>
    /// Static members satisfy IStaThreadTag, so callers reach them through the type and need no
    /// instance.
    /// </summary>
    public static string Name => "ValueExtractor";
    public static TimeSpan DefaultTimeout => InteropHelpers.DefaultComTimeout;
}
