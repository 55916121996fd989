/*
 * Registers the Norwegian texts of the first-run welcome dialog, the setup summary lines and the
 * game-boost prompt, each keyed by its English text through Add. Register reaches it last in
 * AddPagesB, after AddShell and AddPagesA, so keys already added there, such as 'Close',
 * 'Scanning…' or 'Scan again', keep their first translation, which in these cases is the same
 * Norwegian. Singular and plural messages are separate keys, and the singular spells out 1 instead
 * of using a format item.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{

    // ---------- First-run welcome dialog ----------
    private static void AddFirstRun(Dictionary<string, string> d)
    {
        // The five step names are short keys. Benchmark becomes Ytelsestest, as in AddShell.
        Add(d, "Welcome", "Velkommen");
        Add(d, "Safety", "Sikkerhet");
        Add(d, "Scan", "Skanning");
        Add(d, "Benchmark", "Ytelsestest");
        Add(d, "Optimize", "Optimaliser");
        Add(d, "Done", "Ferdig");
        // Three format items: {0} and {1} are the step number and the total, and {2} is the step
        // name. The double spaces around the dot are part of both strings.
        Add(d, "STEP {0} OF {1}  ·  {2}", "STEG {0} AV {1}  ·  {2}");
        Add(d, "Close", "Lukk");
        Add(d, "Skip setup", "Hopp over oppsett");
        Add(d, "Get started", "Kom i gang");
        Add(d, "Continue", "Fortsett");
        Add(d, "Skip scan", "Hopp over skanning");
        // 'Skip benchmark' uses the shorter word test instead of Ytelsestest.
        Add(d, "Skip benchmark", "Hopp over test");
        // tweaks becomes justeringer throughout this dialog.
        Add(d, "Skip tweaks", "Hopp over justeringer");
        Add(d, "Go to Dashboard", "Gå til Oversikt");
        Add(d, "Back", "Tilbake");
        // The Esc key hint sits inside the key text.
        Add(d, "Close the welcome guide (Esc)", "Lukk velkomstguiden (Esc)");
        Add(d, "See the difference yourself.", "Se forskjellen selv.");
        Add(d, "Measured before and after", "Målt før og etter");
        Add(d, "A built-in benchmark shows what actually changed on your PC – no placebo.",
            "En innebygd ytelsestest viser hva som faktisk endret seg på PC-en – ingen placebo.");
        Add(d, "Every change can be undone", "Alle endringer kan angres");
        Add(d, "Original values are saved first. Undo one tweak or all of them, even after a restart.",
            "De opprinnelige verdiene lagres først. Angre én justering eller alle, også etter omstart.");
        Add(d, "Never touches anti-cheat or security", "Rører aldri anti-cheat eller sikkerhet");
        Add(d, "Defender, firewall, Memory Integrity and anti-cheat stay exactly as they are.",
            "Defender, brannmur, minneintegritet og anti-cheat forblir nøyaktig som de er.");
        Add(d, "SAFETY FIRST", "SIKKERHET FØRST");
        Add(d, "Every change has a way back.", "Alle endringer har en vei tilbake.");
        // documented becomes dokumenterte, the same word the Optimize page description in AddShell
        // uses.
        Add(d, "AlsaLia only uses documented Windows settings and keeps a copy of everything before it changes it.",
            "AlsaLia bruker bare dokumenterte Windows-innstillinger og tar en kopi av alt før noe endres.");
        Add(d, "A restore point comes first", "Først et gjenopprettingspunkt");
        // The dash before the safety-net phrase stays an en dash in the Norwegian.
        Add(d, "Before the first change, AlsaLia asks Windows to create a System Restore point – a safety net for the whole system.",
            "Før den første endringen ber AlsaLia Windows om å lage et gjenopprettingspunkt – et sikkerhetsnett for hele systemet.");
        Add(d, "Undo Center", "Angresenter");
        Add(d, "The original value of every setting is stored before a tweak runs. Undo one change or everything with one click.",
            "Den opprinnelige verdien til hver innstilling lagres før en justering kjøres. Angre én endring eller alt med ett klikk.");
        Add(d, "If System Restore is turned off", "Hvis Systemgjenoppretting er slått av");
        // Inside sentences Undo Center takes the definite form Angresenteret, while the standalone
        // label is Angresenter.
        Add(d, "Windows skips the restore point, but every change stays undoable in the Undo Center. You can turn it on in System Protection.",
            "Windows hopper over gjenopprettingspunktet, men alle endringer kan fortsatt angres i Angresenteret. Du kan slå det på i Systembeskyttelse.");
        Add(d, "Open System Protection", "Åpne Systembeskyttelse");
        Add(d, "System Protection not found", "Fant ikke Systembeskyttelse");
        // The '>' separators in the Control Panel path are literal text in both strings.
        Add(d, "Open it from Control Panel > System > System protection.", "Åpne den fra Kontrollpanel > System > Systembeskyttelse.");
        Add(d, "Could not open System Protection", "Kunne ikke åpne Systembeskyttelse");
        Add(d, "PC SCAN", "PC-SKANNING");
        Add(d, "How healthy is your setup?", "Hvor sunt er oppsettet ditt?");
        // Read-only becomes Bare lesing, and the dash is an en dash in both.
        Add(d, "Power plan, refresh rate, drivers, RAM speed, background apps and more. Read-only – nothing is changed.",
            "Strømplan, oppdateringsfrekvens, drivere, RAM-hastighet, bakgrunnsapper og mer. Bare lesing – ingenting endres.");
        Add(d, "Takes about 10 seconds. Nothing is changed.", "Tar rundt 10 sekunder. Ingenting endres.");
        Add(d, "Scanning…", "Skanner …");
        Add(d, "Scan again", "Skann på nytt");
        Add(d, "Scan my PC", "Skann PC-en min");
        Add(d, "Starting scan…", "Starter skanning …");
        Add(d, "Everything we check looks great.", "Alt vi sjekker ser bra ut.");
        // Three scan-result headers: one for exactly one finding, one with {0}, and one that adds
        // that only the top 3 follow. All of them end with a colon.
        Add(d, "We found 1 thing worth fixing:", "Vi fant 1 ting som er verdt å fikse:");
        Add(d, "We found {0} things worth fixing:", "Vi fant {0} ting som er verdt å fikse:");
        Add(d, "We found {0} things worth fixing – the top 3:", "Vi fant {0} ting som er verdt å fikse – her er topp 3:");
        Add(d, "Scan complete", "Skanningen er fullført");
        Add(d, "Scan failed", "Skanningen mislyktes");
        // 'Scan failed' and 'Scan failed: {0}' are separate keys; the second appends the detail
        // passed as {0}.
        Add(d, "Scan failed: {0}", "Skanningen mislyktes: {0}");
        Add(d, "BEFORE  /  AFTER", "FØR  /  ETTER");
        Add(d, "Measure first. Then optimize.", "Mål først. Optimaliser etterpå.");
        // '1% lows' is rendered as the singular '1 % low', with a space before the percent sign.
        Add(d, "A short built-in workload records your average FPS and 1% lows. Run it again after optimizing – the difference is what AlsaLia really changed.",
            "En kort innebygd test måler snitt-FPS og 1 % low. Kjør den igjen etter optimaliseringen – forskjellen er det AlsaLia faktisk endret.");
        Add(d, "Tip: close games, browsers and downloads first for a clean result.",
            "Tips: lukk spill, nettlesere og nedlastinger først for et rent resultat.");
        Add(d, "LIVE FPS", "LIVE FPS");
        // The curly quotes around Before become Norwegian «» quotes, and the ellipsis gains a
        // leading space, as in the other progress texts.
        Add(d, "Measuring “Before”…", "Måler «Før» …");
        Add(d, "AVG FPS", "SNITT-FPS");
        Add(d, "FRAMETIME VARIATION", "FRAMETIME-VARIASJON");
        Add(d, "Run again", "Kjør igjen");
        // {0} is a number of seconds in this key and in the next one.
        Add(d, "{0} seconds · keep your PC idle while it runs", "{0} sekunder · la PC-en være i ro mens den kjører");
        // The word order changes: the duration moves to the end as 'på {0} s'.
        Add(d, "Run a {0} s Before benchmark", "Kjør en før-test på {0} s");
        Add(d, "Benchmark not saved", "Testen ble ikke lagret");
        Add(d, "Before result saved – compare it with an After run later.",
            "Før-resultatet er lagret – sammenlign det med en etter-test senere.");
        Add(d, "Benchmark cancelled.", "Testen ble avbrutt.");
        Add(d, "Benchmark failed: {0}", "Testen mislyktes: {0}");
        Add(d, "SAFE TWEAKS", "TRYGGE JUSTERINGER");
        Add(d, "Apply the safe essentials.", "Bruk de trygge grunnjusteringene.");
        // green refers to the low-risk colour and is kept as grønne in parentheses.
        Add(d, "Only low-risk (green) tweaks this PC doesn't have yet. Nothing experimental, nothing that affects anti-cheat.",
            "Bare lavrisiko-justeringer (grønne) som denne PC-en ikke har ennå. Ingenting eksperimentelt, ingenting som påvirker anti-cheat.");
        Add(d, "Already optimized", "Allerede optimalisert");
        Add(d, "Apply 1 safe tweak", "Bruk 1 trygg justering");
        Add(d, "Apply {0} safe tweaks", "Bruk {0} trygge justeringer");
        Add(d, "Checking what is already optimized…", "Sjekker hva som allerede er optimalisert …");
        Add(d, "A restore point is created first. Each tweak can be undone in the Undo Center.",
            "Først lages et gjenopprettingspunkt. Hver justering kan angres i Angresenteret.");
        Add(d, "Every safe tweak is already applied on this PC – nothing to do here.",
            "Alle trygge justeringer er allerede brukt på denne PC-en – ingenting å gjøre her.");
        Add(d, "Could not load tweaks: {0}", "Kunne ikke laste justeringer: {0}");
        Add(d, "Creating a Windows restore point…", "Lager et gjenopprettingspunkt i Windows …");
        Add(d, "Applying {0}…", "Bruker {0} …");
        // The middle dot separator is kept in the Norwegian.
        Add(d, "Applied · restart to finish", "Brukt · start på nytt for å fullføre");
        // 'Applied' is first added in AddPagesA with the same Norwegian word, so this entry
        // changes nothing.
        Add(d, "Applied", "Brukt");
        Add(d, "Done – 1 tweak applied.", "Ferdig – 1 justering brukt.");
        Add(d, "Done – {0} tweaks applied.", "Ferdig – {0} justeringer brukt.");
        // Both key and value start with a space, which has to stay for the key to match.
        Add(d, " Restart your PC to finish.", " Start PC-en på nytt for å fullføre.");
        Add(d, "No tweak could be applied. Details are in the list above.", "Ingen justeringer kunne brukes. Detaljer står i listen over.");
        // {0} is the applied count and {1} the failed count, in the same order in both languages.
        Add(d, "{0} applied, {1} failed.", "{0} brukt, {1} mislyktes.");
        Add(d, "1 safe tweak applied", "1 trygg justering brukt");
        Add(d, "{0} safe tweaks applied", "{0} trygge justeringer brukt");
        Add(d, "Undo any of them in the Undo Center.", "Du kan angre hvilken som helst av dem i Angresenteret.");
        Add(d, "1 tweak not applied", "1 justering ble ikke brukt");
        Add(d, "{0} tweaks not applied", "{0} justeringer ble ikke brukt");
        // Optimize page becomes Optimaliser-siden, with the page name joined by a hyphen.
        Add(d, "See the Optimize page for details.", "Se Optimaliser-siden for detaljer.");
        Add(d, "Something went wrong: {0}", "Noe gikk galt: {0}");
        Add(d, "Applying tweaks failed", "Kunne ikke bruke justeringene");
        Add(d, "You're all set.", "Alt er klart.");
        Add(d, "Now see the difference.", "Se forskjellen nå.");
        Add(d, "Run the After benchmark", "Kjør etter-testen");
        Add(d, "Open Benchmark", "Åpne Ytelsestest");

        // Summary lines.
        Add(d, "PC scanned – health score {0}/100", "PC-en er skannet – helsepoeng {0}/100");
        // These summary fragments begin with a comma and a space, and they match only in that
        // exact form. The Norwegian keeps the leading ', '.
        Add(d, ", 1 thing worth fixing", ", 1 ting verdt å fikse");
        Add(d, ", {0} things worth fixing", ", {0} ting verdt å fikse");
        Add(d, "Scan skipped – run it any time from the Dashboard", "Skanning hoppet over – kjør den når som helst fra Oversikt");
        // {0} is the average FPS and {1} the 1% low, in the same order.
        Add(d, "Before benchmark saved – {0} FPS average, 1% low {1} FPS", "Før-test lagret – {0} FPS i snitt, 1 % low {1} FPS");
        Add(d, "Before benchmark skipped", "Før-test hoppet over");
        Add(d, "1 safe tweak applied – undo it in the Undo Center", "1 trygg justering brukt – angre den i Angresenteret");
        Add(d, "{0} safe tweaks applied – undo any of them in the Undo Center", "{0} trygge justeringer brukt – angre hvilken som helst av dem i Angresenteret");
        Add(d, "No tweaks applied", "Ingen justeringer brukt");
        Add(d, "Tweaks skipped – browse them on the Optimize page", "Justeringer hoppet over – se gjennom dem på Optimaliser-siden");
        // The restart reminders come in a form with the number 1 and a form with {0}.
        Add(d, "Restart your PC to finish 1 tweak before benchmarking again", "Start PC-en på nytt for å fullføre 1 justering før du tester igjen");
        Add(d, "Restart your PC to finish {0} tweaks before benchmarking again", "Start PC-en på nytt for å fullføre {0} justeringer før du tester igjen");
        // The 5% threshold is literal text, written '5 %' in the Norwegian.
        Add(d, "Run the After benchmark with the same settings. Differences under 5% are normal run-to-run variation.",
            "Kjør etter-testen med de samme innstillingene. Forskjeller under 5 % er normal variasjon mellom kjøringer.");
        Add(d, "Apply tweaks on the Optimize page whenever you like, then run the After benchmark to compare.",
            "Bruk justeringer på Optimaliser-siden når du vil, og kjør så etter-testen for å sammenligne.");
        Add(d, "Measure first next time: run a Before benchmark, apply tweaks, then run After to see what really changed.",
            "Mål først neste gang: kjør en før-test, bruk justeringer, og kjør så etter-testen for å se hva som faktisk endret seg.");

        // Boost prompt.
        Add(d, "{0} started — boost now?", "{0} startet – boost nå?");
        // In the boost prompt answers, boost stays an English loanword.
        Add(d, "Yes, boost", "Ja, boost");
        Add(d, "No, not now", "Nei, ikke nå");
        Add(d, "Always for this game", "Alltid for dette spillet");
        Add(d, "Never for this game", "Aldri for dette spillet");
        // {0} is the countdown in seconds.
        Add(d, "No boost in {0} s if you don't answer", "Ingen boost om {0} s hvis du ikke svarer");
        Add(d, "Nothing will be changed.", "Ingenting blir endret.");
        Add(d, "AlsaLia will turn on: {0}. Everything is restored when you close the game.", "AlsaLia slår på: {0}. Alt settes tilbake når du lukker spillet.");
        // 'closes {0}' is a lowercase fragment, and the Norwegian keeps it lowercase.
        Add(d, "closes {0}", "lukker {0}");
        Add(d, "Ask before boosting", "Spør før boost");
        Add(d, "Shows a small Yes / No prompt when the game starts. No answer means no boost.", "Viser et lite Ja / Nei-vindu når spillet starter. Svarer du ikke, blir det ingen boost.");
        Add(d, "Asks first", "Spør først");
        // {0} is the game name in both auto-boost confirmations.
        Add(d, "{0} will be boosted automatically from now on", "{0} blir boostet automatisk fra nå av");
        Add(d, "Auto-Boost turned off for {0}", "Auto-Boost er slått av for {0}");
        Add(d, "You can change this on the Games page.", "Du kan endre dette på Spill-siden.");
    }
}
