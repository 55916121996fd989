/*
 * Finds one picture per game id in three passes, and each pass only fills ids the earlier passes
 * left empty. The first pass looks for icons of the installed game: a running copy's executable,
 * the registry uninstall entries' icons, then Epic manifests' launch executables. The first
 * candidate that decodes wins. The second pass downloads Steam app icons concurrently and keeps
 * them in a per-user disk cache. The last pass falls back to png resources in the app package. The
 * whole lookup runs once per process behind a shared task, and ids that find nothing are simply
 * absent from the returned dictionary.
 */
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services;

/// <summary>
/// Real logos for the cards, nothing invented. The icon of the game's installed executable where one
/// is found, Steam's own app icon (a public CDN file) otherwise, and a bundled mark for a few games
/// after that. Read once per run; games without any keep their drawn mark so the grid never has holes.
/// </summary>
internal static class GameIcons
{
    /// <summary>
    /// Keyed by game id. The app id and hash build the download URL. The hash's first eight
    /// characters also go into the cache file name, so a changed hash gets a new cache file instead
    /// of reusing the old one.
    /// </summary>
    private static readonly Dictionary<string, (int AppId, string Hash)> SteamIcons = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = (730, "324b323045b09bace182f928f4104dfcd93cb7f3"),
        ["apex"] = (1172470, "8986dd626da56db5f3fe09bc1b8871739de8b00d"),
        ["cod"] = (1938090, "62d857e14896e4f7010ebedc8842b1e48898a18c"),
        ["overwatch"] = (2357570, "c05905cbf26020ffefcae9b39038d9ad523e2d68"),
        ["r6"] = (359550, "0f02b60c4e54a254f99ce6d38f16e6fadb504e54"),
        ["marvelrivals"] = (2767030, "bd22e45404f4ed4f3c549b575e23ce76fe03fb07"),
        ["dota2"] = (570, "27062de94099414e44f149f1f9dc8e8bed905341"),
        ["rocketleague"] = (252950, "3ea06e4358d60a692914fd961298de33ad4073b2"),
        ["gta5"] = (271590, "06b52e09e284542dd99eea45f9f85f68440dbcaf"),
    };

    /// <summary>
    /// Ids with a png under Assets/Games. LoadBundled builds the resource URI from the id, so each
    /// id must match its file name exactly.
    /// </summary>
    private static readonly HashSet<string> BundledMarks = new(StringComparer.OrdinalIgnoreCase)
    {
        "valorant", "fortnite", "lol", "roblox", "cs2", "dota2",
    };

    /// <summary>
    /// A single client shared by every download, which FindAllAsync starts all at once.
    /// </summary>
    private static readonly HttpClient Http = CreateHttp();

    private static HttpClient CreateHttp()
    {
        // The 8 second timeout bounds each Steam download, body included, and the body is buffered
        // up to 1,000,000 bytes; a timeout or a larger body surfaces as an exception that the caller
        // logs and turns into null.
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(8), MaxResponseContentBufferSize = 1_000_000 };
        // ParseAdd throws on a value that is not a valid product token. Because this runs during
        // static initialization, that would make the whole type fail to initialize.
        client.DefaultRequestHeaders.UserAgent.ParseAdd("TalteVex/" + AppServices.AppVersion);
        return client;
    }

    /// <summary>
    /// The cache is per user under local application data. The folder is created only when a
    /// download is about to be written.
    /// </summary>
    private static string CacheFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AlsaLia",
        "game-icons");

    /// <summary>
    /// Set by the first LoadAsync call and never cleared. Every later call awaits that same
    /// dictionary, even when it passes a different games list.
    /// </summary>
    private static Task<IReadOnlyDictionary<string, GameIcon>>? _task;
    private static readonly object Gate = new();

    /// <summary>
    /// Search hints per game id. Steam app ids match uninstall subkeys named "Steam App
    /// &lt;id&gt;". Key prefixes match the start of uninstall subkey names. Name keywords match the
    /// start of an uninstall DisplayName or an Epic manifest DisplayName. An id without hints gets
    /// only running-process candidates.
    /// </summary>
    private static readonly Dictionary<string, Hints> ByGame = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = new(new[] { 730 }, new[] { "Counter-Strike 2", "Counter-Strike: Global Offensive" }, System.Array.Empty<string>()),
        ["valorant"] = new(System.Array.Empty<int>(), new[] { "VALORANT" }, new[] { "Riot Game valorant" }),
        ["fortnite"] = new(System.Array.Empty<int>(), new[] { "Fortnite" }, System.Array.Empty<string>()),
        ["apex"] = new(new[] { 1172470 }, new[] { "Apex Legends" }, System.Array.Empty<string>()),
        ["cod"] = new(new[] { 1938090, 2933620 }, new[] { "Call of Duty" }, System.Array.Empty<string>()),
        ["overwatch"] = new(new[] { 2357570 }, new[] { "Overwatch" }, System.Array.Empty<string>()),
        ["r6"] = new(new[] { 359550 }, new[] { "Rainbow Six Siege", "Rainbow Six® Siege" }, System.Array.Empty<string>()),
        ["marvelrivals"] = new(new[] { 2767030 }, new[] { "Marvel Rivals" }, System.Array.Empty<string>()),
        ["lol"] = new(System.Array.Empty<int>(), new[] { "League of Legends" }, new[] { "Riot Game league_of_legends" }),
        ["dota2"] = new(new[] { 570 }, new[] { "Dota 2" }, System.Array.Empty<string>()),
        ["rocketleague"] = new(new[] { 252950 }, new[] { "Rocket League" }, System.Array.Empty<string>()),
        ["gta5"] = new(new[] { 271590, 3240220 }, new[] { "Grand Theft Auto V" }, System.Array.Empty<string>()),
        ["roblox"] = new(System.Array.Empty<int>(), new[] { "Roblox Player" }, System.Array.Empty<string>()),
        ["minecraft"] = new(System.Array.Empty<int>(), new[] { "Minecraft Launcher" }, System.Array.Empty<string>()),
    };

    private sealed record Hints(int[] SteamAppIds, string[] NameKeywords, string[] UninstallKeyPrefixes);

    public static Task<IReadOnlyDictionary<string, GameIcon>> LoadAsync(IReadOnlyList<GameInfo> games)
    {
        // The lock makes the null check and the assignment one step, so concurrent first callers
        // still start only one lookup.
        lock (Gate)
        {
            // Task.Run moves the registry, file and process scanning off the calling thread.
            return _task ??= Task.Run(() => FindAllAsync(games));
        }
    }

    private static async Task<IReadOnlyDictionary<string, GameIcon>> FindAllAsync(IReadOnlyList<GameInfo> games)
    {
        var result = new Dictionary<string, GameIcon>(StringComparer.OrdinalIgnoreCase);
        // Installed icons go in first and take precedence, because the later passes skip any id
        // already present.
        foreach (var (id, icon) in FindInstalled(games))
        {
            result[id] = new GameIcon(icon, false);
        }

        // The Where filter runs while Task.WhenAll enumerates this lazy sequence. That happens
        // before the loop below writes to result, so the filter sees only the installed pass, and
        // every download starts concurrently.
        var steam = games
            .Where(g => !result.ContainsKey(g.Id) && SteamIcons.ContainsKey(g.Id))
            .Select(async g =>
            {
                var icon = await LoadSteamIconAsync(g.Id).ConfigureAwait(false);
                return (g.Id, icon);
            });
        foreach (var (id, icon) in await Task.WhenAll(steam).ConfigureAwait(false))
        {
            // A null icon means the cache and the download both failed and were logged. That game
            // falls through to the bundled pass.
            if (icon is not null)
            {
                result[id] = new GameIcon(icon, false);
            }
        }

        // Example: "valorant" has no Steam entry, so when no installed icon is found it goes
        // straight to its bundled png.
        foreach (var game in games)
        {
            if (!result.ContainsKey(game.Id) && BundledMarks.Contains(game.Id))
            {
                var bundled = LoadBundled(game.Id);
                if (bundled is not null)
                {
                    // The second argument is true only in this pass; the two earlier passes pass
                    // false.
                    result[game.Id] = new GameIcon(bundled, true);
                }
            }
        }

        Infrastructure.Log.Info($"Game icons: {result.Count} of {games.Count} games have a picture");
        return result;
    }

    private static ImageSource? LoadBundled(string id)
    {
        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/Assets/Games/" + id + ".png", UriKind.Absolute);
            // OnLoad reads the whole resource inside EndInit, so a missing png throws there and
            // lands in the catch. Freeze lets an image created on a pool thread be used on the UI
            // thread.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception ex)
        {
            Infrastructure.Log.Warn($"Bundled logo for {id} failed: {ex.Message}");
            return null;
        }
    }

    private static async Task<ImageSource?> LoadSteamIconAsync(string id)
    {
        var (appId, hash) = SteamIcons[id];
        // Example: id "cs2" maps to the cache file "cs2-324b3230.ico" in CacheFolder.
        var file = Path.Combine(CacheFolder, $"{id}-{hash[..8]}.ico");
        try
        {
            // A cached file that no longer decodes is not returned. The method downloads again
            // instead, and the new file replaces it through the move below.
            if (File.Exists(file))
            {
                var cached = LoadIco(file);
                if (cached is not null)
                {
                    return cached;
                }
            }

            var url = $"https://cdn.cloudflare.steamstatic.com/steamcommunity/public/images/apps/{appId}/{hash}.ico";
            using var resp = await Http.GetAsync(url).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                Infrastructure.Log.Warn($"Steam icon for {id}: HTTP {(int)resp.StatusCode}");
                return null;
            }

            // The client refuses an announced body over 1,000,000 bytes before download and stops
            // reading one that announces none once it grows past that; these checks repeat both.
            if (resp.Content.Headers.ContentLength is > 1_000_000)
            {
                return null;
            }

            var bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            // An empty body is rejected too, since it cannot hold an icon.
            if (bytes.Length is 0 or > 1_000_000)
            {
                return null;
            }

            Directory.CreateDirectory(CacheFolder);
            // The download is written to a temporary name and moved into place only after LoadIco
            // accepts it. This way the cache path only ever holds a file that decoded.
            var tmp = file + ".tmp";
            await File.WriteAllBytesAsync(tmp, bytes).ConfigureAwait(false);
            var icon = LoadIco(tmp);
            if (icon is null)
            {
                File.Delete(tmp);
                return null;
            }

            // overwrite: true replaces a cached file that failed to decode above.
            File.Move(tmp, file, overwrite: true);
            return icon;
        }
        catch (Exception ex)
        {
            // Timeouts, oversized bodies and disk errors all end here, as a logged warning and
            // null.
            Infrastructure.Log.Warn($"Steam icon for {id} unavailable: {ex.Message}");
            return null;
        }
    }

    private static Dictionary<string, ImageSource> FindInstalled(IReadOnlyList<GameInfo> games)
    {
        // The registry and Epic lists are each read once and shared by all games. Either source
        // that fails becomes an empty list instead of stopping the lookup.
        var found = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        List<(string Key, string Name, string DisplayIcon)> uninstall;
        try
        {
            uninstall = ReadUninstallEntries();
        }
        catch (Exception ex)
        {
            Infrastructure.Log.Warn($"Game icons: uninstall entries unreadable ({ex.Message})");
            uninstall = new List<(string, string, string)>();
        }

        List<(string Name, string Exe)> epic;
        try
        {
            epic = ReadEpicManifests();
        }
        catch (Exception ex)
        {
            Infrastructure.Log.Warn($"Game icons: Epic manifests unreadable ({ex.Message})");
            epic = new List<(string, string)>();
        }

        foreach (var game in games)
        {
            // The per-game try keeps one game's failure from costing the others. Candidates is
            // lazy, so once an icon loads the remaining candidates, including their process
            // queries, are never produced.
            try
            {
                foreach (var candidate in Candidates(game, uninstall, epic))
                {
                    var icon = Load(candidate);
                    if (icon is not null)
                    {
                        found[game.Id] = icon;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Warn($"Game icon for {game.Id} failed: {ex.Message}");
            }
        }

        Infrastructure.Log.Info($"Game icons from installs: {found.Count} of {games.Count}");
        return found;
    }

    /// <summary>A running copy's executable comes first, then the uninstall entries' icons, then Epic's launch executable.</summary>
    private static IEnumerable<string> Candidates(
        GameInfo game,
        List<(string Key, string Name, string DisplayIcon)> uninstall,
        List<(string Name, string Exe)> epic)
    {
        // Every process with a matching name is tried, and the order follows what
        // GetProcessesByName returns.
        foreach (var name in game.ProcessNames)
        {
            System.Diagnostics.Process[] processes;
            try
            {
                processes = System.Diagnostics.Process.GetProcessesByName(name);
            }
            catch
            {
                continue;
            }

            foreach (var p in processes)
            {
                string? path = null;
                try
                {
                    path = p.MainModule?.FileName;
                }
                catch
                {
                    // Elevation or protection blocked this one.
                }
                finally
                {
                    // Dispose sits in finally so each Process is released whether or not its path
                    // could be read.
                    p.Dispose();
                }

                if (path is not null)
                {
                    yield return path;
                }
            }
        }

        // Without hints the sequence ends after the process candidates.
        if (!ByGame.TryGetValue(game.Id, out var hints))
        {
            yield break;
        }

        foreach (var id in hints.SteamAppIds)
        {
            // Example: "cod" lists 1938090 before 2933620, so the DisplayIcon of "Steam App
            // 1938090" is tried first.
            foreach (var entry in uninstall.Where(e => e.Key.Equals($"Steam App {id}", StringComparison.OrdinalIgnoreCase)))
            {
                yield return entry.DisplayIcon;
            }
        }

        foreach (var prefix in hints.UninstallKeyPrefixes)
        {
            foreach (var entry in uninstall.Where(e => e.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                yield return entry.DisplayIcon;
            }
        }

        foreach (var keyword in hints.NameKeywords)
        {
            // Matching is by prefix, so one keyword can match several uninstall entries, which are
            // tried in the order they were read.
            foreach (var entry in uninstall.Where(e => e.Name.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)))
            {
                yield return entry.DisplayIcon;
            }
        }

        foreach (var keyword in hints.NameKeywords)
        {
            // Epic launch executables come last, after every registry candidate has failed.
            foreach (var item in epic.Where(e => e.Name.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)))
            {
                yield return item.Exe;
            }
        }
    }

    private static List<(string Key, string Name, string DisplayIcon)> ReadUninstallEntries()
    {
        var entries = new List<(string Key, string Name, string DisplayIcon)>();
        // A local function that appends to entries. Its scan order becomes the candidate order in
        // Candidates.
        void Scan(Microsoft.Win32.RegistryKey hive, string path)
        {
            // OpenSubKey returns null for a missing path, which leaves the list unchanged.
            using var root = hive.OpenSubKey(path);
            if (root is null)
            {
                return;
            }

            foreach (var name in root.GetSubKeyNames())
            {
                try
                {
                    using var sub = root.OpenSubKey(name);
                    // Subkeys without a DisplayIcon are dropped, because that value is the only
                    // thing Candidates yields. A missing DisplayName becomes empty, which none of
                    // the ByGame keywords match.
                    var icon = sub?.GetValue("DisplayIcon") as string;
                    if (icon is null || string.IsNullOrWhiteSpace(icon))
                    {
                        continue;
                    }

                    var display = sub!.GetValue("DisplayName") as string ?? string.Empty;
                    entries.Add((name, display, icon));
                }
                catch
                {
                    // One unreadable entry must not cost the rest of the list.
                }
            }
        }

        // Scan order: machine entries, then the WOW6432Node machine entries, then the current
        // user's entries.
        Scan(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
        Scan(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
        Scan(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
        return entries;
    }

    private static List<(string Name, string Exe)> ReadEpicManifests()
    {
        var list = new List<(string Name, string Exe)>();
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Epic",
            "EpicGamesLauncher",
            "Data",
            "Manifests");
        if (!Directory.Exists(folder))
        {
            return list;
        }

        // At most 500 manifests are read, and files over 1,000,000 bytes are skipped before
        // parsing.
        foreach (var file in Directory.EnumerateFiles(folder, "*.item").Take(500))
        {
            try
            {
                var info = new FileInfo(file);
                if (info.Length > 1_000_000)
                {
                    continue;
                }

                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                var name = root.TryGetProperty("DisplayName", out var dn) ? dn.GetString() : null;
                var dir = root.TryGetProperty("InstallLocation", out var il) ? il.GetString() : null;
                var launch = root.TryGetProperty("LaunchExecutable", out var le) ? le.GetString() : null;
                // A manifest missing any of the three values is skipped, since it cannot yield an
                // executable path.
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(launch))
                {
                    continue;
                }

                // If LaunchExecutable is itself rooted, Path.Combine returns it unchanged and
                // ignores InstallLocation.
                list.Add((name, Path.Combine(dir, launch)));
            }
            catch
            {
                // Unparseable files are skipped; the launcher writes these, not us.
            }
        }

        return list;
    }

    /// <summary>
    /// "path" or "path,index" to an image. Only an existing absolute file; WPF decodes .ico for the
    /// card, and the icon at the given index of an .exe or .dll otherwise.
    /// </summary>
    private static ImageSource? Load(string spec)
    {
        // Load goes through the same parsing, so a relative, UNC or too-short path never reaches
        // the decoders.
        var (path, index) = ParseIconSpec(spec);
        if (path is null || !File.Exists(path))
        {
            return null;
        }

        // The extension is lowercased, so ".ICO" and ".Exe" are matched too. Any other extension
        // yields null.
        var ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext == ".ico")
        {
            return LoadIco(path);
        }

        if (ext is ".exe" or ".dll")
        {
            return LoadFromPe(path, index);
        }

        return null;
    }

    internal static (string? Path, int Index) ParseIconSpec(string spec)
    {
        // Example: "\"C:\\G\\x.exe\",2" splits at its last comma into index 2 and
        // "\"C:\\G\\x.exe\"", and the quotes are then trimmed. If the text after the last comma is
        // not an integer, the whole string stays the path with index 0. A negative number parses
        // and is passed on unchanged.
        var path = Environment.ExpandEnvironmentVariables(spec.Trim());
        var index = 0;
        var comma = path.LastIndexOf(',');
        if (comma > 0 && int.TryParse(path[(comma + 1)..].Trim(), out var parsed))
        {
            index = parsed;
            path = path[..comma];
        }

        path = path.Trim().Trim('"').Trim();
        // Example: "C:\\" has only 3 characters and is rejected. "\\\\server\\share\\a.ico" is
        // rejected by its leading double backslash. A relative path like "x.ico" fails
        // IsPathFullyQualified.
        if (path.Length < 4 || !Path.IsPathFullyQualified(path) || path.StartsWith(@"\\", StringComparison.Ordinal))
        {
            return (null, 0);
        }

        return (path, index);
    }

    private static ImageSource? LoadIco(string path)
    {
        try
        {
            // FileShare.ReadWrite lets the file open even while another process has it open for
            // writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var decoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            // Takes the widest frame no wider than 256 pixels. Example: frames 16, 32 and 256 give
            // the 256 frame. If every frame is wider, the first frame is used instead.
            var frame = decoder.Frames.Where(f => f.PixelWidth <= 256).OrderByDescending(f => f.PixelWidth).FirstOrDefault()
                ?? decoder.Frames.FirstOrDefault();
            if (frame is null)
            {
                return null;
            }

            frame.Freeze();
            return frame;
        }
        catch
        {
            return null;
        }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern uint PrivateExtractIcons(
        string szFileName,
        int nIconIndex,
        int cxIcon,
        int cyIcon,
        IntPtr[] phicon,
        uint[] piconid,
        uint nIcons,
        uint flags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    private static ImageSource? LoadFromPe(string path, int index)
    {
        var icons = new IntPtr[1];
        var ids = new uint[1];
        try
        {
            // Asks for a single 128 by 128 icon at the given index. A result of 0 or uint.MaxValue
            // means nothing was extracted.
            var n = PrivateExtractIcons(path, index, 128, 128, icons, ids, 1, 0);
            if (n == 0 || n == uint.MaxValue || icons[0] == IntPtr.Zero)
            {
                return null;
            }

            // The HICON's pixels are copied into a WPF bitmap, so the native handle can be
            // destroyed in finally without affecting the returned image.
            var source = Imaging.CreateBitmapSourceFromHIcon(
                icons[0],
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
        catch
        {
            return null;
        }
        finally
        {
            // This runs on the success path too, so each extracted handle is destroyed exactly
            // once.
            if (icons[0] != IntPtr.Zero)
            {
                DestroyIcon(icons[0]);
            }
        }
    }
}
