/*
 * Gathers the core services, demo status and app-level helpers into one object for the UI. The
 * constructor creates a single toast service and gives it to both the tweak runner and the link
 * opener, so their notices share one queue. Elevation and license data come straight from the
 * core.
 */
using AlsaLia.Core;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Licensing;

namespace AlsaLia.App.Services;

public sealed class AppServices
{
    public AppServices(AlsaLiaServices core, bool isDemo, string? demoReason = null)
    {
        Core = core;
        IsDemo = isDemo;
        DemoReason = demoReason;
        Toasts = new ToastService();
        Tweaks = new TweakRunner(core, Toasts);
        Links = new LinkOpener(Toasts);
    }

    public AlsaLiaServices Core { get; }
    public bool IsDemo { get; }
    public string? DemoReason { get; }
    public ToastService Toasts { get; }
    public TweakRunner Tweaks { get; }
    public LinkOpener Links { get; }

    /// <summary>Polar customer portal for the Pro subscription; empty would mean "coming soon".</summary>
    public const string AccountPortalUrl = PolarConfig.CustomerPortalUrl;
    /// <summary>The community Discord invite, opened from the sidebar and from Settings.</summary>
    public const string DiscordUrl = "https://discord.gg/EXAMPLE";

    public string ElevatedAsDifferentUser => Core.ElevatedAsDifferentUser;
    public ILicenseService License => Core.License;

    public static string AppVersion
    {
        get
        {
            var version = typeof(AppServices).Assembly.GetName().Version;
            return version is null ? "0.1.0" : $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
