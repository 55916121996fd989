/*
 * Registers Norwegian text in two groups that write into the same dictionary d. The first covers
 * the upgrade dialog: plan labels, feature bullets, checkout notes and key entry hints. The second
 * is a mixed group: sidebar groups and tweak search, several extra tweaks, the frame-capture tool
 * credit and error states, the detected-game strip and update notice, and mouse polling-rate
 * advice. Each Add call pairs an exact English key with its Norwegian value. Register calls
 * AddFeatureUpgrade just before AddFeatureMisc, and both after the shell, page, core and other
 * feature groups. Where a key such as "Close" or "Clear" also appears in one of those earlier
 * groups, the earlier call runs first.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{

    // ---------- Upgrade dialog ----------
    private static void AddFeatureUpgrade(Dictionary<string, string> d)
    {
        // Labels for the plan options and the steps for buying and entering a key in the upgrade
        // dialog.
        Add(d, "Get Pro", "Skaff Pro");
        // An all-caps badge; the Norwegian keeps the capitals.
        Add(d, "BEST VALUE", "BEST VERDI");
        Add(d, "Monthly", "Månedlig");
        Add(d, "Yearly", "Årlig");
        Add(d, "Lifetime", "Livstid");
        // The unit suffixes start with a slash and a space, and the Norwegian abbreviates month to
        // "mnd".
        Add(d, "/ month", "/ mnd");
        Add(d, "/ year", "/ år");
        // Lowercase in both texts, like the suffixes above.
        Add(d, "one time", "én gang");
        Add(d, "Cancel anytime.", "Avslutt når du vil.");
        // The price comparisons here are plain text and have to agree with the plan prices that
        // are shown.
        Add(d, "Half the price of monthly.", "Halv pris av månedlig.");
        Add(d, "Pay once, Pro forever.", "Betal én gang, Pro for alltid.");
        // The Norwegian keeps the loanword "tweaks" here and in the tweak search below, while the
        // core group uses "justeringer" for the same idea.
        Add(d, "Advanced tweaks: NVIDIA low latency, max GPU performance and more",
            "Avanserte tweaks: NVIDIA lav forsinkelse, maks GPU-ytelse og mer");
        Add(d, "Auto-Boost: game profiles that switch on when you start a game",
            "Auto-Boost: spillprofiler som slås på når du starter et spill");
        Add(d, "In-game FPS benchmark with history for every game", "FPS-test i spillet med historikk for hvert spill");
        // The device count of 2 is plain text and appears again in the paste-key hint below; every
        // copy must change together.
        Add(d, "One key works on 2 PCs", "Én nøkkel virker på 2 PC-er");
        Add(d, "Unlock everything in AlsaLia Boost", "Lås opp alt i AlsaLia Boost");
        Add(d, "Every tweak stays measured and reversible. Pick a plan, buy in your browser, then paste the key from your email below.",
            "Alle tweaks er fortsatt målt og kan angres. Velg en plan, kjøp i nettleseren, og lim inn nøkkelen fra e-posten din under.");
        // Ignored, because the shell group already registered "Close".
        Add(d, "Close", "Lukk");
        Add(d, "Buy", "Kjøp");
        // The currency and VAT wording is translated as it stands; no prices appear in these
        // texts.
        Add(d, "Secure checkout by Polar opens in your browser. Prices in USD; VAT is added where required.",
            "Sikker betaling via Polar åpnes i nettleseren. Priser i USD; mva. legges til der det kreves.");
        Add(d, "Already bought Pro?", "Har du allerede kjøpt Pro?");
        Add(d, "Paste the license key from your email. One key works on 2 PCs.",
            "Lim inn lisensnøkkelen fra e-posten din. Én nøkkel virker på 2 PC-er.");
        // This pair is the confirmation once checkout has opened, telling the user the key comes
        // by email and where to paste it.
        Add(d, "Checkout opened in your browser", "Betalingen er åpnet i nettleseren");
        Add(d, "Your license key arrives by email. Paste it below.", "Lisensnøkkelen kommer på e-post. Lim den inn under.");
        Add(d, "No key yet? See the Pro plans", "Ingen nøkkel ennå? Se Pro-planene");
    }

    /// <summary>
    /// Sidebar labels, extra tweaks, PresentMon credit, game detection and mouse polling texts.
    /// </summary>
    private static void AddFeatureMisc(Dictionary<string, string> d)
    {
        // Sidebar groups and search.
        Add(d, "BOOST", "BOOST");
        Add(d, "TOOLS", "VERKTØY");
        Add(d, "SYSTEM", "SYSTEM");
        Add(d, "All", "Alle");
        // "Active", "Off" and "Clear" were registered earlier, so this group's versions, including
        // "Tøm" for "Clear", are never used.
        Add(d, "Active", "Aktiv");
        Add(d, "Off", "Av");
        // The ellipsis is a single character; the Norwegian adds a space before it.
        Add(d, "Search tweaks…", "Søk i tweaks …");
        Add(d, "Clear", "Tøm");
        Add(d, "Clear filters", "Fjern filtre");
        Add(d, "No tweaks match", "Ingen tweaks passer");
        Add(d, "Expand or collapse all groups", "Vis eller skjul alle grupper");
        Add(d, "Show or hide this group", "Vis eller skjul denne gruppen");
        // For example, 3 and 12 give "3 av 12 aktive"; the Norwegian adjective is plural to agree
        // with the count.
        Add(d, "{0} of {1} active", "{0} av {1} aktive");
        // Each extra tweak below is registered as a title, then a description, then usually a
        // short impact line.
        Add(d, "Prioritize games in the multimedia scheduler", "Prioriter spill i multimedia-planleggeren");
        // The percentages in the description (20% to 10%) are fixed text and must match the value
        // the tweak writes.
        Add(d, "Raises the Windows multimedia scheduler (MMCSS) priority for games and lowers how much CPU time it reserves for background tasks (from 20% to 10%).",
            "Gir spill høyere prioritet i Windows' multimedia-planlegger (MMCSS) og senker hvor mye CPU-tid som holdes av til bakgrunnsoppgaver (fra 20 % til 10 %).");
        // Impact lines start with a size word such as Small or No FPS change, followed by a comma
        // and the effect.
        Add(d, "Small, can steady frame times on busy PCs", "Liten, kan gi jevnere frametider på travle PC-er");

        Add(d, "Give the active game more CPU time", "Gi spillet du spiller mer CPU-tid");
        // The key contains escaped double quotes (\"), which must match the English text exactly;
        // the Norwegian replaces them with «».
        Add(d, "Tells the Windows scheduler to favour the app in front (your game) with longer, boosted time slices. This is the same setting as \"Adjust for best performance of: Programs\", tuned for games.",
            "Ber Windows gi appen i forgrunnen (spillet ditt) lengre og forsterkede tidsluker. Samme innstilling som «Juster for best ytelse av: Programmer», tilpasset spill.");
        Add(d, "Small, mostly 1% lows on busy PCs", "Liten, mest 1 % lows på travle PC-er");

        Add(d, "Stop the Sticky Keys pop-up", "Stopp Sticky Keys-vinduet");
        Add(d, "Turns off the shortcuts that open Sticky, Filter and Toggle Keys when you press Shift five times or hold it down, so the pop-up never throws you out of a game. The accessibility features themselves stay available in Settings.",
            "Slår av snarveiene som åpner Sticky, Filter og Toggle Keys når du trykker Shift fem ganger eller holder den inne, så vinduet aldri kaster deg ut av spillet. Selve tilgjengelighetsfunksjonene er fortsatt i Innstillinger.");
        Add(d, "No FPS change, prevents interruptions", "Ingen FPS-endring, hindrer avbrudd");

        // This tweak has a title and a description here but no impact line.
        Add(d, "Don't open Game Bar with the controller button", "Ikke åpne Game Bar med kontrollerknappen");
        Add(d, "Stops the Xbox button on a controller from opening the Game Bar overlay in the middle of a match. Game Bar still opens with Win + G.",
            "Hindrer Xbox-knappen på kontrolleren i å åpne Game Bar midt i en kamp. Game Bar åpnes fortsatt med Win + G.");

        Add(d, "Turn off transparency effects", "Slå av gjennomsiktighet");
        Add(d, "Makes the taskbar, Start and windows solid instead of see-through, so the desktop compositor does less blur work in the background.",
            "Gjør oppgavelinjen, Start og vinduer helfarget i stedet for gjennomsiktige, så Windows gjør mindre uskarphetsarbeid i bakgrunnen.");
        Add(d, "Small, mostly on weaker GPUs and iGPUs", "Liten, mest på svakere og integrerte GPU-er");

        Add(d, "Turn off power throttling", "Slå av strømstruping");
        Add(d, "Stops Windows from moving background and minimized apps to slow, power-saving CPU modes, so voice chat, overlays and launchers stay responsive while you play. Uses more power on laptops.",
            "Hindrer Windows i å sette bakgrunnsapper og minimerte apper i trege strømsparemoduser, så talechat, overlays og launchere svarer raskt mens du spiller. Bruker mer strøm på laptop.");
        Add(d, "Small, smoother multitasking while gaming", "Liten, jevnere multitasking mens du spiller");

        Add(d, "Turn off network throttling for media", "Slå av nettverksstruping for media");
        Add(d, "Removes the Windows limit on how many network packets non-media apps may process while audio or video plays, which can add delay to game traffic when Discord or music is running.",
            "Fjerner Windows-grensen for hvor mange nettverkspakker andre apper får behandle mens lyd eller video spilles, som kan gi forsinkelse i spilltrafikken når Discord eller musikk kjører.");
        Add(d, "Small, can lower ping spikes with voice chat on", "Liten, kan gi færre ping-topper med talechat på");

        Add(d, "Turn off Windows tips and suggestions", "Slå av Windows-tips og forslag");
        // The key contains escaped quotes again; the Norwegian puts «» around the quoted screen
        // name.
        Add(d, "Stops tips, \"get even more out of Windows\" screens, suggested apps and lock screen fun facts. Fewer pop-ups and less background downloading.",
            "Stopper tips, «få enda mer ut av Windows»-skjermer, foreslåtte apper og morsomme fakta på låseskjermen. Færre popups og mindre nedlasting i bakgrunnen.");
        Add(d, "No FPS change, fewer interruptions", "Ingen FPS-endring, færre avbrudd");

        // PresentMon credit and FPS-tool states.
        Add(d, "Includes Intel PresentMon (Copyright Intel Corporation, MIT License) for the in-game FPS benchmark.",
            "Inneholder Intel PresentMon (Copyright Intel Corporation, MIT-lisens) for FPS-testen i spill.");
        // The failure heading and "Try again" make up the frame-capture tool's error state.
        Add(d, "The FPS tool could not start", "FPS-verktøyet kunne ikke starte");
        Add(d, "Try again", "Prøv igjen");

        // Game detection strip.
        Add(d, "Update available", "Oppdatering tilgjengelig");
        // {0} is filled in after lookup, and the Norwegian keeps it at the start of the sentence.
        Add(d, "{0} detected", "{0} oppdaget");
        Add(d, "With Pro, Auto-Boost tunes your PC every time this game starts and puts everything back after.",
            "Med Pro justerer Auto-Boost PC-en hver gang dette spillet starter, og setter alt tilbake etterpå.");
        Add(d, "See Auto-Boost", "Se Auto-Boost");
        Add(d, "Set up Auto-Boost", "Sett opp Auto-Boost");
        // The {0} slot sits mid-sentence in both texts, so a single placeholder covers the whole
        // message.
        Add(d, "Auto-Boost is off. Turn it on to boost {0} automatically next time.",
            "Auto-Boost er av. Slå det på for å booste {0} automatisk neste gang.");
        // The page name "Games" stays in English inside the Norwegian sentence.
        Add(d, "{0} isn't set up for Auto-Boost yet. Turn it on in Games to boost it next time.",
            "{0} er ikke satt opp for Auto-Boost ennå. Slå det på under Games for å booste det neste gang.");
        Add(d, "AlsaLia Boost {0} is available", "AlsaLia Boost {0} er tilgjengelig");
        // The Norwegian names a different download site from the English key.
        Add(d, "Download it from alsalia.app. Your settings and tweaks are kept.",
            "Last den ned fra downloads.example. Innstillingene og tweakene dine beholdes.");

        // Mouse polling advice.
        Add(d, "Too slow for gaming. Set 1000 Hz in your mouse software: aiming feels smoother and it costs nothing.",
            "For tregt for gaming. Sett 1000 Hz i museprogramvaren: siktingen føles jevnere, og det koster ingenting.");
        // The rates these messages mention, such as 1000 Hz and 240 Hz, are fixed text. The
        // Norwegian keeps each figure and uses the same en dash for ranges.
        Add(d, "OK, but set 1000 Hz in your mouse software if it allows it: it is the gaming standard and costs almost no CPU.",
            "OK, men sett 1000 Hz i museprogramvaren hvis den lar deg: det er standarden for gaming og bruker nesten ingen CPU.");
        Add(d, "Great: 1000 Hz is the standard for gaming. Going higher only helps a little, mostly on 240 Hz+ monitors.",
            "Supert: 1000 Hz er standarden for gaming. Høyere hjelper bare litt, mest på skjermer med 240 Hz eller mer.");
        Add(d, "Great. A good balance between smoothness and CPU use.", "Supert. En god balanse mellom jevnhet og CPU-bruk.");
        Add(d, "Very high rate. On this CPU the gain over 1000–2000 Hz is small. If you notice stutter or high CPU use in games, set 2000–4000 Hz in your mouse software.",
            "Veldig høy polling. Med denne prosessoren er gevinsten over 1000–2000 Hz liten. Merker du hakking eller høy CPU-bruk i spill, sett 2000–4000 Hz i museprogramvaren.");
        Add(d, "Very high rate, fine on this PC. If a CPU-heavy game ever stutters, try 4000 Hz in your mouse software.",
            "Veldig høy polling, helt fint på denne PC-en. Hvis et CPU-tungt spill hakker, prøv 4000 Hz i museprogramvaren.");
        // The mouse software names stay unchanged in the Norwegian, and the 4000–8000 Hz range
        // keeps its en dash. In the error text that follows, the executable name is also left as
        // is.
        Add(d, "Change it in your mouse software: Logitech G HUB, Razer Synapse, SteelSeries GG, Corsair iCUE, or your mouse brand's app or web driver. 4000–8000 Hz usually needs the cable or the included high-speed dongle.",
            "Endre det i museprogramvaren: Logitech G HUB, Razer Synapse, SteelSeries GG, Corsair iCUE eller appen/nettsiden til musemerket ditt. 4000–8000 Hz krever som regel kabel eller den medfølgende hurtig-dongelen.");

        // PresentMon error from the FPS tool setup.
        Add(d, "AlsaLia could not prepare its FPS tool. Make sure AlsaLia runs as administrator and that your antivirus did not block PresentMon.exe, then try again.",
            "AlsaLia fikk ikke klargjort FPS-verktøyet. Sjekk at AlsaLia kjører som administrator og at antivirus ikke har blokkert PresentMon.exe, og prøv igjen.");
    }
}
