namespace AlsaLia.App.Infrastructure;

using System.Globalization;
using System.IO;
using AlsaLia.Core;

/// <summary>
/// Small, dependency-free logger. Messages before the data folder is trusted
/// stay buffered in memory; do not use a temp-folder path as a fallback, because
/// SYSTEM could create or rotate logs there after our normal write fails.
/// </summary>
public static class Log
{
    /// <summary>
    /// The path is re-resolved on every access, so it follows AlsaLiaServices.DataFolder or its
    /// fallback at that moment.
    /// </summary>
    public static string Folder => Path.Combine(SafeDataFolder(), "logs");

    public static bool IsWritingToFile
    {
        get
        {
            lock (Gate) return _fileEnabled;
        }
    }

    public static void Info(string message) => Write("INFO ", message);
    public static void Warn(string message) => Write("WARN ", message);
    public static void Error(string message, Exception? ex = null)
        => Write("ERROR", ex is null ? message : $"{message}: {ex}");

    /// <summary>
    /// Attaches file logging when the app runs elevated. Calling it earlier
    /// would create the protected data folder as a normal admin user.
    /// </summary>
    public static bool EnableFileOutput()
    {
        // Holding Gate for the whole sequence keeps Write from appending or buffering between the
        // checks and the buffer flush.
        lock (Gate)
        {
            if (_fileEnabled) return true;
            try
            {
                string root = SafeDataFolder();
                string folder = Folder;
                // The root is checked before anything is created beneath it.
                if (!IsTrustedDirectory(root)) return false;
                // This pre-check is needed because CreateDirectory silently accepts a folder that
                // already exists, whoever owns it.
                if (Directory.Exists(folder) && !IsTrustedDirectory(folder)) return false;
                Directory.CreateDirectory(folder);
                // Re-check after creation, since the new folder inherits its owner and ACL from
                // the root.
                if (!IsTrustedDirectory(folder)) return false;
                CleanupOld(folder);
                _fileEnabled = true;
                if (Buffer.Count > 0)
                {
                    // Buffered lines are flushed in arrival order before any later Write can
                    // append.
                    AppendLines(string.Concat(Buffer));
                    Buffer.Clear();
                }
                return true;
            }
            catch
            {
                // A false result leaves buffering on, and the call can be retried later.
                return false;
            }
        }
    }

    private static void Write(string level, string message)
    {
        try
        {
            // The line is built outside the lock. Its timestamp format is culture-invariant, so
            // files parse the same on every locale.
            string line = string.Create(CultureInfo.InvariantCulture,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [T{Environment.CurrentManagedThreadId}] {message}{Environment.NewLine}");
            lock (Gate)
            {
                if (!_fileEnabled)
                {
                    // The buffer holds at most MaxBuffered lines; the oldest is dropped first.
                    if (Buffer.Count >= MaxBuffered) Buffer.RemoveAt(0);
                    Buffer.Add(line);
                    return;
                }
                AppendLines(line);
            }
        }
        catch { /* logging must never break the app */ }
    }

    private static void AppendLines(string text)
    {
        try
        {
            // One file per local calendar day. Every caller holds Gate, so appends never
            // interleave.
            string path = Path.Combine(Folder, $"alsalia-{DateTime.Now:yyyyMMdd}.log");
            File.AppendAllText(path, text, System.Text.Encoding.UTF8);
        }
        catch { }
    }

    /// <summary>Current buffer cap: the last ~500 messages.</summary>
    private const int MaxBuffered = 500;

    private static void CleanupOld(string folder)
    {
        try
        {
            // The cutoff is local midnight seven days back, compared against last-write time
            // rather than the date in the file name.
            var cutoff = DateTime.Now.Date.AddDays(-7);
            foreach (string file in Directory.EnumerateFiles(folder, "alsalia-*.log"))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < cutoff) File.Delete(file);
                }
                catch { }
            }
        }
        catch { }
    }

    private static bool IsTrustedDirectory(string path)
    {
        try
        {
            var info = new DirectoryInfo(path);
            // A junction or symlink is refused, so the logs can't be redirected elsewhere.
            if (!info.Exists || (info.Attributes & FileAttributes.ReparsePoint) != 0) return false;
            var owner = info.GetAccessControl(System.Security.AccessControl.AccessControlSections.Owner)
                .GetOwner(typeof(System.Security.Principal.SecurityIdentifier)) as System.Security.Principal.SecurityIdentifier;
            // The owner must be LocalSystem or the Administrators group; any other owner, or any
            // failure reading it, returns false.
            return owner is not null &&
                   (owner.IsWellKnown(System.Security.Principal.WellKnownSidType.LocalSystemSid) ||
                    owner.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid));
        }
        catch { return false; }
    }

    private static string SafeDataFolder()
    {
        // If the service location throws, fall back to ProgramData\AlsaLia.
        try { return AlsaLiaServices.DataFolder; }
        catch { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlsaLia"); }
    }

    private static bool _fileEnabled;
    private static readonly object Gate = new();
    private static readonly List<string> Buffer = new();
}
