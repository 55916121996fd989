using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace AlsaLia.Core.Infrastructure;

/// <summary>Who AlsaLia runs as, compared with who is signed in at the desktop.</summary>
public static class UserContext
{
    /// <summary>
    /// The signed-in desktop user when AlsaLia runs elevated under another account, else null.
    /// Per-user changes are refused while it is set: they would land in the wrong account.
    /// </summary>
    public static string? ElevatedAsDifferentUser { get; set; }

    private const int WTSUserName = 5, WTSDomainName = 7;

    [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool WTSQuerySessionInformationW(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytes);

    [DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(IntPtr memory);

    /// <summary>
    /// The name of the user signed in to this process's session when the process runs elevated
    /// under a different account, else null (also when it can't be told).
    /// </summary>
    public static string? DetectDifferentInteractiveUser()
    {
        try
        {
            using var me = WindowsIdentity.GetCurrent();
            if (!new WindowsPrincipal(me).IsInRole(WindowsBuiltInRole.Administrator)) return null;
            int session = Process.GetCurrentProcess().SessionId;
            string? user = SessionString(session, WTSUserName);
            if (string.IsNullOrEmpty(user)) return null;
            string? domain = SessionString(session, WTSDomainName);
            string desktopUser = string.IsNullOrEmpty(domain) ? user : $@"{domain}\{user}";
            return string.Equals(desktopUser, me.Name, StringComparison.OrdinalIgnoreCase) ? null : desktopUser;
        }
        catch { return null; }
    }

    private static string? SessionString(int session, int infoClass)
    {
        if (!WTSQuerySessionInformationW(IntPtr.Zero, session, infoClass, out var buffer, out _)) return null;
        try { return Marshal.PtrToStringUni(buffer); }
        finally { WTSFreeMemory(buffer); }
    }
}
