/*
 * Runs a one-pass health scan of a Windows gaming PC on a worker thread. It reads hardware and OS
 * facts through WMI, the registry and native helpers, turns them into a list of findings, and
 * derives a 0–100 score from the penalties those findings carry. Most reads are wrapped in Probe
 * or ProbeFinding, so a failing source yields a fallback value or no finding instead of aborting
 * the scan. Tweak-backed findings come from the injected tweak registry's detection and the
 * startup count from the injected startup service. Progress is reported at fixed percentages, and
 * each report first checks the cancellation token.
 */
using System.Globalization;
using System.Management;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Health;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Native;
using AlsaLia.Core.Tweaks;
using Microsoft.Win32;

namespace AlsaLia.Core.Scanning;

/// <summary>
/// Both dependencies are used only during ScanAsync; the class keeps no other state, so scans share
/// nothing except these services.
/// </summary>
public sealed class SystemScanner : ISystemScanner
{
    private readonly ITweakRegistry _tweaks;
    private readonly IStartupAppsService _startup;

    public SystemScanner(ITweakRegistry tweaks, IStartupAppsService startup)
    {
        _tweaks = tweaks;
        _startup = startup;
    }

    public Task<ScanReport> ScanAsync(
        IProgress<ScanProgress>? progress = null,
        CancellationToken ct = default)
        => Task.Run(async () =>
        {
            // Cancellation is checked only here, between stages, so a slow WMI query or driver
            // check runs to completion before a cancel takes effect.
            void Step(double pct, string text) { ct.ThrowIfCancellationRequested(); progress?.Report(new ScanProgress(pct, text)); }
            var findings = new List<ScanFinding>();

            // --- hardware ---
            Step(0, "Reading CPU");
            // If the probe throws, the CPU reads as Unknown with zero counts. When WMI simply
            // returns no rows, ReadCpu instead reports Environment.ProcessorCount as the thread
            // count.
            var cpu = Probe(ReadCpu, (Name: Unknown, Cores: 0, Threads: 0));
            Step(10, "Reading graphics card");
            var gpu = Probe(ReadGpu, new GpuInfo(Unknown, Unknown, null));
            Step(25, "Reading memory");
            var (memGb, ramSpeed, ramSpeedMax) = Probe(ReadRam, (0d, 0, 0));
            Step(35, "Reading Windows version");
            var (os, build) = Probe(ReadOs, (Unknown, Unknown));
            Step(45, "Checking display refresh rate");
            // The zero fallback makes RefreshFinding return null and turns the resolution text
            // into Unknown.
            var (width, height, curHz, maxHz) = Probe(Display.GetPrimaryModes, (0, 0, 0, 0));
            Step(55, "Checking power plan");
            var activePlan = Probe<Guid?>(() => PowrProf.GetActiveScheme(), null);
            // planName becomes Unknown both when no scheme was read and when the name lookup
            // returns null.
            var planName = Probe(() => activePlan is { } g ? PowrProf.ReadSchemeName(g) ?? Unknown : Unknown, Unknown);
            // A failed battery check counts as a desktop. That keeps the RAM finding possible and
            // makes a non-performance plan a Warning with penalty 10.
            var isLaptop = Probe(HasBattery, false);

            // --- findings (open, safe, no side-effect checks) ---
            Step(60, "Analyzing display");
            // These findings use only values already read above, and findings appear in the report
            // in the order they are added.
            ProbeFinding(findings, () => RefreshFinding(curHz, maxHz));
            ProbeFinding(findings, () => RamFinding(ramSpeed, isLaptop));
            ProbeFinding(findings, () => DriverFinding(gpu));

            Step(70, "Checking Windows gaming settings");
            // Both X3D outcomes carry penalty 0 and no tweak id, so on these CPUs the power plan
            // never lowers the score.
            if (PowerPlanTweak.IsDualCcdX3D(cpu.Name, cpu.Cores))
            {
                // On dual-CCD parts the chipset driver drives placement; the plan
                // should be Balanced regardless of performance state.
                findings.Add(activePlan == PowerPlanTweak.Balanced
                    ? new("power.plan", "Balanced is correct for your X3D CPU",
                        "AMD's chipset driver uses the Balanced plan to keep games on the V-Cache cores.",
                        FindingSeverity.Good, 0, null, null)
                    : new("power.plan", "Use the Balanced power plan on your X3D CPU",
                        $"\"{planName}\" is active. On dual-CCD X3D CPUs, AMD's chipset driver needs Balanced to move games onto the V-Cache cores.",
                        FindingSeverity.Info, 0, null, null));
            }
            else
            {
                // Laptops get an Info finding with no penalty, while desktops get a Warning that
                // costs 10 points.
                findings.AddRange(await TweakFindingAsync("power.high-performance", "power.plan",
                    ("Power plan is set for performance", $"Active plan: {planName}."),
                    isLaptop
                        ? ("Power plan saves energy",
                           $"\"{planName}\" lets the CPU clock down to save battery. While plugged in and gaming, a performance plan can improve 1% lows at the cost of heat and fan noise.")
                        : ("Power plan limits performance",
                           $"\"{planName}\" lets the CPU clock down and park cores, which hurts 1% lows. Switch to High/Ultimate Performance."),
                    isLaptop ? FindingSeverity.Info : FindingSeverity.Warning,
                    isLaptop ? 0 : 10, ct));
            }
            // Each of these two tweaks subtracts 5 when detected as not applied and adds nothing
            // when applied.
            findings.AddRange(await TweakFindingAsync("gaming.game-mode-on", "gaming.game-mode",
                ("Game Mode is on", "Windows prioritizes your game while you play."),
                ("Game Mode is off", "Game Mode helps Windows prioritize the game and pause update installs while you play."),
                FindingSeverity.Info, 5, ct));
            findings.AddRange(await TweakFindingAsync("gaming.game-dvr-off", "gaming.game-dvr",
                ("Background recording is off", "Xbox Game Bar is not constantly recording gameplay."),
                ("Background recording is on", "Xbox Game Bar background capture records gameplay all the time, costing GPU and disk time."),
                FindingSeverity.Info, 5, ct));

            Step(80, "Checking security features");
            ProbeFinding(findings, MemoryIntegrityFinding);

            // --- startup ---
            Step(85, "Counting startup apps");
            // Any failure reading startup entries drops this finding silently; only cancellation
            // is rethrown so the scan can stop.
            try
            {
                var entries = await _startup.GetEntriesAsync(ct).ConfigureAwait(false);
                var enabled = entries.Count(e => e.IsEnabled);
                // The cutoff is strictly more than 8 enabled entries. For example, 9 gives an Info
                // finding with penalty 5, while 8 counts as tidy with penalty 0.
                findings.Add(enabled > 8
                    ? new("startup.many-apps", $"{enabled} apps start with Windows",
                        "Many startup apps slow down boot and keep running in the background while you game. Disable the ones you don't need.",
                        FindingSeverity.Info, 5, null, Guides.StartupApps)
                    : new("startup.many-apps", "Startup apps look tidy", $"{enabled} apps start with Windows.", FindingSeverity.Good, 0, null, null));
            }
            catch (OperationCanceledException) { throw; }
            catch { }

            // --- disk ---
            Step(95, "Checking free disk space");
            ProbeFinding(findings, DiskFinding);

            // The resolution string is built only when a width was read, so a failed display probe
            // shows Unknown instead of "0 x 0".
            var hardware = new HardwareInfo(
                cpu.Name, cpu.Cores, cpu.Threads,
                gpu.Name, gpu.DriverVersion, gpu.DriverDate,
                memGb, ramSpeed, ramSpeedMax, os, build,
                curHz, maxHz, width > 0 ? $"{width} x {height}" : Unknown,
                planName);

            // The score is 100 minus the penalties carried by each finding.
            // 100 = nothing to fix, 0 = needs attention.
            int penalty = findings.Sum(f => f.ScorePenalty);
            // Example: a Critical refresh (25), a desktop power plan (10), Game Mode off (5), a
            // newer driver (10) and a low disk (5) sum to 55, giving a score of 45. The clamp
            // keeps larger sums at 0.
            int score = Math.Clamp(100 - penalty, 0, 100);

            Step(100, "Done");
            // The timestamp uses local time with its offset.
            return new ScanReport(hardware, findings, score, DateTimeOffset.Now);
        }, ct);

    // --------------------------------------------------------------------
    // Hardware probes (WMI)
    // --------------------------------------------------------------------

    private const string Unknown = "Unknown";

    private static (string Name, int Cores, int Threads) ReadCpu()
    {
        var rows = Wmi("SELECT Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
        // Without WMI rows the name and core count are unknown, but the runtime's logical
        // processor count still gives a thread figure.
        if (rows.Count == 0) return (Unknown, 0, Environment.ProcessorCount);
        var name = (rows[0]["Name"] as string)?.Trim() ?? Unknown;
        // Cores and threads are summed over every processor row, while the name comes from the
        // first row only.
        int cores = rows.Sum(c => ToInt(c["NumberOfCores"]));
        int threads = rows.Sum(c => ToInt(c["NumberOfLogicalProcessors"]));
        return (name, cores, threads);
    }

    private sealed record GpuInfo(string Name, string DriverVersion, DateTime? DriverDate);

    private static GpuInfo ReadGpu()
    {
        // Adapters with no name or a basic display adapter name are skipped. The one reporting the
        // most AdapterRAM wins, and ties go to a name that IsDiscrete matches, since true sorts
        // above false in descending order.
        var adapter = Wmi("SELECT Name, AdapterRAM, DriverVersion, DriverDate FROM Win32_VideoController")
            .Where(g =>
            {
                var n = g["Name"] as string;
                return n is not null && !n.Contains("Microsoft Basic", StringComparison.OrdinalIgnoreCase);
            })
            .OrderByDescending(g => Convert.ToUInt64(g["AdapterRAM"] ?? 0UL, CultureInfo.InvariantCulture))
            .ThenByDescending(g => IsDiscrete((string)g["Name"]))
            .FirstOrDefault();

        if (adapter is null) return new GpuInfo(Unknown, Unknown, null);

        DateTime? date = null;
        // DriverDate is a WMI datetime string; if ManagementDateTimeConverter cannot parse it, the
        // date stays null instead of failing the GPU read.
        if (adapter["DriverDate"] is string ds && !string.IsNullOrWhiteSpace(ds))
        {
            try { date = ManagementDateTimeConverter.ToDateTime(ds); } catch { /* odd driver dates */ }
        }

        return new GpuInfo(
            ((string)adapter["Name"]).Trim(),
            (adapter["DriverVersion"] as string) ?? Unknown,
            date);
    }

    /// <summary>
    /// This is a purely name-based, case-insensitive substring test used only as a tie-breaker in
    /// ReadGpu.
    /// </summary>
    private static bool IsDiscrete(string name) =>
        name.Contains("GeForce", StringComparison.OrdinalIgnoreCase) ||
        name.Contains("Radeon RX", StringComparison.OrdinalIgnoreCase) ||
        name.Contains("Arc", StringComparison.OrdinalIgnoreCase) ||
        name.Contains("RTX", StringComparison.OrdinalIgnoreCase);

    private static (double Gb, int Configured, int Max) ReadRam()
    {
        var rows = Wmi("SELECT Capacity, ConfiguredClockSpeed, Speed FROM Win32_PhysicalMemory");
        // Capacity is summed in bytes and converted to GiB. For example, two modules of
        // 17179869184 bytes give 32.0 after rounding to one decimal.
        double gb = rows.Sum(s => Convert.ToDouble(s["Capacity"] ?? 0UL, CultureInfo.InvariantCulture)) / 1024.0 / 1024 / 1024;
        // The configured speed is the lowest nonzero value across modules, or 0 when none report
        // one. The rated speed is the highest Speed value, or 0 when there are no rows.
        int cfg = rows.Select(s => ToInt(s["ConfiguredClockSpeed"])).Where(v => v > 0).DefaultIfEmpty(0).Min();
        int max = rows.Select(s => ToInt(s["Speed"])).DefaultIfEmpty(0).Max();
        return (Math.Round(gb, 1), cfg, max);
    }

    /// <summary>
    /// JEDEC base speeds. A configured speed at one of these base steps on a
    /// desktop means the memory is running at JEDEC spec rather than the rated
    /// XMP/EXPO profile.
    /// </summary>
    private static readonly HashSet<int> JedecSpeeds = [2133, 2400, 2666, 2933, 3200, 4800, 5200, 5600];

    private static ScanFinding? RamFinding(int configured, bool isLaptop)
    {
        // Configured == 0 can happen in VMs or when WMI can't read it.
        if (configured <= 0 || isLaptop || !JedecSpeeds.Contains(configured)) return null;
        return new ScanFinding("ram.xmp",
            $"Memory runs at {configured} MT/s",
            "Your RAM runs at a standard base speed. If your kit is rated higher, enable XMP/EXPO in BIOS.",
            FindingSeverity.Info, 0, null, Guides.Xmp);
    }

    private static ScanFinding DriverFinding(GpuInfo gpu)
    {
        var isNvidia = gpu.Name.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
                    || gpu.Name.Contains("GeForce", StringComparison.OrdinalIgnoreCase);
        var isAmd = gpu.Name.Contains("AMD", StringComparison.OrdinalIgnoreCase)
                 || gpu.Name.Contains("Radeon", StringComparison.OrdinalIgnoreCase);
        // Names matching neither of the first two vendors, including Unknown, fall through to the
        // third vendor and its guide.
        string vendor = isNvidia ? "NVIDIA" : isAmd ? "AMD" : "Intel";
        string guide = isNvidia ? Guides.NvidiaDrivers : isAmd ? Guides.AmdDrivers : Guides.IntelDrivers;

        // Windows reports NVIDIA drivers in its own version scheme rather than
        // NVIDIA's display version, so convert it before comparing against the feed.
        var installed = isNvidia
            ? Health.SystemHealthService.NvidiaDisplayVersion(gpu.DriverVersion) ?? gpu.DriverVersion
            : gpu.DriverVersion;
        // The async check is awaited synchronously, which works here because ScanAsync already
        // runs on a pool thread. CancellationToken.None means a scan cancel does not interrupt
        // this call.
        var info = DriverUpdateChecker.CheckAsync(vendor, gpu.Name, installed, CancellationToken.None).GetAwaiter().GetResult();

        // Three outcomes are possible: an update found costs 10 points, a confirmed current driver
        // is Good, and an unchecked result is Info with no penalty.
        if (info.Checked && info.UpdateAvailable)
        {
            return new ScanFinding("gpu.driver-age",
                $"Newer {vendor} driver available ({info.LatestVersion})",
                $"You have {installed}. {vendor} has released {info.LatestVersion}, which may include fixes and optimizations for recent games. AlsaLia never installs drivers; download it from {vendor}.",
                FindingSeverity.Warning,
                10,
                null,
                guide);
        }
        if (info.Checked)
        {
            return new ScanFinding("gpu.driver-age",
                "Graphics driver is up to date",
                $"Driver {installed} is the newest one {vendor} lists for your GPU.",
                FindingSeverity.Good, 0, null, null);
        }
        // Feed unreachable (offline, corporate firewall, or the vendor page format changed).
        return new ScanFinding("gpu.driver-age",
            "Graphics driver: update not checked",
            info.Note ?? "AlsaLia could not check for a newer driver.",
            FindingSeverity.Info, 0, null, guide);
    }

    /// <summary>
    /// Any Win32_Battery row at all makes the machine count as a laptop.
    /// </summary>
    private static bool HasBattery()
        => Wmi("SELECT DeviceID FROM Win32_Battery").Count > 0;

    private static (string Os, string Build) ReadOs()
    {
        var rows = Wmi("SELECT Caption, BuildNumber FROM Win32_OperatingSystem");
        var os = rows.FirstOrDefault();
        string caption = (os?["Caption"] as string)?.Trim() ?? Unknown;
        // When WMI gives no BuildNumber, the runtime's OS version build number is used instead.
        string build = (os?["BuildNumber"] as string ?? Environment.OSVersion.Version.Build.ToString(CultureInfo.InvariantCulture));
        // BuildNumber lacks the update revision (UBR); append it from the registry.
        if (Reg.Read(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "UBR").Value is int ubr)
            build += "." + ubr;
        return (caption, build);
    }

    // --------------------------------------------------------------------
    // Findings
    // --------------------------------------------------------------------

    private static ScanFinding? RefreshFinding(int cur, int max)
    {
        // Values of 0 or 1 mean the display modes were not read, so no finding is produced.
        if (cur <= 1 || max <= 1) return null; // couldn't read; don't guess
        // One Hz of slack counts as maximum. For example, 143 against a max of 144 is Good, while
        // 120 against 144 gives a Critical finding that costs 25 points.
        if (cur >= max - 1)
        {
            return new ScanFinding("display.refresh",
                $"Monitor runs at its maximum {cur} Hz",
                "Your display refresh rate is set correctly.",
                FindingSeverity.Good, 0, null, null);
        }
        return new ScanFinding("display.refresh",
            $"Monitor runs at {cur} Hz but supports {max} Hz",
            $"You're leaving smoothness on the table. Open Settings > Display > Advanced display and choose {max} Hz.",
            FindingSeverity.Critical, 25, null, Guides.DisplayAdvanced);
    }

    private static ScanFinding MemoryIntegrityFinding()
    {
        // Memory Integrity counts as on only when Enabled is an integer equal to 1. A missing or
        // different value reads as off, and neither result changes the score.
        var on = Reg.Read(RegistryHive.LocalMachine,
            @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity",
            "Enabled").Value is int v && v == 1;
        return on
            ? new ScanFinding("security.memory-integrity", "Memory Integrity is on",
                "Core isolation protects Windows; anti-cheats like Riot Vanguard and FACEIT may require it.",
                FindingSeverity.Good, 0, null, null)
            : new ScanFinding("security.memory-integrity", "Memory Integrity is off",
                "Not a performance problem, but Riot Vanguard (Valorant) and FACEIT may require Memory Integrity to be on. Turn it on in Windows Security > Device security > Core isolation if a game asks for it.",
                FindingSeverity.Info, 0, null, Guides.CoreIsolation);
    }

    private static ScanFinding? DiskFinding()
    {
        // The drive checked is the one holding the system directory; when no root can be derived,
        // no finding is made.
        var root = Path.GetPathRoot(Environment.SystemDirectory);
        if (string.IsNullOrEmpty(root)) return null;
        var info = new DriveInfo(root);
        var pct = 100.0 * info.AvailableFreeSpace / info.TotalSize;
        var freeGb = info.AvailableFreeSpace / 1024.0 / 1024 / 1024;
        // The threshold is 10 percent of total size. For example, 40 GB free of 500 GB is 8
        // percent, giving a Warning with penalty 5.
        if (pct >= 10)
        {
            return new ScanFinding("disk.free", "Enough free disk space",
                $"{freeGb:0.#} GB ({pct:0}%) free on {root}.",
                FindingSeverity.Good, 0, null, null);
        }
        return new ScanFinding("disk.free", $"System drive is almost full ({pct:0}% free)",
            $"Only {freeGb:0.#} GB free on {root}. Windows and games need room for updates, shader caches and the page file. Try the Cleanup page or Storage Sense.",
            FindingSeverity.Warning, 5, null, Guides.Storage);
    }

    // --------------------------------------------------------------------
    // Helpers
    // --------------------------------------------------------------------

    private async Task<IEnumerable<ScanFinding>> TweakFindingAsync(
        string tweakId, string findingId,
        (string Title, string Body) good, (string Title, string Body) bad,
        FindingSeverity severity, int penalty, CancellationToken ct)
    {
        // An unknown tweak id produces no finding rather than an error.
        var tw = _tweaks.Get(tweakId);
        if (tw is null) return Array.Empty<ScanFinding>();
        try
        {
            var state = await tw.DetectAsync(ct).ConfigureAwait(false);
            // Only Applied and NotApplied produce a finding. The NotApplied finding carries the
            // tweak id, linking it back to that tweak, and any other state yields nothing.
            return state switch
            {
                TweakState.Applied => new[] { new ScanFinding(findingId, good.Title, good.Body, FindingSeverity.Good, 0, null, null) },
                TweakState.NotApplied => new[] { new ScanFinding(findingId, bad.Title, bad.Body, severity, penalty, tweakId, null) },
                _ => Array.Empty<ScanFinding>()
            };
        }
        catch (OperationCanceledException) { throw; }
        catch { return Array.Empty<ScanFinding>(); }
    }

    private static T Probe<T>(Func<T> probe, T fallback)
    {
        // Every exception is swallowed, including cancellation, so a cancel raised inside a probe
        // is seen only at the next Step.
        try { return probe(); } catch { return fallback; }
    }

    private static void ProbeFinding(List<ScanFinding> findings, Func<ScanFinding?> probe)
    {
        try
        {
            // A null result means the check had nothing to report, and nothing is added.
            var finding = probe();
            if (finding is not null) findings.Add(finding);
        }
        catch { /* one bad probe must never sink the whole scan */ }
    }

    private static List<ManagementBaseObject> Wmi(string query)
    {
        using var s = new ManagementObjectSearcher(query);
        using var results = s.Get();
        // Results are copied into a list before the searcher and the collection are disposed at
        // the end of the method.
        return results.Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>
    /// Null becomes 0, while a value that cannot convert throws and is left to the surrounding
    /// probe to absorb.
    /// </summary>
    private static int ToInt(object? o) => o is null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);

    /// <summary>
    /// URLs of official Microsoft settings pages and vendor pages.
    /// </summary>
    public static class Guides
    {
        /// <summary>
        /// The ms-settings and windowsdefender values are protocol URIs that open Windows Settings
        /// or Windows Security pages, while the others point at web pages.
        /// </summary>
        public const string DisplayAdvanced = "ms-settings:display-advanced";
        public const string Xmp = "https://www.intel.com/content/www/us/en/gaming/extreme-memory-profile-xmp.html";
        public const string NvidiaDrivers = "https://www.nvidia.com/Download/index.aspx";
        public const string AmdDrivers = "https://www.amd.com/en/support/download/drivers.html";
        public const string IntelDrivers = "https://www.intel.com/content/www/us/en/download-center/home.html";
        public const string CoreIsolation = "windowsdefender://coreisolation";
        public const string StartupApps = "ms-settings:startupapps";
        public const string Storage = "ms-settings:storagesense";
    }
}
