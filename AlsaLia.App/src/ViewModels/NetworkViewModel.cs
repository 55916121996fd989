/*
 * Runs three network checks (connection health, game-region latency and a DNS benchmark) on
 * background threads and turns their raw measurements into display strings and Good/Okay/Bad
 * ratings for the page. Each check has its own busy flag that disables its own command, and
 * TestAll is enabled only while all three flags are clear. Region results arrive one by one
 * through a progress callback and are kept sorted, with bar widths rescaled after every insert.
 * Applying or reverting a DNS provider goes through the shared tweak service. RefreshDnsStateAsync
 * then resyncs the header text, the undo flag and the in-use markers on the rows; it runs after
 * DNS changes, on navigation and whenever the DNS tweak changes elsewhere.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Tweaks;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// The Network page: ping, jitter and loss against the router and the internet, a scan for
/// the closest game region, and a DNS speed-up that the Undo Center is able to revert.
/// </summary>
public sealed partial class NetworkViewModel : PageViewModel
{
    /// <summary>
    /// This one id is used to look up the tweak, to check for its backup and to filter TweakChanged
    /// events, so it must match the id the tweak is registered under.
    /// </summary>
    private const string DnsTweakId = "network.fast-dns";

    // ── Connection health ───────────────────────────────────────────────────────

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(TestConnectionCommand), nameof(TestAllCommand))]
    private bool _isTestingConnection;

    /// <summary>
    /// Set to true once a connection test finishes without throwing, even when the internet turns
    /// out to be unreachable.
    /// </summary>
    [ObservableProperty] private bool _hasConnection;
    /// <summary>
    /// A dash is the placeholder before any test runs, and it is shown again whenever a host gives
    /// no answer.
    /// </summary>
    [ObservableProperty] private string _routerPing = "–";
    [ObservableProperty] private string _routerDetail = "";
    [ObservableProperty] private Quality _routerQuality = Quality.None;
    [ObservableProperty] private string _internetPing = "–";
    [ObservableProperty] private string _internetDetail = "";
    [ObservableProperty] private Quality _internetQuality = Quality.None;
    [ObservableProperty] private string _jitterText = "–";
    [ObservableProperty] private Quality _jitterQuality = Quality.None;
    [ObservableProperty] private string _lossText = "–";
    [ObservableProperty] private Quality _lossQuality = Quality.None;
    [ObservableProperty] private string _verdict = Loc.T("Run a test to check your connection.");
    [ObservableProperty] private Quality _verdictQuality = Quality.None;
    [ObservableProperty] private bool _showWifiTip;

    // ── Best region ─────────────────────────────────────────────────────────────

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(TestRegionsCommand), nameof(TestAllCommand))]
    private bool _isTestingRegions;

    /// <summary>
    /// Kept in ascending order of average ping, with unanswered regions (null Ms) at the end; see
    /// InsertSorted.
    /// </summary>
    public ObservableCollection<RegionRowViewModel> Regions { get; } = new();

    [ObservableProperty] private string _bestRegionText = "";

    // ── DNS ─────────────────────────────────────────────────────────────────────

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(TestDnsCommand), nameof(TestAllCommand))]
    private bool _isTestingDns;

    /// <summary>
    /// Rows appear in the order the benchmark returns them. The row flagged fastest is the first
    /// reachable entry in that order.
    /// </summary>
    public ObservableCollection<DnsRowViewModel> DnsResults { get; } = new();

    [ObservableProperty] private string _dnsStatus = "";

    /// <summary>
    /// Mirrors whether the backup store holds a saved setting for the DNS tweak; refreshed by
    /// RefreshDnsStateAsync.
    /// </summary>
    [ObservableProperty] private bool _canUndoDns;

    /// <summary>
    /// No command's CanExecute uses this flag, so UseDnsAsync and UndoDnsAsync check it themselves
    /// to stop two changes from overlapping.
    /// </summary>
    [ObservableProperty] private bool _isChangingDns;

    public NetworkViewModel(AppServices services)
        : base(services, "Network", "\uE701",
            "Test your ping, jitter and packet loss, find your closest game servers and speed up DNS.")
    {
        // When something else (the Undo Center) changes the DNS setting, refresh the header so
        // the card matches reality.
        Services.Tweaks.TweakChanged += (_, id) =>
        {
            // BeginInvoke queues the refresh on the UI dispatcher, so the observable properties
            // are set on the UI thread whichever thread raised the event; without a current
            // Application nothing is queued.
            if (id == DnsTweakId)
            {
                _ = Application.Current?.Dispatcher.BeginInvoke(new Func<Task>(RefreshDnsStateAsync));
            }
        };
    }

    private INetworkTester Net => Services.Core.Network;

    /// <summary>
    /// Only the DNS header is refreshed on arrival; earlier connection and region results stay as
    /// they were.
    /// </summary>
    public override Task OnNavigatedToAsync() => RefreshDnsStateAsync();

    // ── Connection test ─────────────────────────────────────────────────────────

    private bool CanTestConnection() => !IsTestingConnection;

    [RelayCommand(CanExecute = nameof(CanTestConnection))]
    private async Task TestConnectionAsync()
    {
        IsTestingConnection = true;
        Verdict = Loc.T("Testing… this takes about 5 seconds.");
        VerdictQuality = Quality.None;

        try
        {
            // The probe runs off the UI thread; the argument is passed through unchanged.
            var quality = await Task.Run(() => Net.TestConnectionAsync(20));

            var internet = quality.Internet;
            HasConnection = true;

            var router = quality.Router;
            if (router is { Reachable: true })
            {
                RouterPing = Ms(router.AvgMs);
                // Router rating: under 5 ms is Good, under 15 ms is Okay, anything slower is Bad;
                // for example 7.2 ms rates Okay.
                RouterQuality = router.AvgMs < 5 ? Quality.Good : router.AvgMs < 15 ? Quality.Okay : Quality.Bad;
                RouterDetail = Loc.F("{0}% loss · jitter {1}", Pct(router.LossPercent), Ms(router.JitterMs));
            }
            else
            {
                // Many consumer routers block ICMP on the LAN side, so this is informational,
                // not necessarily a fault.
                RouterPing = "–";
                RouterQuality = Quality.None;
                RouterDetail = Loc.T("Your router doesn't answer ping (that's normal for some routers).");
            }

            // With no internet answer, all three internet ratings become Bad and the method
            // returns early; the finally block still clears the busy flag.
            if (!internet.Reachable)
            {
                InternetPing = "–";
                InternetQuality = Quality.Bad;
                InternetDetail = Loc.T("No answer");
                LossText = JitterText = "–";
                LossQuality = JitterQuality = Quality.Bad;
                Verdict = Loc.T("AlsaLia couldn't reach the internet. Check your cable or Wi-Fi.");
                VerdictQuality = Quality.Bad;
                ShowWifiTip = quality.IsWifi;
                return;
            }

            InternetPing = Ms(internet.AvgMs);
            // Internet rating: under 25 ms is Good, under 60 ms is Okay; for example 40 ms rates
            // Okay.
            InternetQuality = internet.AvgMs < 25 ? Quality.Good : internet.AvgMs < 60 ? Quality.Okay : Quality.Bad;
            InternetDetail = Loc.F("min {0} · max {1}", Ms(internet.MinMs), Ms(internet.MaxMs));

            JitterText = Ms(internet.JitterMs);
            JitterQuality = internet.JitterMs < 5 ? Quality.Good : internet.JitterMs < 15 ? Quality.Okay : Quality.Bad;

            LossText = Pct(internet.LossPercent) + " %";
            // Loss below 0.1 % is Good, 0.1 to 1 % inclusive is Okay, and above that is Bad; for
            // example 1.0 rates Okay and 1.2 rates Bad.
            LossQuality = internet.LossPercent < 0.1 ? Quality.Good
                : internet.LossPercent <= 1 ? Quality.Okay : Quality.Bad;

            // Hand out one honest verdict instead of making people cross-reference three numbers.
            var overall = new[] { InternetQuality, JitterQuality, LossQuality }.Max();
            // The largest of the three ratings becomes the overall verdict. Anything other than
            // Good or Okay falls to the last branch, which blames loss first, then jitter, then
            // plain high ping.
            VerdictQuality = overall;
            Verdict = overall switch
            {
                Quality.Good => Loc.T("Your connection is great for online games."),
                Quality.Okay => Loc.T("Your connection is fine, with a few small spikes."),
                _ => LossQuality == Quality.Bad
                    ? Loc.T("Packet loss detected: you may see rubber-banding and missed shots.")
                    : JitterQuality == Quality.Bad
                        ? Loc.T("Your ping jumps a lot (high jitter), which feels like lag spikes in games.")
                        : Loc.T("High ping to the internet. Games will feel delayed."),
            };

            // When the router itself is the slow hop, point the finger out of the PC.
            var localLag = router is { Reachable: true } && (router.AvgMs > 10 || router.LossPercent > 0 || router.JitterMs > 5);
            // The local-lag limits are stricter than the router rating: a router at 12 ms rates
            // Okay but still counts as local lag, so on Wi-Fi the tip is shown even when the
            // overall rating is Good.
            ShowWifiTip = quality.IsWifi && (overall != Quality.Good || localLag);
            // The router hint is appended only when the overall rating isn't Good.
            if (localLag && overall != Quality.Good)
            {
                Verdict += " " + Loc.T("The delay starts between your PC and your router.");
            }
        }
        catch (Exception ex)
        {
            // Only the verdict is reset here; the other tiles keep whatever the previous run left.
            Log.Warn($"Connection test failed: {ex.Message}");
            Verdict = Loc.T("The test failed. Try again.");
            VerdictQuality = Quality.Bad;
        }
        finally
        {
            IsTestingConnection = false;
        }
    }

    // ── Regions ────────────────────────────────────────────────────────────────

    private bool CanTestRegions() => !IsTestingRegions;

    [RelayCommand(CanExecute = nameof(CanTestRegions))]
    private async Task TestRegionsAsync()
    {
        IsTestingRegions = true;
        BestRegionText = "";
        Regions.Clear();

        // Lets each progress report attach the region's games list; a name with no match gets an
        // empty string.
        var byName = Net.Regions.ToDictionary(r => r.Name);

        // Regions are reported the moment each one answers — there's no reason to keep people
        // waiting for the slowest of them before showing anything.
        var progress = new Progress<PingStats>(s =>
        {
            var games = byName.TryGetValue(s.Name, out var region) ? region.Games : "";

            // The Progress instance is created on the UI thread, so this callback is posted back
            // there and can change the collection directly.
            InsertSorted(new RegionRowViewModel(Loc.T(s.Name), Loc.T(games), s.AvgMs));
            RescaleBars();
        });

        try
        {
            var results = await Task.Run(() => Net.TestRegionsAsync(progress));

            // The best region is the first reachable entry in the order the tester returns its
            // results.
            var best = results.FirstOrDefault(r => r.Reachable);
            BestRegionText = best is null
                ? Loc.T("No region answered. A firewall or VPN may be blocking the test.")
                : Loc.F("Closest: {0} at {1}. Pick this region in games that let you choose.",
                    Loc.T(best.Name), Ms(best.AvgMs));
        }
        catch (Exception ex)
        {
            Log.Warn($"Region test failed: {ex.Message}");
            BestRegionText = Loc.T("The test failed. Try again.");
        }
        finally
        {
            IsTestingRegions = false;
        }
    }

    private void InsertSorted(RegionRowViewModel row)
    {
        int index = 0;
        // Skips every row whose ping is less than or equal to the new one, so ties keep arrival
        // order and a null counts as double.MaxValue. For example, inserting 30 into [20, 35,
        // null] lands at index 1.
        while (index < Regions.Count && Regions[index].Ms.GetValueOrDefault(double.MaxValue) <= row.Ms.GetValueOrDefault(double.MaxValue))
        {
            index++;
        }
        Regions.Insert(index, row);
    }

    private void RescaleBars()
    {
        // The widest bar belongs to the slowest measured region, and the maximum falls back to 1
        // when nothing was measured. With a maximum of 80, a 40 ms region gets 0.5 and a 2 ms
        // region is raised to the 0.04 floor; unanswered rows get 0. Dividing by at least 1 keeps
        // sub-millisecond maxima from inflating fractions.
        var max = Regions.Where(r => r.Ms.HasValue).Select(r => r.Ms!.Value).DefaultIfEmpty(1).Max();
        foreach (var row in Regions)
        {
            row.Fraction = row.Ms is { } ms ? Math.Max(0.04, ms / Math.Max(max, 1)) : 0;
        }
    }

    // ── DNS ─────────────────────────────────────────────────────────────────────

    private bool CanTestDns() => !IsTestingDns;

    [RelayCommand(CanExecute = nameof(CanTestDns))]
    private async Task TestDnsAsync()
    {
        IsTestingDns = true;

        try
        {
            var results = await Task.Run(() => Net.BenchmarkDnsAsync());

            // The old rows are cleared only after the benchmark returns, so a failed run leaves
            // the previous results on screen.
            DnsResults.Clear();
            var fastest = results.FirstOrDefault(r => r.Reachable);
            foreach (var result in results)
            {
                // Each row gets this view model so that choosing it can call back into
                // UseDnsAsync.
                DnsResults.Add(new DnsRowViewModel(this, result, result == fastest));
            }

            // Refreshing here marks which of the new rows is in use.
            await RefreshDnsStateAsync();
        }
        catch (Exception ex)
        {
            Log.Warn($"DNS test failed: {ex.Message}");
            DnsStatus = Loc.T("The test failed. Try again.");
        }
        finally
        {
            IsTestingDns = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanTestAll))]
    private async Task TestAllAsync()
    {
        // The connection test runs alone first; the region and DNS tests then run at the same
        // time.
        await TestConnectionAsync();
        await Task.WhenAll(TestRegionsAsync(), TestDnsAsync());
    }

    private bool CanTestAll() => !IsTestingConnection && !IsTestingRegions && !IsTestingDns;

    internal async Task UseDnsAsync(DnsRowViewModel row)
    {
        // Rows without a provider id, and calls made while another change is running, are ignored.
        if (row.ProviderId is null || IsChangingDns)
        {
            return;
        }

        // The provider is chosen per change, so set the tweak up before applying it. The tweak
        // (not this page) is what records and restores the previous setting.
        if (Services.Core.Tweaks.Get(DnsTweakId) is not { } tweak)
        {
            return;
        }

        // A tweak that isn't a DnsTweak is still applied, just without choosing a provider.
        if (tweak is DnsTweak dns)
        {
            dns.ProviderId = row.ProviderId;
        }

        IsChangingDns = true;
        try
        {
            // Only success raises a toast; a failed result shows nothing here beyond the refresh
            // below.
            var result = await Services.Tweaks.ApplyAsync(tweak, false);
            if (result.Success)
            {
                Toasts.Success(Loc.F("DNS set to {0}", row.Name), Loc.T("Every change can be undone here or in the Undo Center."));
            }
        }
        finally
        {
            IsChangingDns = false;
            // The refresh runs in finally so the header reflects the real setting even if applying
            // throws; the exception still reaches the caller.
            await RefreshDnsStateAsync();
        }
    }

    [RelayCommand]
    private async Task UndoDnsAsync()
    {
        if (Services.Core.Tweaks.Get(DnsTweakId) is not { } tweak || IsChangingDns)
        {
            return;
        }

        IsChangingDns = true;
        try
        {
            await Services.Tweaks.RevertAsync(tweak, false);
        }
        finally
        {
            IsChangingDns = false;
            await RefreshDnsStateAsync();
        }
    }

    private async Task RefreshDnsStateAsync()
    {
        try
        {
            // This is checked first, so the undo button stays accurate even if the provider lookup
            // below fails.
            CanUndoDns = Services.Core.Backups.HasBackup(DnsTweakId);

            // Both reads run off the UI thread; current is null when the tweak is missing or isn't
            // a DnsTweak.
            var current = await Task.Run(() => (Services.Core.Tweaks.Get(DnsTweakId) as DnsTweak)?.CurrentProviderId());
            var servers = await Task.Run(() => Net.GetCurrentDnsServers());

            var name = current is null
                ? null
                : Net.DnsProviders.FirstOrDefault(p => p.Id == current)?.Name;

            // A known provider name wins, then the raw server list, then an empty status.
            DnsStatus = name is not null
                ? Loc.F("You're using {0} DNS.", name)
                : servers.Count > 0 ? Loc.F("You're using {0} (usually your router or internet provider).", string.Join(", ", servers)) : "";

            foreach (var row in DnsResults)
            {
                // A row is marked in use only when its provider id equals the current one; rows
                // without an id are never marked.
                row.IsInUse = row.ProviderId is not null && row.ProviderId == current;
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the previous status and markers stay on screen.
            Log.Warn($"DNS state check failed: {ex.Message}");
        }
    }

    // ── Formatting ──────────────────────────────────────────────────────────────

    internal static string Ms(double? v) => v is null ? "–" : v.Value < 10 ? v.Value.ToString("0.0") + " ms" : v.Value.ToString("0") + " ms";

    /// <summary>
    /// Ms, above, shows one decimal under 10 ms, none from 10 up, and a dash for null. Pct keeps
    /// one optional decimal only between 0 and 10, so 2.5 shows "2.5", 12.4 shows "12" and 0 shows
    /// "0".
    /// </summary>
    private static string Pct(double v) => v.ToString(v < 10 && v > 0 ? "0.#" : "0");
}
