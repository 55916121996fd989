/*
 * Adds regex translations for feature messages that embed a runtime value: the current DNS name,
 * Windows and GPU driver error codes, and a monitor refresh rate.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    private static void AddFeaturePatterns(List<(Regex Re, string Nb)> p)
    {
        AddPattern(p, @"^Your current DNS \((.+)\)$", "Din nåværende DNS ($1)");
        AddPattern(p, @"^Windows refused the DNS change \(code (\d+)\)\.$", "Windows avviste DNS-endringen (kode $1).");
        // The alternation is non-capturing, so the verb is matched but dropped. Every variant
        // becomes one Norwegian sentence, and $1 carries the signed error code, such as -5.
        AddPattern(p, @"^The NVIDIA driver refused to (?:open|load|read|write|save|reset|open the global profile) the setting \(error (-?\d+)\)\.$",
            "NVIDIA-driveren avviste endringen (feil $1).");
        // The monitor's refresh rate is filled in by the polling advice, while the polling ranges
        // are fixed text.
        AddPattern(p, @"^Very high rate\. On a (\d+) Hz monitor the gain over 1000–2000 Hz is small\. If you notice stutter or high CPU use in games, set 2000–4000 Hz in your mouse software\.$",
            "Veldig høy polling. På en $1 Hz-skjerm er gevinsten over 1000–2000 Hz liten. Merker du hakking eller høy CPU-bruk i spill, sett 2000–4000 Hz i museprogramvaren.");
    }
}
