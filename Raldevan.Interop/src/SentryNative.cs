using System.Runtime.InteropServices;

namespace Raldevan.Interop;

/// <summary>
/// P/Invoke bindings for the sentry-native C API (sentry.h), limited to what SentryNativeClient
/// and its callers use. Narrow strings are passed as UTF-8, which is what sentry.h expects; the
/// *w path functions take wide strings and exist only in Windows builds of the library.
/// </summary>
/// <remarks>
/// The library is resolved on the first call, so a missing library surfaces as
/// DllNotFoundException from that call, not when this class is loaded.
/// </remarks>
public static class SentryNative
{
    private const string LibraryName = "sentry";

    /// <summary>
    /// sentry_level_t. The names are lower-cased by SentryNativeClient.AddBreadcrumb to form the
    /// breadcrumb's level string, so they must stay the Sentry level names.
    /// </summary>
    public enum SentryLevel
    {
        Debug = -1,
        Info = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3
    }

    /// <summary>
    /// sentry_value_t: a 64-bit union (uint64_t bits / double) passed and returned by value. Its
    /// contents are opaque and are never read on the managed side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SentryValue
    {
        private readonly ulong _bits;
    }

    /// <summary>
    /// sentry_uuid_t: 16 raw bytes. A fixed buffer keeps it blittable so it can be returned by
    /// value from sentry_capture_event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SentryUuid
    {
        public fixed byte Bytes[16];
    }

    // -- Options --

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sentry_options_new();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_free(IntPtr options);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_dsn(IntPtr options, [MarshalAs(UnmanagedType.LPUTF8Str)] string dsn);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_release(IntPtr options, [MarshalAs(UnmanagedType.LPUTF8Str)] string release);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_environment(IntPtr options, [MarshalAs(UnmanagedType.LPUTF8Str)] string environment);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_dist(IntPtr options, [MarshalAs(UnmanagedType.LPUTF8Str)] string dist);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_sample_rate(IntPtr options, double sampleRate);

    /// <summary>
    /// max_breadcrumbs is a size_t, hence pointer-sized.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_max_breadcrumbs(IntPtr options, IntPtr maxBreadcrumbs);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_debug(IntPtr options, int debug);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_auto_session_tracking(IntPtr options, int value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_system_crash_reporter_enabled(IntPtr options, int enabled);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_require_user_consent(IntPtr options, int value);

    /// <summary>
    /// Not declared in the public sentry.h; a library without this export throws
    /// EntryPointNotFoundException here.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_max_envelopes(IntPtr options, IntPtr maxEnvelopes);

    /// <summary>
    /// Not declared in the public sentry.h; a library without this export throws
    /// EntryPointNotFoundException here.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_max_attachment_size(IntPtr options, IntPtr maxAttachmentSize);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_crashpad_wait_for_upload(IntPtr options, int waitForUpload);

    /// <summary>
    /// Timeout in milliseconds (uint64_t).
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_shutdown_timeout(IntPtr options, ulong shutdownTimeout);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_symbolize_stacktraces(IntPtr options, int value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_send_default_pii(IntPtr options, int value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_logger_level(IntPtr options, SentryLevel level);

    /// <summary>
    /// Windows only (const wchar_t*).
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_database_pathw(IntPtr options, [MarshalAs(UnmanagedType.LPWStr)] string path);

    /// <summary>
    /// Windows only (const wchar_t*).
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_options_set_handler_pathw(IntPtr options, [MarshalAs(UnmanagedType.LPWStr)] string path);

    // -- Lifecycle --

    /// <summary>
    /// Takes ownership of the options whatever the result; returns 0 on success.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_init(IntPtr options);

    /// <summary>
    /// Returns 0 when the background worker finished within the timeout (milliseconds).
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_flush(ulong timeout);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_close();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_user_consent_give();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_start_session();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_end_session();

    // -- Scope --

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_set_user(SentryValue user);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_remove_user();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_set_tag([MarshalAs(UnmanagedType.LPUTF8Str)] string key, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_remove_tag([MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_set_extra([MarshalAs(UnmanagedType.LPUTF8Str)] string key, SentryValue value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_remove_extra([MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_set_context([MarshalAs(UnmanagedType.LPUTF8Str)] string key, SentryValue value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_set_level(SentryLevel level);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_add_breadcrumb(SentryValue breadcrumb);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryUuid sentry_capture_event(SentryValue evt);

    // -- Values --

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_null();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_int32(int value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_double(double value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_bool(int value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_string([MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_list();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_object();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_user(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string username,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string email,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ipAddress);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_event();

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_message_event(
        SentryLevel level,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? logger,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    /// <summary>
    /// Both arguments may be null.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern SentryValue sentry_value_new_breadcrumb(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? type,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? message);

    /// <summary>
    /// Moves ownership of v into the object; returns 0 on success.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_value_set_by_key(SentryValue value, [MarshalAs(UnmanagedType.LPUTF8Str)] string k, SentryValue v);

    /// <summary>
    /// Moves ownership of v into the list; returns 0 on success.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_value_append(SentryValue value, SentryValue v);

    // -- UUID --

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int sentry_uuid_is_nil(ref SentryUuid uuid);

    /// <summary>
    /// Writes 36 characters and a terminator into str, which must hold at least 37 bytes.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void sentry_uuid_as_string(ref SentryUuid uuid, [Out] byte[] str);
}
