/*
 * Registers the Norwegian texts of the Games page, covering the Auto-Boost profiles, the
 * recommended settings and the status lines, each keyed by its English text through Add. Register
 * reaches it as the first call in AddPagesB, after AddShell and AddPagesA, so a key those already
 * added, such as 'Go Pro' or 'Unlock with AlsaLia Boost Pro', keeps its earlier translation, which
 * here is the same text. Counts come as singular and plural keys.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    // ---------- Games page ----------
    private static void AddGames(Dictionary<string, string> d)
    {
        // On this page Auto-Boost is spelled out as Automatisk boost, while 'Auto-Boost turned off
        // for {0}' in AddFirstRun keeps the word Auto-Boost.
        Add(d, "Auto-Boost", "Automatisk boost");
        Add(d, "Recommended settings", "Anbefalte innstillinger");
        Add(d, "Auto-Boost while gaming", "Automatisk boost når du spiller");
        Add(d, "Unlock with AlsaLia Boost Pro", "Lås opp med AlsaLia Boost Pro");
        Add(d, "Auto-Boost is part of AlsaLia Boost Pro", "Automatisk boost er en del av AlsaLia Boost Pro");
        Add(d, "Look around and see what each profile would do. Upgrade to switch profiles on. Recommended settings stay free.",
            "Se deg rundt og se hva hver profil ville gjort. Oppgrader for å slå på profiler. Anbefalte innstillinger er fortsatt gratis.");
        // 'Go Pro' is also in AddShell with the same Norwegian, and the AddShell entry is the one
        // stored.
        Add(d, "Go Pro", "Oppgrader til Pro");
        Add(d, "YOUR GAMES", "DINE SPILL");
        // Both key and value begin with a space, which has to stay for the key to match.
        Add(d, " enabled", " aktivert");
        Add(d, "Game profiles are not available in this version.", "Spillprofiler er ikke tilgjengelige i denne versjonen.");
        Add(d, "BOOSTING", "BOOSTER");
        Add(d, "Boost this game automatically", "Boost dette spillet automatisk");
        Add(d, "Profile details", "Profildetaljer");
        Add(d, "High CPU priority", "Høy CPU-prioritet");
        // The 'never Realtime' promise stays in parentheses as aldri sanntid.
        Add(d, "Sets the game to High priority (never Realtime) so Windows schedules it ahead of background apps.",
            "Setter spillet til høy prioritet (aldri sanntid), så Windows prioriterer det foran bakgrunnsapper.");
        Add(d, "Power boost", "Strømboost");
        // Balanced is written Balansert, the same name the plan notes in AddCore and
        // AddCorePatterns use.
        Add(d, "Switches to a high-performance power plan while you play and back afterwards. Skipped on dual-CCD Ryzen X3D CPUs, which need Balanced.",
            "Bytter til en strømplan for høy ytelse mens du spiller, og tilbake etterpå. Hoppes over på Ryzen X3D-CPU-er med to CCD-er, som trenger Balansert.");
        Add(d, "CLOSE WHILE GAMING", "LUKK MENS DU SPILLER");
        // The English has no subject here, and the Norwegian keeps that subjectless form with
        // 'Blir bedt'.
        Add(d, "Asked to close politely, like clicking X, so you can still save. System, security, audio and anti-cheat apps are never touched.",
            "Blir bedt pent om å lukke, som når du klikker X, så du rekker å lagre. System-, sikkerhets-, lyd- og anti-cheat-apper røres aldri.");
        Add(d, "Add app", "Legg til app");
        Add(d, "RUNNING APPS", "ÅPNE APPER");
        Add(d, "Looking for open apps…", "Ser etter åpne apper …");
        Add(d, "No other apps with a window are open right now. Start the app, then try again.",
            "Ingen andre apper med vindu er åpne akkurat nå. Start appen og prøv igjen.");
        Add(d, "No apps yet. Browsers, launchers you don't need and chat apps are good candidates.",
            "Ingen apper ennå. Nettlesere, launchere du ikke trenger og chatteapper er gode kandidater.");
        Add(d, "Don't close this app", "Ikke lukk denne appen");
        // The 3-second interval is literal text in this key and in both 'set up' status keys
        // below, written 'hvert 3. sekund' with the Norwegian ordinal dot.
        Add(d, "AlsaLia checks the list of running programs every 3 seconds. It never injects into games, never touches anti-cheat and never kills apps. If AlsaLia or Windows closes mid-game, the power plan is put back at the next start.",
            "AlsaLia sjekker listen over kjørende programmer hvert 3. sekund. Den injiserer aldri noe i spill, rører aldri anti-cheat og dreper aldri apper. Hvis AlsaLia eller Windows lukkes midt i et spill, settes strømplanen tilbake ved neste oppstart.");

        // Recommended settings.
        Add(d, "CHOOSE A GAME", "VELG ET SPILL");
        // These are the availability notices for recommended settings. 'FREE' is also registered
        // in AddShell as GRATIS.
        Add(d, "Recommended settings are not available in this version.", "Anbefalte innstillinger er ikke tilgjengelige i denne versjonen.");
        Add(d, "Recommended settings are free for everyone", "Anbefalte innstillinger er gratis for alle");
        Add(d, "FREE", "GRATIS");
        Add(d, "SETTING", "INNSTILLING");
        Add(d, "RECOMMENDED", "ANBEFALT");
        Add(d, "WHY", "HVORFOR");
        // GPU NOTES becomes GPU-TIPS rather than a word-for-word translation.
        Add(d, "GPU NOTES", "GPU-TIPS");
        Add(d, "FOR YOUR GPU", "FOR DIN GPU");
        Add(d, "Auto-Boost is a Pro feature", "Automatisk boost er en Pro-funksjon");
        Add(d, "Browse the profiles freely. Upgrade to AlsaLia Boost Pro to switch them on.",
            "Se gjerne gjennom profilene. Oppgrader til AlsaLia Boost Pro for å slå dem på.");

        // Status lines.
        Add(d, "Boosting {0}", "Booster {0}");
        Add(d, "Watching for games", "Følger med på spill");
        Add(d, "Auto-Boost is off", "Automatisk boost er av");
        Add(d, "Auto-Boost is on", "Automatisk boost er på");
        Add(d, "Everything goes back to normal when you close the game.", "Alt går tilbake til normalt når du lukker spillet.");
        Add(d, "Turn on at least one game below.", "Slå på minst ett spill nedenfor.");
        // Singular and plural 'set up' keys; only the plural has {0}.
        Add(d, "1 game set up · checks every 3 seconds", "1 spill satt opp · sjekker hvert 3. sekund");
        Add(d, "{0} games set up · checks every 3 seconds", "{0} spill satt opp · sjekker hvert 3. sekund");
        Add(d, "Turn it on and AlsaLia boosts your PC whenever a game below starts, then puts everything back.",
            "Slå det på, så booster AlsaLia PC-en hver gang et spill nedenfor starter, og setter alt tilbake etterpå.");
        Add(d, "Turn on at least one game below so AlsaLia knows what to watch for.",
            "Slå på minst ett spill nedenfor, så AlsaLia vet hva den skal se etter.");
        Add(d, "AlsaLia boosts your PC when one of your games starts and restores everything when it closes.",
            "AlsaLia booster PC-en når et av spillene dine starter, og setter alt tilbake når det lukkes.");
        Add(d, "Could not start Auto-Boost", "Kunne ikke starte automatisk boost");
        Add(d, "Games run with your normal settings.", "Spill kjører med de vanlige innstillingene dine.");
        // {0} is the game name. The em dash in the English becomes an en dash in the Norwegian, as
        // elsewhere in these tables.
        Add(d, "{0} detected — boost on", "{0} oppdaget – boost på");
        Add(d, "{0} closed — settings restored", "{0} lukket – innstillinger gjenopprettet");
        Add(d, "Could not save {0}", "Kunne ikke lagre {0}");
        Add(d, "High priority", "Høy prioritet");
        // 'Closes 1 app' and 'Closes {0} apps' are separate keys.
        Add(d, "Closes 1 app", "Lukker 1 app");
        Add(d, "Closes {0} apps", "Lukker {0} apper");
        Add(d, "Detect only", "Bare oppdag");
    }
}
