using System.Collections.Generic;

namespace AlsaLia.App.Localization;

public static partial class StringsNb
{
    // The first translation registered for a text wins.
    private static void Add(Dictionary<string, string> d, string en, string nb)
    {
        // TryAdd keeps the first value for a key and quietly ignores later duplicates, so the
        // order of registration decides which translation is used.
        d.TryAdd(en, nb);
    }
}
