/*
 * Adds regex translations for BIOS status lines that carry a memory speed; each $1 puts the
 * captured MT/s number into the Norwegian text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    private static void AddBiosPatterns(List<(Regex Re, string Nb)> p)
    {
        AddPattern(p, @"^On \((\d+) MT/s\)$", "På ($1 MT/s)");
        AddPattern(p, @"^Probably off \((\d+) MT/s\)$", "Sannsynligvis av ($1 MT/s)");
        AddPattern(p, @"^(\d+) MT/s\. If your RAM box says a higher speed, turn it on\.$",
            "$1 MT/s. Står det en høyere hastighet på RAM-esken, slå det på.");
    }
}
