/*
 * Registers the Norwegian texts for the app shell and the main pages through three functions.
 * AddShell covers window chrome, startup dialogs, navigation and shared notices. AddPagesA covers
 * the Dashboard, Optimize, Startup, Settings and Undo Center pages. AddPagesB only calls AddGames,
 * AddBenchmark, AddClean and AddFirstRun in that order. Register calls these three first, so any
 * key they add keeps its translation even when AddCore or a feature function adds the same English
 * text later. Format items such as {0} appear unchanged in each Norwegian value.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    /// <summary>
    /// Runs first in Register, so its entries win every duplicate key. For example 'Go Pro',
    /// 'Close' and 'FREE' are also added by AddGames or AddFirstRun, with the same Norwegian.
    /// </summary>
    private static void AddShell(Dictionary<string, string> d)
    {
        // App chrome.
        Add(d, "Dismiss", "Lukk");
        Add(d, "YOUR PLAN", "DIN PLAN");
        Add(d, "Unlock advanced tweaks and auto game profiles.", "Lås opp avanserte justeringer og automatiske spillprofiler.");
        Add(d, "All features unlocked. Thanks for your support!", "Alle funksjoner er låst opp. Takk for støtten!");
        // 'Go Pro' is translated as a full phrase, Oppgrader til Pro.
        Add(d, "Go Pro", "Oppgrader til Pro");
        Add(d, "DEMO MODE · SAMPLE DATA", "DEMOMODUS · EKSEMPELDATA");
        // These are the window buttons. 'Close' gets the same word as the dismiss label, Lukk.
        Add(d, "Minimize", "Minimer");
        Add(d, "Maximize", "Maksimer");
        Add(d, "Close", "Lukk");
        Add(d, "Restore", "Gjenopprett");

        // Dynamic/admin notices.
        Add(d, "AlsaLia is running with another account's admin rights. Per-user settings are disabled — sign in as an administrator or run AlsaLia from your own account.",
            "AlsaLia kjører med administratorrettighetene til en annen konto. Innstillinger per bruker er slått av – logg på som administrator, eller kjør AlsaLia fra din egen konto.");
        // {0} is the signed-in account name.
        Add(d, "Signed-in user: {0}", "Pålogget bruker: {0}");
        Add(d, "AlsaLia is showing realistic sample data. Nothing on this PC is changed.",
            "AlsaLia viser realistiske eksempeldata. Ingenting på denne PC-en endres.");
        // 'Reason: {0}' and 'Details: {0}' below each put one detail value after a label.
        Add(d, "Reason: {0}", "Årsak: {0}");
        Add(d, "FREE", "GRATIS");
        // {0} names what failed to load, and the Norwegian puts it before kunne ikke lastes inn.
        Add(d, "{0} failed to load", "{0} kunne ikke lastes inn");
        Add(d, "Demo mode", "Demomodus");
        Add(d, "Showing sample data – nothing on this PC will be changed.",
            "Viser eksempeldata – ingenting på denne PC-en blir endret.");
        // '--demo' is kept exactly as written in both languages.
        Add(d, "Started with --demo", "Startet med --demo");

        // Startup, failure-handler and shell boot dialogs.
        Add(d, "AlsaLia could not start normally:", "AlsaLia kunne ikke starte normalt:");
        // 'Something went wrong' is a key of its own; 'Something went wrong: {0}' in AddFirstRun
        // is a different key.
        Add(d, "Something went wrong", "Noe gikk galt");
        Add(d, "A background task failed", "En bakgrunnsoppgave mislyktes");
        Add(d, "AlsaLia Boost hit an unexpected error and has to close.", "AlsaLia Boost støtte på en uventet feil og må avsluttes.");
        Add(d, "Details: {0}", "Detaljer: {0}");
        // The startup-failure messages end by saying nothing was changed, and the Norwegian keeps
        // that clause in the same final position.
        Add(d, "Something went wrong while connecting to your system. Nothing on your PC was changed.",
            "Noe gikk galt under tilkoblingen til systemet ditt. Ingenting på PC-en ble endret.");
        Add(d, "Demo mode shows the app with sample data and never changes anything on this PC.",
            "Demomodus viser appen med eksempeldata og endrer aldri noe på denne PC-en.");
        Add(d, "Exit", "Avslutt");
        Add(d, "Open in demo mode", "Åpne i demomodus");
        Add(d, "AlsaLia couldn't start", "AlsaLia kunne ikke starte");
        // {0} is where the details were written; the Norwegian says lagret (saved).
        Add(d, "Details were written to {0}", "Detaljene ble lagret i {0}");
        Add(d, "Details could not be saved to a log file.", "Detaljene kunne ikke lagres i en loggfil.");
        // Two near-identical failure headers, one naming AlsaLia and one AlsaLia Boost, are
        // separate keys.
        Add(d, "AlsaLia Boost couldn't start:", "AlsaLia Boost kunne ikke starte:");
        Add(d, "Open in demo mode (sample data, nothing is changed)?", "Åpne i demomodus (eksempeldata, ingenting endres)?");

        // Dashboard and navigation.
        Add(d, "Dashboard", "Oversikt");
        // Each page name is followed by its one-line description. Dashboard becomes Oversikt, the
        // name the welcome dialog's 'Go to Dashboard' also uses.
        Add(d, "Scan your PC and fix what is holding it back.", "Skann PC-en og fiks det som holder den tilbake.");
        Add(d, "Optimize", "Optimaliser");
        // The one-click undo wording here, kan angres med ett klikk, is the same one used across
        // these tables.
        Add(d, "Safe, documented tweaks. Every change is reversible with one click.", "Trygge, dokumenterte justeringer. Alle endringer kan angres med ett klikk.");
        Add(d, "Startup", "Oppstart");
        // The Norwegian turns 'Turning one off' into the infinitive clause Å slå av en app.
        Add(d, "Choose which apps start with Windows. Turning one off never uninstalls it.", "Velg hvilke apper som starter med Windows. Å slå av en app avinstallerer den aldri.");
        Add(d, "Games", "Spill");
        Add(d, "Auto-boost profiles and recommended settings for your games", "Auto-boost-profiler og anbefalte innstillinger for spillene dine");
        Add(d, "Benchmark", "Ytelsestest");
        Add(d, "Measure before and after. See the difference yourself.", "Mål før og etter. Se forskjellen selv.");
        // Clean becomes the page name Rydd opp; the page's own texts are in AddClean.
        Add(d, "Clean", "Rydd opp");
        // caches becomes hurtigbuffere here, while AddClean and AddCore use the loanword cache.
        Add(d, "Free disk space from caches and leftovers. Locked files are skipped.", "Frigjør diskplass fra hurtigbuffere og rester. Låste filer hoppes over.");
        Add(d, "Undo Center", "Angresenter");
        Add(d, "Every change AlsaLia made, with the original values. Undo anything, anytime.", "Alle endringer AlsaLia har gjort, med de opprinnelige verdiene. Angre hva som helst, når som helst.");
        Add(d, "Settings", "Innstillinger");
        Add(d, "License, safety and information about AlsaLia Boost.", "Lisens, sikkerhet og informasjon om AlsaLia Boost.");

        // Optimize page – first-apply restore point.
        Add(d, "Creating restore point…", "Oppretter gjenopprettingspunkt …");
        // This and the next entries are the restore-point texts for the first apply on the
        // Optimize page.
        Add(d, "A Windows restore point is created before the first change.", "Et gjenopprettingspunkt i Windows opprettes før den første endringen.");
        // Both languages use the same en dash between the name and the phrase.
        Add(d, "AlsaLia Boost – before tweaks", "AlsaLia Boost – før justeringer");
        // 'Restore point created' is also in AddCore with the same Norwegian, and this entry is
        // stored first.
        Add(d, "Restore point created", "Gjenopprettingspunkt opprettet");
        Add(d, "Restore point not created", "Gjenopprettingspunkt ble ikke opprettet");
        // The Norwegian adds enkeltvis (one by one) to keep the idea of undoing each change on its
        // own.
        Add(d, "Your changes are still individually undoable in the Undo Center.",
            "Hver endring kan fortsatt angres enkeltvis i Angresenteret.");
        // Dynamic notices.
        Add(d, "Pro feature", "Pro-funksjon");
        Add(d, "Requires Pro", "Krever Pro");
        // The straight quotes around {0} become Norwegian «» quotes. The backslash escapes belong
        // to the C# literal, not to the text.
        Add(d, "\"{0}\" is part of AlsaLia Boost Pro.", "«{0}» er en del av AlsaLia Boost Pro.");
        // Going by their English wording, {0} is a tweak name in these four status keys.
        Add(d, "{0} applied", "{0} er brukt");
        Add(d, "Restart your PC to finish.", "Start PC-en på nytt for å fullføre.");
        Add(d, "{0} failed", "{0} mislyktes");
        Add(d, "{0} reverted", "{0} er tilbakestilt");
        Add(d, "Could not revert {0}", "Kunne ikke tilbakestille {0}");

        // Common dialog/status strings.
        Add(d, "Link blocked", "Lenke blokkert");
        Add(d, "AlsaLia only opens its own trusted guide links.", "AlsaLia åpner bare sine egne, klarerte veiledningslenker.");
        Add(d, "Folder blocked", "Mappe blokkert");
        Add(d, "AlsaLia only opens its own data folder.", "AlsaLia åpner bare sin egen datamappe.");
        // 'No {0} yet' is turned around to '{0} finnes ikke ennå', putting {0} first. The nouns
        // below, such as 'log folder', are separate lowercase keys.
        Add(d, "No {0} yet", "{0} finnes ikke ennå");
        Add(d, "It is created once AlsaLia has something to write there.", "Den opprettes når AlsaLia har noe å skrive der.");
        Add(d, "Could not open {0}", "Kunne ikke åpne {0}");
        // These lowercase nouns are given in the Norwegian definite form, for example lenken (the
        // link) and loggmappen (the log folder).
        Add(d, "link", "lenken");
        Add(d, "guide", "veiledningen");
        Add(d, "driver download page", "nedlastingssiden for drivere");
        Add(d, "PresentMon download page", "nedlastingssiden for PresentMon");
        Add(d, "log folder", "loggmappen");

        Add(d, "Website", "Nettside");

        // Status lines.
        Add(d, "just now", "nå nettopp");
        // Relative times keep {0} as the number. The hour unit h becomes t, and d stays d.
        Add(d, "{0} min ago", "for {0} min siden");
        Add(d, "{0} h ago", "for {0} t siden");
        Add(d, "{0} d ago", "for {0} d siden");
        // {0} comes before READY and NOT READY in both languages.
        Add(d, "{0} READY", "{0} KLAR");
        Add(d, "{0} NOT READY", "{0} IKKE KLAR");

        // Health score tiers.
        Add(d, "HEALTH SCORE", "HELSESCORE");
        // The four health tiers run from best to worst, and each maps to one Norwegian word or
        // phrase.
        Add(d, "EXCELLENT", "UTMERKET");
        Add(d, "GOOD", "BRA");
        Add(d, "NEEDS TUNING", "TRENGER JUSTERING");
        Add(d, "POOR", "DÅRLIG");
    }

    /// <summary>
    /// Runs second in Register, right after AddShell, and covers the Dashboard, Optimize, Startup,
    /// Settings and Undo Center pages.
    /// </summary>
    private static void AddPagesA(Dictionary<string, string> d)
    {
        // Dashboard.
        Add(d, "SYSTEM HEALTH", "SYSTEMHELSE");
        Add(d, "ISSUES", "PROBLEMER");
        // This heading becomes one hyphenated Norwegian compound.
        Add(d, "ONE-CLICK FIXES", "ETT-KLIKKS-FIKSER");
        Add(d, "Re-apply", "Bruk på nytt");
        Add(d, "Re-applying…", "Bruker på nytt …");
        // 'Dismiss for now' is a different key from the plain 'Dismiss' in AddShell.
        Add(d, "Dismiss for now", "Skjul inntil videre");
        Add(d, "LIVE MONITOR", "SANNTIDSMÅLER");
        Add(d, "updates every second while this page is open", "oppdateres hvert sekund mens denne siden er åpen");
        Add(d, "ANTI-CHEAT READY", "KLAR FOR ANTI-CHEAT");
        // In these requirement notes Secure Boot is written Sikker oppstart, the same translation
        // the bare key gets below.
        Add(d, "Riot Vanguard (Valorant, League of Legends) needs TPM 2.0 and Secure Boot on Windows 11.",
            "Riot Vanguard (Valorant, League of Legends) krever TPM 2.0 og Sikker oppstart på Windows 11.");
        Add(d, "FACEIT AC needs Memory Integrity, plus TPM 2.0 and Secure Boot on Windows 11.",
            "FACEIT AC krever Minneintegritet, i tillegg til TPM 2.0 og Sikker oppstart på Windows 11.");
        Add(d, "How to fix", "Slik fikser du det");
        Add(d, "AlsaLia never changes these settings. It only reads them and links to the official guide.",
            "AlsaLia endrer aldri disse innstillingene. Den leser dem bare og lenker til den offisielle veiledningen.");
        Add(d, "GRAPHICS DRIVER", "GRAFIKKDRIVER");
        Add(d, "A newer driver is probably available", "En nyere driver er sannsynligvis tilgjengelig");
        // The English semicolon becomes a dash here too. The 3-month figure is literal text.
        Add(d, "Drivers older than 3 months usually miss fixes and optimizations for recent games. AlsaLia never installs drivers; get the latest one from your GPU vendor.",
            "Drivere eldre enn 3 måneder mangler ofte rettelser og optimaliseringer for nye spill. AlsaLia installerer aldri drivere – hent den nyeste fra GPU-produsenten din.");
        Add(d, "Get latest driver", "Hent nyeste driver");
        Add(d, "Driver downloads", "Nedlasting av drivere");
        Add(d, "Download new driver", "Last ned ny driver");
        Add(d, "Update available", "Oppdatering tilgjengelig");
        Add(d, "Up to date", "Oppdatert");
        Add(d, "Update not checked", "Ikke sjekket");
        // Going by the wording, {0} is the vendor and {1} the driver version. The Norwegian joins
        // {0} to driver with a hyphen, making a compound such as 'X-driver'.
        Add(d, "{0} driver {1} is available", "{0}-driver {1} er tilgjengelig");
        // {0} appears twice, as the one who released the driver and as where to download it. {1}
        // is the release date and {2} the installed version, all kept in the Norwegian.
        Add(d, "{0} released it on {1}. You have {2}. AlsaLia never installs drivers; download it from {0}.",
            "{0} ga den ut {1}. Du har {2}. AlsaLia installerer aldri drivere – last den ned fra {0}.");
        // Here {0} is the installed version and {1} the download source, the opposite of the key
        // above.
        Add(d, "You have {0}. AlsaLia never installs drivers; download it from {1}.",
            "Du har {0}. AlsaLia installerer aldri drivere – last den ned fra {1}.");
        Add(d, "FINDINGS", "FUNN");
        Add(d, "Fix", "Fiks");
        Add(d, "FIXED", "FIKSET");
        Add(d, "Fixing…", "Fikser …");
        Add(d, "YOUR SYSTEM", "SYSTEMET DITT");
        Add(d, "This can be improved – see Findings", "Dette kan forbedres – se Funn");
        Add(d, "CHECK", "SJEKK");
        Add(d, "How AlsaLia works", "Slik fungerer AlsaLia");
        // The numbered steps are separated by two spaces in both key and value.
        Add(d, "1. Scan finds settings that hold your PC back.  2. Apply only safe, documented tweaks – each one can be undone with one click.  3. Benchmark before and after to see the difference yourself.",
            "1. Skanningen finner innstillinger som holder PC-en tilbake.  2. Bruk bare trygge, dokumenterte justeringer – hver av dem kan angres med ett klikk.  3. Kjør ytelsestest før og etter, og se forskjellen selv.");
        Add(d, "Trusted Platform Module, required by Windows 11 and Riot Vanguard.", "Trusted Platform Module, påkrevd av Windows 11 og Riot Vanguard.");
        // This entry is registered before AddFeatureBios adds the identity entry 'Secure Boot', so
        // Sikker oppstart is the stored translation for that key, on the BIOS page too.
        Add(d, "Secure Boot", "Sikker oppstart");
        Add(d, "Firmware only starts signed boot loaders. Vanguard needs it on Windows 11.", "Fastvaren starter bare signerte oppstartslastere. Vanguard krever det på Windows 11.");
        Add(d, "Virtualization-based security", "Virtualiseringsbasert sikkerhet");
        Add(d, "Windows isolates core security in a small hypervisor.", "Windows isolerer kjernesikkerheten i en liten hypervisor.");
        Add(d, "Memory Integrity", "Minneintegritet");
        Add(d, "Core isolation that blocks unsigned drivers. FACEIT requires it.", "Kjerneisolering som blokkerer usignerte drivere. FACEIT krever det.");
        // GPU TEMP and CPU TEMP keep the abbreviation TEMP, joined with a hyphen.
        Add(d, "GPU TEMP", "GPU-TEMP");
        Add(d, "CPU TEMP", "CPU-TEMP");
        Add(d, "Run a scan to see how healthy your gaming setup is.", "Kjør en skanning for å se hvor sunt spilloppsettet ditt er.");
        Add(d, "Never scanned", "Aldri skannet");
        // 'Scanning…', 'Scan again', 'Starting scan…' and 'Scan failed' also appear in AddFirstRun
        // with the same Norwegian, and these entries are added first.
        Add(d, "Scanning…", "Skanner …");
        Add(d, "Scan again", "Skann på nytt");
        Add(d, "Scan PC", "Skann PC");
        Add(d, "Starting scan…", "Starter skanning …");
        Add(d, "Scan failed", "Skanningen mislyktes");
        Add(d, "Last scan", "Siste skanning");
        // {0} and {1} are the core and thread counts.
        Add(d, "{0} cores · {1} threads", "{0} kjerner · {1} tråder");
        Add(d, "{0} days old", "{0} dager gammel");
        Add(d, "Driver {0}", "Driver {0}");
        // {0} is the running speed and {1} the rated speed, and the Norwegian uses oppgitt
        // (stated) for rated.
        Add(d, "{0} / {1} MT/s rated", "{0} / {1} MT/s oppgitt");
        Add(d, "DISPLAY", "SKJERM");
        // {0} is the display description and {1} the maximum refresh rate.
        Add(d, "{0} · max {1} Hz", "{0} · maks {1} Hz");
        Add(d, "Build {0}", "Build {0}");
        Add(d, "POWER", "STRØM");
        Add(d, "Active power plan", "Aktiv strømplan");
        Add(d, "Everything we check looks great. Run a benchmark to confirm.", "Alt vi sjekker ser bra ut. Kjør en ytelsestest for å bekrefte.");
        Add(d, "We found 1 thing worth fixing.", "Vi fant 1 ting som bør fikses.");
        // {0} is the number found and {1} the part the English says one click can handle. The
        // singular key above has no format items.
        Add(d, "We found {0} things worth fixing – {1} can be fixed in one click.", "Vi fant {0} ting som bør fikses – {1} kan fikses med ett klikk.");
        Add(d, "We found {0} things worth fixing.", "Vi fant {0} ting som bør fikses.");
        Add(d, "Checking TPM, Secure Boot and core isolation…", "Sjekker TPM, Sikker oppstart og kjerneisolering …");
        Add(d, "Checking graphics driver…", "Sjekker grafikkdriver …");
        // The semicolon again becomes a dash.
        Add(d, "Temperature needs vendor tools; AlsaLia never installs kernel drivers.", "Temperatur krever produsentens verktøy – AlsaLia installerer aldri kjernedrivere.");
        Add(d, "Processor load", "Prosessorbelastning");
        // The custom numeric formats {0:0.0} and, below, {0:0} stay unchanged inside the
        // Norwegian, and % gains the Norwegian leading space.
        Add(d, "{0:0.0} GB VRAM in use", "{0:0.0} GB VRAM i bruk");
        Add(d, "3D engine load", "Belastning på 3D-motor");
        Add(d, "GPU load is not available on this PC.", "GPU-belastning er ikke tilgjengelig på denne PC-en.");
        Add(d, "{0:0}% in use", "{0:0} % i bruk");
        Add(d, "Memory status is not available.", "Minnestatus er ikke tilgjengelig.");
        Add(d, "GPU core sensor", "GPU-kjernesensor");
        Add(d, "ACPI thermal zone (approx.)", "ACPI-termisk sone (omtrentlig)");
        Add(d, "Your PC meets the anti-cheat security requirements.", "PC-en din oppfyller sikkerhetskravene for anti-cheat.");
        Add(d, "Some anti-cheat requirements are not met.", "Noen krav for anti-cheat er ikke oppfylt.");
        Add(d, "Could not read the security settings right now.", "Kunne ikke lese sikkerhetsinnstillingene akkurat nå.");
        Add(d, "Graphics driver not found", "Fant ingen grafikkdriver");
        Add(d, "Windows did not report a graphics adapter.", "Windows rapporterte ingen grafikkadapter.");
        // 'age unknown', 'installed today', '1 day old' and '{0} days old' above are separate
        // driver-age keys.
        Add(d, "age unknown", "ukjent alder");
        Add(d, "installed today", "installert i dag");
        Add(d, "1 day old", "1 dag gammel");
        Add(d, "released {0}", "utgitt {0}");
        Add(d, "Could not check the graphics driver", "Kunne ikke sjekke grafikkdriveren");
        // Singular and plural reset notices; in the plural, {0} is the number of reset tweaks.
        Add(d, "Windows reset 1 of your tweaks", "Windows tilbakestilte 1 av justeringene dine");
        Add(d, "Windows reset {0} of your tweaks", "Windows tilbakestilte {0} av justeringene dine");
        Add(d, "Windows updates and some apps can switch settings back. Re-apply to restore them.",
            "Windows-oppdateringer og enkelte apper kan endre innstillinger tilbake. Bruk dem på nytt for å gjenopprette.");
        Add(d, "Tweaks re-applied", "Justeringer brukt på nytt");
        Add(d, "1 setting is back the way you set it.", "1 innstilling er tilbake slik du satte den.");
        Add(d, "{0} settings are back the way you set them.", "{0} innstillinger er tilbake slik du satte dem.");
        Add(d, "Some tweaks could not be re-applied", "Noen justeringer kunne ikke brukes på nytt");
        // The re-applied and failed counts keep their order as {0} and {1}.
        Add(d, "{0} re-applied, {1} failed. See the Optimize page for details.", "{0} brukt på nytt, {1} mislyktes. Se Optimaliser-siden for detaljer.");
        // The key starts with the minus sign U+2212, not a hyphen, so text with a hyphen-minus
        // would not match. pts becomes poeng.
        Add(d, "−{0} pts", "−{0} poeng");
        // 'On', 'Off' and 'Unknown' are registered here first. AddFeatureBios and AddCore repeat
        // them with the same Norwegian.
        Add(d, "On", "På");
        Add(d, "Off", "Av");
        Add(d, "Unknown", "Ukjent");
        Add(d, "Checking…", "Sjekker …");
        Add(d, "Not available", "Ikke tilgjengelig");

        // Optimize page.
        Add(d, "PRESETS", "FORHÅNDSVALG");
        // Preset tooltips and names: green alone for the first preset, green and yellow for the
        // competitive one. The colours are literal words in the text.
        Add(d, "Select every green (safe) tweak that is not applied yet", "Velg alle grønne (trygge) justeringer som ikke er brukt ennå");
        Add(d, "Safe", "Trygg");
        Add(d, "Select green and yellow tweaks – for competitive players who want every millisecond", "Velg grønne og gule justeringer – for konkurransespillere som vil ha hvert millisekund");
        Add(d, "Competitive", "Konkurranse");
        Add(d, "Clear", "Fjern");
        // 'active' is a lowercase fragment, and the Norwegian uses the plural aktive.
        Add(d, "active", "aktive");
        Add(d, "Revert every applied tweak to its original value", "Tilbakestill alle brukte justeringer til opprinnelig verdi");
        Add(d, "Undo all", "Angre alt");
        Add(d, "Apply selected", "Bruk valgte");
        // The curly quotes around the button name become Norwegian «» quotes.
        Add(d, "Select for “Apply selected”", "Velg for «Bruk valgte»");
        Add(d, "Unlock with AlsaLia Boost Pro", "Lås opp med AlsaLia Boost Pro");
        // 'Takes effect after a restart' and 'REBOOT' both use the word omstart.
        Add(d, "Takes effect after a restart", "Trer i kraft etter omstart");
        Add(d, "REBOOT", "OMSTART");
        Add(d, "Expected impact", "Forventet effekt");
        // The risk tiers are uppercase; TRYGG here and 'Safe' above share one Norwegian word.
        Add(d, "SAFE", "TRYGG");
        Add(d, "ADVANCED", "AVANSERT");
        Add(d, "EXPERT", "EKSPERT");
        Add(d, "Could not load tweaks", "Kunne ikke laste inn justeringer");
        // '{0} preset' becomes a label with a colon, 'Forhåndsvalg: {0}', which moves {0} to the
        // end.
        Add(d, "{0} preset", "Forhåndsvalg: {0}");
        Add(d, "Everything in this preset is already applied.", "Alt i dette forhåndsvalget er allerede brukt.");
        Add(d, "1 tweak applied", "1 justering brukt");
        Add(d, "{0} tweaks applied", "{0} justeringer brukt");
        Add(d, "Some changes need a restart to take effect.", "Noen endringer krever omstart for å tre i kraft.");
        Add(d, "Run a benchmark to see the difference.", "Kjør en ytelsestest for å se forskjellen.");
        Add(d, "{0} applied, {1} failed", "{0} brukt, {1} mislyktes");
        Add(d, "Failed tweaks were left unchanged.", "Justeringer som mislyktes, ble ikke endret.");
        Add(d, "Nothing to undo", "Ingenting å angre");
        Add(d, "No tweaks are currently applied.", "Ingen justeringer er brukt nå.");
        Add(d, "All tweaks reverted", "Alle justeringer er tilbakestilt");
        // The singular and plural restore counts also differ in the Norwegian noun: verdi versus
        // verdier.
        Add(d, "1 setting restored to the original values.", "1 innstilling er satt tilbake til opprinnelig verdi.");
        Add(d, "{0} settings restored to the original values.", "{0} innstillinger er satt tilbake til opprinnelige verdier.");
        Add(d, "{0} reverted, {1} failed", "{0} tilbakestilt, {1} mislyktes");
        Add(d, "Check the Undo Center for details.", "Se Angresenteret for detaljer.");
        // Each Optimize category name is followed by its description. 'Network' is also in
        // AddFeatureNetwork with the same word.
        Add(d, "Power", "Strøm");
        Add(d, "Keep the CPU responsive instead of saving every watt.", "Hold CPU-en rask i stedet for å spare hver watt.");
        Add(d, "Gaming", "Spilling");
        Add(d, "Windows features that compete with your game.", "Windows-funksjoner som konkurrerer med spillet ditt.");
        Add(d, "Graphics", "Grafikk");
        Add(d, "Display and GPU scheduling.", "Skjerm og GPU-planlegging.");
        // This description has no category name right before it; 'Startup' is registered in
        // AddShell.
        Add(d, "Apps that launch with Windows.", "Apper som starter med Windows.");
        Add(d, "Network", "Nettverk");
        Add(d, "Latency-related network settings.", "Nettverksinnstillinger som påvirker forsinkelse.");
        // Both 'Privacy & background' and 'Privacy' are keys, so either form of the category name
        // has a translation.
        Add(d, "Privacy & background", "Personvern og bakgrunn");
        Add(d, "Privacy", "Personvern");
        Add(d, "Background activity you don't need while gaming.", "Bakgrunnsaktivitet du ikke trenger mens du spiller.");
        Add(d, "Working…", "Jobber …");
        Add(d, "Active", "Aktiv");
        Add(d, "Not supported on this PC", "Støttes ikke på denne PC-en");

        // Startup page.
        Add(d, "Fewer startup apps means a faster boot and more free RAM while you play. Turning an app off works exactly like Task Manager: nothing is uninstalled or deleted, changes take effect at your next sign-in, and every change can be undone in the Undo Center.",
            "Færre oppstartsapper gir raskere oppstart og mer ledig RAM mens du spiller. Å slå av en app fungerer akkurat som i Oppgavebehandling: ingenting avinstalleres eller slettes, endringer trer i kraft neste gang du logger på, og alle endringer kan angres i Angresenteret.");
        Add(d, "Refresh", "Oppdater");
        Add(d, "APPS THAT START WITH WINDOWS", "APPER SOM STARTER MED WINDOWS");
        Add(d, "Nothing starts with Windows", "Ingenting starter med Windows");
        Add(d, "Your boot is as lean as it gets.", "Oppstarten din er så slank som den kan bli.");
        // The startup protection badges are uppercase in both languages.
        Add(d, "PROTECTED", "BESKYTTET");
        Add(d, "CAUTION", "FORSIKTIG");
        Add(d, "Turn off", "Slå av");
        Add(d, "Keep it on", "La den være på");
        Add(d, "Turn off anyway", "Slå av likevel");
        // Task Manager is written Oppgavebehandling, its Norwegian Windows name.
        Add(d, "Security software, drivers and anti-cheat components are protected or need confirmation. AlsaLia changes the same switch Task Manager uses, so you can also manage these apps there.",
            "Sikkerhetsprogrammer, drivere og anti-cheat-komponenter er beskyttet eller krever bekreftelse. AlsaLia endrer den samme bryteren som Oppgavebehandling bruker, så du kan også administrere disse appene der.");
        // USER refers to the badge text that is translated BRUKER below.
        Add(d, "Apps marked USER belong to your own account and can't be changed while AlsaLia runs with another account's admin rights.",
            "Apper merket BRUKER tilhører din egen konto og kan ikke endres mens AlsaLia kjører med administratorrettighetene til en annen konto.");
        Add(d, "Looking for apps that start with Windows…", "Ser etter apper som starter med Windows …");
        Add(d, "Startup apps are not available in this version.", "Oppstartsapper er ikke tilgjengelig i denne versjonen.");
        Add(d, "Could not read startup apps", "Kunne ikke lese oppstartsapper");
        Add(d, "No apps start with Windows.", "Ingen apper starter med Windows.");
        // In the singular key {0} is the enabled count. The plural key uses {0} for all apps and
        // {1} for the enabled ones.
        Add(d, "1 app starts with Windows · {0} enabled", "1 app starter med Windows · {0} aktivert");
        Add(d, "{0} apps start with Windows · {1} enabled", "{0} apper starter med Windows · {1} aktivert");
        // {0} is the app name in these two confirmations.
        Add(d, "{0} will start with Windows", "{0} starter med Windows");
        Add(d, "{0} won't start with Windows", "{0} starter ikke lenger med Windows");
        // The next-sign-in timing here matches the Startup page introduction above.
        Add(d, "Takes effect at next sign-in. You can undo this anytime in the Undo Center.", "Trer i kraft neste gang du logger på. Du kan angre dette når som helst i Angresenteret.");
        Add(d, "Could not change {0}", "Kunne ikke endre {0}");
        Add(d, "USER", "BRUKER");
        Add(d, "ALL USERS", "ALLE BRUKERE");
        // The doubled backslashes are C# escapes for single ones. HKCU, HKLM and WOW6432Node stay
        // as written.
        Add(d, "Registry: HKCU\\…\\CurrentVersion\\Run (only your account)", "Register: HKCU\\…\\CurrentVersion\\Run (bare din konto)");
        Add(d, "Registry: HKLM\\…\\CurrentVersion\\Run (every account)", "Register: HKLM\\…\\CurrentVersion\\Run (alle kontoer)");
        Add(d, "Registry: HKLM\\WOW6432Node\\…\\Run (32-bit app, every account)", "Register: HKLM\\WOW6432Node\\…\\Run (32-biters app, alle kontoer)");
        // The Startup folder sources use the hyphenated compound Oppstart-mappe.
        Add(d, "Your Startup folder (only your account)", "Oppstart-mappen din (bare din konto)");
        Add(d, "Common Startup folder (every account)", "Felles Oppstart-mappe (alle kontoer)");
        Add(d, "Windows needs this entry. AlsaLia never turns it off.", "Windows trenger denne oppføringen. AlsaLia slår den aldri av.");
        Add(d, "Turning this off may affect how the app works.", "Å slå av denne kan påvirke hvordan appen fungerer.");
        // A third wording of the another-account notice, specific to startup apps.
        Add(d, "AlsaLia is running with another account's admin rights, so your per-user startup apps can't be changed.",
            "AlsaLia kjører med administratorrettighetene til en annen konto, så oppstartsappene dine kan ikke endres.");

        // Settings page.
        Add(d, "LICENSE", "LISENS");
        Add(d, "Activate", "Aktiver");
        Add(d, "Key", "Nøkkel");
        // {0} is the time of the last check.
        Add(d, "last checked {0}", "sist sjekket {0}");
        // The 2-PC limit is literal text here and in the activation error in AddCore.
        Add(d, "One key works on 2 PCs. Deactivate it here before you move it to a new PC.", "Én nøkkel virker på 2 PC-er. Deaktiver den her før du flytter den til en ny PC.");
        Add(d, "Deactivate on this PC", "Deaktiver på denne PC-en");
        Add(d, "Manage my PCs and subscription", "Administrer PC-ene og abonnementet mitt");
        Add(d, "AlsaLia account", "AlsaLia-konto");
        // The possessive 'AlsaLia sin' leaves the name uninflected.
        Add(d, "Join the AlsaLia Discord", "Bli med i AlsaLia sin Discord");
        Add(d, "Anti-cheat safe", "Trygg med anti-cheat");
        Add(d, "Language", "Språk");
        // A language change takes effect after a restart, and 'Restart AlsaLia to switch language'
        // below says the same.
        Add(d, "Choose the language for AlsaLia. Takes effect after a restart.", "Velg språk for AlsaLia. Trer i kraft etter omstart.");
        Add(d, "COMMUNITY", "FELLESSKAP");
        Add(d, "Share your before/after results, get help and suggest tweaks.", "Del før/etter-resultatene dine, få hjelp og foreslå justeringer.");
        Add(d, "ABOUT", "OM");
        Add(d, "Backups & history:", "Sikkerhetskopier og historikk:");
        Add(d, "Open log folder", "Åpne loggmappen");
        Add(d, "Show welcome guide again", "Vis velkomstguiden igjen");
        Add(d, "Running in demo mode – sample data only, no changes are made to this PC.", "Kjører i demomodus – bare eksempeldata, ingen endringer gjøres på denne PC-en.");
        // In the plan name only Free becomes Gratis; AlsaLia Boost stays.
        Add(d, "AlsaLia Boost Free", "AlsaLia Boost Gratis");
        Add(d, "All tweaks unlocked. Thank you for supporting AlsaLia.", "Alle justeringer er låst opp. Takk for at du støtter AlsaLia.");
        // The split between free features and Pro features is literal text.
        Add(d, "Scan, safe tweaks, benchmark and cleaner are free forever. Pro unlocks advanced tweaks and auto-profiles.",
            "Skanning, trygge justeringer, ytelsestest og opprydding er gratis for alltid. Pro låser opp avanserte justeringer og auto-profiler.");
        // {0} is the version number.
        Add(d, "Version {0}", "Versjon {0}");
        // The anti-cheat names stay unchanged.
        Add(d, "AlsaLia never touches game memory, injects code or disables Memory Integrity/VBS. Safe with Vanguard, EAC, BattlEye and FACEIT.",
            "AlsaLia rører aldri spillminnet, injiserer aldri kode og slår aldri av Minneintegritet/VBS. Trygg med Vanguard, EAC, BattlEye og FACEIT.");
        Add(d, "Could not save the language choice", "Kunne ikke lagre språkvalget");
        Add(d, "Restart AlsaLia to switch language", "Start AlsaLia på nytt for å bytte språk");
        Add(d, "Pro activated", "Pro er aktivert");
        // {0} names what is coming soon, and the Norwegian keeps it first.
        Add(d, "{0} coming soon", "{0} kommer snart");
        Add(d, "The link will be available at launch.", "Lenken blir tilgjengelig ved lansering.");

        // Undo Center.
        Add(d, "Two layers of safety", "To lag med sikkerhet");
        // Lowercase fragments of the Undo Center page; each one is its own key.
        Add(d, "saved original values", "lagrede originalverdier");
        Add(d, "tweaks", "justeringer");
        Add(d, "Undo everything", "Angre alt");
        Add(d, "Your PC is running with its original settings.", "PC-en din kjører med de opprinnelige innstillingene.");
        // This is the first 'Applied' in Register's order, so Brukt is the value stored for it.
        Add(d, "Applied", "Brukt");
        Add(d, "Undo", "Angre");
        Add(d, "was", "var");
        Add(d, "Before changing anything, AlsaLia saves the original value of every setting it touches – that's what you see below, and each tweak can be undone on its own, even after a restart. On top of that, a Windows System Restore point is created before the first change of each session.",
            "Før noe endres, lagrer AlsaLia den opprinnelige verdien til hver innstilling den rører – det er det du ser nedenfor, og hver justering kan angres for seg, også etter en omstart. I tillegg opprettes et gjenopprettingspunkt i Windows før den første endringen i hver økt.");
        Add(d, "Could not read backups", "Kunne ikke lese sikkerhetskopier");
        Add(d, "Can't undo automatically", "Kan ikke angres automatisk");
        // The straight quotes around {0} become «». The backslash escapes are part of the C#
        // literal.
        Add(d, "The tweak \"{0}\" is not part of this version of AlsaLia Boost.", "Justeringen «{0}» finnes ikke i denne versjonen av AlsaLia Boost.");
        Add(d, "{0} restored", "{0} er gjenopprettet");
        Add(d, "Its startup setting is back to how it was before AlsaLia.", "Oppstartsinnstillingen er tilbake slik den var før AlsaLia.");
        Add(d, "Could not restore {0}", "Kunne ikke gjenopprette {0}");
        Add(d, "Everything undone", "Alt er angret");
        Add(d, "All settings are back to how they were before AlsaLia.", "Alle innstillinger er tilbake slik de var før AlsaLia.");
        Add(d, "Some changes could not be undone", "Noen endringer kunne ikke angres");
        // This text points to the Windows restore point as the fallback for changes that are still
        // listed.
        Add(d, "They are still listed. You can also use the Windows restore point.", "De vises fortsatt i listen. Du kan også bruke gjenopprettingspunktet i Windows.");
        // {0} is the app name after the 'Startup app:' label.
        Add(d, "Startup app: {0}", "Oppstartsapp: {0}");
        Add(d, "STARTUP", "OPPSTART");
        Add(d, "UNKNOWN", "UKJENT");
        Add(d, "1 change", "1 endring");
        Add(d, "{0} changes", "{0} endringer");
        // These lowercase words close the page list; the key spells powerplan as one word.
        Add(d, "did not exist", "fantes ikke");
        Add(d, "registry", "register");
        Add(d, "powerplan", "strømplan");
    }

    /// <summary>
    /// Runs third in Register. Its order, AddGames, AddBenchmark, AddClean and then AddFirstRun,
    /// decides which of these keeps a key they share.
    /// </summary>
    private static void AddPagesB(Dictionary<string, string> d)
    {
        AddGames(d);
        AddBenchmark(d);
        AddClean(d);
        AddFirstRun(d);
    }
}
