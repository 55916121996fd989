/*
 * Turns a motherboard maker string into one of five brand names and builds an ordered list of BIOS
 * instructions for a setting id, brand and CPU vendor. BrandOf's result is meant to feed EnterKey
 * and Steps, which compare the brand with == against the same constants, so a brand string spelt
 * any other way gets the generic entry key and the fallback steps. Steps always begins with how to
 * enter the BIOS and, whatever the id, contains the save step.
 */
namespace AlsaLia.Core.Bios;

/// <summary>
/// Step-by-step guides for the BIOS settings AlsaLia reads. The menus don't match across boards (an
/// "XMP" setting is called "Extreme Memory Profile" on GIGABYTE, Resizable BAR is "Clever Access
/// Memory" on ASRock), so each guide lists where to look per brand, plus a generic fallback.
/// </summary>
public static class BiosGuides
{
    /// <summary>
    /// These values are both what BrandOf returns and what Steps matches on. ASUS and MSI are
    /// already upper case, so BrandOf can search the uppercased maker text for them directly;
    /// Gigabyte and ASRock are not, so BrandOf searches for upper-case literals instead.
    /// </summary>
    public const string Asus = "ASUS";
    public const string Msi = "MSI";
    public const string Gigabyte = "Gigabyte";
    public const string Asrock = "ASRock";
    public const string Other = "Other";

    /// <summary>
    /// Appended to every guide, after the brand steps and the fallback hint but before the
    /// setting-specific warnings.
    /// </summary>
    private const string SaveStep = "Press F10 to save and restart.";

    /// <summary>
    /// Matches case-insensitively by uppercasing once, then testing substrings in a fixed order
    /// where the first hit wins. For example "Micro-Star International Co., Ltd." becomes
    /// "MICRO-STAR INTERNATIONAL CO., LTD." and yields Msi; a maker with no known substring yields
    /// Other.
    /// </summary>
    public static string BrandOf(string maker)
    {
        string m = maker.ToUpperInvariant();
        return m.Contains(Asus) ? Asus
            : m.Contains("MICRO-STAR") || m.Contains(Msi) ? Msi
            : m.Contains("GIGABYTE") ? Gigabyte
            : m.Contains("ASROCK") ? Asrock
            : Other;
    }

    /// <summary>
    /// ASRock is the only brand told to try F2 as well; every other brand, Other included, gets
    /// Delete.
    /// </summary>
    public static string EnterKey(string brand) => brand == Asrock
        ? "Restart the PC and tap F2 or Delete while it starts."
        : "Restart the PC and tap Delete while it starts.";

    /// <summary>
    /// The result is built as: entry step, the brand's steps for id, a manual hint for Other, the
    /// save step, then any warning tied to the id. The amd flag swaps AMD wording (EXPO, SVM, fTPM)
    /// for Intel wording (XMP, VT-x, PTT) where the menus differ; the rebar and secureboot steps
    /// ignore it.
    /// </summary>
    public static IReadOnlyList<string> Steps(string id, string brand, bool amd)
    {
        var steps = new List<string> { EnterKey(brand) };
        // An unrecognised id adds nothing here, so its guide is just the entry step, the save step
        // and, for Other, the manual hint.
        steps.AddRange(id switch
        {
            "xmp" => brand switch
            {
                Asus => new[] { "Press F7 for Advanced Mode.", amd ? "Open Ai Tweaker and set Ai Overclock Tuner to EXPO I (or D.O.C.P.)." : "Open Ai Tweaker and set Ai Overclock Tuner to XMP I." },
                Msi => new[] { "On the main screen, click the XMP / EXPO button (Profile 1)." },
                Gigabyte => new[] { "Press F2 for Advanced Mode.", amd ? "Open Tweaker and set EXPO High Bandwidth Support / Extreme Memory Profile to Profile 1." : "Open Tweaker and set Extreme Memory Profile (X.M.P.) to Profile 1." },
                Asrock => new[] { amd ? "Open OC Tweaker → DRAM Configuration and choose Load EXPO Setting." : "Open OC Tweaker → DRAM Configuration and choose Load XMP Setting." },
                _ => new[] { amd ? "Look for EXPO, DOCP or A-XMP in the memory or overclocking menu and pick profile 1." : "Look for XMP in the memory or overclocking menu and pick profile 1." },
            },
            "rebar" => brand switch
            {
                Asus => new[] { "Press F7 for Advanced Mode.", "Open Advanced → PCI Subsystem Settings.", "Set Above 4G Decoding to Enabled and Re-Size BAR Support to Auto." },
                Msi => new[] { "Press F7 for Advanced Mode.", "Open Settings → Advanced → PCI Subsystem Settings.", "Set Above 4G memory to Enabled and Re-Size BAR Support to Enabled." },
                Gigabyte => new[] { "Press F2 for Advanced Mode.", "Open Settings → IO Ports.", "Set Above 4G Decoding to Enabled and Re-Size BAR Support to Auto." },
                Asrock => new[] { "Open Advanced → Chipset Configuration.", "Set Above 4G Decoding to Enabled and C.A.M. (Clever Access Memory) to Enabled." },
                _ => new[] { "Look for Above 4G Decoding and Resizable BAR (also called Re-Size BAR, Smart Access Memory or C.A.M.) and enable both." },
            },
            "virt" => brand switch
            {
                Asus => new[] { "Press F7 for Advanced Mode.", amd ? "Open Advanced → CPU Configuration and set SVM Mode to Enabled." : "Open Advanced → CPU Configuration and set Intel Virtualization Technology to Enabled." },
                Msi => new[] { "Press F7 for Advanced Mode.", amd ? "Open OC → Advanced CPU Configuration and set SVM Mode to Enabled." : "Open OC → Advanced CPU Configuration and set Intel Virtualization Tech to Enabled." },
                Gigabyte => new[] { "Press F2 for Advanced Mode.", amd ? "Open Tweaker → Advanced CPU Settings and set SVM Mode to Enabled." : "Open Tweaker → Advanced CPU Settings and set Intel Virtualization Technology to Enabled." },
                Asrock => new[] { amd ? "Open Advanced → CPU Configuration and set SVM Mode to Enabled." : "Open Advanced → CPU Configuration and set Intel Virtualization Technology to Enabled." },
                _ => new[] { amd ? "Look for SVM Mode (AMD-V) in the CPU settings and enable it." : "Look for Intel Virtualization Technology (VT-x) in the CPU settings and enable it." },
            },
            "secureboot" => brand switch
            {
                Asus => new[] { "Press F7 for Advanced Mode.", "Open Boot → Secure Boot and set OS Type to Windows UEFI mode." },
                Msi => new[] { "Press F7 for Advanced Mode.", "Open Settings → Security → Secure Boot and set Secure Boot to Enabled." },
                Gigabyte => new[] { "Press F2 for Advanced Mode.", "Open Boot, set CSM Support to Disabled, then set Secure Boot to Enabled." },
                Asrock => new[] { "Open Security → Secure Boot and set it to Enabled (CSM must be Disabled under Boot)." },
                _ => new[] { "Make sure CSM / Legacy boot is off, then enable Secure Boot in the Boot or Security menu." },
            },
            "tpm" => brand switch
            {
                Asus => new[] { "Press F7 for Advanced Mode.", amd ? "Open Advanced → AMD fTPM Configuration and set it to Firmware TPM." : "Open Advanced → PCH-FW Configuration and set PTT to Enabled." },
                Msi => new[] { "Press F7 for Advanced Mode.", amd ? "Open Settings → Security → Trusted Computing and set AMD fTPM switch to AMD CPU fTPM." : "Open Settings → Security → Trusted Computing and set Security Device Support to Enabled (PTT)." },
                Gigabyte => new[] { "Press F2 for Advanced Mode.", amd ? "Open Settings → Miscellaneous and set AMD CPU fTPM to Enabled." : "Open Settings → Miscellaneous and set Intel Platform Trust Technology (PTT) to Enabled." },
                Asrock => new[] { amd ? "Open Security and set AMD fTPM switch to AMD CPU fTPM." : "Open Security and set Intel Platform Trust Technology to Enabled." },
                _ => new[] { amd ? "Look for AMD fTPM in the Security or Advanced menu and enable it." : "Look for Intel PTT in the Security or Advanced menu and enable it." },
            },
            _ => Array.Empty<string>(),
        });

        // The fallback steps name the setting but not a menu path, so unknown boards also get this
        // pointer to their manual.
        if (brand == Other)
            steps.Add("Menu names differ between boards. Search your motherboard's manual for the setting name if you can't find it.");
        steps.Add(SaveStep);

        // Placed after the save step because it describes what to do if the restart fails.
        if (id == "xmp")
            steps.Add("If the PC doesn't start afterwards, wait: most boards undo it by themselves after a few tries. Otherwise clear CMOS (see the manual).");
        // Also after saving: it warns that enabling Secure Boot can stop a non-UEFI Windows
        // install from starting.
        if (id == "secureboot")
            steps.Add("Only do this if Windows was installed in UEFI mode (Windows 11 always is). Otherwise Windows won't start until you turn it off again.");

        return steps;
    }
}
