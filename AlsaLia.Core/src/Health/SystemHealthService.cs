/*
 * Collects machine health for the UI through four independent entry points. They are a readiness
 * check built from TPM, Secure Boot and Device Guard probes, a live sample of CPU, RAM, GPU and
 * temperature readings, a GPU driver lookup, and a scan for applied tweaks whose settings have
 * reverted. Each entry point runs its blocking work on the thread pool. Single readings go through
 * Probe or local catches, so one failed source yields a fallback value instead of an exception.
 * Live sampling keeps state between calls (previous CPU times, the last CPU figure, the cached
 * thermal-zone reading), and one lock guards that state.
 */
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Win32;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Health;

public sealed class SystemHealthService : ISystemHealthService
{
    private readonly IBackupStore _backups;
    private readonly ITweakRegistry _tweaks;

    // CPU
    private ulong _prevIdle, _prevKernel, _prevUser;
    private bool _hasPrevCpu;
    private double _lastCpu;
    private bool _cpuTempUnavailable;
    private double? _cpuTemp;
    private DateTime _cpuTempReadAt = DateTime.MinValue;
    private static readonly TimeSpan CpuTempInterval = TimeSpan.FromSeconds(5);
    private readonly object _sampleLock = new();
    private readonly GpuEngineCounter _gpuLoad = new();   // Task Manager-grade GPU load
    private readonly NvmlReader _nvml = new();            // NVIDIA temp + VRAM

    public SystemHealthService(IBackupStore backups, ITweakRegistry tweaks)
    { _backups = backups; _tweaks = tweaks; }

    // ── AC readiness ──────────────────────────────────────────────────────
    public Task<AntiCheatReadiness> CheckReadinessAsync(CancellationToken ct = default)
        => Task.Run(() =>
        {
            // Each probe falls back to Unknown if it throws. Cancellation is checked only between
            // probes, so a WMI query that has started runs to completion first.
            var tpm = Probe(ReadTpm, ReadinessState.Unknown);
            ct.ThrowIfCancellationRequested();
            var secureBoot = Probe(ReadSecureBoot, ReadinessState.Unknown);
            ct.ThrowIfCancellationRequested();
            // One WMI query yields all three values. The fallback tuple matches that shape and
            // reports no pending restart.
            var (vbs, hvci, hvciPending) = Probe(ReadDeviceGuard,
                (ReadinessState.Unknown, ReadinessState.Unknown, false));

            bool win11 = IsWindows11;
            // Vanguard readiness requires both TPM and Secure Boot to be Yes; Unknown counts as not
            // ready.
            bool vanguard = tpm is ReadinessState.Yes && secureBoot == ReadinessState.Yes;
            // FACEIT needs Memory Integrity; on Windows 11 it also needs what Vanguard needs.
            bool faceit = hvci == ReadinessState.Yes && (!win11 || vanguard);

            string summary = BuildSummary(tpm, secureBoot, hvci, vanguard, faceit, win11, hvciPending);
            return new AntiCheatReadiness(tpm, secureBoot, vbs, hvci, vanguard, faceit, summary);
        }, ct);

    /// <summary>Windows 11 starts at build 22000.</summary>
    private static bool IsWindows11 => Environment.OSVersion.Version.Build >= 22000;

    private static ReadinessState ReadTpm()
    {
        // A missing TPM namespace maps to No, and any other failure maps to Unknown, which
        // BuildSummary reports as could not be checked. Yes needs the first instance to be enabled
        // and activated, with a SpecVersion whose trimmed text starts with "2.0".
        try
        {
            // No Win32_Tpm instance, or no TPM namespace at all, means no usable TPM.
            var scope = new ManagementScope(@"\\.\root\CIMV2\Security\MicrosoftTpm");
            scope.Connect();
            using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(
                "SELECT IsEnabled_InitialValue, IsActivated_InitialValue, SpecVersion FROM Win32_Tpm"));
            using var results = searcher.Get();
            var tpm = results.Cast<ManagementBaseObject>().FirstOrDefault();
            if (tpm is null) return ReadinessState.No;
            bool enabled = tpm["IsEnabled_InitialValue"] is true;
            bool activated = tpm["IsActivated_InitialValue"] is true;
            bool twoPoint0 = (tpm["SpecVersion"] as string)?
                .TrimStart()
                .StartsWith("2.0", StringComparison.Ordinal) == true;
            return enabled && activated && twoPoint0 ? ReadinessState.Yes : ReadinessState.No;
        }
        catch (ManagementException e) when (e.ErrorCode == ManagementStatus.InvalidNamespace)
        { return ReadinessState.No; }
        catch { return ReadinessState.Unknown; }
    }

    private static ReadinessState ReadSecureBoot()
    {
        // Any exception from this read propagates to the caller's Probe, which turns it into
        // Unknown.
        object? v = Reg.Read(RegistryHive.LocalMachine,
            @"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled").Value;
        // Only a DWORD value of 1 counts; a missing key or other type reads as No.
        return v is int i && i == 1 ? ReadinessState.Yes : ReadinessState.No;
    }

    /// <summary>
    /// Win32_DeviceGuard is the only interface that distinguishes an *active*
    /// Memory Integrity from a *pending* one: the registry Enabled=1 flips as
    /// soon as the setting is changed, but the service only runs after a
    /// restart. The registry is the fallback for when WMI is unavailable.
    /// </summary>
    private static (ReadinessState vbs, ReadinessState hvci, bool pendingRestart)
        ReadDeviceGuard()
    {
        // The registry is read first and wrapped on its own, so a registry failure only means
        // false and leaves the WMI path unaffected. Both the success and the catch branches below
        // use it.
        bool registryEnabled = Probe(
            () => Reg.Read(RegistryHive.LocalMachine,
                @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity", "Enabled")
                .Value is int i && i == 1, false);

        try
        {
            var scope = new ManagementScope(@"\\.\root\Microsoft\Windows\DeviceGuard");
            scope.Connect();
            using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(
                "SELECT VirtualizationBasedSecurityStatus, SecurityServicesRunning FROM Win32_DeviceGuard"));
            using var results = searcher.Get();
            var dg = results.Cast<ManagementBaseObject>().FirstOrDefault()
                // No instance: nothing to read, so fall back to the registry.
                ?? throw new InvalidOperationException("No Win32_DeviceGuard instance");

            var vbsRaw = dg["VirtualizationBasedSecurityStatus"];
            // A null status counts as 0, and only the value 2 makes VBS Yes.
            bool vbsRunning = (vbsRaw is null ? 0 : Convert.ToInt32(vbsRaw, CultureInfo.InvariantCulture)) == 2;

            // hvci is Yes when any entry of the running-services array equals 2. A missing or
            // non-array value gives No.
            bool svcRunning = dg["SecurityServicesRunning"] is Array svcRaw &&
                       svcRaw.Cast<object>().Any(v => Convert.ToInt32(v, CultureInfo.InvariantCulture) == 2);

            // A pending restart means the registry flag is on while no running entry equals 2. For
            // example, registry Enabled=1 with an empty running list gives hvci No and
            // pendingRestart true.
            return (vbsRunning ? ReadinessState.Yes : ReadinessState.No,
                    svcRunning ? ReadinessState.Yes : ReadinessState.No,
                    pendingRestart: !svcRunning && registryEnabled);
        }
        catch
        {
            // registryEnabled is necessary but not sufficient: it says Memory
            // Integrity is configured, not that it is running, so it stays unknown.
            return (ReadinessState.Unknown, registryEnabled ? ReadinessState.Unknown : ReadinessState.No, false);
        }
    }

    /// <summary>
    /// With both flags true, a fixed message is returned. Otherwise, each unmet requirement becomes
    /// a phrase, and the phrases are joined and followed by ", so" and the list of checks that may
    /// block. For example, TPM No, Secure Boot No and hvci No with both flags false give "TPM 2.0
    /// is off, Secure Boot is off and Memory Integrity is off, so ..." followed by the combined
    /// blocked phrase.
    /// </summary>
    private static string BuildSummary(ReadinessState tpm, ReadinessState secureBoot,
        ReadinessState hvci, bool vanguard, bool faceit, bool win11, bool hvciPendingRestart)
    {
        if (vanguard && faceit) return "Your PC meets the security requirements of Riot Vanguard and FACEIT.";

        var gaps = new List<string>();
        if (tpm != ReadinessState.Yes)
            gaps.Add(tpm == ReadinessState.Unknown ? "TPM 2.0 could not be checked" : "TPM 2.0 is off");
        if (secureBoot != ReadinessState.Yes) gaps.Add("Secure Boot is off");
        // The Memory Integrity gap is listed only when the faceit flag is false, so only that case
        // can mention a pending restart.
        if (!faceit && hvci != ReadinessState.Yes)
            gaps.Add(hvciPendingRestart ? "Memory Integrity needs a restart to turn on" : "Memory Integrity is off");

        string blocked = !vanguard
            ? (faceit ? $"Riot Vanguard (Valorant) may refuse to start{(win11 ? "" : " on Windows 11")}"
                      : "Riot Vanguard (Valorant) and FACEIT may refuse to start")
            : "FACEIT may refuse to start";

        // Two or more gaps are joined with commas except for the last pair, which takes "and".
        // Zero gaps leave the result as the blocked phrase alone.
        string gapPart = gaps.Count switch
        {
            0 => "",
            1 => gaps[0],
            _ => string.Join(", ", gaps.Take(gaps.Count - 1)) + " and " + gaps[^1]
        };
        return gapPart.Length > 0
            ? $"{char.ToUpperInvariant(gapPart[0])}{gapPart[1..]}, so {blocked}."
            : blocked + ".";
    }

    // ── Live stats ────────────────────────────────────────────────────────
    public Task<LiveStats> SampleAsync(CancellationToken ct = default)
        => Task.Run(() =>
        {
            // The lock stops overlapping samples from interleaving updates to the stored CPU times
            // and to the temperature cache.
            lock (_sampleLock)
            {
                ct.ThrowIfCancellationRequested();
                // If the CPU probe throws, the previous CPU figure is reused rather than dropping
                // to zero. RAM falls back to 0/0, and the GPU readings fall back to null.
                double cpu = Probe(SampleCpu, _lastCpu);
                var (ram, ramTotal) = Probe(SampleRam, (0.0, 0.0));
                double? gpu = Probe(_gpuLoad.Read, default(double?));
                var (gpuTemp, vramUsed) = Probe(_nvml.Read, (default(double?), default(double?)));
                double? cpuTemp = SampleCpuTemp();
                return new LiveStats(cpu, ram, ramTotal, gpu, gpuTemp, vramUsed, cpuTemp);
            }
        }, ct);

    /// <summary>
    /// The busy share comes from deltas between this GetSystemTimes call and the previous one.
    /// Kernel time already includes idle time, so the total is kernel plus user, and busy is 1
    /// minus idle over total. For example, deltas of idle 500, kernel 600 and user 400 give a total
    /// of 1000 and 50%. The first call only stores the counters and returns the last figure, which
    /// starts at 0.
    /// </summary>
    private double SampleCpu()
    {
        if (!HealthNative.GetSystemTimes(out var idle, out var kernel, out var user))
            return _lastCpu;
        ulong i = idle.Value, k = kernel.Value, u = user.Value;
        if (_hasPrevCpu)
        {
            double total = (k - _prevKernel) + (u - _prevUser);
            double idleD = i - _prevIdle;
            // A zero total leaves the last value in place. The clamp keeps the result within 0 to
            // 100.
            if (total > 0) _lastCpu = Math.Clamp(100.0 * (1.0 - idleD / total), 0, 100);
        }
        (_prevIdle, _prevKernel, _prevUser, _hasPrevCpu) = (i, k, u, true);
        return _lastCpu;
    }

    private static (double usedGb, double totalGb) SampleRam()
    {
        // GlobalMemoryStatusEx requires the structure size to be set before the call.
        var m = new HealthNative.MemoryStatusEx { Length = (uint)Marshal.SizeOf<HealthNative.MemoryStatusEx>() };
        if (!HealthNative.GlobalMemoryStatusEx(ref m)) return (0, 0);
        const double gb = 1024.0 * 1024.0 * 1024.0;
        // Used memory is total minus available physical memory. For example, 16 GiB total with 6
        // GiB available reports (10, 16).
        return ((m.TotalPhys - m.AvailPhys) / gb, m.TotalPhys / gb);
    }

    /// <summary>
    /// Motherboard/CPU thermal-zone sensor via ACPI WMI. Many boards expose no
    /// sensor at all — the value is then just "not shown", never an error.
    /// Throttled to one read per 5 s and no-op after the first miss.
    /// </summary>
    private double? SampleCpuTemp()
    {
        if (_cpuTempUnavailable) return null;
        // Within 5 s of the last attempt, the cached value is returned without a query. The time
        // is stamped before the query runs.
        if (DateTime.UtcNow - _cpuTempReadAt < CpuTempInterval) return _cpuTemp;
        _cpuTempReadAt = DateTime.UtcNow;
        try
        {
            using var searcher = new ManagementObjectSearcher(
                new ManagementScope(@"\\.\root\WMI"),
                new ObjectQuery("SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature"));
            using var results = searcher.Get();
            double max = double.NaN;
            foreach (var zone in results)
            using (zone)
            {
                if (zone["CurrentTemperature"] is not { } raw) continue;   // tenths of Kelvin
                // For example, a raw 3231 becomes 323.1 K, which is about 49.95 °C.
                double c = Convert.ToDouble(raw, CultureInfo.InvariantCulture) / 10.0 - 273.15;
                if (c < 20 || c > 110) continue;   // bogus sensor
                // When several zones report, the hottest valid zone wins.
                if (double.IsNaN(max) || c > max) max = c;
            }
            // If no zone is in range, or the result set is empty, the reading is disabled for the
            // life of the service, as it is when the query throws.
            if (double.IsNaN(max))
            {
                _cpuTempUnavailable = true;
                _cpuTemp = null;
            }
            else _cpuTemp = Math.Round(max, 1);
        }
        catch
        {
            _cpuTempUnavailable = true;
            _cpuTemp = null;
        }
        return _cpuTemp;
    }

    // ── GPU driver ────────────────────────────────────────────────────────
    public Task<DriverStatus?> CheckGpuDriverAsync(CancellationToken ct = default)
        => Task.Run(() =>
        {
            try
            {
                // Basic display and remote adapters are dropped, and names that look discrete sort
                // first. Among equals, the larger AdapterRAM wins, and a missing AdapterRAM sorts
                // as 0.
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Name, AdapterRAM, AdapterCompatibility, PNPDeviceID, DriverVersion, DriverDate FROM Win32_VideoController");
                using var results = searcher.Get();
                var gpu = results.Cast<ManagementBaseObject>()
                    .Where(g => g["Name"] is string s
                        && !s.Contains("Microsoft Basic", StringComparison.OrdinalIgnoreCase)
                        && !s.Contains("Remote Display", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(g => IsDiscrete((string)g["Name"]))
                    .ThenByDescending(g => Convert.ToUInt64(g["AdapterRAM"] ?? 0UL, CultureInfo.InvariantCulture))
                    .FirstOrDefault();
                // With no usable adapter, the method returns null, the same result the caller gets
                // for any failure.
                if (gpu is null) return null;
                ct.ThrowIfCancellationRequested();

                string name = ((string)gpu["Name"]).Trim();
                string vendor = DetectVendor(name, gpu["PNPDeviceID"] as string, gpu["AdapterCompatibility"] as string);
                string rawVersion = (gpu["DriverVersion"] as string)?.Trim() ?? "Unknown";
                // NVIDIA display version (nvidia-smi's "591.59"), the scheme the
                // vendor's driver page uses.
                string version = vendor == "NVIDIA" ? NvidiaDisplayVersion(rawVersion) ?? rawVersion : rawVersion;
                DateTime? driverDate = null;
                if (gpu["DriverDate"] is string ddRaw && !string.IsNullOrWhiteSpace(ddRaw))
                    try { driverDate = ManagementDateTimeConverter.ToDateTime(ddRaw); } catch { }
                // Age is whole days from the driver date to today, floored at 0, so a future date
                // reads as 0.
                int? age = driverDate is { } d
                    ? (int)Math.Max(0, (DateTime.Today - d.Date).TotalDays) : null;
                string driverUrl = vendor switch
                {
                    "NVIDIA" => "https://www.nvidia.com/en-us/drivers/",
                    "AMD" => "https://www.amd.com/en/support/download/drivers.html",
                    _ => "https://www.intel.com/content/www/us/en/download-center/home.html",
                };

                // The update check is waited on synchronously because this body already runs on a
                // thread-pool thread. The check receives the converted display version.
                var result = DriverUpdateChecker.CheckAsync(vendor, name, version, ct)
                    .GetAwaiter().GetResult();
                // An update is flagged only when the check actually ran.
                return new DriverStatus(vendor, name, version, driverDate, age,
                    result.Checked && result.UpdateAvailable, result.LatestVersion, driverUrl,
                    result.Checked, result.LatestReleaseDate, result.Note);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the task ends as canceled instead of returning null.
                throw;
            }
            catch
            {
                return null;
            }
        }, ct);

    /// <summary>
    /// This is a name match only. "Arc" must be followed by a space or end the name, so it does not
    /// match inside another word.
    /// </summary>
    private static bool IsDiscrete(string name) =>
        name.Contains("GeForce", StringComparison.OrdinalIgnoreCase)
        || name.Contains("RTX", StringComparison.OrdinalIgnoreCase)
        || name.Contains("Quadro", StringComparison.OrdinalIgnoreCase)
        || name.Contains("Radeon RX", StringComparison.OrdinalIgnoreCase)
        || name.Contains("Radeon Pro", StringComparison.OrdinalIgnoreCase)
        || name.Contains("Arc ", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith("Arc", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The PNP ID, name and compatibility string are joined and tested vendor by vendor in a fixed
    /// order, so text that matches several vendors gets the first. With no match, the trimmed
    /// AdapterCompatibility is returned, or "GPU" when that is empty.
    /// </summary>
    private static string DetectVendor(string name, string? pnp, string? compat)
    {
        string id = $"{pnp} {name} {compat}";
        if (id.Contains("VEN_10DE", StringComparison.OrdinalIgnoreCase)
            || id.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
            || name.Contains("GeForce", StringComparison.OrdinalIgnoreCase)) return "NVIDIA";
        if (id.Contains("VEN_1002", StringComparison.OrdinalIgnoreCase)
            || id.Contains("Advanced Micro Devices", StringComparison.OrdinalIgnoreCase)
            || name.Contains("AMD", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Radeon", StringComparison.OrdinalIgnoreCase)) return "AMD";
        if (id.Contains("VEN_8086", StringComparison.OrdinalIgnoreCase)
            || id.Contains("Intel", StringComparison.OrdinalIgnoreCase)) return "Intel";
        return compat?.Trim() is { Length: > 0 } c ? c : "GPU";
    }

    /// <summary>
    /// Convert an NVIDIA Windows-registry driver version to the human version
    /// shown on nvidia.com and nvidia-smi: "32.0.15.9179" → 591.79.
    /// </summary>
    public static string? NvidiaDisplayVersion(string windowsVersion)
    {
        // The version needs exactly four parts, all of them digits, or the method returns null.
        // The third part is joined with the fourth padded to four digits, and the last five digits
        // are split 3+2. For example, "32.0.15.9179" gives "159179", whose tail "59179" becomes
        // "591.79".
        string[] parts = windowsVersion.Split('.');
        if (parts.Length != 4 || !parts.All(p => p.Length > 0 && p.All(char.IsAsciiDigit)))
            return null;
        string joined = parts[2] + parts[3].PadLeft(4, '0');
        if (joined.Length < 5) return null;   // driver branch is 3 digits + ".xx"
        string tail = joined[^5..];
        // int.Parse drops any leading zeros from the three branch digits, while the two trailing
        // digits keep theirs.
        return $"{int.Parse(tail[..3], CultureInfo.InvariantCulture)}.{tail[3..]}";
    }


    // ── Tweak drift ───────────────────────────────────────────────────────
    public async Task<IReadOnlyList<TweakDrift>> DetectDriftAsync(CancellationToken ct = default)
    {
        var drifted = new List<TweakDrift>();
        // Tweaks are probed one after another, each on the thread pool. A tweak counts as drifted
        // when a backup exists for it but detection now reports it not applied.
        foreach (var tweak in _tweaks.All)
        {
            ct.ThrowIfCancellationRequested();
            if (!_backups.HasBackup(tweak.Id)) continue;   // only ask about tweaks the user applied
            try
            {
                var state = await Task.Run(() => tweak.DetectAsync(ct), ct).ConfigureAwait(false);
                if (state == TweakState.NotApplied)
                    drifted.Add(new TweakDrift(tweak.Id, tweak.Name));
            }
            catch (OperationCanceledException) { throw; }
            catch { /* a failed probe is not drift */ }
        }
        return drifted;
    }

    /// <summary>
    /// Every probe in the service goes through this helper, so any exception from a probe becomes
    /// that probe's fallback value.
    /// </summary>
    private static T Probe<T>(Func<T> probe, T fallback)
    {
        try { return probe(); }
        catch { return fallback; }   // sampling must never throw into the UI thread
    }
}
