/*
 * Registers the Norwegian texts for the Debloat page and its app catalog, keyed by English text
 * through Add, which keeps the first translation given for a key. Register calls it after
 * AddShell, the page functions, AddCore and the network, input and driver functions, so a key
 * already present there keeps the earlier translation. The catalog part maps app names and
 * one-line descriptions. Some names map to themselves, and brand names stay as written inside the
 * Norwegian descriptions.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    private static void AddFeatureDebloat(Dictionary<string, string> d)
    {
        // The page title becomes the phrase 'Fjern bloat', keeping bloat as a loanword.
        Add(d, "Debloat", "Fjern bloat");
        Add(d, "Remove preinstalled apps you never use. Each one can be reinstalled from Microsoft Store.",
            "Fjern forhåndsinstallerte apper du aldri bruker. Alle kan installeres igjen fra Microsoft Store.");
        Add(d, "AlsaLia only shows apps from a checked list of preinstalled extras. Microsoft Store, Xbox and gaming services, Windows Security, Edge and your drivers are never touched. Apps are removed for your account only.",
            "AlsaLia viser bare apper fra en kontrollert liste over forhåndsinstallerte ekstra-apper. Microsoft Store, Xbox og spilltjenester, Windows-sikkerhet, Edge og driverne dine blir aldri rørt. Appene fjernes bare for din konto.");
        // This notice, the similar one in AddCore and the one in AddShell all cover a run started
        // with another account's admin password. The Norwegian keeps the same cause-then-effect
        // order in one sentence.
        Add(d, "AlsaLia was started with another account's admin password, so it can't remove apps from your account.",
            "AlsaLia ble startet med administratorpassordet til en annen konto, så den kan ikke fjerne apper fra din konto.");
        Add(d, "PREINSTALLED APPS", "FORHÅNDSINSTALLERTE APPER");
        Add(d, "Select recommended", "Velg anbefalte");
        Add(d, "Select none", "Velg ingen");
        Add(d, "SAFE TO REMOVE", "TRYGT Å FJERNE");
        // The bare 'selected' key is distinct from '{0} selected' in AddClean. This one has no
        // format item and translates to the same word, valgt.
        Add(d, "selected", "valgt");
        Add(d, "Remove selected", "Fjern valgte");
        Add(d, "Yes, remove them", "Ja, fjern dem");
        Add(d, "REMOVED BY ALSALIA", "FJERNET AV ALSALIA");
        Add(d, "Reinstall from Microsoft Store", "Installer igjen fra Microsoft Store");
        Add(d, "Looking for preinstalled apps…", "Ser etter forhåndsinstallerte apper …");
        Add(d, "No bloatware found. Your PC is already clean.", "Fant ingen bloatware. PC-en din er allerede ryddig.");
        Add(d, "Found {0} preinstalled apps.", "Fant {0} forhåndsinstallerte apper.");
        Add(d, "Couldn't read the installed apps. Try again.", "Kunne ikke lese de installerte appene. Prøv igjen.");
        // In these count messages {0} is the first and only format item. The Norwegian question
        // moves it after the verb but keeps index 0.
        Add(d, "Remove {0} apps from your account? You can reinstall any of them from Microsoft Store later.",
            "Fjerne {0} apper fra kontoen din? Du kan installere hvilken som helst av dem igjen fra Microsoft Store senere.");
        Add(d, "Removing {0}…", "Fjerner {0} …");
        Add(d, "Removed {0} apps.", "Fjernet {0} apper.");
        // Two format items: {0} sits where the English count of removed apps sits, and {1} where
        // the names that could not be removed follow. Both keep their indexes in the Norwegian.
        Add(d, "Removed {0} apps. Couldn't remove: {1}.", "Fjernet {0} apper. Kunne ikke fjerne: {1}.");
        // Same text as the entry two lines up but without the final period. The keys differ only
        // by that period, so both are needed.
        Add(d, "Removed {0} apps", "Fjernet {0} apper");
        // The English switches from 'any of them' to 'it'; the Norwegian uses the singular appen
        // throughout.
        Add(d, "Reinstall any of them from Microsoft Store if you miss it.",
            "Installer appen igjen fra Microsoft Store hvis du savner den.");
        Add(d, "Windows couldn't list the installed apps.", "Windows klarte ikke å liste opp de installerte appene.");

        // Catalog entries.
        Add(d, "Microsoft Store", "Microsoft Store");
        // Catalog descriptions are short one-liners. Where the English names a product or brand,
        // the Norwegian keeps that name untranslated.
        Add(d, "News feed app. The news in the taskbar widgets is separate.", "Nyhetsapp. Nyhetene i widgetene på oppgavelinjen er noe annet.");
        Add(d, "Weather", "Vær");
        Add(d, "Weather app.", "Værapp.");
        Add(d, "Bing search app.", "Bing-søkeapp.");
        Add(d, "Get Help", "Få hjelp");
        Add(d, "Microsoft's support chat app.", "Microsofts kundestøtte-chat.");
        Add(d, "Tips", "Tips");
        Add(d, "Windows tips and tutorials.", "Tips og veiledninger for Windows.");
        Add(d, "Card games with ads.", "Kortspill med reklame.");
        Add(d, "People", "Personer");
        Add(d, "Old contacts app.", "Gammel kontaktapp.");
        Add(d, "Office automation tool.", "Verktøy for automatisering på kontoret.");
        Add(d, "To-do list app.", "Gjøremålsapp.");
        Add(d, "Feedback Hub", "Tilbakemeldingshub");
        Add(d, "Sends feedback to Microsoft.", "Sender tilbakemeldinger til Microsoft.");
        Add(d, "Maps", "Kart");
        Add(d, "Offline maps app.", "Kartapp som virker uten nett.");
        Add(d, "Movies & TV", "Filmer og TV");
        Add(d, "Old video player and store.", "Gammel videospiller og butikk.");
        Add(d, "Launcher that advertises Microsoft 365. Doesn't remove Word or Excel.", "Startapp som reklamerer for Microsoft 365. Fjerner ikke Word eller Excel.");
        Add(d, "Video editor.", "Videoredigering.");
        Add(d, "Retired voice assistant.", "Nedlagt taleassistent.");
        Add(d, "Teams chat for home use.", "Teams-chat for hjemmebruk.");
        Add(d, "Teams app.", "Teams-app.");
        Add(d, "Skype has been shut down.", "Skype er lagt ned.");
        Add(d, "Views 3D models.", "Viser 3D-modeller.");
        Add(d, "For Windows Mixed Reality headsets only.", "Bare for Windows Mixed Reality-headsett.");
        Add(d, "Connects an Android phone or iPhone.", "Kobler til en Android-telefon eller iPhone.");
        Add(d, "New Outlook mail app.", "Ny Outlook-e-postapp.");
        Add(d, "Sound Recorder", "Lydopptaker");
        Add(d, "Simple audio recorder.", "Enkel lydopptaker.");
        Add(d, "Preinstalled Spotify (you can reinstall it any time).", "Forhåndsinstallert Spotify (du kan installere den igjen når som helst).");
        Add(d, "Preinstalled Disney+ app.", "Forhåndsinstallert Disney+-app.");
        Add(d, "Preinstalled Prime Video app.", "Forhåndsinstallert Prime Video-app.");
        Add(d, "Preinstalled TikTok app.", "Forhåndsinstallert TikTok-app.");
        Add(d, "Preinstalled Meta app.", "Forhåndsinstallert Meta-app.");
        // Brand names in catalog names stay as written; only the word games becomes spill, joined
        // to the brand with a hyphen.
        Add(d, "King games (Candy Crush)", "King-spill (Candy Crush)");
        Add(d, "Preinstalled mobile-style games with ads.", "Forhåndsinstallerte mobilspill med reklame.");
        Add(d, "Preinstalled antivirus trial. Windows Security already protects you.",
            "Forhåndsinstallert prøveversjon av antivirus. Windows-sikkerhet beskytter deg allerede.");
    }
}
