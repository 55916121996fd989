/*
 * Registers the Norwegian texts of the Clean Up page, keyed by their English text through Add.
 * Register reaches it through AddPagesB, after AddShell, AddPagesA, AddGames and AddBenchmark, so
 * any key one of those registered first keeps that earlier translation. Format items such as {0}
 * and {0:N0} appear unchanged in each Norwegian value, so the same arguments fill either language.
 */
using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{

    // ---------- Clean Up page ----------
    private static void AddClean(Dictionary<string, string> d)
    {
        Add(d, "FREED THIS SESSION", "FRIGJORT DENNE ØKTEN");
        Add(d, "CAN BE CLEANED", "KAN RYDDES");
        Add(d, "Analyze", "Analyser");
        Add(d, "A game or launcher is running", "Et spill eller en launcher kjører");
        Add(d, "WHAT TO CLEAN", "HVA SOM SKAL RYDDES");
        Add(d, "Select all", "Velg alle");
        Add(d, "None", "Ingen");
        // The whole sentence is the key, so the English text has to stay identical word for word
        // for this entry to match.
        Add(d, "AlsaLia only removes caches, temporary files and the items you select. Documents, game saves and settings are never touched, and files in use are skipped.",
            "AlsaLia fjerner bare cache, midlertidige filer og det du velger. Dokumenter, lagrede spill og innstillinger røres aldri, og filer som er i bruk hoppes over.");
        Add(d, "Running now: {0}. Shader caches are skipped while games or launchers run – close them to clean those too. Everything else is cleaned normally.",
            "Kjører nå: {0}. Shader-cache hoppes over mens spill eller launchere kjører – lukk dem for å rydde den også. Alt annet ryddes som vanlig.");
        Add(d, "{0} selected", "{0} valgt");
        Add(d, "Analyzing your drives…", "Analyserer diskene dine …");
        Add(d, "Cleaning… locked files are skipped", "Rydder … låste filer hoppes over");
        Add(d, "Analysis failed", "Analysen mislyktes");
        Add(d, "Shader caches skipped", "Shader-cache hoppet over");
        // The single and plural running-games messages differ in Norwegian only in the pronoun
        // (det versus dem), because kjører has the same form in both.
        Add(d, "{0} is running. Shader caches are skipped while games run – close them and clean again.",
            "{0} kjører. Shader-cache hoppes over mens spill kjører – lukk det og rydd på nytt.");
        Add(d, "{0} are running. Shader caches are skipped while games run – close them and clean again.",
            "{0} kjører. Shader-cache hoppes over mens spill kjører – lukk dem og rydd på nytt.");
        Add(d, "Freed {0}", "Frigjorde {0}");
        Add(d, "Some files were in use and were skipped – that's normal.", "Noen filer var i bruk og ble hoppet over – det er helt normalt.");
        Add(d, "Cleaning failed", "Oppryddingen mislyktes");
        // Singular and plural are separate keys. Only the plural one carries a format item, and it
        // keeps the N0 format specifier unchanged.
        Add(d, "1 file", "1 fil");
        Add(d, "{0:N0} files", "{0:N0} filer");
        Add(d, "Games will rebuild shaders on next launch (short stutter)",
            "Spill bygger shaderne på nytt ved neste oppstart (kort hakking)");
    }
}
