/*
 * Registers the Norwegian text for the benchmark page into the shared dictionary d, one Add call
 * per pair of English key and Norwegian value. The entries cover the mode and duration pickers,
 * the in-game capture setup and game list, the live frametime chart, the before/after comparison,
 * the history chart, the share dialog, the metric cards and the status lines shown during and
 * after a run. Keys are matched by exact text. Spaces at either end, typographic quotes, arrows,
 * dashes and composite-format placeholders such as {0:0} have to be copied exactly from the
 * English the page uses. The placeholders also have to survive in the Norwegian value, so the
 * numbers can still be filled in.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{

    // ---------- Benchmark page ----------
    private static void AddBenchmark(Dictionary<string, string> d)
    {
        // "Before" and "After" were already added in the core group with the same values.
        Add(d, "Before", "Før");
        Add(d, "After", "Etter");
        Add(d, "MODE", "MODUS");
        Add(d, "Built-in CPU frame-pacing test. Works everywhere, no game needed.", "Innebygd CPU-test av frame pacing. Funker overalt, uten spill.");
        Add(d, "AlsaLia Pulse (built-in)", "AlsaLia Pulse (innebygd)");
        Add(d, "Measure real FPS inside your game with Intel PresentMon.", "Mål ekte FPS i spillet ditt med Intel PresentMon.");
        Add(d, "In your game", "I spillet ditt");
        Add(d, "DURATION", "VARIGHET");
        Add(d, "Cancel", "Avbryt");
        // The Norwegian button labels are quoted inside later status lines, such as «Kjør
        // før-test», so renaming a button here means updating those lines too.
        Add(d, "Run Before", "Kjør før-test");
        Add(d, "Run After", "Kjør etter-test");
        Add(d, "Benchmark inside your real game", "Ytelsestest i det ekte spillet ditt");
        // Long sentences are keys too: any edit to the English wording, even to punctuation or the
        // en dash, makes this lookup miss.
        Add(d, "Capture real FPS and 1% lows in CS2, VALORANT, Fortnite and more with Intel PresentMon – the same tool reviewers use. It only reads Windows frame events, so it is safe with anti-cheat.",
            "Mål ekte FPS og 1 % low i CS2, VALORANT, Fortnite med flere med Intel PresentMon – samme verktøy som anmeldere bruker. Det leser bare frame-hendelser fra Windows, så det er trygt med anti-cheat.");
        Add(d, "Unlock with PRO", "Lås opp med PRO");
        Add(d, "One more step: add PresentMon", "Ett steg til: legg til PresentMon");
        // The file name and the licence name are left unchanged inside the translation.
        Add(d, "Download the PresentMon console app (PresentMon-2.x-x64.exe) from Intel's official GitHub releases. It is free and open source (MIT).",
            "Last ned PresentMon-konsollappen (PresentMon-2.x-x64.exe) fra Intels offisielle GitHub-utgivelser. Den er gratis og åpen kildekode (MIT).");
        // A text fragment with a trailing space. The folder path is shown between this and the
        // next fragment.
        Add(d, "Put it in ", "Legg den i ");
        // The leading space belongs to the key, since this fragment follows the folder path
        // directly; trimming it would change the key.
        Add(d, " (create the folder if needed).", " (opprett mappen om nødvendig).");
        // The key uses curly quotes, and the Norwegian «Sjekk igjen» has to match the button text
        // registered for "Check again" just below.
        Add(d, "Press “Check again”.", "Trykk «Sjekk igjen».");
        Add(d, "How to get PresentMon", "Slik får du PresentMon");
        Add(d, "Check again", "Sjekk igjen");
        Add(d, "PresentMon download page", "nedlastingssiden for PresentMon");
        // A duplicate of the core benchmark error text, so this entry is ignored.
        Add(d, "PresentMon not found. Place PresentMon.exe in the tools folder next to AlsaLia.exe.",
            "Fant ikke PresentMon. Legg PresentMon.exe i tools-mappen ved siden av AlsaLia.exe.");
        Add(d, "GAME", "SPILL");
        Add(d, "Refresh the list of running games", "Oppdater listen over spill som kjører");
        Add(d, "Start your game and play a consistent scene, e.g. a practice range, for the whole capture.",
            "Start spillet og spill en scene som er lik hver gang, f.eks. en treningsbane, gjennom hele målingen.");
        Add(d, "No running game found. Start your game, then press refresh.",
            "Fant ingen spill som kjører. Start spillet og trykk på oppdater.");
        // Identical on both sides, but it still gets its own entry in the table.
        Add(d, "FRAMETIME", "FRAMETIME");
        Add(d, "ms per frame · lower and flatter is better", "ms per frame · lavere og flatere er bedre");
        // The trailing space is part of the key, so whatever is appended after this label stays
        // separated from it.
        Add(d, "LIVE · ", "LIVE · ");
        Add(d, "READY", "KLAR");
        Add(d, "current frametime", "nåværende frametime");
        Add(d, "Before vs After", "Før mot etter");
        // All-caps headers are separate keys from the mixed-case "Before" and "After", because
        // matching is by exact text.
        Add(d, "BEFORE", "FØR");
        Add(d, "AFTER", "ETTER");
        Add(d, "CHANGE", "ENDRING");
        Add(d, "Create an image of your Before → After result", "Lag et bilde av før → etter-resultatet ditt");
        Add(d, "Share result", "Del resultat");
        Add(d, "Performance over time", "Ytelse over tid");
        Add(d, "Avg FPS", "Snitt-FPS");
        // The Norwegian writes a space between a number and the percent sign, here and in every
        // percentage below.
        Add(d, "1% low", "1 % low");
        Add(d, "Show runs from this source", "Vis kjøringer fra denne kilden");
        Add(d, "No saved runs for this source yet. Every run you make is added here.",
            "Ingen lagrede kjøringer for denne kilden ennå. Hver kjøring du gjør, havner her.");
        Add(d, "See your FPS trend over time", "Se FPS-utviklingen din over tid");
        Add(d, "Track average FPS and 1% lows across every run, per game, with AlsaLia Boost Pro.",
            "Følg snitt-FPS og 1 % low på tvers av alle kjøringer, per spill, med AlsaLia Boost Pro.");
        Add(d, "HISTORY", "HISTORIKK");
        // Appended after a number, so the leading space is kept; the Norwegian puts "snitt" after
        // "fps".
        Add(d, " avg fps", " fps snitt");
        // Like the average-FPS suffix above, the leading space is part of the key.
        Add(d, " 1% low", " 1 % low");
        Add(d, "1% low (avg of slowest 1%)", "1 % low (snittet av de tregeste 1 %)");

        // Share dialog.
        Add(d, "Share your result", "Del resultatet ditt");
        // The × is the multiplication sign, not the letter x, in both key and value.
        Add(d, "1200 × 630 PNG – sized for Discord, X and Reddit.", "1200 × 630 PNG – passer for Discord, X og Reddit.");
        Add(d, "Close (Esc)", "Lukk (Esc)");
        Add(d, "Uses your latest Before and After runs.", "Bruker de siste før- og etter-kjøringene dine.");
        // The Norwegian puts a space before the single-character ellipsis, as in the other labels
        // that end with one.
        Add(d, "Save PNG…", "Lagre PNG …");
        Add(d, "Copy image", "Kopier bilde");

        // Metric cards: title, help, and the extra unit.
        Add(d, "Average FPS", "Snitt-FPS");
        Add(d, "Average frames per second over the whole run.", "Gjennomsnittlig antall bilder per sekund over hele kjøringen.");
        Add(d, "1% low (avg of slowest 1%): the average FPS of the slowest 1% of frames. Shows how bad the dips feel.",
            "1 % low (snittet av de tregeste 1 %): snitt-FPS for de 1 % tregeste framene. Viser hvor ille dippene føles.");
        // The Norwegian uses a decimal comma, "0,1 %", in the label and the help text.
        Add(d, "0.1% low", "0,1 % low");
        Add(d, "0.1% low (avg of slowest 0.1%): the average FPS of the slowest 0.1% of frames – the worst stutters.",
            "0,1 % low (snittet av de tregeste 0,1 %): snitt-FPS for de 0,1 % tregeste framene – de verste hakkene.");
        // σ is the Greek letter in both texts; the help line below explains it as the standard
        // deviation of frametimes.
        Add(d, "Frametime stability (σ)", "Frametime-stabilitet (σ)");
        Add(d, "Standard deviation of frametimes. Lower means more even frame pacing.", "Standardavvik for frametime. Lavere betyr jevnere frame pacing.");
        Add(d, "Not measured yet", "Ikke målt ennå");
        Add(d, "Run after applying tweaks", "Kjør etter at du har brukt justeringer");

        // Status lines.
        Add(d, "Run a “Before” benchmark, apply tweaks on the Optimize page, then run “After”.",
            "Kjør en «Før»-test, bruk justeringer på Optimaliser-siden, og kjør så «Etter».");
        // The 5% threshold and the 2–3 run count are plain text here; the Norwegian writes "5 %"
        // with the space and keeps the en dash.
        Add(d, "Differences under 5% are within normal run-to-run variation. Run 2–3 times for a reliable result.",
            "Forskjeller under 5 % er normal variasjon mellom kjøringer. Kjør 2–3 ganger for et pålitelig resultat.");
        Add(d, "Pick your game, then press “Run Before” while you play.", "Velg spillet ditt, og trykk «Kjør før-test» mens du spiller.");
        Add(d, "Press “Run Before” to start the AlsaLia Pulse test.", "Trykk «Kjør før-test» for å starte AlsaLia Pulse-testen.");
        Add(d, "Captured in your game with Intel PresentMon (reads Windows frame events – safe with anti-cheat). Play the same scene for every run.",
            "Målt i spillet ditt med Intel PresentMon (leser frame-hendelser fra Windows – trygt med anti-cheat). Spill samme scene hver gang.");
        Add(d, "AlsaLia Pulse measures how consistently your PC delivers game-loop frames. In-game results vary.", "AlsaLia Pulse måler hvor jevnt PC-en leverer frames i en spill-løkke. Resultater i spill vil variere.");
        Add(d, "Could not list running games", "Kunne ikke liste spill som kjører");
        Add(d, "Could not load benchmark history", "Kunne ikke laste testhistorikken");
        Add(d, "Waiting for frames…", "Venter på frames …");
        Add(d, "{0} s left", "{0} s igjen");
        // Both "{0} s left" and "{0:0} s left" are registered, because the key must match
        // whichever format string the caller uses.
        Add(d, "{0:0} s left", "{0:0} s igjen");
        // The Norwegian attaches "-test" to the inserted value with a hyphen, so it forms one
        // compound word with whatever is filled in.
        Add(d, "{0} benchmark complete", "{0}-test fullført");
        // {0:0} and {1:0} round to whole numbers, so an average of 143.6 and a 1% low of 98.2
        // appear as "144 FPS i snitt · 1 % low 98 FPS".
        Add(d, "{0:0} FPS average · 1% low {1:0} FPS", "{0:0} FPS i snitt · 1 % low {1:0} FPS");
        Add(d, "Benchmark cancelled", "Testen ble avbrutt");
        Add(d, "In-game capture failed", "Måling i spillet mislyktes");
        Add(d, "Benchmark failed", "Testen mislyktes");
        Add(d, "Run “Before” while playing, apply tweaks on the Optimize page, then run “After” in the same scene.",
            "Kjør «Før» mens du spiller, bruk justeringer på Optimaliser-siden, og kjør så «Etter» i samme scene.");
        Add(d, "Now apply tweaks on the Optimize page and run “After” to compare.", "Bruk nå justeringer på Optimaliser-siden, og kjør «Etter» for å sammenligne.");
        // {0:0.#} shows at most one decimal: 12.34 becomes 12.3 and 12.0 becomes 12. The decimal
        // separator comes from whatever culture does the formatting.
        Add(d, "1% lows improved by {0:0.#}% – your PC delivers frames more consistently.",
            "1 % low ble {0:0.#} % bedre – PC-en leverer frames jevnere.");
        Add(d, "Results got worse. Background activity can skew a run – try again, or undo the last tweaks.",
            "Resultatene ble dårligere. Bakgrunnsaktivitet kan påvirke en kjøring – prøv igjen, eller angre de siste justeringene.");
        Add(d, "Results are within normal run-to-run variation.", "Resultatene er innenfor normal variasjon mellom kjøringer.");
        Add(d, "Run another benchmark to see your trend.", "Kjør en test til for å se utviklingen.");
        // {1} is a sign that comes directly before the formatted percentage, and {3} is the start
        // point of the trend.
        Add(d, "{0} runs · 1% low {1}{2:0.#}% since {3}", "{0} kjøringer · 1 % low {1}{2:0.#} % siden {3}");

        // Share and save dialogs.
        Add(d, "Image copied", "Bilde kopiert");
        Add(d, "Paste it into Discord, X or Reddit.", "Lim det inn i Discord, X eller Reddit.");
        Add(d, "Could not copy image", "Kunne ikke kopiere bildet");
        Add(d, "Save benchmark result", "Lagre testresultat");
        // A file-dialog filter: the text before | is the description the user sees, and the part
        // after | is the file pattern, which stays *.png in both languages.
        Add(d, "PNG image (*.png)|*.png", "PNG-bilde (*.png)|*.png");
        Add(d, "Result saved", "Resultat lagret");
        Add(d, "Could not save image", "Kunne ikke lagre bildet");
        // {0:0} rounds to a whole number; the Norwegian moves "snitt" after "fps", as with the "
        // avg fps" suffix above.
        Add(d, "{0:0} fps avg", "{0:0} fps snitt");
        Add(d, "{0:0} fps 1% low", "{0:0} fps 1 % low");
        Add(d, "BEFORE → AFTER", "FØR → ETTER");
        Add(d, "AVERAGE FPS", "SNITT-FPS");
        Add(d, "1% LOW FPS", "1 % LOW FPS");
        Add(d, "Measured with AlsaLia Pulse", "Målt med AlsaLia Pulse");
        // The {0} slot keeps the same place in the Norwegian sentence, so one argument fills both
        // versions.
        Add(d, "Measured in {0} with PresentMon", "Målt i {0} med PresentMon");
    }
}
