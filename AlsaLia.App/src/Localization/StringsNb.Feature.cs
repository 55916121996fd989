/*
 * Registers Norwegian texts for several feature areas: the Network page, the input tools with the
 * display-overlay tweak, the GPU driver tweaks and one laptop preset label. Each entry is keyed by
 * its English text through Add. Register calls AddFeatureNetwork, AddFeatureInput,
 * AddFeatureNvidia and then AddFeatureProfiles in that order, after the shell, page and core
 * texts, so a key already added there, such as 'Network', keeps its first translation. Format
 * items like {0} and {1} appear unchanged in every Norwegian value.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    // ---------- Network ----------
    private static void AddFeatureNetwork(Dictionary<string, string> d)
    {
        // 'Network' is also registered in AddPagesA with the same Norwegian word. That earlier
        // entry is the one stored.
        Add(d, "Network", "Nettverk");
        Add(d, "Test your ping, jitter and packet loss, find your closest game servers and speed up DNS.",
            "Test ping, jitter og pakketap, finn de nærmeste spillserverne og gjør DNS raskere.");
        Add(d, "CONNECTION QUALITY", "TILKOBLINGSKVALITET");
        Add(d, "Run network test", "Kjør nettverkstest");
        Add(d, "Run a test to check your connection.", "Kjør en test for å sjekke tilkoblingen din.");
        // The 5 seconds are literal text in both key and value rather than a format item.
        Add(d, "Testing… this takes about 5 seconds.", "Tester … dette tar omtrent 5 sekunder.");
        Add(d, "PING (INTERNET)", "PING (INTERNETT)");
        Add(d, "JITTER", "JITTER");
        Add(d, "How much your ping jumps", "Hvor mye pingen hopper");
        Add(d, "PACKET LOSS", "PAKKETAP");
        // Norwegian writes a space before the percent sign. 'Bør være 0 %' has it, and '{0}% loss'
        // below becomes '{0} % tap'.
        Add(d, "Should be 0 %", "Bør være 0 %");
        Add(d, "YOUR ROUTER", "RUTEREN DIN");
        // Two format items: {0} is the loss figure and {1} the jitter, kept in the same order in
        // both languages.
        Add(d, "{0}% loss · jitter {1}", "{0} % tap · jitter {1}");
        // max becomes maks; min is the same word in both languages.
        Add(d, "min {0} · max {1}", "min {0} · maks {1}");
        Add(d, "No answer", "Ingen svar");
        Add(d, "Your router doesn't answer ping (that's normal for some routers).",
            "Ruteren svarer ikke på ping (det er normalt for noen rutere).");
        Add(d, "AlsaLia couldn't reach the internet. Check your cable or Wi-Fi.",
            "AlsaLia fikk ikke kontakt med internett. Sjekk kabelen eller Wi-Fi.");
        Add(d, "Your connection is great for online games.", "Tilkoblingen din er supert for onlinespill.");
        Add(d, "Your connection is fine, with a few small spikes.", "Tilkoblingen din er grei, med noen små hopp.");
        // The gaming terms rubber-banding and missed shots are paraphrased as plain Norwegian
        // descriptions.
        Add(d, "Packet loss detected: you may see rubber-banding and missed shots.",
            "Pakketap funnet: du kan oppleve at du blir dratt tilbake og at skudd ikke treffer.");
        Add(d, "Your ping jumps a lot (high jitter), which feels like lag spikes in games.",
            "Pingen hopper mye (høy jitter), som føles som lagg i spill.");
        Add(d, "High ping to the internet. Games will feel delayed.", "Høy ping ut på internett. Spill vil føles forsinket.");
        Add(d, "The delay starts between your PC and your router.", "Forsinkelsen oppstår mellom PC-en og ruteren din.");
        Add(d, "The test failed. Try again.", "Testen feilet. Prøv igjen.");
        Add(d, "You are on Wi-Fi. A network cable usually gives lower jitter and no packet loss. If you must use Wi-Fi, use the 5 GHz or 6 GHz band and sit closer to the router.",
            "Du er på Wi-Fi. En nettverkskabel gir som regel lavere jitter og ikke pakketap. Må du bruke Wi-Fi, bruk 5 GHz- eller 6 GHz-båndet og sitt nærmere ruteren.");
        Add(d, "GAME SERVER REGIONS", "SPILLSERVER-REGIONER");
        Add(d, "Test regions", "Test regioner");
        // The Norwegian spells out round trip as the time a packet takes there and back.
        Add(d, "Round trip from your PC to the data centers where many games host their servers. Lower is better.",
            "Tiden en pakke bruker fra PC-en din til datasentrene der mange spill har serverne sine, og tilbake. Lavere er bedre.");
        Add(d, "No region answered. A firewall or VPN may be blocking the test.",
            "Ingen region svarte. En brannmur eller VPN kan blokkere testen.");
        // Going by the English wording, {0} is the closest region and {1} its round trip. The
        // Norwegian keeps both items in the same order.
        Add(d, "Closest: {0} at {1}. Pick this region in games that let you choose.",
            "Nærmest: {0} med {1}. Velg denne regionen i spill som lar deg velge.");
        // Region names map to themselves where Norwegian uses the same spelling. Only names with a
        // Norwegian form, such as Ireland and the US regions, change.
        Add(d, "Stockholm", "Stockholm");
        Add(d, "Frankfurt", "Frankfurt");
        Add(d, "Ireland", "Irland");
        Add(d, "London", "London");
        Add(d, "Paris", "Paris");
        Add(d, "Virginia (US East)", "Virginia (USA øst)");
        Add(d, "Ohio (US Central)", "Ohio (USA sentralt)");
        Add(d, "Oregon (US West)", "Oregon (USA vest)");
        Add(d, "São Paulo", "São Paulo");
        Add(d, "Bahrain (Middle East)", "Bahrain (Midtøsten)");
        Add(d, "Singapore", "Singapore");
        Add(d, "Tokyo", "Tokyo");
        Add(d, "Sydney", "Sydney");
        // Game hints keep every game name untouched and translate only the connecting words,
        // adding og before the final item.
        Add(d, "Fortnite, Apex, Rust, many EU games", "Fortnite, Apex, Rust og mange EU-spill");
        Add(d, "Fortnite (EU), PUBG, many EU games", "Fortnite (EU), PUBG og mange EU-spill");
        Add(d, "Fortnite, Rocket League, many EU games", "Fortnite, Rocket League og mange EU-spill");
        Add(d, "Many EU games", "Mange EU-spill");
        Add(d, "Fortnite (NA East), most NA games", "Fortnite (NA øst) og de fleste NA-spill");
        Add(d, "Fortnite (NA Central)", "Fortnite (NA sentralt)");
        Add(d, "Fortnite (NA West)", "Fortnite (NA vest)");
        Add(d, "Brazil servers", "Servere i Brasil");
        Add(d, "Middle East servers", "Servere i Midtøsten");
        Add(d, "Asia servers", "Servere i Asia");
        Add(d, "Oceania servers", "Servere i Oseania");
        Add(d, "DNS SPEED", "DNS-HASTIGHET");
        Add(d, "Test DNS", "Test DNS");
        // The example domain name is literal text in both key and value.
        Add(d, "DNS turns names like steampowered.com into addresses. A faster DNS makes launchers and stores connect quicker. It does not change your in-game ping.",
            "DNS gjør navn som steampowered.com om til adresser. En raskere DNS gjør at launchere og butikker kobler til raskere. Den endrer ikke pingen i spill.");
        Add(d, "FASTEST", "RASKEST");
        Add(d, "IN USE", "I BRUK");
        Add(d, "Use", "Bruk");
        Add(d, "Go back to my original DNS", "Gå tilbake til min opprinnelige DNS");
        Add(d, "DNS set to {0}", "DNS satt til {0}");
        // Undo Center becomes Angresenter, the same translation the 'Undo Center' key gets in
        // AddShell and AddFirstRun.
        Add(d, "Every change can be undone here or in the Undo Center.",
            "Alle endringer kan angres her eller i Angresenter.");
        // The two 'You're using' keys differ only after {0}, and each needs its own entry.
        Add(d, "You're using {0} DNS.", "Du bruker {0} DNS.");
        Add(d, "You're using {0} (usually your router or internet provider).",
            "Du bruker {0} (vanligvis ruteren eller internettleverandøren din).");
        Add(d, "Your current DNS", "Din nåværende DNS");
        Add(d, "Usually the fastest. Doesn't log your IP.", "Som regel raskest. Lagrer ikke IP-adressen din.");
        Add(d, "Fast and reliable everywhere.", "Rask og stabil overalt.");
        Add(d, "Blocks known malware domains.", "Blokkerer kjente skadevaredomener.");
        Add(d, "Use a faster DNS", "Bruk en raskere DNS");
        // The default resolver name is fixed text in both languages, so a different default would
        // need both strings edited.
        Add(d, "Switches your DNS to a fast public resolver (Cloudflare by default; pick another on the Network page). Launchers, stores and browsers look up servers faster. It does not lower your in-game ping.",
            "Bytter DNS til en rask offentlig tjeneste (Cloudflare som standard, velg en annen på Nettverk-siden). Launchere, butikker og nettlesere finner servere raskere. Det senker ikke pingen i spill.");
        Add(d, "Faster lookups, no change to ping", "Raskere oppslag, ingen endring i ping");
        // Nettverkskort is the word used for network adapter here and in the power-saving tweak
        // below.
        Add(d, "No active network adapter was found.", "Fant ingen aktivt nettverkskort.");
        Add(d, "Turn off network adapter power saving", "Slå av strømsparing på nettverkskortet");
        // The Norwegian describes idle as the PC having stood still, not the adapter.
        Add(d, "Stops Windows from switching off your Ethernet or Wi-Fi adapter to save power, which can cause short disconnects or lag spikes after idle moments.",
            "Hindrer Windows i å slå av Ethernet- eller Wi-Fi-kortet for å spare strøm, noe som kan gi korte brudd eller lagg etter at PC-en har stått stille.");
        Add(d, "Small, prevents rare drops", "Liten, hindrer sjeldne brudd");
    }

    // ---------- Input, NVIDIA ----------
    private static void AddFeatureInput(Dictionary<string, string> d)
    {
        // The overlay tweak's name, description and impact are registered in AddFeatureInput,
        // together with the mouse polling texts.
        Add(d, "Disable Multiplane Overlay (MPO)", "Slå av Multiplane Overlay (MPO)");
        Add(d, "Turns off a Windows display feature that can cause flickering, black screens or stutter on some NVIDIA and multi-monitor setups. Only use it as a fix: without those problems it changes nothing, and on the newest Windows 11 versions it may have no effect.",
            "Slår av en skjermfunksjon i Windows som kan gi flimring, svarte skjermer eller hakking på noen NVIDIA- og flerskjermoppsett. Bruk den bare som en fiks: uten slike problemer endrer den ingenting, og på de nyeste Windows 11-versjonene har den kanskje ingen effekt.");
        Add(d, "Fix for flicker and stutter, otherwise none", "Fiks for flimring og hakking, ellers ingen");
        Add(d, "INPUT TOOLS", "INPUT-VERKTØY");
        Add(d, "MOUSE POLLING RATE", "MUSENS POLLING-RATE");
        Add(d, "Check how often your mouse reports to the PC", "Sjekk hvor ofte musen din sender signal til PC-en");
        // The 4 seconds and 1000 Hz are literal text, not format items.
        Add(d, "Press Start, then move your mouse fast in circles for 4 seconds. Gaming mice usually run at 1000 Hz or more.",
            "Trykk Start, og beveg musen raskt i sirkler i 4 sekunder. Gamingmus går som regel på 1000 Hz eller mer.");
        Add(d, "Start", "Start");
        Add(d, "Test again", "Test igjen");
        Add(d, "Windows didn't allow the mouse test.", "Windows tillot ikke musetesten.");
        Add(d, "Move your mouse fast in circles…", "Beveg musen raskt i sirkler …");
        // {0} is the seconds left; the Norwegian keeps the unit s.
        Add(d, "{0} s left", "{0} s igjen");
        Add(d, "Not enough movement. Try again and keep the mouse moving.",
            "For lite bevegelse. Prøv igjen og hold musen i bevegelse.");
        // This result line and 'Average {0}, peak {1}.' below keep their format items where the
        // English has them; only the surrounding words change.
        Add(d, "Your mouse runs at about {0}", "Musen din går på omtrent {0}");
        Add(d, "Average {0}, peak {1}.", "Snitt {0}, topp {1}.");
        // These three verdicts are whole-sentence keys with no format items.
        Add(d, "That's slow for gaming. If your mouse software allows it, set 1000 Hz.",
            "Det er tregt for gaming. Sett 1000 Hz hvis programvaren til musen tillater det.");
        Add(d, "Fine, but most gaming mice can do 1000 Hz in their software.",
            "Greit, men de fleste gamingmus kan settes til 1000 Hz i programvaren sin.");
        Add(d, "Great for gaming.", "Supert for gaming.");
    }

    private static void AddFeatureNvidia(Dictionary<string, string> d)
    {
        // Only On after the colon becomes På; the driver setting name stays in English.
        Add(d, "NVIDIA Low Latency Mode: On", "NVIDIA Low Latency Mode: På");
        // The English semicolon before the in-game advice becomes a dash in the Norwegian.
        Add(d, "Tells the NVIDIA driver to queue only one frame ahead, which lowers input lag when your GPU is the bottleneck. Games with NVIDIA Reflex ignore this setting; turn Reflex on in those games instead.",
            "Ber NVIDIA-driveren om å ligge bare ett bilde foran, noe som gir mindre input lag når skjermkortet er flaskehalsen. Spill med NVIDIA Reflex ignorerer denne innstillingen – slå på Reflex i de spillene i stedet.");
        Add(d, "Lower input lag in GPU-heavy games", "Mindre input lag i GPU-tunge spill");
        Add(d, "NVIDIA power: Prefer maximum performance", "NVIDIA-strøm: Foretrekk maksimal ytelse");
        Add(d, "Keeps the graphics card at high clocks instead of letting it slow down between frames, which can smooth out frame times in some games. The GPU uses more power and runs warmer at idle.",
            "Holder skjermkortet på høy klokkefrekvens i stedet for å la det senke farten mellom bildene, noe som kan gi jevnere bildetider i noen spill. Skjermkortet bruker mer strøm og blir varmere når PC-en står i ro.");
        // Here too the semicolon becomes a dash, and Liten describes the impact as small.
        Add(d, "Small, steadier frame times; more power use", "Liten, jevnere bildetider – mer strømbruk");
        // Three failure texts for the GPU driver tweaks. The pattern for numbered driver errors is
        // in AddFeaturePatterns.
        Add(d, "This setting needs an NVIDIA graphics card with its driver installed.",
            "Denne innstillingen krever et NVIDIA-skjermkort med driveren installert.");
        Add(d, "No NVIDIA driver found.", "Fant ingen NVIDIA-driver.");
        Add(d, "This NVIDIA driver doesn't support driver settings.",
            "Denne NVIDIA-driveren støtter ikke driverinnstillinger.");
    }

    private static void AddFeatureProfiles(Dictionary<string, string> d)
    {
        // 'Laptop' maps to itself, and the Norwegian keeps the loanword.
        Add(d, "Laptop", "Laptop");
        // tweaks stays a loanword here, while the shell and page texts use justeringer.
        Add(d, "Select safe tweaks that do not raise power use or heat – good for laptops", "Velg trygge tweaks som ikke øker strømbruk eller varme – bra for laptoper");
    }
}
