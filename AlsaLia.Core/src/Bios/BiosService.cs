using System.Management;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Bios;

/// <summary>
/// Reads the BIOS-level settings AlsaLia can see from inside Windows. Read-only, like everything
/// else here. Secure Boot and TPM 2.0 come from <see cref="ISystemHealthService.CheckReadinessAsync"/>.
/// </summary>
public sealed class BiosService : IBiosService
{
    // Base clocks real boards are set to; used to tell "slow standard speed" from a profile
    // that's on but smaller than the kit's rating.
    private static readonly HashSet<int> Ddr4Base = [2133, 2400, 2666];
    /// <summary>
    /// Compared against the configured speed when the kit is DDR5 (memory type 34 or 4000 MT/s or
    /// more); DDR4 kits use the set above.
    /// </summary>
    private static readonly HashSet<int> Ddr5Base = [4000, 4400, 4800];

    private readonly ISystemHealthService _health;

    public BiosService(ISystemHealthService health) => _health = health;

    public async Task<BiosReport> CheckAsync(CancellationToken ct = default)
    {
        // Secure Boot and TPM come from the health service; the WMI reads below run on the pool so
        // the caller's thread isn't held.
        AntiCheatReadiness readiness = await _health.CheckReadinessAsync(ct).ConfigureAwait(false);
        return await Task.Run(() => Build(readiness), ct).ConfigureAwait(false);
    }

    private static BiosReport Build(AntiCheatReadiness readiness)
    {
        ManagementBaseObject? board = First("SELECT Manufacturer, Product FROM Win32_BaseBoard");
        ManagementBaseObject? bios = First("SELECT SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS");
        // A missing board or BIOS object leaves these as empty strings, and an empty maker gives
        // brand Other.
        string boardMaker = Str(board?["Manufacturer"]), model = Str(board?["Product"]), version = Str(bios?["SMBIOSBIOSVersion"]);

        DateTime? released = null;
        try
        {
            // A malformed WMI date throws, so the catch leaves released null rather than failing
            // the whole report.
            if (bios?["ReleaseDate"] is string d)
                released = ManagementDateTimeConverter.ToDateTime(d);
        }
        catch { /* unparseable date: leave unknown */ }

        // A missing processor row gives an empty string, so the guides then follow the Intel
        // wording.
        bool amd = Str(First("SELECT Manufacturer FROM Win32_Processor")?["Manufacturer"])
            .Contains("AMD", StringComparison.OrdinalIgnoreCase);
        bool laptop = IsLaptop();
        string brand = BiosGuides.BrandOf(boardMaker);

        // Only the three WMI-probed checks are wrapped in Safe; Secure Boot and TPM arrive as
        // already computed states.
        var checks = new List<BiosCheck>
        {
            Safe(() => XmpCheck(brand, amd, laptop), "xmp", amd ? "EXPO / XMP memory profile" : "XMP memory profile"),
            Safe(() => RebarCheck(brand, amd), "rebar", amd ? "Smart Access Memory (Resizable BAR)" : "Resizable BAR"),
            Safe(() => VirtCheck(brand, amd), "virt", amd ? "Virtualization (SVM)" : "Virtualization (VT-x)"),
            Simple("secureboot", "Secure Boot", readiness.SecureBoot, brand, amd,
                "Required by Valorant (Vanguard) on Windows 11, and by FACEIT."),
            Simple("tpm", "TPM 2.0", readiness.Tpm20, brand, amd,
                "Required by Windows 11 and by Valorant (Vanguard)."),
        };

        return new BiosReport(boardMaker, model, version, released, brand, laptop, amd, checks);
    }

    /// <summary>
    /// Maps a readiness state into a check; any state other than Yes or No shows as "Couldn't
    /// check" but keeps the full steps.
    /// </summary>
    private static BiosCheck Simple(string id, string title, ReadinessState state, string brand, bool amd, string why)
    {
        string value = state switch
        {
            ReadinessState.Yes => "On",
            ReadinessState.No => "Off",
            _ => "Couldn't check",
        };
        return new(id, title, state, value, why, BiosGuides.Steps(id, brand, amd), AutoDetected: true);
    }

    /// <summary>
    /// One setting's own failure (an odd driver, a locked-down machine WMI refuses to answer for)
    /// mustn't blank the whole screen: the rest of the checks still say something useful.
    /// </summary>
    private static BiosCheck Safe(Func<BiosCheck> check, string id, string title)
    {
        try { return check(); }
        catch { return new(id, title, ReadinessState.Unknown, "Couldn't check", "", Array.Empty<string>(), AutoDetected: true); }
    }

    private static BiosCheck XmpCheck(string brand, bool amd, bool laptop)
    {
        string title = amd ? "EXPO / XMP memory profile" : "XMP memory profile";
        var sticks = Wmi("SELECT ConfiguredClockSpeed, SMBIOSMemoryType FROM Win32_PhysicalMemory");
        // The slowest stick sets the speed, since mixed sticks run at the lowest common clock.
        // Sticks reporting 0 are ignored, and with none left the speed is 0.
        int speed = sticks.Select(s => ToInt(s["ConfiguredClockSpeed"])).Where(v => v > 0).DefaultIfEmpty(0).Min();
        // The speed test also catches DDR5 whose type field reads 0 or something else, but not a
        // stick that says DDR4 (26); only the first stick's type is looked at.
        int type = sticks.Select(s => ToInt(s["SMBIOSMemoryType"])).FirstOrDefault();
        bool ddr5 = type == 34 || (type != 26 && speed >= 4000);
        var steps = BiosGuides.Steps("xmp", brand, amd);

        if (speed <= 0)
            return new("xmp", title, ReadinessState.Unknown, "Couldn't check",
                "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.", steps);
        // Laptops return before any speed judgement and give no steps, since the menu steps
        // wouldn't apply.
        if (laptop)
            return new("xmp", title, ReadinessState.Unknown, $"{speed} MT/s",
                "Laptop memory runs at the speed the maker set; most laptops have no XMP option.", Array.Empty<string>(), AutoDetected: false);

        // Example: DDR4 at 3600 counts as on, DDR4 at 3200 falls through, and DDR5 at 5600 falls
        // through.
        bool fast = ddr5 ? speed >= 6000 : speed >= 3466;
        if (fast)
            return new("xmp", title, ReadinessState.Yes, $"On ({speed} MT/s)",
                "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.", steps);

        // Example: DDR4 at 2666 or DDR5 at 4800 is read as the profile being off.
        bool atBase = ddr5 ? Ddr5Base.Contains(speed) : Ddr4Base.Contains(speed);
        if (atBase)
            return new("xmp", title, ReadinessState.No, $"Probably off ({speed} MT/s)",
                "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.", steps);

        // A mid-range speed (e.g. DDR4 at 3200 or DDR5 at 5600) is a
        // manual overclock, so we can't reliably call it off; tell the user how to check.
        return new("xmp", title, ReadinessState.Unknown,
            $"{speed} MT/s. If your RAM box says a higher speed, turn it on.",
            "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.", steps);
    }

    private static BiosCheck RebarCheck(string brand, bool amd)
    {
        string title = amd ? "Smart Access Memory (Resizable BAR)" : "Resizable BAR";
        var steps = BiosGuides.Steps("rebar", brand, amd);
        const string why = "Lets the CPU reach all of the graphics card's memory at once. Gives 0–10 % more FPS in many newer games. Needs a GPU from 2020 or newer.";

        // The dedicated GPU's memory aperture answers the question directly: with Resizable BAR
        // on, Windows maps close to the whole card memory (8+ GB); off, it stays at the old
        // 256 MB window.
        ulong best = 0;
        bool found = false;
        foreach (var v in Wmi("SELECT Name, DeviceID, PNPDeviceID, AdapterRAM FROM Win32_VideoController"))
        {
            string pnp = Str(v["PNPDeviceID"]);
            // Only NVIDIA, AMD and Intel PCI vendor ids count as possible graphics cards; any
            // other adapter is skipped.
            bool dedicated = pnp.StartsWith(@"PCI\VEN_10DE", StringComparison.OrdinalIgnoreCase)
                          || pnp.StartsWith(@"PCI\VEN_1002", StringComparison.OrdinalIgnoreCase)
                          || pnp.StartsWith(@"PCI\VEN_8086", StringComparison.OrdinalIgnoreCase);
            if (!dedicated) continue;
            // AMD counts only with a Radeon RX or Radeon Pro name; a plain Radeon is the
            // processor's built-in graphics.
            string name = Str(v["Name"]);
            if (pnp.StartsWith(@"PCI\VEN_1002", StringComparison.OrdinalIgnoreCase)
                && !name.Contains("Radeon RX", StringComparison.OrdinalIgnoreCase)
                && !name.Contains("Radeon Pro", StringComparison.OrdinalIgnoreCase))
                continue;

            // Quotes are stripped because the id is pasted straight into a WQL string literal.
            string id = Str(v["DeviceID"]).Replace("'", "");
            using var query = new ManagementObjectSearcher(
                "ASSOCIATORS OF {Win32_VideoController.DeviceID='" + id +
                "'} WHERE AssocClass = Win32_PNPAllocatedResource");
            ulong largest = 0;
            foreach (ManagementObject o in query.Get())
            {
                using (o)
                {
                    if (o.ClassPath.ClassName != "Win32_DeviceMemoryAddress") continue;
                    ulong start = Convert.ToUInt64(o["StartingAddress"] ?? 0UL);
                    ulong end = Convert.ToUInt64(o["EndingAddress"] ?? 0UL);
                    // The range is inclusive, hence the +1. Example: 0xC0000000..0xCFFFFFFF gives
                    // 256 MB.
                    if (end > start) largest = Math.Max(largest, end - start + 1);
                }
            }
            // Intel devices only count once they show a window of at least 512 MB, so that
            // integrated graphics are left out.
            if (pnp.StartsWith(@"PCI\VEN_8086", StringComparison.OrdinalIgnoreCase) && largest < (512UL << 20))
                continue; // Intel's other allocations: not the card's video memory window

            found = true;
            best = Math.Max(best, largest);
        }

        if (!found)
            return new("rebar", title, ReadinessState.Unknown, "Not needed (no separate graphics card found)", why, Array.Empty<string>(), AutoDetected: false);
        // At 1 GB or more the bar counts as resized. At or under 320 MB it counts as off. Anything
        // between, or no window at all, is left unknown.
        if (best >= (1UL << 30))
            return new("rebar", title, ReadinessState.Yes, "On", why, steps);
        if (best > 0 && best <= (320UL << 20))
            return new("rebar", title, ReadinessState.No, "Probably off", why, steps);
        return new("rebar", title, ReadinessState.Unknown,
            "Couldn't confirm. Check NVIDIA Control Panel → System Information, or AMD Software → Performance.", why, steps);
    }

    private static BiosCheck VirtCheck(string brand, bool amd)
    {
        string title = amd ? "Virtualization (SVM)" : "Virtualization (VT-x)";
        var steps = BiosGuides.Steps("virt", brand, amd);
        const string why = "Memory Integrity, which Valorant and FACEIT can require, needs virtualization turned on in BIOS.";

        object? hyper = First("SELECT HypervisorPresent FROM Win32_ComputerSystem")?["HypervisorPresent"];
        // A running hypervisor can only run with firmware virtualization on. It also makes
        // VirtualizationFirmwareEnabled read false, so it has to be checked first.
        if (hyper is true)
            return new("virt", title, ReadinessState.Yes, "On", why, steps);

        object? fw = First("SELECT VirtualizationFirmwareEnabled FROM Win32_Processor")?["VirtualizationFirmwareEnabled"];
        // A missing or non-bool value means the property couldn't be read, which is not the same
        // as off.
        return fw is bool b
            ? new BiosCheck("virt", title, b ? ReadinessState.Yes : ReadinessState.No, b ? "On" : "Off", why, steps)
            : new BiosCheck("virt", title, ReadinessState.Unknown, "Couldn't check", why, steps);
    }

    private static bool IsLaptop()
    {
        // Any battery counts as a laptop before the chassis type is looked at.
        if (Wmi("SELECT DeviceID FROM Win32_Battery").Count > 0)
            return true;
        return First("SELECT ChassisTypes FROM Win32_SystemEnclosure")?["ChassisTypes"] is ushort[] types
               && types.Any(c => c is 8 or 9 or 10 or 14 or 30 or 31 or 32);
    }

    private static ManagementBaseObject? First(string query) => Wmi(query).FirstOrDefault();

    /// <summary>
    /// WMI failures give back an empty list, so callers see "no rows" and never an exception.
    /// </summary>
    private static List<ManagementBaseObject> Wmi(string query)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            return searcher.Get().Cast<ManagementBaseObject>().ToList();
        }
        catch { return new List<ManagementBaseObject>(); }
    }

    private static string Str(object? o) => (o as string)?.Trim() ?? "";
    /// <summary>
    /// Values that are missing or can't be converted become 0, which callers read as unknown.
    /// </summary>
    private static int ToInt(object? o) { try { return o is null ? 0 : Convert.ToInt32(o); } catch { return 0; } }
}
