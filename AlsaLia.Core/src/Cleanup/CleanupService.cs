using Microsoft.Win32.SafeHandles;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Native;

namespace AlsaLia.Core.Cleanup;

public sealed class CleanupService : ICleanupService
{
    private const string TempId = "windows-temp";

    private sealed record Target(string Id, string Name, string Description, string[] Folders);

    private static readonly TimeSpan MinAge = TimeSpan.FromHours(1);

    private static class KnownFolders
    {
        private static readonly Guid LocalAppDataLowId = new("A520A1A4-1780-4FF6-BD18-167343C5AF16");

        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath(ref Guid id, uint flags, IntPtr token, out IntPtr path);

        public static string? LocalAppDataLow()
        {
            var id = LocalAppDataLowId;
            int hr = SHGetKnownFolderPath(ref id, 0, IntPtr.Zero, out IntPtr ptr);
            // The buffer is freed even on failure, as the call may return one in either case;
            // freeing a null pointer is a no-op.
            try { return hr == 0 ? System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr) : null; }
            finally { System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr); }
        }
    }

    private static IReadOnlyList<Target> Targets()
    {
        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string? locallow = KnownFolders.LocalAppDataLow();

        // Without LocalLow only the two Local folders are cleaned; the per-driver-version caches
        // are left alone.
        var nvidia = locallow is not null
            ? new[] { Path.Combine(local, "NVIDIA", "DXCache"),
                      Path.Combine(local, "NVIDIA", "GLCache"),
                      Path.Combine(locallow, "NVIDIA", "PerDriverVersion", "DXCache"),
                      Path.Combine(locallow, "NVIDIA", "PerDriverVersion", "GLCache") }
            : new[] { Path.Combine(local, "NVIDIA", "DXCache"),
                      Path.Combine(local, "NVIDIA", "GLCache") };

    return new Target[]
        {
            new(TempId, "Windows temporary files", "Leftover installer and app temp files in your user temp folder.",
                [Path.Combine(local, "Temp")]),
            new("nvidia-shader-cache", "NVIDIA shader cache", "Compiled shaders from NVIDIA drivers; games rebuild them, which fixes corrupted-cache stutter.",
                nvidia),
            new("amd-shader-cache", "AMD shader cache", "Compiled shaders from AMD drivers; games rebuild them, which fixes corrupted-cache stutter.",
                [Path.Combine(local, "AMD", "DxCache"), Path.Combine(local, "AMD", "DxcCache"), Path.Combine(local, "AMD", "VkCache")]),
            new("directx-shader-cache", "DirectX shader cache", "Windows' own DirectX shader cache; it is rebuilt automatically when needed.",
                [Path.Combine(local, "D3DSCache")]),
        };
    }

    private static readonly HashSet<string> ShaderCacheIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "nvidia-shader-cache", "amd-shader-cache", "directx-shader-cache",
    };

    // Shader caches are locked by games and launchers; deleting around them fails half-way
    // and leaves a confusing mix of cleaned and uncleanable files, so callers can check first.
    public IReadOnlyList<string> GetBlockingProcesses()
    {
        // A sorted set collapses several processes of one launcher into one friendly name, in
        // stable order.
        var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        System.Diagnostics.Process[]? processes;
        // If the process list cannot be read, nothing is reported as blocking and shader caches
        // may be cleaned.
        try { processes = System.Diagnostics.Process.GetProcesses(); }
        catch { return []; }

        foreach (var p in processes)
        {
            try
            {
                // ProcessName can throw for a process that has exited; such processes are ignored.
                // Each Process is disposed whatever happens.
                if (GameProcesses.TryGetValue(p.ProcessName, out var friendly))
                    names.Add(friendly);
            }
            catch { }
            finally { p.Dispose(); }
        }

        return [.. names];
    }

    /// <summary>
    /// Keys are process names without the .exe extension, matched case-insensitively.
    /// </summary>
    private static readonly Dictionary<string, string> GameProcesses = new(StringComparer.OrdinalIgnoreCase)
    {
        ["steam"] = "Steam",
        ["steamwebhelper"] = "Steam",
        ["EpicGamesLauncher"] = "Epic Games Launcher",
        ["Battle.net"] = "Battle.net",
        ["RiotClientServices"] = "Riot Client",
        ["RiotClientUx"] = "Riot Client",
        ["VALORANT-Win64-Shipping"] = "VALORANT",
        ["LeagueClient"] = "League of Legends",
        ["League of Legends"] = "League of Legends",
        ["cs2"] = "Counter-Strike 2",
        ["FortniteClient-Win64-Shipping"] = "Fortnite",
        ["r5apex"] = "Apex Legends",
        ["r5apex_dx12"] = "Apex Legends",
        ["cod"] = "Call of Duty",
        ["Overwatch"] = "Overwatch",
        ["dota2"] = "Dota 2",
        ["RainbowSix"] = "Rainbow Six Siege",
        ["RainbowSix_BE"] = "Rainbow Six Siege",
        ["GTA5"] = "GTA V",
        ["GTA5_Enhanced"] = "GTA V",
        ["PUBG"] = "PUBG",
        ["TslGame"] = "PUBG",
        ["RocketLeague"] = "Rocket League",
        ["Minecraft.Windows"] = "Minecraft",
        ["EADesktop"] = "EA app",
        ["EALauncher"] = "EA app",
        ["upc"] = "Ubisoft Connect",
        ["UbisoftConnect"] = "Ubisoft Connect",
        ["GalaxyClient"] = "GOG Galaxy",
        ["XboxPcApp"] = "Xbox app",
        ["XboxApp"] = "Xbox app",
        ["BEService"] = "BattlEye",
        ["EasyAntiCheat"] = "Easy Anti-Cheat",
        ["EasyAntiCheat_EOS"] = "Easy Anti-Cheat",
        ["FACEIT"] = "FACEIT",
        ["vgc"] = "Riot Vanguard",
    };

    public Task<IReadOnlyList<CleanTarget>> AnalyzeAsync(CancellationToken ct = default)
    {
        return Task.Run<IReadOnlyList<CleanTarget>>(() =>
        {
            var results = new List<CleanTarget>();
            foreach (var t in Targets())
            {
                var roots = SafeRoots(t);
                // A target whose folders all fail validation is omitted from the results entirely.
                if (roots.Count == 0) continue; // nothing to touch: hide from the UI
                long size = 0; int count = 0;
                foreach (var f in roots.SelectMany(r => EligibleFiles(r.Path)))
                {
                    ct.ThrowIfCancellationRequested();
                    // Length can throw if a file vanished after enumeration; such files are left
                    // out of both size and count.
                    try { size += f.Length; count++; } catch { }
                }
                results.Add(new CleanTarget(t.Id, t.Name, t.Description, size, count));
            }
            return results;
        }, ct);
    }

    public Task<long> CleanAsync(IEnumerable<string> targetIds, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            var ids = new HashSet<string>(targetIds, StringComparer.OrdinalIgnoreCase);
            // Shader caches are locked while their games run; deletion is best-effort and
            // most files would fail anyway, so leave them out rather than report a fake freed-space number.
            if (ids.Overlaps(ShaderCacheIds) && GetBlockingProcesses().Count > 0)
                ids.ExceptWith(ShaderCacheIds);
            // Targets can share folders; deduplicating roots keeps a folder from being walked, and
            // its files counted, twice.
            var safeRoots = Targets().Where(t => ids.Contains(t.Id)).SelectMany(SafeRoots)
                .DistinctBy(r => r.Path, StringComparer.OrdinalIgnoreCase).ToList();
            // Files are collected up front so the count for progress is known before deletion
            // starts.
            var files = safeRoots.SelectMany(r => EligibleFiles(r.Path).Select(f => (r, f))).ToList();
            long freed = 0;
            for (int i = 0; i < files.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                var (r, f) = files[i];
                // Files that fail any check count as zero bytes, so the returned total is only
                // what was actually deleted.
                freed += TryDelete(f.FullName, r, false);
                // Progress is reported every 50 files starting at the first, so small runs still
                // show movement; the final 1.0 is sent after folder cleanup.
                if (i % 50 == 0) progress?.Report((double)i / files.Count);
            }

            // Remove surviving empty subfolders, deepest first; never the root itself.
            foreach (var r in safeRoots)
                RemoveEmptySubdirectories(new DirectoryInfo(r.Path), r, true, ct);

            progress?.Report(1.0);
            return freed;
        }, ct);
    }

    // A configured cleanup root, validated: canonical user-profile path, not a drive
    // root or system folder, not reparse-based, and its resolved identity captured once.
    private static List<SafeRoot> SafeRoots(Target t)
    {
        var result = new List<SafeRoot>();
        foreach (var folder in t.Folders)
        {
            var root = TryValidateRoot(folder);
            if (root is not null && !result.Any(r => r.Path.Equals(root.Path, StringComparison.OrdinalIgnoreCase)))
                result.Add(root);
        }
        return result;
    }

    private static SafeRoot? TryValidateRoot(string folder)
    {
        try
        {
            if (string.IsNullOrEmpty(folder) || !Path.IsPathFullyQualified(folder))
                return null;

            var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            var userRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)));
            if (string.IsNullOrEmpty(userRoot) || !Directory.Exists(full))
                return null;

            var pathRoot = Path.GetPathRoot(full);
            // A drive root such as C: is never a cleanup root, even if the profile resolution were
            // to yield one.
            if (pathRoot is not null && Path.TrimEndingDirectorySeparator(pathRoot).Equals(full, StringComparison.OrdinalIgnoreCase))
                return null;
            // Appending the separator keeps a profile such as a user folder named "Bob" from
            // accepting a sibling named "Bobby".
            if (!full.StartsWith(userRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return null;

            foreach (var sys in new[] { Environment.SpecialFolder.Windows, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.CommonApplicationData }
                .Select(s => Environment.GetFolderPath(s))
                .Where(s => !string.IsNullOrEmpty(s)))
            {
                var sysFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sys));
                if (full.Equals(sysFull, StringComparison.OrdinalIgnoreCase) ||
                    full.StartsWith(sysFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                    sysFull.StartsWith(full + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    return null;
            }

            // No reparse component anywhere between the user profile and this folder.
            for (string? p = full; p is not null && p.Length > userRoot.Length; p = Path.GetDirectoryName(p))
            {
                if (IsReparse(new DirectoryInfo(p)))
                    return null;
            }

            using var h = FileHandles.Open(full, false);
            if (h.IsInvalid) return null;
            if (FileHandles.GetAttributes(h) is not { } a || (a & (uint)FileAttributes.ReparsePoint) != 0 || (a & (uint)FileAttributes.Directory) == 0)
                return null;
            var final = FileHandles.GetFinalPath(h);
            if (string.IsNullOrEmpty(final)) return null;
            // The final path is resolved once here; every later delete compares its own handle's
            // final path against this prefix, so a root renamed or redirected afterwards rejects
            // all deletions beneath it.
            return new SafeRoot(full, Path.TrimEndingDirectorySeparator(final) + Path.DirectorySeparatorChar);
        }
        catch { return null; }
    }

    private sealed record SafeRoot(string Path, string FinalPrefix);

    private static IEnumerable<FileInfo> EligibleFiles(string root)
    {
        // The cutoff is taken once when enumeration starts; TryDelete recomputes it, so a file
        // written after analysis is skipped even if it was counted.
        var cutoff = DateTime.UtcNow - MinAge;
        var stack = new Stack<DirectoryInfo>();
        stack.Push(new DirectoryInfo(root));
        while (stack.Count > 0)
        {
            var dir = stack.Pop();
            IEnumerable<FileSystemInfo> entries;
            // Unreadable directories are skipped silently; the rest of the tree is still walked.
            try { entries = dir.GetFileSystemInfos(); } catch { continue; }
            foreach (var e in entries)
            {
                // Links are skipped rather than followed, so enumeration never leaves the root
                // through a junction or symlink.
                if (IsReparse(e)) continue;
                if (e is DirectoryInfo d) { stack.Push(d); continue; }
                if (e is FileInfo f && IsOldEnough(f, cutoff)) yield return f;
            }
        }
    }

    private static bool IsOldEnough(FileInfo f, DateTime cutoff)
    {
        // Both times must be older than an hour, so a file recently created by copy with an old
        // write time is still kept.
        try { return f.LastWriteTimeUtc < cutoff && f.CreationTimeUtc < cutoff; }
        catch { return false; }
    }

    // Objects are opened from the path exactly once, right at the delete point, and every
    // safety check runs against that handle - never against repeated path canonicalization.
    private static long TryDelete(string path, SafeRoot root, bool expectDirectory)
    {
        try
        {
            using var h = FileHandles.Open(path, true);
            if (h.IsInvalid) return 0;
            if (FileHandles.GetAttributes(h) is not { } a) return 0;
            if ((a & (uint)FileAttributes.ReparsePoint) != 0) return 0; // never act on a link
            if (((a & (uint)FileAttributes.Directory) != 0) != expectDirectory) return 0;

            var final = FileHandles.GetFinalPath(h);
            // FinalPrefix ends with a separator, so a sibling folder whose name merely starts with
            // the root's name does not match.
            if (final is null || !final.StartsWith(root.FinalPrefix, StringComparison.OrdinalIgnoreCase))
                return 0; // path component swapped outside the allowed folder

            var cutoff = DateTime.UtcNow - MinAge;
            // Directories are checked only by creation time, since removing their last child
            // updates their last write in the same run.
            if (FileHandles.GetTimes(h) is not { } times || times.creation >= cutoff || (!expectDirectory && times.lastWrite >= cutoff))
                return 0; // touched since analysis

            long size = 0;
            if (!expectDirectory)
            {
                // A file with more than one hard link shares its data with a name outside the
                // allowed folder; deleting this name frees nothing and its size would be counted
                // falsely, so only single-link files are removed.
                if (FileHandles.GetStandard(h) is not { } std || std.links != 1)
                    return 0; // hard-linked view of another file
                size = std.eof;
            }

            FileHandles.DeleteByHandle(h);
            return size;
        }
        catch { return 0; }
    }

    private static void RemoveEmptySubdirectories(DirectoryInfo dir, SafeRoot root, bool isRoot, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        try
        {
            foreach (var sub in dir.GetDirectories())
            {
                if (IsReparse(sub)) continue;
                RemoveEmptySubdirectories(sub, root, false, ct);
            }
            // Subfolders are handled first, so a folder emptied by its children's removal is
            // itself removed in the same pass.
            if (!isRoot && !dir.EnumerateFileSystemInfos().Any())
                TryDelete(dir.FullName, root, true);
        }
        catch (OperationCanceledException) { throw; }
        catch { }
    }

    private static bool IsReparse(FileSystemInfo info)
    {
        // When attributes cannot be read, the entry is treated as a link and skipped.
        try { return (info.Attributes & FileAttributes.ReparsePoint) != 0; }
        catch { return true; }
    }
}
