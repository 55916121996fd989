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
        // Fixed findings: XMP and Resizable BAR are shown as No, and the security-related
        // settings as Yes. Each item carries vendor-specific steps from BiosGuides.
        var checks = new List<BiosCheck>
        {
            new("xmp", "EXPO / XMP memory profile", ReadinessState.No, "Probably off (4800 MT/s)",
                "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.",
                BiosGuides.Steps("xmp", vendor, amd: true), true),
            new("rebar", "Smart Access Memory (Resizable BAR)", ReadinessState.No, "Probably off",
                "Lets the CPU reach all of the graphics card's memory at once. Gives 0–10 % more FPS in many newer games. Needs a GPU from 2020 or newer.",
                BiosGuides.Steps("rebar", vendor, amd: true), true),
            new("virt", "Virtualization (SVM)", ReadinessState.Yes, "On",
                "Memory Integrity, which Valorant and FACEIT can require, needs virtualization turned on in BIOS.",
                BiosGuides.Steps("virt", vendor, amd: true), true),
            new("secureboot", "Secure Boot", ReadinessState.Yes, "On",
                "Required by Valorant (Vanguard) on Windows 11, and by FACEIT.",
                BiosGuides.Steps("secureboot", vendor, amd: true), true),
            new("tpm", "TPM 2.0", ReadinessState.Yes, "On",
                "Required by Windows 11 and by Valorant (Vanguard).",
                BiosGuides.Steps("tpm", vendor, amd: true), true)
        };

        // Fixed board identity for the demo report; IsLaptop is false and IsAmd is
        // true.
        return new BiosReport("Micro-Star International Co., Ltd.", "MAG B650 TOMAHAWK WIFI (MS-7D75)", "1.N0",
            new DateTime(2024, 3, 12), vendor, IsLaptop: false, IsAmd: true, checks);
    }
}
