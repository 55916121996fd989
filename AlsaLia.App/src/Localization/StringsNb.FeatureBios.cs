/*
 * Registers Norwegian texts for the BIOS page: status lines, setting names, explanations and
 * step-by-step menu instructions for several board layouts, each keyed by its English text through
 * Add. Register calls it after AddShell, the page, core, network, input, driver, debloat and
 * profile functions, so keys that one of those added first, notably 'Secure Boot', 'On' and 'Off',
 * resolve to the earlier translation. Firmware menu and option names stay in English inside the
 * Norwegian steps, and only the connecting words are translated.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    // ---------- BIOS ----------
    private static void AddFeatureBios(Dictionary<string, string> d)
    {
        Add(d, "BIOS", "BIOS");
        Add(d, "Check the BIOS settings that matter for gaming, with steps for your motherboard.",
            "Sjekk BIOS-innstillingene som betyr noe for gaming, med steg for ditt hovedkort.");
        Add(d, "YOUR MOTHERBOARD", "HOVEDKORTET DITT");
        Add(d, "Reading your motherboard…", "Leser hovedkortet ditt …");
        Add(d, "Unknown motherboard", "Ukjent hovedkort");
        // 'BIOS {0}' and 'from {0}' are two separate keys, each with one format item.
        Add(d, "BIOS {0}", "BIOS {0}");
        Add(d, "from {0}", "fra {0}");
        Add(d, "Check again", "Sjekk igjen");
        Add(d, "Everything AlsaLia can check looks good.", "Alt AlsaLia kan sjekke, ser bra ut.");
        // {0} is a count of settings. The Norwegian keeps it at the start, as the English does.
        Add(d, "{0} settings could give you more performance or are needed by anti-cheat. Open them for the steps.",
            "{0} innstillinger kan gi deg mer ytelse eller trengs av anti-cheat. Åpne dem for å se stegene.");
        Add(d, "Couldn't read the BIOS settings. Try again.", "Kunne ikke lese BIOS-innstillingene. Prøv igjen.");
        // The Norwegian puts bare right after the verb (bare leser), keeping the point that
        // reading is all AlsaLia does.
        Add(d, "AlsaLia only reads these settings. It never changes your BIOS. You make each change yourself, and you can always set it back the same way.",
            "AlsaLia bare leser disse innstillingene. Den endrer aldri BIOS-en din. Du gjør hver endring selv, og du kan alltid sette den tilbake på samme måte.");
        // The laptop notice and the laptop memory note below are separate entries from the general
        // explanations.
        Add(d, "This is a laptop. Most laptop BIOS menus hide these options, so some steps may not be possible.",
            "Dette er en laptop. De fleste laptoper skjuler disse valgene i BIOS, så noen steg er kanskje ikke mulige.");
        Add(d, "SETTINGS", "INNSTILLINGER");
        Add(d, "How to turn it on", "Slik slår du det på");
        // The EXPO / XMP name and the XMP-only name are separate keys. The Norwegian drops the
        // spaces around the slash.
        Add(d, "EXPO / XMP memory profile", "EXPO/XMP-minneprofil");
        Add(d, "XMP memory profile", "XMP-minneprofil");
        // Both Resizable BAR names map to themselves.
        Add(d, "Smart Access Memory (Resizable BAR)", "Smart Access Memory (Resizable BAR)");
        Add(d, "Resizable BAR", "Resizable BAR");
        // Only the word Virtualization is translated; the SVM and VT-x tags stay.
        Add(d, "Virtualization (SVM)", "Virtualisering (SVM)");
        Add(d, "Virtualization (VT-x)", "Virtualisering (VT-x)");
        // AddPagesA registers 'Secure Boot' as Sikker oppstart before Register reaches this
        // function, and Add keeps the first translation, so this identity entry is not the one
        // stored.
        Add(d, "Secure Boot", "Secure Boot");
        Add(d, "TPM 2.0", "TPM 2.0");
        // 'On' and 'Off' are also added in AddPagesA with the same words, so either entry gives
        // the same result.
        Add(d, "On", "På");
        Add(d, "Off", "Av");
        Add(d, "Couldn't check", "Kunne ikke sjekke");
        // This is the plain 'Probably off'. The form with a speed in parentheses is matched by
        // AddBiosPatterns.
        Add(d, "Probably off", "Sannsynligvis av");
        Add(d, "Not needed (no separate graphics card found)", "Ikke nødvendig (fant ikke et eget skjermkort)");
        // The → arrows are literal characters in both key and value. The first control panel name
        // gets a Norwegian word, while the second app name stays in English.
        Add(d, "Couldn't confirm. Check NVIDIA Control Panel → System Information, or AMD Software → Performance.",
            "Kunne ikke bekrefte. Sjekk NVIDIA Kontrollpanel → Systeminformasjon, eller AMD Software → Ytelse.");
        // '1% lows' becomes '1 % lows', adding the Norwegian space before the percent sign and
        // keeping the English gaming term.
        Add(d, "RAM runs at a slow standard speed until you turn on its profile. It's often the biggest free FPS gain, especially for 1% lows.",
            "RAM går på en treg standardhastighet til du slår på profilen. Det er ofte den største gratis FPS-økningen, særlig for 1 % lows.");
        // The Norwegian splits this into two sentences at the semicolon.
        Add(d, "Laptop memory runs at the speed the maker set; most laptops have no XMP option.",
            "Minnet i en laptop går på hastigheten produsenten har satt. De fleste laptoper har ikke XMP.");
        // The range keeps its en dash and gains the space before %, as '0–10 %'.
        Add(d, "Lets the CPU reach all of the graphics card's memory at once. Gives 0–10 % more FPS in many newer games. Needs a GPU from 2020 or newer.",
            "Lar prosessoren nå hele minnet på skjermkortet på en gang. Gir 0–10 % mer FPS i mange nyere spill. Krever et skjermkort fra 2020 eller nyere.");
        Add(d, "Memory Integrity, which Valorant and FACEIT can require, needs virtualization turned on in BIOS.",
            "Minneintegritet, som Valorant og FACEIT kan kreve, trenger at virtualisering er slått på i BIOS.");
        Add(d, "Required by Valorant (Vanguard) on Windows 11, and by FACEIT.",
            "Kreves av Valorant (Vanguard) på Windows 11, og av FACEIT.");
        Add(d, "Required by Windows 11 and by Valorant (Vanguard).",
            "Kreves av Windows 11 og av Valorant (Vanguard).");
        // The Norwegian adds flere ganger (several times) to spell out tapping the key repeatedly.
        Add(d, "Restart the PC and tap F2 or Delete while it starts.",
            "Start PC-en på nytt og trykk F2 eller Delete flere ganger mens den starter.");
        Add(d, "Restart the PC and tap Delete while it starts.",
            "Start PC-en på nytt og trykk Delete flere ganger mens den starter.");
        // Key names such as F10, F7 and F2 stay as written.
        Add(d, "Press F10 to save and restart.", "Trykk F10 for å lagre og starte på nytt.");
        Add(d, "Press F7 for Advanced Mode.", "Trykk F7 for Advanced Mode.");
        Add(d, "Press F2 for Advanced Mode.", "Trykk F2 for Advanced Mode.");
        // From here on most steps come in pairs, one for AMD features and one for Intel, such as
        // EXPO versus XMP and SVM versus VT-x. Each member of a pair is its own key.
        Add(d, "Open Ai Tweaker and set Ai Overclock Tuner to EXPO I (or D.O.C.P.).", "Åpne Ai Tweaker og sett Ai Overclock Tuner til EXPO I (eller D.O.C.P.).");
        Add(d, "Open Ai Tweaker and set Ai Overclock Tuner to XMP I.", "Åpne Ai Tweaker og sett Ai Overclock Tuner til XMP I.");
        Add(d, "On the main screen, click the XMP / EXPO button (Profile 1).", "Klikk på XMP/EXPO-knappen (Profile 1) på hovedskjermen.");
        Add(d, "Open Tweaker and set EXPO High Bandwidth Support / Extreme Memory Profile to Profile 1.", "Åpne Tweaker og sett EXPO High Bandwidth Support / Extreme Memory Profile til Profile 1.");
        Add(d, "Open Tweaker and set Extreme Memory Profile (X.M.P.) to Profile 1.", "Åpne Tweaker og sett Extreme Memory Profile (X.M.P.) til Profile 1.");
        Add(d, "Open OC Tweaker → DRAM Configuration and choose Load EXPO Setting.", "Åpne OC Tweaker → DRAM Configuration og velg Load EXPO Setting.");
        Add(d, "Open OC Tweaker → DRAM Configuration and choose Load XMP Setting.", "Åpne OC Tweaker → DRAM Configuration og velg Load XMP Setting.");
        // The 'Look for' entries give generic wording without a menu path.
        Add(d, "Look for EXPO, DOCP or A-XMP in the memory or overclocking menu and pick profile 1.", "Se etter EXPO, DOCP eller A-XMP i minne- eller overklokkingsmenyen og velg profil 1.");
        Add(d, "Look for XMP in the memory or overclocking menu and pick profile 1.", "Se etter XMP i minne- eller overklokkingsmenyen og velg profil 1.");
        // Resizable BAR steps come as a path step followed by a setting step, so each menu path
        // and each setting instruction is its own key.
        Add(d, "Open Advanced → PCI Subsystem Settings.", "Åpne Advanced → PCI Subsystem Settings.");
        Add(d, "Set Above 4G Decoding to Enabled and Re-Size BAR Support to Auto.", "Sett Above 4G Decoding til Enabled og Re-Size BAR Support til Auto.");
        Add(d, "Open Settings → Advanced → PCI Subsystem Settings.", "Åpne Settings → Advanced → PCI Subsystem Settings.");
        Add(d, "Set Above 4G memory to Enabled and Re-Size BAR Support to Enabled.", "Sett Above 4G memory til Enabled og Re-Size BAR Support til Enabled.");
        Add(d, "Open Settings → IO Ports.", "Åpne Settings → IO Ports.");
        Add(d, "Open Advanced → Chipset Configuration.", "Åpne Advanced → Chipset Configuration.");
        Add(d, "Set Above 4G Decoding to Enabled and C.A.M. (Clever Access Memory) to Enabled.", "Sett Above 4G Decoding til Enabled og C.A.M. (Clever Access Memory) til Enabled.");
        // The generic Resizable BAR step lists the other names the setting goes by, introduced in
        // Norwegian by heter også (is also called).
        Add(d, "Look for Above 4G Decoding and Resizable BAR (also called Re-Size BAR, Smart Access Memory or C.A.M.) and enable both.", "Se etter Above 4G Decoding og Resizable BAR (heter også Re-Size BAR, Smart Access Memory eller C.A.M.) og slå på begge.");
        // Virtualization steps again pair SVM Mode with Intel Virtualization Technology, and the
        // menu paths differ from entry to entry.
        Add(d, "Open Advanced → CPU Configuration and set SVM Mode to Enabled.", "Åpne Advanced → CPU Configuration og sett SVM Mode til Enabled.");
        Add(d, "Open Advanced → CPU Configuration and set Intel Virtualization Technology to Enabled.", "Åpne Advanced → CPU Configuration og sett Intel Virtualization Technology til Enabled.");
        Add(d, "Open OC → Advanced CPU Configuration and set SVM Mode to Enabled.", "Åpne OC → Advanced CPU Configuration og sett SVM Mode til Enabled.");
        Add(d, "Open OC → Advanced CPU Configuration and set Intel Virtualization Tech to Enabled.", "Åpne OC → Advanced CPU Configuration og sett Intel Virtualization Tech til Enabled.");
        Add(d, "Open Tweaker → Advanced CPU Settings and set SVM Mode to Enabled.", "Åpne Tweaker → Advanced CPU Settings og sett SVM Mode til Enabled.");
        Add(d, "Open Tweaker → Advanced CPU Settings and set Intel Virtualization Technology to Enabled.", "Åpne Tweaker → Advanced CPU Settings og sett Intel Virtualization Technology til Enabled.");
        Add(d, "Look for SVM Mode (AMD-V) in the CPU settings and enable it.", "Se etter SVM Mode (AMD-V) i CPU-innstillingene og slå det på.");
        Add(d, "Look for Intel Virtualization Technology (VT-x) in the CPU settings and enable it.", "Se etter Intel Virtualization Technology (VT-x) i CPU-innstillingene og slå det på.");
        // Some Secure Boot steps put the CSM condition in the same sentence. The Norwegian keeps
        // the order: CSM disabled first, then Secure Boot enabled.
        Add(d, "Open Boot → Secure Boot and set OS Type to Windows UEFI mode.", "Åpne Boot → Secure Boot og sett OS Type til Windows UEFI mode.");
        Add(d, "Open Settings → Security → Secure Boot and set Secure Boot to Enabled.", "Åpne Settings → Security → Secure Boot og sett Secure Boot til Enabled.");
        Add(d, "Open Boot, set CSM Support to Disabled, then set Secure Boot to Enabled.", "Åpne Boot, sett CSM Support til Disabled, og sett så Secure Boot til Enabled.");
        Add(d, "Open Security → Secure Boot and set it to Enabled (CSM must be Disabled under Boot).", "Åpne Security → Secure Boot og sett den til Enabled (CSM må være Disabled under Boot).");
        Add(d, "Make sure CSM / Legacy boot is off, then enable Secure Boot in the Boot or Security menu.", "Sørg for at CSM/Legacy boot er av, og slå så på Secure Boot i Boot- eller Security-menyen.");
        // TPM steps pair AMD fTPM with Intel PTT for each menu layout.
        Add(d, "Open Advanced → AMD fTPM Configuration and set it to Firmware TPM.", "Åpne Advanced → AMD fTPM Configuration og sett den til Firmware TPM.");
        Add(d, "Open Advanced → PCH-FW Configuration and set PTT to Enabled.", "Åpne Advanced → PCH-FW Configuration og sett PTT til Enabled.");
        Add(d, "Open Settings → Security → Trusted Computing and set AMD fTPM switch to AMD CPU fTPM.", "Åpne Settings → Security → Trusted Computing og sett AMD fTPM switch til AMD CPU fTPM.");
        Add(d, "Open Settings → Security → Trusted Computing and set Security Device Support to Enabled (PTT).", "Åpne Settings → Security → Trusted Computing og sett Security Device Support til Enabled (PTT).");
        Add(d, "Open Settings → Miscellaneous and set AMD CPU fTPM to Enabled.", "Åpne Settings → Miscellaneous og sett AMD CPU fTPM til Enabled.");
        Add(d, "Open Settings → Miscellaneous and set Intel Platform Trust Technology (PTT) to Enabled.", "Åpne Settings → Miscellaneous og sett Intel Platform Trust Technology (PTT) til Enabled.");
        Add(d, "Open Security and set AMD fTPM switch to AMD CPU fTPM.", "Åpne Security og sett AMD fTPM switch til AMD CPU fTPM.");
        Add(d, "Open Security and set Intel Platform Trust Technology to Enabled.", "Åpne Security og sett Intel Platform Trust Technology til Enabled.");
        Add(d, "Look for AMD fTPM in the Security or Advanced menu and enable it.", "Se etter AMD fTPM i Security- eller Advanced-menyen og slå den på.");
        Add(d, "Look for Intel PTT in the Security or Advanced menu and enable it.", "Se etter Intel PTT i Security- eller Advanced-menyen og slå den på.");
        // Three closing notes follow: menu names vary, what to do if the PC won't start, and a
        // UEFI precondition.
        Add(d, "Menu names differ between boards. Search your motherboard's manual for the setting name if you can't find it.",
            "Menynavnene er forskjellige fra kort til kort. Søk etter navnet på innstillingen i manualen til hovedkortet hvis du ikke finner den.");
        // CMOS and the manual keep their English sense; clearing CMOS becomes nullstille CMOS.
        Add(d, "If the PC doesn't start afterwards, wait: most boards undo it by themselves after a few tries. Otherwise clear CMOS (see the manual).",
            "Hvis PC-en ikke starter etterpå, vent litt: de fleste hovedkort tilbakestiller det selv etter noen forsøk. Ellers kan du nullstille CMOS (se manualen).");
        // The parenthesis about Windows 11 is kept, and 'turn it off again' becomes 'slår det av
        // igjen'.
        Add(d, "Only do this if Windows was installed in UEFI mode (Windows 11 always is). Otherwise Windows won't start until you turn it off again.",
            "Gjør dette bare hvis Windows er installert i UEFI-modus (Windows 11 er alltid det). Ellers starter ikke Windows før du slår det av igjen.");
    }
}
