/*
 * Byte counts become binary-unit text, and timestamps become localized relative phrases, both
 * formatted in the current culture.
 */
namespace AlsaLia.App.Infrastructure;

using System.Globalization;
using AlsaLia.App.Localization;

/// <summary>Human formatting shared by the views.</summary>
public static class Formatting
{
    /// <summary>Large-scale byte formatter (KB / MB / GB). 512 MB instead of "536870912".</summary>
    public static string Bytes(long bytes)
    {
        var ci = CultureInfo.CurrentCulture;
        if (bytes >= 1024L * 1024 * 1024)
        {
            double v = bytes / (1024.0 * 1024 * 1024);
            // Two decimals are used below 10 GB and one from 10 GB up. For example, 2684354560
            // bytes gives "2.50 GB".
            return (bytes >= 10L * 1024 * 1024 * 1024 ? v.ToString("F1", ci) : v.ToString("F2", ci)) + " GB";
        }
        if (bytes >= 1024L * 1024)
        {
            double v = bytes / (1024.0 * 1024);
            // From 100 MB up no decimals are shown, so 1572864 bytes gives "1.5 MB".
            return (bytes >= 100L * 1024 * 1024 ? v.ToString("F0", ci) : v.ToString("F1", ci)) + " MB";
        }
        if (bytes >= 1024) return (bytes / 1024.0).ToString("F0", ci) + " KB";
        // Negative counts also end here as plain bytes.
        return bytes.ToString(ci) + " B";
    }

    public static string Relative(DateTimeOffset when)
    {
        // A future timestamp gives a negative span and reads as "just now".
        var d = DateTimeOffset.Now - when;
        if (d.TotalSeconds < 60) return Loc.T("just now");
        if (d.TotalMinutes < 60) return Loc.F("{0} min ago", (int)d.TotalMinutes);
        if (d.TotalHours < 24) return Loc.F("{0} h ago", (int)d.TotalHours);
        if (d.TotalDays < 7) return Loc.F("{0} d ago", (int)d.TotalDays);
        // From seven days on, an absolute local date is shown.
        return when.LocalDateTime.ToString("d MMM yyyy", CultureInfo.CurrentCulture);
    }
}
