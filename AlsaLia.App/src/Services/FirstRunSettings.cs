using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using AlsaLia.App.Infrastructure;

namespace AlsaLia.App.Services;

/// <summary>
/// First-run flag and other small app settings, stored as app-settings.json in the
/// app's data folder.
///
/// The file is read on every launch, so it is treated as untrusted: a missing,
/// malformed, oversized, or reparse-point file simply leaves the property unset.
/// </summary>
public static class FirstRunSettings
{
    private const string FileName = "app-settings.json";
    private const string CompletedKey = "firstRunCompleted";
    /// <summary>
    /// Files larger than 256 KiB (262,144 bytes) are ignored instead of parsed.
    /// </summary>
    private const long MaxBytes = 256 * 1024;

    /// <summary>
    /// Guards the two process flags and the read-modify-write of the file, so calls cannot
    /// interleave.
    /// </summary>
    private static readonly object Gate = new();

    /// <summary>Set once the window was completed in this process; used by the demo.</summary>
    private static bool _shownThisProcess;

    /// <summary>Set by the demo menu; lets the window appear once more in this session.</summary>
    private static bool _resetThisProcess;

    private static string FilePath => Path.Combine(AlsaLia.Core.AlsaLiaServices.DataFolder, FileName);

    /// <summary>Whether to show the first-run window now.</summary>
    /// <remarks>
    /// <paramref name="args"/> defaults to the process command line.
    /// </remarks>
    public static bool ShouldShow(bool isDemo, IEnumerable<string>? args = null)
    {
        args ??= Environment.GetCommandLineArgs();
        // The flag matches in any letter case and overrides every other rule, including a demo
        // reset.
        if (args.Any(a => a.Equals("--no-wizard", StringComparison.OrdinalIgnoreCase)))
            return false;

        lock (Gate)
        {
            // A reset wins over both the demo rule and the stored flag until MarkCompleted clears
            // it.
            if (_resetThisProcess) return true;
            // For the demo, show it only once per session.
            // For the real app, show it until it has been completed (permanently).
            return isDemo ? !_shownThisProcess : !IsCompleted();
        }
    }

    /// <summary>Called when the user finishes: the window will not show again.</summary>
    public static void MarkCompleted(bool isDemo)
    {
        lock (Gate)
        {
            _shownThisProcess = true;
            _resetThisProcess = false;
            // Never touch the file from the demo build: the demo mutates nothing.
            if (!isDemo) Write(completed: true);
        }
    }

    /// <summary>Demo menu: show the window again.</summary>
    public static void Reset(bool isDemo)
    {
        lock (Gate)
        {
            _shownThisProcess = false;
            _resetThisProcess = true;
            // Clear the stored flag so the window also shows on the next launch; never from the
            // demo build, which mutates nothing.
            if (!isDemo && IsCompleted()) Write(completed: false);
        }
    }

    private static bool IsCompleted()
    {
        var root = Read();
        // Only a JSON boolean true counts as completed; a string "true", a number or a missing key
        // all read as false.
        try { return root?[CompletedKey] is JsonValue v && v.TryGetValue<bool>(out var b) && b; }
        catch { return false; }
    }

    /// <summary>
    /// Reads the file defensively (size cap, blocks reparse points, swallows any parse
    /// or I/O failure). Returns <c>null</c> when the file is absent or unreadable.
    /// </summary>
    internal static JsonObject? Read()
    {
        try
        {
            var path = FilePath;
            var fi = new FileInfo(path);
            if (!fi.Exists || fi.Length > MaxBytes) return null;
            // Never follow a reparse point: a linked file could make us
            // read somewhere else.
            if (fi.Attributes.HasFlag(FileAttributes.ReparsePoint)) return null;
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            // A file whose root is valid JSON but not an object reads as null, the same as an
            // absent file.
            return JsonNode.Parse(fs) as JsonObject;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                      or JsonException or ArgumentException or NotSupportedException)
        {
            Log.Warn("First-run settings unreadable: " + ex.Message);
            return null;
        }
    }

    private static void Write(bool completed) => SetValue(CompletedKey, completed);

    /// <summary>
    /// Sets a single top-level key while preserving whatever else is in the file.
    /// Writes atomically (temp file + move), so a crash or power loss cannot leave
    /// a half-written file that the next launch has to fall back from.
    /// </summary>
    internal static void SetValue(string key, JsonNode? value)
    {
        string? tmp = null;
        try
        {
            var dataFolder = AlsaLia.Core.AlsaLiaServices.DataFolder;

            // Never create the data folder from here; skip when it is absent or a reparse point.
            if (!Directory.Exists(dataFolder) || new DirectoryInfo(dataFolder).Attributes
                    .HasFlag(FileAttributes.ReparsePoint))
            {
                return;
            }

            // An unreadable or non-object file is replaced with a fresh object, so any other keys
            // it held are lost.
            var root = Read() ?? new JsonObject();
            root[key] = value;

            var path = FilePath;
            var json = root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });

            // The random hidden name in the same folder keeps the move on one volume, and
            // CreateNew refuses to reuse an existing file.
            tmp = System.IO.Path.Combine(dataFolder, $".{FileName}.{Guid.NewGuid():N}.tmp");
            using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (var sw = new StreamWriter(fs))   // BOM-less UTF-8
            {
                sw.Write(json);
                sw.Flush();
                // The data is forced to disk before the move, so the renamed file is never empty
                // after a power loss.
                fs.Flush(flushToDisk: true);
            }
            File.Move(tmp, path, overwrite: true);   // atomic on the same volume
            // Cleared only after the move succeeds, so finally deletes the temp file only when
            // something failed.
            tmp = null;                              // move succeeded: nothing to clean up
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException
                                      or NotSupportedException or System.Security.SecurityException)
        {
            // Best effort: a missing settings file must never block the app.
            Log.Warn("App settings not saved: " + ex.Message);
        }
        finally
        {
            if (tmp is not null)
            {
                try { File.Delete(tmp); } catch { /* best effort */ }
            }
        }
    }
}
