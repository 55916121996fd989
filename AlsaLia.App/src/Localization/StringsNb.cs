/*
 * Holds the entry point that fills the English-to-Norwegian dictionary and the list of regex
 * translations, along with the core texts and the generators behind them. Register calls the
 * dictionary functions first, in a fixed order, and Add keeps the first translation of a key. It
 * then appends the pattern functions, so the pattern list grows in core, feature, BIOS order.
 * Texts built at runtime are covered in two ways: SessionSummaries and HealthSummaries list every
 * combination of their fragments as fixed entries, and AddCorePatterns turns the open parts into
 * capture groups the Norwegian reuses as $1 and $2.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    /// <summary>
    /// The English text is a dictionary key in AddCore and, escaped, also the start of the pattern
    /// that adds an error code, so editing it here changes both.
    /// </summary>
    private const string RestoreDisabledEn = "System Restore is turned off on this PC. Turn on protection for drive C: in \"Create a restore point\" to let AlsaLia make a safety snapshot. Your tweaks can still be undone from AlsaLia.";
    /// <summary>
    /// Its Norwegian twin is used the same two ways. The pattern appends ' (kode 0x$1)' to it,
    /// where $1 is any run of hex digits in either case.
    /// </summary>
    private const string RestoreDisabledNb = "Systemgjenoppretting er slått av på denne PC-en. Slå på beskyttelse for stasjon C: i «Opprett et gjenopprettingspunkt» for at AlsaLia skal kunne ta et sikkerhetsbilde. Endringene dine kan fortsatt angres fra AlsaLia.";

    // Stands in for the list of closed apps in the session summaries.
    private const string ClosedPlaceholder = "\u0001";

    /// <summary>
    /// Fills d with the fixed translations and patterns with the regex ones. Because Add keeps the
    /// first translation per key, the call order below decides which function wins when two of them
    /// register the same English text.
    /// </summary>
    internal static void Register(
        Dictionary<string, string> d,
        List<(Regex Re, string Nb)> patterns)
    {
        // The shell and page functions run before AddCore and the features. That is why 'Applied'
        // resolves to Brukt from AddPagesA and 'Secure Boot' to its Sikker oppstart.
        AddShell(d);
        AddPagesA(d);
        AddPagesB(d);
        // AddCore also adds the SessionSummaries and HealthSummaries combinations, after every
        // shell and page text.
        AddCore(d);
        AddFeatureNetwork(d);
        AddFeatureInput(d);
        AddFeatureNvidia(d);
        AddFeatureDebloat(d);
        AddFeatureProfiles(d);
        AddFeatureBios(d);
        AddFeatureUpgrade(d);
        AddFeatureMisc(d);
        // Patterns are appended after all fixed entries, with the core patterns before the feature
        // and BIOS ones.
        AddCorePatterns(patterns);
        AddFeaturePatterns(patterns);
        AddBiosPatterns(patterns);
    }

    // Runtime strings built by interpolation (status lines, recommendations).
    private static void AddCorePatterns(List<(Regex, string)> p)
    {
        // A local shorthand: Regex.Escape turns every metacharacter in fixed English text, such as
        // '.', '(' or '+', into a literal, so whole sentences can be spliced into patterns.
        static string E(string s) => Regex.Escape(s);

        // --- Recommendations -------------------------------------------------
        AddPattern(p, @"^Monitor runs at (\d+) Hz but supports (\d+) Hz$",
            "Skjermen går på $1 Hz, men støtter $2 Hz");
        // For example, 'Monitor runs at 60 Hz but supports 144 Hz' gives 'Skjermen går på 60 Hz,
        // men støtter 144 Hz' through the pattern above, which adds a comma. In these hand-written
        // patterns, dots are escaped as \. while the '>' of menu paths needs no escape.
        AddPattern(p, @"^You're leaving smoothness on the table\. Open Settings > Display > Advanced display and choose (\d+) Hz\.$",
            "Du går glipp av et jevnere bilde. Åpne Innstillinger > Skjerm > Avansert skjerm og velg $1 Hz.");
        // 'its maximum 165 Hz' becomes 'maksimale 165 Hz'. The group takes digits only, so a
        // decimal rate would not match.
        AddPattern(p, @"^Monitor runs at its maximum (\d+) Hz$",
            "Skjermen går på maksimale $1 Hz");
        // Both patterns capture whole numbers only, so '3200 MT/s' matches but a grouped '3,200'
        // does not.
        AddPattern(p, @"^Memory runs at (\d+) MT/s$", "Minnet går på $1 MT/s");
        AddPattern(p, @"^Graphics driver is (\d+) days old$", "Grafikkdriveren er $1 dager gammel");

        // --- GPU driver lines ------------------------------------------------
        AddPattern(p, @"^Driver (.+) from (.+)\.$", "Driver $1 fra $2.");
        // In the line above, the greedy groups split at the last ' from ': 'Driver 1 from 2 from
        // X.' gives $1 '1 from 2' and $2 'X'. Here the vendor has to be one token without spaces.
        AddPattern(p, @"^Newer (\S+) driver available \((.+)\)$",
            "Nyere $1-driver tilgjengelig ($2)");
        // The download location after 'from' is matched by \S+ but not captured, and the Norwegian
        // reuses $2, the vendor, as the source. The lazy groups take the shortest text that still
        // lets the rest of the pattern match.
        AddPattern(p,
            @"^You have (.+?)\. (\S+) has released (.+?), which may include fixes and optimizations for recent games\. AlsaLia never installs drivers; download it from \S+\.$",
            "Du har $1. $2 har lansert $3, som kan ha rettelser og optimaliseringer for nye spill. AlsaLia installerer aldri drivere – last den ned fra $2.");
        // In this installed-is-newest case, $1 is the driver version and $2 the one-word vendor.
        AddPattern(p, @"^Driver (.+) is the newest one (\S+) lists for your GPU\.$",
            "Driver $1 er den nyeste $2 har for skjermkortet ditt.");

        // --- Disk space ------------------------------------------------------
        AddPattern(p, @"^System drive is almost full \(([\d.,\u00A0 ]+?)% free\)$",
            "Systemstasjonen er nesten full ($1 % ledig)");
        AddPattern(p,
            @"^Only ([\d.,\u00A0 ]+?) GB free on (.+?)\. Windows and games need room for updates, shader caches and the page file\. Try the Cleanup page or Storage Sense\.$",
            "Bare $1 GB ledig på $2. Windows og spill trenger plass til oppdateringer, shader-cacher og sidevekslingsfilen. Prøv Rydd opp-siden eller Lagringsinnsikt.");
        // Example: '120 GB (25%) free on C:.' yields '120 GB (25 %) ledig på C:.', with the
        // Norwegian space before %. $3 is greedy up to the final dot.
        AddPattern(p, @"^([\d.,\u00A0 ]+?) GB \(([\d.,\u00A0 ]+?)%\) free on (.+)\.$",
            "$1 GB ($2 %) ledig på $3.");

        // --- Startup & power -------------------------------------------------
        AddPattern(p, @"^(\d+) apps start with Windows$", "$1 apper starter med Windows");
        // This pattern and the one above differ only by the final dot. $ anchors each to its exact
        // form, so both are needed.
        AddPattern(p, @"^(\d+) apps start with Windows\.$", "$1 apper starter med Windows.");
        // 'Active plan: Balanced.' gives 'Aktiv plan: Balanced.'; the plan name passes through
        // untranslated.
        AddPattern(p, @"^Active plan: (.+)\.$", "Aktiv plan: $1.");
        // The doubled quotes are a verbatim-string escape for one literal quote. The captured plan
        // name ends up inside Norwegian «» quotes.
        AddPattern(p,
            @"^""(.+)"" lets the CPU clock down to save battery\. While plugged in and gaming, a performance plan can improve 1% lows at the cost of heat and fan noise\.$",
            "«$1» lar prosessoren klokke ned for å spare batteri. Når PC-en er koblet til strøm og du spiller, kan en ytelsesplan bedre 1 % low, mot mer varme og viftestøy.");
        // The three plan-name sentences share this quoted (.+) capture; the explanation after it
        // is literal text.
        AddPattern(p,
            @"^""(.+)"" lets the CPU clock down and park cores, which hurts 1% lows\. Switch to High/Ultimate Performance\.$",
            "«$1» lar prosessoren klokke ned og parkere kjerner, noe som går ut over 1 % low. Bytt til Høy ytelse eller Ultimate ytelse.");
        AddPattern(p,
            @"^""(.+)"" is active\. On dual-CCD X3D CPUs, AMD's chipset driver needs Balanced to move games onto the V-Cache cores\.$",
            "«$1» er aktiv. På X3D-prosessorer med to CCD-er trenger AMDs brikkesettdriver planen Balansert for å flytte spill over på V-Cache-kjernene.");

        // --- Restore point, license and shared errors ------------------------
        AddPattern(p,
            $@"^{E(RestoreDisabledEn)} \(code 0x([0-9A-Fa-f]+)\)$",
            $"{RestoreDisabledNb} (kode 0x$1)");
        // This one-line 'Could not open' form is appended before the general one below, and it
        // translates that inner phrase too, while the general form passes everything after the
        // colon through as $1. Without (?s), its .+ stops at a newline, so multi-line text matches
        // only the general form.
        AddPattern(p, @"^File or registry error: Could not open (.+)$",
            "Fil- eller registerfeil: Kunne ikke åpne $1");
        // (?s) placed after ^ makes '.' match newlines, so multi-line error details are captured
        // whole into the last group.
        AddPattern(p, @"^(?s)File or registry error: (.*)$", "Fil- eller registerfeil: $1");
        // $1 is the shortest text before ' failed: ', and (?s) lets $2 hold multi-line tool
        // output.
        AddPattern(p, @"^(?s)powercfg (.+?) failed: (.*)$", "powercfg $1 mislyktes: $2");
        // The capture has to begin with HKEY_, so only registry paths match.
        AddPattern(p, @"^Could not open (HKEY_.+)$", "Kunne ikke åpne $1");

        // --- Quarantine and backup failures ----------------------------------
        (string En, string Nb)[] collection =
        {
            ("Your undo history could not be loaded: ", "Angrehistorikken kunne ikke lastes inn: "),
            ("Your benchmark history could not be loaded: ", "Testhistorikken kunne ikke lastes inn: "),
            ("", ""),
        };
        (string En, string Nb)[] outcomes = {("too large", "for stor"), ("damaged", "skadet"), ("unreadable", "uleselig")};

        // Each of the 3 prefixes, one of them empty, meets each of the 3 outcomes in 2 patterns,
        // 18 in all. Example: 'Your undo history could not be loaded: undo.json was damaged and
        // has been set aside as undo.bad.' becomes 'Angrehistorikken kunne ikke lastes inn:
        // undo.json var skadet og er lagt til side som undo.bad.'
        foreach (var (enPrefix, nbPrefix) in collection)
        {
            // (\S+) allows no spaces, so the empty-prefix patterns cannot also match a prefixed
            // message: 'Your undo …' fails at the space after 'Your'.
            foreach (var (outcome, nbOutcome) in outcomes)
            {
                // In the set-aside form, $1 is the file and $2 the name it was moved to, greedy up
                // to the final dot.
                AddPattern(p, "^" + E(enPrefix) + @"(\S+) was " + E(outcome) + @" and has been set aside as (.+)\.$",
                    nbPrefix + "$1 var " + nbOutcome + " og er lagt til side som $2.");
                // The failure form needs no final dot, and (?s) lets the error text in $2 span
                // lines. The Norwegian prefix and outcome come from the same tuples as the
                // English.
                AddPattern(p, "^(?s)" + E(enPrefix) + @"(\S+) is " + E(outcome) + @" and could not be set aside: (.*)$",
                    nbPrefix + "$1 er " + nbOutcome + " og kunne ikke legges til side: $2");
            }
        }

        // $1 is the detail in parentheses. In the next pattern the lazy group stops at the first
        // ') was created'.
        AddPattern(p,
            @"^AlsaLia could not secure its data folder \((.+)\)\. Another program may be interfering; restart Windows and try again\.$",
            "AlsaLia kunne ikke sikre datamappen sin ($1). Et annet program kan forstyrre. Start Windows på nytt og prøv igjen.");
        AddPattern(p,
            @"^(?s)AlsaLia's data folder \((.+?)\) was created by another account and could not be moved aside: (.*)$",
            "Datamappen til AlsaLia ($1) ble opprettet av en annen konto og kunne ikke flyttes til side: $2");

        // --- Before/after session summaries and PresentMon errors ------------
        AddPattern(p, @"^Before · (.+)$", "Før · $1");
        // 'Before · …' above and 'After · …' here translate only the label and keep the rest as
        // $1. The bare 'Before' and 'After' are dictionary keys in AddCore.
        AddPattern(p, @"^After · (.+)$", "Etter · $1");
        // $1 is the name of the process the capture waited for.
        AddPattern(p, @"^(.+) is not running\. Start the game first, then run the capture\.$",
            "$1 kjører ikke. Start spillet først, og kjør deretter målingen.");
        // (?s) keeps a multi-line start error whole in $1.
        AddPattern(p,
            @"^(?s)PresentMon could not be started: (.*)$",
            "PresentMon kunne ikke startes: $1");
        // The optional group carries the tool's own message tail, which starts with its name and a
        // colon, untranslated into the Norwegian. When the tail is absent the group substitutes as
        // empty and the sentence ends at the dot. The bare sentence is also a dictionary key in
        // AddCore.
        AddPattern(p,
            @"^(?s)PresentMon stopped before capturing any frames\.( PresentMon: .*)?$",
            "PresentMon stoppet før noen bilder ble registrert.$1");
        // The same optional tail comes in $2 here, after the process name in $1.
        AddPattern(p,
            @"^(?s)No frames received from (.+?)\. Make sure the game is running in the foreground \(not minimized or in a menu-less loading screen\)\.( PresentMon: .*)?$",
            "Fikk ingen bilder fra $1. Sørg for at spillet kjører i forgrunnen (ikke minimert eller i en lasteskjerm uten meny).$2");
        // $1 is the lazy process name and $2 the optional tail.
        AddPattern(p, @"^(?s)(.+?) closed or stopped presenting frames during the capture\.( PresentMon: .*)?$",
            "$1 ble lukket eller sluttet å vise bilder under målingen.$2");
        // $1 is a whole frame count and $2 the process name.
        AddPattern(p,
            @"^Only (\d+) frames were captured from (.+)\. Keep the game in the foreground and try again\.$",
            "Bare $1 bilder ble registrert fra $2. Hold spillet i forgrunnen og prøv igjen.");

        // With a fixed closed part, SessionSummaries yields the 6 × 3 = 18 combinations that end
        // in 'closed ' plus the placeholder and a period. Each is cut at the placeholder, and the
        // cut becomes (.+). Example: 'Power plan unchanged · high priority · closed ' +
        // placeholder + '.' becomes a pattern matching that prefix, then any app list, then the
        // dot, with replacement 'Strømplan uendret · høy prioritet · lukket $1.'
        foreach (var (enText, nbText) in SessionSummaries("closed " + ClosedPlaceholder, "lukket " + ClosedPlaceholder))
        {
            // No fragment text contains ClosedPlaceholder, so it appears once and each Split
            // returns two pieces.
            var enParts = enText.Split(ClosedPlaceholder);
            var nbParts = nbText.Split(ClosedPlaceholder);
            // The length check skips any text where the placeholder does not appear exactly once
            // in both languages.
            if (enParts.Length == 2 && nbParts.Length == 2)
            {
                // Both fixed pieces are escaped, so the dots, spaces and separators in them match
                // literally. The Norwegian pieces wrap $1.
                AddPattern(p, "^" + E(enParts[0]) + @"(.+)" + E(enParts[1]) + "$", nbParts[0] + "$1" + nbParts[1]);
            }
        }
    }

    /// <summary>
    /// Builds each pattern with CultureInvariant and appends it with its replacement, so list order
    /// follows call order. An invalid pattern throws ArgumentException here, at registration time.
    /// </summary>
    private static void AddPattern(List<(Regex Re, string Nb)> p, string regex, string replacement) =>
        p.Add((new Regex(regex, RegexOptions.CultureInvariant), replacement));

    /// <summary>
    /// Runs after AddShell and the page functions. Where it repeats their keys ('Done', 'Unknown',
    /// 'Nothing to undo', 'None', 'Restore point created', 'Applied'), the earlier entries are
    /// kept, and their Norwegian matches the one here in all but 'Applied'.
    /// </summary>
    private static void AddCore(Dictionary<string, string> d)
    {
        // Status messages.
        Add(d, "Done", "Ferdig");
        // AddPagesA adds 'Applied' as Brukt first, so this Tatt i bruk value is not stored under
        // Register's order. The restart variant on the next line is a separate key and is stored.
        Add(d, "Applied", "Tatt i bruk");
        Add(d, "Applied – restart Windows to take effect", "Tatt i bruk – start Windows på nytt for at endringen skal tre i kraft");
        Add(d, "Reverted", "Tilbakestilt");
        Add(d, "Reverted – restart Windows to take effect", "Tilbakestilt – start Windows på nytt for at endringen skal tre i kraft");
        Add(d, "Nothing to undo", "Ingenting å angre");
        Add(d, "Needs administrator rights", "Krever administratorrettigheter");
        Add(d, "Cancelled", "Avbrutt");
        Add(d, "Unknown", "Ukjent");
        // The same another-account cause as the notices in AddShell and AddFeatureDebloat, worded
        // for a single setting.
        Add(d, "AlsaLia was started with another account's admin password, so this setting would change that account instead of yours.",
            "AlsaLia ble startet med administratorpassordet til en annen konto, så denne innstillingen ville endret den kontoen i stedet for din.");

        // Tweak names and descriptions.
        Add(d, "Disable USB selective suspend (when plugged in)", "Slå av selektiv USB-hvilemodus (på strøm)");
        // Each tweak has three keys, a name, a description and an expected impact, each translated
        // on its own.
        Add(d, "Stops Windows from putting idle USB devices to sleep while the PC is plugged in, which can cause brief mouse, keyboard or headset dropouts. Battery settings are not changed.",
            "Hindrer Windows i å sette ledige USB-enheter i hvilemodus mens PC-en er koblet til strøm. Det kan gi korte utfall på mus, tastatur eller hodesett. Batteriinnstillingene endres ikke.");
        Add(d, "Small, prevents rare input hiccups", "Liten, hindrer sjeldne hakk i mus og tastatur");
        Add(d, "Disable PCIe link power saving (when plugged in)", "Slå av strømsparing for PCIe-koblingen (på strøm)");
        Add(d, "Keeps the PCI Express link to your GPU and NVMe drive at full power while the PC is plugged in, instead of letting it doze between frames. Battery settings are not changed.",
            "Holder PCI Express-koblingen til skjermkortet og NVMe-disken på full effekt mens PC-en er koblet til strøm, i stedet for å la den gå i dvale mellom bildene. Batteriinnstillingene endres ikke.");
        // '1% lows' becomes '1 % low' here and in the other tweak texts.
        Add(d, "Small, can smooth out 1% lows", "Liten, kan jevne ut 1 % low");
        Add(d, "Turn on Game Mode", "Slå på Spillmodus");
        Add(d, "Lets Windows prioritize the game you're playing and pause Windows Update installs and notifications while you play.",
            "Lar Windows prioritere spillet du spiller, og setter installasjoner fra Windows Update og varsler på pause mens du spiller.");
        Add(d, "Small, mostly on busy systems", "Liten, mest på PC-er med mye i bakgrunnen");
        Add(d, "Turn off background recording", "Slå av bakgrunnsopptak");
        Add(d, "Disables Xbox Game Bar background capture, which constantly records gameplay and costs GPU and disk time.",
            "Slår av bakgrunnsopptak i Xbox Game Bar, som hele tiden tar opp spillingen og bruker GPU- og disktid.");
        Add(d, "Small–medium on weaker GPUs", "Liten–middels på svakere skjermkort");
        Add(d, "Disable mouse acceleration", "Slå av museakselerasjon");
        // The escaped quotes around the Windows option name become «» quotes around its Norwegian
        // label.
        Add(d, "Turns off \"Enhance pointer precision\" so the cursor moves the same distance for the same hand movement, which helps muscle memory in shooters.",
            "Slår av «Forbedre pekerpresisjon», slik at markøren flytter seg like langt for samme håndbevegelse. Det hjelper muskelminnet i skytespill.");
        Add(d, "Consistency of aim, no FPS change", "Jevnere sikting, ingen endring i FPS");
        Add(d, "Hardware-accelerated GPU scheduling", "Maskinvareakselerert GPU-planlegging");
        Add(d, "Lets your GPU manage its own memory scheduling, which can lower latency. Requires a supported GPU and driver, and Windows may already have it on; benchmark before and after, the effect varies.",
            "Lar skjermkortet styre sin egen minneplanlegging, noe som kan gi lavere forsinkelse. Krever skjermkort og driver med støtte, og Windows kan allerede ha det på. Mål ytelsen før og etter – effekten varierer.");
        Add(d, "Varies by GPU and game", "Varierer med skjermkort og spill");
        Add(d, "Optimizations for windowed games", "Optimaliseringer for spill i vindu");
        Add(d, "Lets DirectX 10/11 games in windowed or borderless mode use the modern flip presentation model for lower latency and VRR support.",
            "Lar DirectX 10/11-spill i vindus- eller kantløs modus bruke den moderne flip-presentasjonsmodellen, som gir lavere forsinkelse og støtte for VRR.");
        Add(d, "Small, lower input latency in borderless games", "Liten, lavere inndataforsinkelse i kantløse spill");
        // A separate precondition message for the windowed-games tweak.
        Add(d, "Optimizations for windowed games requires Windows 11.", "Optimaliseringer for spill i vindu krever Windows 11.");
        Add(d, "Disable delayed ACK", "Slå av forsinket ACK");
        // The registry value names TcpAckFrequency and TCPNoDelay stay unchanged in the Norwegian.
        Add(d, "Makes Windows acknowledge incoming TCP data immediately (TcpAckFrequency) instead of waiting briefly, which may help a few older TCP-based games; most modern games use UDP and are unaffected, and it does not change your ping. TCPNoDelay is also set for compatibility but is a legacy value.",
            "Får Windows til å bekrefte innkommende TCP-data med en gang (TcpAckFrequency) i stedet for å vente litt. Det kan hjelpe noen eldre TCP-baserte spill. De fleste moderne spill bruker UDP og påvirkes ikke, og pingen endres ikke. TCPNoDelay settes også for kompatibilitet, men er en foreldet verdi.");
        Add(d, "Situational, only affects TCP-based games", "Situasjonsavhengig, påvirker bare TCP-baserte spill");
        Add(d, "High performance power plan", "Strømplan for høy ytelse");
        Add(d, "Switches to the Ultimate (or High) Performance power plan so the CPU ramps up instantly and doesn't park cores mid-game.",
            "Bytter til strømplanen Ultimate ytelse (eller Høy ytelse), slik at prosessoren klokker opp med en gang og ikke parkerer kjerner midt i spillet.");
        Add(d, "Small–medium, mostly 1% lows", "Liten–middels, mest på 1 % low");
        // This plan rule appears here, in the Games page text and in the recommendation patterns,
        // and all of them use Balansert for Balanced.
        Add(d, "Your dual-CCD X3D CPU should stay on the Balanced plan: AMD's chipset driver uses it to move games onto the V-Cache cores.",
            "X3D-prosessoren din med to CCD-er bør bli værende på planen Balansert: AMDs brikkesettdriver bruker den til å flytte spill over på V-Cache-kjernene.");

        // Tweak failures and system messages.
        Add(d, "No high-performance power plan is available on this PC (common on Modern Standby laptops).",
            "Ingen strømplan for høy ytelse er tilgjengelig på denne PC-en (vanlig på bærbare med Modern Standby).");
        Add(d, "This power setting is not available on this PC.", "Denne strøminnstillingen er ikke tilgjengelig på denne PC-en.");
        Add(d, "This tweak does not apply to this PC.", "Denne justeringen gjelder ikke for denne PC-en.");
        // The retired tweak still has name and description entries, marked utgått in the
        // Norwegian.
        Add(d, "This tweak was retired and can only be undone.", "Denne justeringen er utgått og kan bare angres.");
        Add(d, "Stop background apps (retired)", "Stopp bakgrunnsapper (utgått)");
        Add(d, "Prevented Store apps from running in the background. Retired because it has no effect on Windows 11 and breaks notifications on Windows 10; undo it to restore the original setting.",
            "Hindret Store-apper i å kjøre i bakgrunnen. Utgått fordi den ikke har noen effekt i Windows 11 og ødelegger varsler i Windows 10. Angre den for å gjenopprette den opprinnelige innstillingen.");
        Add(d, "None", "Ingen");
        Add(d, "Restore point created", "Gjenopprettingspunkt opprettet");
        // The restore-disabled text is added through the constants, so this entry and the
        // code-bearing pattern in AddCorePatterns share one wording.
        Add(d, RestoreDisabledEn, RestoreDisabledNb);

        // License.
        Add(d, "Pro activated (developer key)", "Pro aktivert (utviklernøkkel)");
        Add(d, "Pro licenses launch soon", "Pro-lisenser kommer snart");
        Add(d, "This doesn't look like a AlsaLia license key.", "Dette ser ikke ut som en AlsaLia-lisensnøkkel.");
        Add(d, "AlsaLia Boost Pro is active on this PC.", "AlsaLia Boost Pro er aktiv på denne PC-en.");
        Add(d, "The license server sent an unexpected answer.", "Lisensserveren sendte et uventet svar.");
        Add(d, "This license key was not found. Check that you copied all of it.", "Fant ikke denne lisensnøkkelen. Sjekk at du kopierte hele.");
        // The 2-PC limit is literal text, matching the Settings page note in AddPagesA.
        Add(d, "This key is already active on 2 PCs. Deactivate it in AlsaLia on the other PC, or remove a PC in your AlsaLia account, then try again.",
            "Denne nøkkelen er allerede aktiv på 2 PC-er. Deaktiver den i AlsaLia på den andre PC-en, eller fjern en PC i AlsaLia-kontoen din, og prøv igjen.");
        Add(d, "This license key has expired or been cancelled.", "Denne lisensnøkkelen har utløpt eller er avsluttet.");
        Add(d, "The license server had a problem. Try again in a few minutes.", "Lisensserveren hadde et problem. Prøv igjen om noen minutter.");
        Add(d, "Could not reach the license server. Check your internet connection.",
            "Fikk ikke kontakt med lisensserveren. Sjekk internettforbindelsen.");
        Add(d, "Pro removed from this PC.", "Pro er fjernet fra denne PC-en.");
        // Two deactivation results; the second adds that the key can now be used on another PC.
        Add(d, "Pro removed from this PC. You can now use the key on another PC.",
            "Pro er fjernet fra denne PC-en. Nå kan du bruke nøkkelen på en annen PC.");

        // Scan steps (templates handled in AddCorePatterns).
        Add(d, "Reading CPU", "Leser prosessor");
        // The scan step names are plain keys. Scan results that carry numbers are patterns in
        // AddCorePatterns.
        Add(d, "Reading graphics card", "Leser skjermkort");
        Add(d, "Reading memory", "Leser minne");
        Add(d, "Reading Windows version", "Leser Windows-versjon");
        Add(d, "Checking display refresh rate", "Sjekker skjermens oppdateringsfrekvens");
        Add(d, "Checking power plan", "Sjekker strømplan");
        Add(d, "Analyzing display", "Analyserer skjerm");
        Add(d, "Checking Windows gaming settings", "Sjekker spillinnstillinger i Windows");
        Add(d, "Checking security features", "Sjekker sikkerhetsfunksjoner");
        Add(d, "Counting startup apps", "Teller oppstartsapper");
        Add(d, "Checking free disk space", "Sjekker ledig diskplass");

        // Status findings.
        Add(d, "Balanced is correct for your X3D CPU", "Balansert er riktig for X3D-prosessoren din");
        Add(d, "AMD's chipset driver uses the Balanced plan to keep games on the V-Cache cores.",
            "AMDs brikkesettdriver bruker planen Balansert for å holde spill på V-Cache-kjernene.");
        Add(d, "Use the Balanced power plan on your X3D CPU", "Bruk strømplanen Balansert på X3D-prosessoren din");
        Add(d, "Power plan is set for performance", "Strømplanen er satt opp for ytelse");
        // Three power-plan finding titles. Their detailed explanations, which carry the plan name,
        // are patterns.
        Add(d, "Power plan saves energy", "Strømplanen sparer strøm");
        Add(d, "Power plan limits performance", "Strømplanen begrenser ytelsen");
        Add(d, "Game Mode is on", "Spillmodus er på");
        Add(d, "Windows prioritizes your game while you play.", "Windows prioriterer spillet mens du spiller.");
        Add(d, "Game Mode is off", "Spillmodus er av");
        Add(d, "Game Mode helps Windows prioritize the game and pause update installs while you play.",
            "Spillmodus hjelper Windows med å prioritere spillet og setter installasjon av oppdateringer på pause mens du spiller.");
        Add(d, "Background recording is off", "Bakgrunnsopptak er av");
        Add(d, "Xbox Game Bar is not constantly recording gameplay.", "Xbox Game Bar tar ikke opp spillingen hele tiden.");
        Add(d, "Background recording is on", "Bakgrunnsopptak er på");
        Add(d, "Xbox Game Bar background capture records gameplay all the time, costing GPU and disk time.",
            "Bakgrunnsopptak i Xbox Game Bar tar opp spillingen hele tiden og bruker GPU- og disktid.");
        // This explanation is fixed text. The counted form '(\d+) apps start with Windows' is a
        // pattern.
        Add(d, "Many startup apps slow down boot and keep running in the background while you game. Disable the ones you don't need.",
            "Mange oppstartsapper gjør oppstarten tregere og kjører i bakgrunnen mens du spiller. Slå av dem du ikke trenger.");
        Add(d, "Startup apps look tidy", "Oppstartsappene ser ryddige ut");
        Add(d, "Your display refresh rate is set correctly.", "Oppdateringsfrekvensen for skjermen er riktig innstilt.");
        // XMP/EXPO is written without spaces around the slash in both languages.
        Add(d, "Your RAM runs at a standard base speed. If your kit is rated higher, enable XMP/EXPO in BIOS.",
            "RAM-en går på en vanlig grunnhastighet. Hvis minnet ditt er spesifisert for høyere hastighet, slå på XMP/EXPO i BIOS.");

        // Graphics driver.
        Add(d, "Newer drivers often include fixes and optimizations for recent games. Download the latest driver from your GPU vendor.",
            "Nyere drivere har ofte rettelser og optimaliseringer for nye spill. Last ned den nyeste driveren fra produsenten av skjermkortet.");
        // 'recent' and 'up to date' both become oppdatert, so two keys share one Norwegian value.
        Add(d, "Graphics driver is recent", "Grafikkdriveren er oppdatert");
        Add(d, "Graphics driver is up to date", "Grafikkdriveren er oppdatert");
        Add(d, "Graphics driver: update not checked", "Grafikkdriver: oppdatering ikke sjekket");
        Add(d, "AlsaLia could not check for a newer driver.", "AlsaLia kunne ikke sjekke om det finnes en nyere driver.");

        // The vendor update path keeps the app's name in English and translates only the menu
        // item.
        Add(d, "AMD has no public update check. Use AMD Software: Adrenalin Edition → Check for updates.",
            "AMD har ingen åpen oppdateringssjekk. Bruk AMD Software: Adrenalin Edition → Se etter oppdateringer.");
        Add(d, "Your GPU vendor has no public update check. Use the vendor's driver app to check for updates.",
            "Produsenten av skjermkortet har ingen åpen oppdateringssjekk. Bruk produsentens driverapp for å se etter oppdateringer.");
        Add(d, "Could not read the installed driver version.", "Kunne ikke lese versjonen av den installerte driveren.");
        // Each reason the driver-service lookup can fail has its own key.
        Add(d, "This GPU model isn't in AlsaLia's NVIDIA list yet.", "Denne skjermkortmodellen er ikke i AlsaLia sin NVIDIA-liste ennå.");
        Add(d, "NVIDIA's driver service did not answer.", "NVIDIAs drivertjeneste svarte ikke.");
        Add(d, "NVIDIA's driver service sent an unexpected answer.", "NVIDIAs drivertjeneste sendte et uventet svar.");
        Add(d, "NVIDIA has no driver listed for this GPU.", "NVIDIA har ingen driver oppført for dette skjermkortet.");
        Add(d, "NVIDIA's driver service timed out. Check your internet connection.", "NVIDIAs drivertjeneste brukte for lang tid. Sjekk internettforbindelsen.");
        Add(d, "No internet connection, so AlsaLia couldn't check for a newer driver.",
            "Ingen internettforbindelse, så AlsaLia kunne ikke sjekke om det finnes en nyere driver.");

        // Security posture.
        Add(d, "Memory Integrity is on", "Minneintegritet er på");
        // In these core texts anti-cheat becomes anti-juks, while the page texts keep anti-cheat.
        Add(d, "Core isolation protects Windows; anti-cheats like Riot Vanguard and FACEIT may require it.",
            "Kjerneisolering beskytter Windows, og anti-juks som Riot Vanguard og FACEIT kan kreve det.");
        Add(d, "Memory Integrity is off", "Minneintegritet er av");
        // The Windows Security path keeps its '>' separators and is translated step by step.
        Add(d, "Not a performance problem, but Riot Vanguard (Valorant) and FACEIT may require Memory Integrity to be on. Turn it on in Windows Security > Device security > Core isolation if a game asks for it.",
            "Ikke et ytelsesproblem, men Riot Vanguard (Valorant) og FACEIT kan kreve at Minneintegritet er på. Slå det på i Windows-sikkerhet > Enhetssikkerhet > Kjerneisolering hvis et spill ber om det.");
        Add(d, "Enough free disk space", "Nok ledig diskplass");

        // Startup manager.
        Add(d, "Not a startup entry", "Ikke en oppstartsoppføring");
        Add(d, "Unknown startup entry", "Ukjent oppstartsoppføring");
        Add(d, "Restored", "Gjenopprettet");
        // 'Enabled' and 'Disabled' are standalone keys. The same words inside BIOS steps or
        // setting values belong to whole-sentence keys and are not affected by these.
        Add(d, "Enabled", "Aktivert");
        Add(d, "Disabled", "Deaktivert");
        // Each per-app warning names the product first, then the effect of turning it off.
        Add(d, "This entry belongs to security software and can't be disabled by AlsaLia.",
            "Denne oppføringen tilhører sikkerhetsprogramvare og kan ikke slås av av AlsaLia.");
        Add(d, "Security software: disabling it at startup can leave your PC unprotected.",
            "Sikkerhetsprogramvare: slår du den av ved oppstart, kan PC-en bli stående ubeskyttet.");
        Add(d, "Riot Vanguard: VALORANT and League may refuse to start without it.",
            "Riot Vanguard: VALORANT og League kan nekte å starte uten den.");
        Add(d, "FACEIT anti-cheat: FACEIT matches need it running.", "FACEIT anti-juks: FACEIT-kamper krever at den kjører.");
        Add(d, "Realtek audio: sound controls or jack detection may stop working.",
            "Realtek-lyd: lydkontroller eller registrering av kontakter kan slutte å virke.");
        Add(d, "Audio enhancement: your sound may change without it.", "Lydforbedring: lyden kan bli annerledes uten den.");
        Add(d, "Touchpad driver: gestures and touchpad settings may stop working.",
            "Styreplatedriver: bevegelser og styreplateinnstillinger kan slutte å virke.");
        Add(d, "OneDrive: your files stop syncing until you open it manually.",
            "OneDrive: filene dine slutter å synkronisere til du åpner den manuelt.");
        Add(d, "Intel storage driver tray: you may miss RAID/drive health warnings.",
            "Intel-lagringsdriver i systemstatusfeltet: du kan gå glipp av varsler om RAID og diskhelse.");
        Add(d, "Bluetooth: some Bluetooth devices may not reconnect automatically.",
            "Bluetooth: noen Bluetooth-enheter kobler seg kanskje ikke til igjen automatisk.");

        // Disk cleanup.
        Add(d, "Windows temporary files", "Midlertidige Windows-filer");
        // Cleanup category names and descriptions; AddClean holds the page's own texts.
        Add(d, "Leftover installer and app temp files in your user temp folder.",
            "Gjenværende midlertidige filer fra installasjonsprogrammer og apper i temp-mappen din.");
        Add(d, "NVIDIA shader cache", "NVIDIA shader-cache");
        Add(d, "Compiled shaders from NVIDIA drivers; games rebuild them, which fixes corrupted-cache stutter.",
            "Kompilerte shadere fra NVIDIA-driverne. Spillene bygger dem på nytt, noe som fjerner hakking fra skadet cache.");
        Add(d, "AMD shader cache", "AMD shader-cache");
        Add(d, "Compiled shaders from AMD drivers; games rebuild them, which fixes corrupted-cache stutter.",
            "Kompilerte shadere fra AMD-driverne. Spillene bygger dem på nytt, noe som fjerner hakking fra skadet cache.");
        Add(d, "DirectX shader cache", "DirectX shader-cache");
        // Windows' egen uses the apostrophe possessive for a name ending in s.
        Add(d, "Windows' own DirectX shader cache; it is rebuilt automatically when needed.",
            "Windows' egen DirectX shader-cache. Den bygges automatisk på nytt ved behov.");
        Add(d, "EA app", "EA-appen");
        Add(d, "Xbox app", "Xbox-appen");

        // Auto game boost.
        Add(d, "Watching this game, nothing to change.", "Følger med på spillet, ingenting å endre.");
        Add(d, "Settings restored.", "Innstillingene er gjenopprettet.");
        Add(d, "Power plan restored.", "Strømplanen er gjenopprettet.");
        Add(d, "Power plan was changed while you played, so AlsaLia left it as it is.",
            "Strømplanen ble endret mens du spilte, så AlsaLia lot den være som den er.");
        Add(d, "Could not restore the power plan now; AlsaLia will retry at next start.",
            "Kunne ikke gjenopprette strømplanen nå. AlsaLia prøver igjen ved neste oppstart.");
        Add(d, "Unknown game.", "Ukjent spill.");

        // With no closed-apps text, SessionSummaries yields 6 × 3 × 2 − 1 = 35 sentences. For
        // example 'High priority · no apps to close.' maps to 'Høy prioritet · ingen apper å
        // lukke.'
        foreach (var (en, nb) in SessionSummaries(null, null))
        {
            Add(d, en, nb);
        }

        // Recommended game settings.
        Add(d, "Recommendations, not guarantees. Game updates may rename settings.", "Anbefalinger, ikke garantier. Spilloppdateringer kan gi innstillinger nye navn.");
        Add(d, "Competitive: max FPS, lowest latency, clean visibility", "Konkurranse: maks FPS, lavest mulig forsinkelse, god sikt");
        Add(d, "Competitive: smooth, responsive and readable team fights", "Konkurranse: jevne, responsive og oversiktlige lagkamper");
        // Recommended game settings come as tips, values and reasons. Option values such as
        // Enabled, Unlimited or Off stay in English inside the Norwegian, as the English keys
        // write them.
        Add(d, "Turn on NVIDIA Reflex in the game. While Reflex is on, the driver's Low Latency Mode is ignored, so leave it at default.",
            "Slå på NVIDIA Reflex i spillet. Når Reflex er på, ignoreres Low Latency Mode i driveren, så la den stå på standard.");
        Add(d, "This game has no Reflex: setting Low Latency Mode to On for this game in the NVIDIA app can shave a little input lag.",
            "Dette spillet har ikke Reflex: setter du Low Latency Mode til On for spillet i NVIDIA-appen, kan du kutte litt inndataforsinkelse.");
        Add(d, "Use the in-game Anti-Lag 2 option only if the game offers it; never driver-level Anti-Lag+. Regular Radeon Anti-Lag is fine.",
            "Bruk Anti-Lag 2 i spillets meny bare hvis spillet tilbyr det, og aldri Anti-Lag+ på drivernivå. Vanlig Radeon Anti-Lag er greit.");
        Add(d, "Keep your Arc driver up to date; Intel ships game-specific performance fixes often.",
            "Hold Arc-driveren oppdatert. Intel kommer ofte med ytelsesrettelser for enkeltspill.");
        Add(d, "Keep your Arc driver up to date. If you need more FPS, XeSS Quality is the cleanest upscaler on Arc.",
            "Hold Arc-driveren oppdatert. Trenger du mer FPS, gir XeSS Quality det reneste bildet av oppskalererne på Arc.");
        Add(d, "CS2 has had Anti-Lag 2 support in recent builds; use it only from the in-game menu. Driver-level Anti-Lag+ caused VAC bans in 2023, so never use it.",
            "CS2 har støttet Anti-Lag 2 i nyere versjoner. Bruk det bare fra menyen i spillet. Anti-Lag+ på drivernivå førte til VAC-utestengelser i 2023, så bruk det aldri.");
        Add(d, "Enabled (or Enabled + Boost)", "Enabled (eller Enabled + Boost)");
        Add(d, "Unlimited, or a cap your PC holds steadily", "Unlimited, eller en grense PC-en holder stabilt");
        Add(d, "2x or 4x MSAA", "2x eller 4x MSAA");
        Add(d, "Low to medium", "Lav til middels");
        Add(d, "Disabled (highest quality)", "Disabled (høyeste kvalitet)");
        Add(d, "Off, or a cap a bit above your refresh rate", "Off, eller en grense litt over oppdateringsfrekvensen");
        Add(d, "Your refresh rate or the next step above it", "Oppdateringsfrekvensen din eller neste trinn over");
        Add(d, "Medium or higher", "Medium eller høyere");
        Add(d, "A value your PC holds steadily (+fps_max launch option)", "En verdi PC-en holder stabilt (+fps_max som oppstartsparameter)");
        Add(d, "0 (off)", "0 (av)");
        Add(d, "TSAA, or None for maximum FPS", "TSAA, eller None for maks FPS");
        Add(d, "One step below your VRAM size", "Ett trinn under størrelsen på VRAM-en din");
        Add(d, "A cap slightly below what you hold in fights", "En grense litt under det du holder i kamper");
        Add(d, "Quality, or off at 1080p", "Quality, eller av på 1080p");
        Add(d, "Custom cap a bit above your refresh rate", "Egendefinert grense litt over oppdateringsfrekvensen");
        Add(d, "As high as your VRAM allows", "Så høyt som VRAM-en tillater");
        Add(d, "Uncapped, or the step just above your refresh rate", "Uncapped, eller trinnet rett over oppdateringsfrekvensen");
        Add(d, "Uncapped, or a value above refresh your PC holds", "Uncapped, eller en verdi over oppdateringsfrekvensen som PC-en holder");
        Add(d, "Off or FXAA Low", "Off eller FXAA Low");
        Add(d, "A cap your PC holds steadily", "En grense PC-en holder stabilt");
        Add(d, "Quality mode", "Quality-modus");
        // The reasons follow, each a full English sentence key. Semicolons in them usually become
        // full stops or commas in the Norwegian.
        Add(d, "Gives the lowest input latency and the most consistent frame pacing.", "Gir lavest inndataforsinkelse og jevnest bildetakt.");
        Add(d, "Keeps the GPU queue short so your clicks reach the screen sooner.", "Holder GPU-køen kort, slik at klikkene dine når skjermen raskere.");
        Add(d, "V-Sync adds noticeable input lag in a game where reaction time decides duels.", "V-Sync gir merkbar inndataforsinkelse i et spill der reaksjonstid avgjør dueller.");
        Add(d, "Stable frametimes feel smoother than a higher average that keeps dipping.", "Stabile bildetider føles jevnere enn et høyere snitt som stadig faller.");
        Add(d, "Makes player models stand out from the background at a small cost.", "Får spillermodellene til å skille seg ut fra bakgrunnen, med lite ytelsestap.");
        Add(d, "Cleans up edges so distant heads are easier to read, at a modest GPU cost.", "Glatter ut kanter så hoder på avstand blir lettere å se, med moderat GPU-kostnad.");
        Add(d, "Cuts visual clutter from smokes and effects and frees up FPS.", "Fjerner visuelt rot fra røyk og effekter og gir mer FPS.");
        Add(d, "Upscaling softens the image; CS2 runs fast enough at native resolution on most PCs.", "Oppskalering gjør bildet mykere, og CS2 går raskt nok i opprinnelig oppløsning på de fleste PC-er.");
        Add(d, "Purely cosmetic effects that cost FPS without helping you spot enemies.", "Rent kosmetiske effekter som koster FPS uten å hjelpe deg å oppdage fiender.");
        Add(d, "Lowest latency and avoids desktop compositing overhead.", "Lavest forsinkelse, og unngår ekstraarbeidet med skrivebordskomposisjon.");
        Add(d, "Minimizes system latency; Valorant is usually CPU-bound, where Reflex helps most.", "Minimerer systemforsinkelsen. Valorant er som regel begrenset av prosessoren, og der hjelper Reflex mest.");
        Add(d, "Uncapped frames lower latency; cap only if your FPS swings or the PC runs hot.", "Ubegrenset FPS gir lavere forsinkelse. Sett en grense bare hvis FPS-en svinger eller PC-en blir varm.");
        Add(d, "Adds input lag you'll feel in flicks.", "Gir inndataforsinkelse du merker i raske sikteflikk.");
        Add(d, "Valorant looks nearly identical on low and gains a lot of headroom.", "Valorant ser nesten likt ut på lav og får mye ekstra ytelse.");
        Add(d, "Smooths jagged edges with little performance cost.", "Glatter ut hakkete kanter med lite ytelsestap.");
        Add(d, "Removes glow and screen effects that hide enemies on bright maps.", "Fjerner glød og skjermeffekter som skjuler fiender på lyse kart.");
        Add(d, "Highest and most stable FPS on most PCs, with simpler visuals.", "Høyest og mest stabil FPS på de fleste PC-er, med enklere grafikk.");
        Add(d, "Lowest latency and most reliable frame pacing.", "Lavest forsinkelse og mest pålitelig bildetakt.");
        Add(d, "Keeps frametimes steady without wasting power.", "Holder bildetidene jevne uten å sløse med strøm.");
        Add(d, "Removes the input lag V-Sync adds.", "Fjerner inndataforsinkelsen V-Sync gir.");
        Add(d, "Lowers click-to-photon latency in build fights.", "Senker forsinkelsen fra klikk til bilde i byggekamper.");
        Add(d, "Lower values blur distant players and builds.", "Lavere verdier gjør spillere og byggverk på avstand uskarpe.");
        Add(d, "Keeps distant structures and players visible.", "Holder bygninger og spillere på avstand synlige.");
        Add(d, "Big FPS gain and less visual clutter in fights.", "Stor FPS-gevinst og mindre visuelt rot i kamper.");
        Add(d, "Lowest input latency.", "Lavest inndataforsinkelse.");
        Add(d, "Avoids the input lag V-Sync adds.", "Unngår inndataforsinkelsen V-Sync gir.");
        Add(d, "Keeps latency low, especially when the GPU is fully loaded.", "Holder forsinkelsen lav, særlig når skjermkortet er fullt belastet.");
        Add(d, "Steady frametimes make tracking smoother than a fluctuating high average.", "Jevne bildetider gjør det lettere å følge mål enn et høyt, svingende snitt.");
        Add(d, "Prevents the game from dropping resolution mid-fight and blurring targets.", "Hindrer at spillet senker oppløsningen midt i en kamp og gjør målene uskarpe.");
        Add(d, "TSAA hides shimmering; None is sharper and faster but noisier.", "TSAA skjuler flimring. None er skarpere og raskere, men mer urolig.");
        Add(d, "Too high a budget causes stutters when VRAM fills up.", "For høyt budsjett gir hakking når VRAM-en blir full.");
        Add(d, "Large FPS gains with little loss in visibility.", "Store FPS-gevinster med lite tap av sikt.");
        Add(d, "Lowest latency and best frame pacing.", "Lavest forsinkelse og best bildetakt.");
        Add(d, "Lowers system latency when the GPU is the bottleneck.", "Senker systemforsinkelsen når skjermkortet er flaskehalsen.");
        Add(d, "A steady cap avoids frametime spikes when the action heats up.", "En stabil grense unngår topper i bildetiden når det blir hektisk.");
        Add(d, "Frees up GPU time at 1440p and above; aggressive modes blur distant targets.", "Frigjør GPU-tid på 1440p og høyere. Aggressive moduser gjør mål på avstand uskarpe.");
        Add(d, "Generated frames add latency, which hurts in competitive play.", "Genererte bilder gir ekstra forsinkelse, noe som er en ulempe i konkurransespill.");
        Add(d, "Avoids streaming textures from the internet during matches, which can cost bandwidth and cause hitches.", "Unngår at teksturer strømmes fra internett under kamper, noe som kan bruke båndbredde og gi hakk.");
        Add(d, "Big FPS gain with little loss in visibility.", "Stor FPS-gevinst med lite tap av sikt.");
        Add(d, "Keeps the image sharp while you move and aim.", "Holder bildet skarpt mens du beveger deg og sikter.");
        Add(d, "Keeps the render queue short for faster response.", "Holder renderkøen kort for raskere respons.");
        Add(d, "Both add input lag.", "Begge gir inndataforsinkelse.");
        Add(d, "Lowers input latency further when Reflex is unavailable or off.", "Senker inndataforsinkelsen ytterligere når Reflex ikke er tilgjengelig eller er av.");
        Add(d, "Keeps frametimes steady while staying responsive.", "Holder bildetidene jevne og spillet responsivt.");
        Add(d, "Lower values blur the image; higher costs a lot of FPS.", "Lavere verdier gjør bildet uskarpt, høyere koster mye FPS.");
        Add(d, "Removes clutter in team fights and boosts FPS.", "Fjerner rot i lagkamper og gir mer FPS.");
        Add(d, "Lowers system latency in close-range fights.", "Senker systemforsinkelsen i nærkamper.");
        Add(d, "Lower scaling blurs heads at range.", "Lavere skalering gjør hoder på avstand uskarpe.");
        Add(d, "Costs little FPS until VRAM runs out.", "Koster lite FPS helt til VRAM-en er full.");
        Add(d, "Keeps the screen clear when aiming.", "Holder bildet klart når du sikter.");
        Add(d, "Darkens corners where opponents hide.", "Gjør hjørner der motstandere gjemmer seg mørkere.");
        Add(d, "Lowest latency and steadiest frame pacing.", "Lavest forsinkelse og jevnest bildetakt.");
        Add(d, "Higher FPS lowers input delay for clicks and skill shots.", "Høyere FPS gir mindre forsinkelse på klikk og skill shots.");
        Add(d, "Keeps team fights readable and FPS stable.", "Holder lagkamper oversiktlige og FPS-en stabil.");
        Add(d, "Frees CPU and GPU time without hiding information.", "Frigjør prosessor- og GPU-tid uten å skjule informasjon.");
        Add(d, "Small FPS gain; edges matter little in a top-down view.", "Liten FPS-gevinst. Kanter betyr lite når du ser ovenfra.");
        Add(d, "Removes decorative map elements that add nothing to gameplay.", "Fjerner pynt på kartet som ikke tilfører spillet noe.");
        Add(d, "Lowest latency.", "Lavest forsinkelse.");
        Add(d, "Higher FPS makes touches and aerials more responsive.", "Høyere FPS gjør touches og aerials mer responsive.");
        Add(d, "Lower render quality runs the game at reduced resolution and blurs the ball.", "Lavere renderkvalitet kjører spillet i redusert oppløsning og gjør ballen uskarp.");
        Add(d, "Cuts visual load while keeping the ball and cars clear.", "Reduserer grafikkbelastningen og holder ballen og bilene tydelige.");
        Add(d, "Removes clutter and frees up FPS.", "Fjerner rot og gir mer FPS.");
        Add(d, "Saves FPS; the cost of jagged edges is small at speed.", "Sparer FPS. Hakkete kanter merkes lite i høy fart.");
        Add(d, "Lowers system latency in hectic fights.", "Senker systemforsinkelsen i hektiske kamper.");
        Add(d, "Rivals is demanding; a steady cap avoids stutters in big team fights.", "Rivals er krevende, og en stabil grense unngår hakking i store lagkamper.");
        Add(d, "A sizable FPS boost with minimal blur; avoid Performance modes.", "Et godt FPS-løft med minimal uskarphet. Unngå Performance-modusene.");
        Add(d, "Adds latency, which hurts in competitive play.", "Gir ekstra forsinkelse, noe som er en ulempe i konkurransespill.");
        Add(d, "The heaviest settings, with little gameplay value.", "De tyngste innstillingene, med liten verdi for spillingen.");
        Add(d, "Less visual noise from abilities in team fights.", "Mindre visuell støy fra evner i lagkamper.");

        // Anti-cheat readiness summaries.
        Add(d, "Your PC meets the security requirements of Riot Vanguard and FACEIT.", "PC-en din oppfyller sikkerhetskravene til Riot Vanguard og FACEIT.");
        // HealthSummaries yields 3 × 2 × 3 security cases times 4 anti-cheat endings, 72
        // sentences, added after the all-requirements-met sentence above.
        foreach (var (en, nb) in HealthSummaries())
        {
            Add(d, en, nb);
        }

        // Benchmark errors.
        Add(d, "Before", "Før");
        Add(d, "After", "Etter");
        // Benchmark error texts; the forms with a process name or a tool message tail are patterns
        // in AddCorePatterns.
        Add(d, "PresentMon not found. Place PresentMon.exe in the tools folder next to AlsaLia.exe.",
            "Fant ikke PresentMon. Legg PresentMon.exe i tools-mappen ved siden av AlsaLia.exe.");
        Add(d, "That process name is not valid.", "Prosessnavnet er ikke gyldig.");
        Add(d, "PresentMon could not be started.", "PresentMon kunne ikke startes.");
        // This bare sentence is a key, and the pattern with the optional tail in AddCorePatterns
        // also matches exactly this text, with an empty tail.
        Add(d, "PresentMon stopped before capturing any frames.", "PresentMon stoppet før noen bilder ble registrert.");
        Add(d, "No frames were captured.", "Ingen bilder ble registrert.");
        Add(d, "The benchmark did not complete any frames.", "Ytelsestesten fullførte ingen bilder.");
    }

    // Yields every session summary as (En, Nb). With a closed-apps text the list of closed
    // apps is fixed to it, so the results can be turned into patterns.
    private static IEnumerable<(string En, string Nb)> SessionSummaries(string? closedEn, string? closedNb)
    {
        (string? En, string? Nb)[] power =
        {
            (null, null),
            ("power plan unchanged", "strømplan uendret"),
            ("power plan kept on Balanced (X3D CPU)", "strømplan beholdt på Balansert (X3D-prosessor)"),
            ("power plan already on high performance", "strømplanen står allerede på høy ytelse"),
            ("no high-performance power plan on this PC", "ingen strømplan for høy ytelse på denne PC-en"),
            ("high-performance power plan", "strømplan for høy ytelse"),
        };
        (string? En, string? Nb)[] boosted =
        {
            (null, null),
            ("high priority", "høy prioritet"),
            ("priority unchanged (game protected)", "prioritet uendret (spillet er beskyttet)"),
        };
        (string? En, string? Nb)[] closed = closedEn == null
            ? new (string?, string?)[] { (null, null), ("no apps to close", "ingen apper å lukke") }
            : new (string?, string?)[] { (closedEn, closedNb) };

        // The nested loops walk power × boosted × closed in that order, so fragments always appear
        // power first, then priority, then apps, and a null fragment is left out. With the default
        // closed list that gives 6 × 3 × 2 = 36 combinations, one of them all null.
        foreach (var powerPart in power)
        {
            foreach (var boostedPart in boosted)
            {
                foreach (var closedPart in closed)
                {
                    // Nulls are dropped before joining, so missing parts leave no empty ' · '
                    // gaps: (null, 'high priority', null) gives just 'high priority'.
                    var enParts = new[] { powerPart.En, boostedPart.En, closedPart.En }.Where(x => x != null).ToList();
                    var nbParts = new[] { powerPart.Nb, boostedPart.Nb, closedPart.Nb }.Where(x => x != null).ToList();
                    // Only the all-null combination is skipped, since it would give an empty
                    // sentence; with a closed text set, every combination has at least that part.
                    if (enParts.Count == 0)
                    {
                        continue;
                    }

                    // The parts are joined with ' · ', the first letter is raised and a period is
                    // added. Example: 'power plan unchanged' and 'no apps to close' give 'Power
                    // plan unchanged · no apps to close.' and 'Strømplan uendret · ingen apper å
                    // lukke.'
                    yield return (CoreCapitalize(string.Join(" · ", enParts)) + ".",
                        CoreCapitalize(string.Join(" · ", nbParts)) + ".");
                }
            }
        }
    }

    /// <summary>
    /// Uppercases only the first character, culture-invariantly, and leaves the rest as it is. An
    /// empty string is returned unchanged, so s[0] is never read on it. 'strømplan' becomes
    /// 'Strømplan'.
    /// </summary>
    private static string CoreCapitalize(string s)
    {
        return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];
    }

    /// <summary>
    /// Joins all but the last item with ', ' and puts the given connector before the last. ['a',
    /// 'b', 'c'] with ' and ' gives 'a, b and c', and two items give 'a and b'. A single item is
    /// returned alone. The list must not be empty: items[^1] would then throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static string JoinList(List<string> items, string and)
    {
        if (items.Count == 1)
        {
            return items[0];
        }

        return string.Join(", ", items.Take(items.Count - 1)) + and + items[^1];
    }

    /// <summary>
    /// Lists every mix of the three security states with each anti-cheat ending, 3 × 2 × 3 × 4 = 72
    /// pairs. The Norwegian ending uses NbAffected, whose verb comes before the subject, because a
    /// clause after så puts the verb second.
    /// </summary>
    private static IEnumerable<(string En, string Nb)> HealthSummaries()
    {
        (string? En, string? Nb)[] tpm =
        {
            (null, null),
            ("TPM 2.0 could not be checked", "TPM 2.0 kunne ikke kontrolleres"),
            ("TPM 2.0 is off", "TPM 2.0 er av"),
        };
        (string? En, string? Nb)[] secureBoot =
        {
            (null, null),
            ("Secure Boot is off", "Sikker oppstart er av"),
        };
        (string? En, string? Nb)[] hvci =
        {
            (null, null),
            ("Memory Integrity needs a restart to turn on", "Minneintegritet trenger en omstart for å bli slått på"),
            ("Memory Integrity is off", "Minneintegritet er av"),
        };
        (string En, string Nb, string NbAffected)[] anticheat =
        {
            ("Riot Vanguard (Valorant) and FACEIT may refuse to start", "Riot Vanguard (Valorant) og FACEIT kan nekte å starte", "kan Riot Vanguard (Valorant) og FACEIT nekte å starte"),
            ("Riot Vanguard (Valorant) may refuse to start", "Riot Vanguard (Valorant) kan nekte å starte", "kan Riot Vanguard (Valorant) nekte å starte"),
            ("Riot Vanguard (Valorant) may refuse to start on Windows 11", "Riot Vanguard (Valorant) kan nekte å starte på Windows 11", "kan Riot Vanguard (Valorant) nekte å starte på Windows 11"),
            ("FACEIT may refuse to start", "FACEIT kan nekte å starte", "kan FACEIT nekte å starte"),
        };

        // The loops run TPM, Secure Boot, Memory Integrity, then anti-cheat, and the states inside
        // each sentence keep that same sequence.
        foreach (var tpmCase in tpm)
        {
            foreach (var sb in secureBoot)
            {
                foreach (var hv in hvci)
                {
                    foreach (var ac in anticheat)
                    {
                        // The null-forgiving ! only narrows the type after the filter and has no
                        // effect at runtime.
                        var enOff = new[] { tpmCase.En, sb.En, hv.En }.Where(x => x != null).Select(x => x!).ToList();
                        var nbOff = new[] { tpmCase.Nb, sb.Nb, hv.Nb }.Where(x => x != null).Select(x => x!).ToList();
                        // When every state is fine, only the ending and a period are returned,
                        // once for each of the 4 endings.
                        if (enOff.Count == 0)
                        {
                            yield return (ac.En + ".", ac.Nb + ".");
                            continue;
                        }

                        // Example with TPM off, Secure Boot fine, Memory Integrity off and any
                        // ending: 'TPM 2.0 is off and Memory Integrity is off, so ' plus the
                        // ending and a period. The Norwegian joins with ' og ' and continues ', så
                        // ' plus the NbAffected form, which begins with kan.
                        yield return (CoreCapitalize(JoinList(enOff, " and ")) + ", so " + ac.En + ".",
                            CoreCapitalize(JoinList(nbOff, " og ")) + ", så " + ac.NbAffected + ".");
                    }
                }
            }
        }
    }
}
