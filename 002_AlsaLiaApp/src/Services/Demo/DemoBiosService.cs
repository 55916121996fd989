using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Bios;

namespace AlsaLia.App.Services.Demo;

/// <summary>Public-demo BIOS advisor: a typical MSI board.</summary>
internal sealed class DemoBiosService : IBiosService
{
    /// <summary>
    /// The delay imitates a real scan, and cancelling it throws OperationCanceledException to the
    /// caller.
    /// </summary>
    public async Task<BiosReport> CheckAsync(CancellationToken ct = default)
    {
        await Task.Delay(700, ct);
        var vendor = "MSI";
        // Fixed findings: XMP and Resizable BAR are shown as Warn, and the security-related
        // settings as Good. Each item carries vendor-specific steps from BiosGuides.
        var checks = new List<BiosCheck>
        {
            new("xmp", "EXPO / XMP memory profile", ReadinessState.Warn, "Probably off (4800 MT/s)",
                "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.",
                BiosGuides.Steps("xmp", vendor, advanced: true), true),
            new("rebar", "Smart Access Memory (Resizable BAR)", ReadinessState.Warn, "Probably off",
                "Lets the CPU reach all of the graphics card's memory at once. Gives 0–10 % more FPS in many newer games. Needs a GPU from 2020 or newer.",
                BiosGuides.Steps("rebar", vendor, advanced: true), true),
            new("virt", "Virtualization (SVM)", ReadinessState.Good, "On",
                "Memory Integrity, which Valorant and FACEIT can require, needs virtualization turned on in BIOS.",
                BiosGuides.Steps("virt", vendor, advanced: true), true),
            new("secureboot", "Secure Boot", ReadinessState.Good, "On",
                "Required by Valorant (Vanguard) on Windows 11, and by FACEIT.",
                BiosGuides.Steps("secureboot", vendor, advanced: true), true),
            new("tpm", "TPM 2.0", ReadinessState.Good, "On",
                "Required by Windows 11 and by Valorant (Vanguard).",
                BiosGuides.Steps("tpm", vendor, advanced: true), true)
        };

        // Fixed board identity for the demo report; AngelSupported is false and AdminAvailable is
        // true.
        return new BiosReport("Micro-Star International Co., Ltd.", "MAG B650 TOMAHAWK WIFI (MS-7D75)", "1.N0",
            new DateTime(2024, 3, 12), vendor, AngelSupported: false, AdminAvailable: true, checks);
    }
}
