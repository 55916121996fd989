using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using AlsaLia.App.Services;

namespace AlsaLia.App.Localization;

/// <summary>
/// AlsaLia's localizer. English is the source language: every <c>{loc:T "English text"}</c> and
/// <c>Loc.T("English text")</c> call is its own lookup key, so when <see cref="Language"/> is
/// <see cref="English"/> (or a translation is missing) the text comes back untouched.
/// </summary>
/// <remarks>
/// <para>Markup values are resolved once, when the element is created, so <see cref="Language"/> must
/// be set before any view is built; switching language therefore needs an app restart (the setting is
/// saved and the next launch picks it up).</para>
/// <para>Format strings use the same slots in both languages, so translated ones are resolved at the
/// call site: <c>Loc.F("Restored {0}", x)</c> - never <c>string.Format(Loc.T("..."), x)</c>.</para>
/// </remarks>
public static class Loc
{
    /// <summary>The built-in language: English is the source language of every <c>T("...")</c> key.</summary>
    public const string English = "en";

    /// <summary>Norwegian Bokmål - <c>nb-NO</c>.</summary>
    public const string Norwegian = "nb";

    private const string SettingKey = "language";

    /// <summary>
    /// Ordinal keys, so a lookup matches the English text exactly, including case and punctuation.
    /// </summary>
    private static readonly Dictionary<string, string> Nb = new(StringComparer.Ordinal);
    /// <summary>
    /// Tried in registration order, after the exact lookup fails; the first regex that matches
    /// wins.
    /// </summary>
    private static readonly List<(Regex Match, string Replace)> NbPatterns = new();

    /// <summary>The active language: <see cref="English"/> or <see cref="Norwegian"/>. Defaults to English.</summary>
    public static string Language { get; private set; } = English;

    /// <summary>
    /// Filled once in the static constructor, before any T call can read the tables.
    /// </summary>
    static Loc() => StringsNb.Register(Nb, NbPatterns);

    /// <summary>True when <see cref="Language"/> is <see cref="Norwegian"/>.</summary>
    public static bool IsNorwegian => Language == Norwegian;

    /// <summary>
    /// Resolves the language from, in order: <c>--lang=en|nb</c> on the command line, the saved
    /// preference, then the Windows UI culture (Norwegian UI -> Norwegian). Call before any view is built.
    /// </summary>
    public static void Init(IEnumerable<string>? args = null)
    {
        args ??= Environment.GetCommandLineArgs();
        // Takes the text after the seven-character "--lang=" prefix; the first such argument wins
        // and later ones are ignored.
        var fromArg = args.FirstOrDefault(a => a.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase))?[7..];

        string? fromSettings = null;
        // A missing, unreadable or non-string setting leaves the value null, so startup falls
        // through to the UI culture.
        try { fromSettings = (FirstRunSettings.Read()?[SettingKey] as JsonValue)?.GetValue<string>(); }
        catch { }

        // An unrecognised value from the argument or the setting is treated like an absent one,
        // not as an error.
        Language = Normalize(fromArg) ?? Normalize(fromSettings) ?? FromCulture(CultureInfo.CurrentUICulture);
    }

    /// <summary>Persists the chosen language; it takes effect the next time the app starts.</summary>
    public static void SaveLanguage(string language)
    {
        // Unknown names are saved as English, so Init never reads back a value it cannot map.
        var lang = Normalize(language) ?? English;
        FirstRunSettings.SetValue(SettingKey, JsonValue.Create(lang));   // keep the encoding identical to Init's read
    }

    /// <summary>Translates an English source string; returns it unchanged when no translation exists.</summary>
    public static string T(string english)
    {
        // A null input becomes an empty string, so markup and callers never receive null.
        if (string.IsNullOrEmpty(english)) return english ?? "";
        if (Language != Norwegian) return english;                        // English is the source language: identity

        if (Nb.TryGetValue(english, out var tr)) return tr;

        foreach (var (match, replace) in NbPatterns)
            if (match.IsMatch(english)) return match.Replace(english, replace);

        return english;
    }

    /// <summary>
    /// <c>String.Format</c> with the format translated first - correct when the language's word order
    /// differs, because the placeholders travel with the sentence.
    /// </summary>
    public static string F(string englishFormat, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, T(englishFormat), args);

    /// <summary>Number of Norwegian translations.</summary>
    public static int Count => Nb.Count;

    private static string? Normalize(string? lang) => lang?.Trim().ToLowerInvariant() switch
    {
        Norwegian or "no" or "nn" or "nb-no" or "nn-no" or "norsk" => Norwegian,
        English or "en-us" or "en-gb" or "english" => English,
        _ => null,
    };

    /// <summary>
    /// Any non-Norwegian culture, for example de-DE, resolves to English.
    /// </summary>
    private static string FromCulture(CultureInfo c) =>
        c.TwoLetterISOLanguageName is Norwegian or "nn" or "no" ? Norwegian : English;
}

/// <summary>
/// <c>{loc:T "English text"}</c> - supplies the English text translated into the active language.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public sealed class TExtension : MarkupExtension
{
    public TExtension() { }
    public TExtension(string text) => Text = text;

    [ConstructorArgument("text")]
    public string Text { get; set; } = "";

    /// <summary>
    /// Resolved once when the element is created; a later language change does not update markup
    /// that was already built.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => Loc.T(Text);
}
