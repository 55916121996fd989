using System.Runtime.InteropServices;

namespace AlsaLia.Core.Nvidia;

/// <summary>
/// The NVIDIA driver settings API (NVAPI DRS), reached through <c>nvapi_QueryInterface</c> function ids.
/// Only the generic get / set / delete-to-default calls are used here, all on the current global profile.
/// </summary>
internal static class NvDrs
{
    /// <summary>
    /// Every public entry point takes this lock, so the one-time load and each session run one at a
    /// time.
    /// </summary>
    private static readonly object Gate = new();

    // ----- function ids accepted by nvapi_QueryInterface -----
    private const uint FnInitialize = 0x0150E828;
    private const uint FnUnload = 0xD22BDD7E;
    private const uint FnCreateSession = 0x0694D52E;
    private const uint FnDestroySession = 0xDAD9CFF8;
    private const uint FnLoadSettings = 0x375DBD6B;
    private const uint FnSaveSettings = 0xFCBC7E14;
    private const uint FnGetCurrentGlobalProfile = 0x617BFF9F;
    private const uint FnGetSetting = 0x73BF8338;
    private const uint FnSetSetting = 0x577DD202;
    private const uint FnDeleteSetting = 0xE4A26362;

    // Struct version: the struct size with version 1 in the high word.
    private const uint SettingVersion = SettingSize | (1u << 16);

    private const int NvapiOk = 0;
    private const int NvapiSettingNotFound = -160; // NVAPI_SETTING_NOT_FOUND

    private const int SettingSize = 0x3020;
    private const int OffVersion = 0;
    private const int OffSettingId = 4100;   // uint, settingId
    private const int OffSettingType = 4104; // int, settingType (0 = dword)
    private const int OffLocation = 4108;    // int, settingLocation (0 = the user's own value)
    private const int OffCurrentValue = 8220; // uint, currentValue

    private const int DwordType = 0;
    private const int CurrentProfileLocation = 0; // NVAPI_CURRENT_PROFILE_LOCATION — the user's own layer

    /// <summary>
    /// Set on the first load attempt whether or not it worked, so a missing or failing driver is
    /// tried only once per process.
    /// </summary>
    private static bool _loaded;
    private static QueryInterfaceFn? _query;

    /// <summary>True when the driver exposes the settings API.</summary>
    public static bool IsAvailable
    {
        get
        {
            lock (Gate) return EnsureLoaded();
        }
    }

    /// <summary>
    /// Reads the user's own value for a setting, or null when the driver has none recorded
    /// (which means the driver's built-in default applies).
    /// </summary>
    public static uint? Read(uint settingId)
    {
        return WithSession<uint?>(
            (session, profile) =>
            {
                var buf = Marshal.AllocHGlobal(SettingSize);
                try
                {
                    // The buffer is zeroed so fields the driver does not fill read back as zero
                    // rather than leftover memory.
                    Clear(buf);
                    Marshal.WriteInt32(buf, OffVersion, unchecked((int)SettingVersion));

                    var rc = Fn<GetSettingFn>(FnGetSetting)(session, profile, settingId, buf);
                    // A missing setting is the normal "driver default" case, not an error, so it
                    // returns before Check.
                    if (rc == NvapiSettingNotFound) return null;
                    Check(rc, "read");

                    // Location 0 is the user's own layer. Anything else means the value we found is
                    // an inherited driver default, which must not be reported as a user setting.
                    if (Marshal.ReadInt32(buf, OffLocation) != CurrentProfileLocation) return null;
                    // Only dword settings are handled; any other type throws rather than
                    // misreading the value field.
                    return Marshal.ReadInt32(buf, OffSettingType) != DwordType
                        ? throw new InvalidOperationException("Unexpected setting type.")
                        : unchecked((uint)Marshal.ReadInt32(buf, OffCurrentValue));
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        );
    }

    /// <summary>Writes a dword setting on the user's profile layer and persists it.</summary>
    public static void Write(uint settingId, uint value)
    {
        WithSession<object?>(
            (session, profile) =>
            {
                var buf = Marshal.AllocHGlobal(SettingSize);
                try
                {
                    Clear(buf);
                    Marshal.WriteInt32(buf, OffVersion, unchecked((int)SettingVersion));
                    Marshal.WriteInt32(buf, OffSettingId, unchecked((int)settingId));
                    Marshal.WriteInt32(buf, OffSettingType, DwordType);
                    Marshal.WriteInt32(buf, OffCurrentValue, unchecked((int)value));

                    // Set only changes the session copy; the save below is what persists it.
                    Check(Fn<SetSettingFn>(FnSetSetting)(session, profile, buf), "write");
                    Check(Fn<SessionFn>(FnSaveSettings)(session), "save");
                    return null;
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        );
    }

    /// <summary>Removes the user's value, so the setting goes back to the driver's default. Returns quietly if already absent.</summary>
    public static void Delete(uint settingId)
    {
        WithSession<object?>(
            (session, profile) =>
            {
                var rc = Fn<DeleteSettingFn>(FnDeleteSetting)(session, profile, settingId);
                // Not-found means there was no user value to remove, so it is treated like success
                // and the save still runs.
                if (rc != NvapiSettingNotFound) Check(rc, "reset");
                Check(Fn<SessionFn>(FnSaveSettings)(session), "save");
                return null;
            }
        );
    }

    // ----- plumbing -----

    private static T WithSession<T>(Func<IntPtr, IntPtr, T> work)
    {
        lock (Gate)
        {
            if (!EnsureLoaded()) throw new NotSupportedException("No NVIDIA driver found.");

            // The session is destroyed in the finally below, so an exception from load, profile
            // lookup or the work still releases it.
            Check(Fn<CreateSessionFn>(FnCreateSession)(out var session), "open");
            try
            {
                Check(Fn<SessionFn>(FnLoadSettings)(session), "load");
                Check(Fn<GetProfileFn>(FnGetCurrentGlobalProfile)(session, out var profile), "open the global profile");
                return work(session, profile);
            }
            finally
            {
                // The return code is ignored here so a failed destroy cannot hide the exception or
                // the result of the work.
                Fn<SessionFn>(FnDestroySession)(session);
            }
        }
    }

    private static bool EnsureLoaded()
    {
        // After the first call this only reports the cached outcome; a null query pointer means
        // the API is unavailable.
        if (_loaded) return _query is not null;
        _loaded = true;

        try
        {
            // Load nvapi64.dll from System32.
            var path = Path.Combine(Environment.SystemDirectory, "nvapi64.dll");
            if (!NativeLibrary.TryLoad(path, out var lib)) return false;

            if (!NativeLibrary.TryGetExport(lib, "nvapi_QueryInterface", out var export)) return false;

            _query = Marshal.GetDelegateForFunctionPointer<QueryInterfaceFn>(export);

            // Fn needs _query, so the pointer is assigned before the initialize call, then cleared
            // again if the driver refuses.
            if (Fn<InitFn>(FnInitialize)() != NvapiOk)
            {
                _query = null;
                return false;
            }

            return true;
        }
        catch
        {
            _query = null;
            return false;
        }
    }

    // Function pointers are fetched fresh each time rather than cached.
    private static T Fn<T>(uint id) where T : Delegate
    {
        // Callers reach this only after EnsureLoaded returned true, which guarantees _query is
        // set.
        var ptr = _query!(id);
        if (ptr == IntPtr.Zero) throw new NotSupportedException("This NVIDIA driver doesn't support driver settings.");
        return Marshal.GetDelegateForFunctionPointer<T>(ptr);
    }

    private static void Check(int rc, string what)
    {
        if (rc != NvapiOk) throw new InvalidOperationException($"The NVIDIA driver refused to {what} the setting (error {rc}).");
    }

    private static void Clear(IntPtr buf)
    {
        // Writes four bytes at a time, which covers the whole buffer because 0x3020 is a multiple
        // of four.
        for (var i = 0; i < SettingSize; i += 4) Marshal.WriteInt32(buf, i, 0);
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int CreateSessionFn(out IntPtr session);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DeleteSettingFn(IntPtr session, IntPtr profile, uint id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetProfileFn(IntPtr session, out IntPtr profile);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetSettingFn(IntPtr session, IntPtr profile, uint id, IntPtr setting);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int InitFn();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr QueryInterfaceFn(uint id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int SessionFn(IntPtr session);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int SetSettingFn(IntPtr session, IntPtr profile, IntPtr setting);
}
