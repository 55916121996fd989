/*
 * Builds the shell's view model. It creates one page view model per feature from the shared
 * AppServices, lists them in Pages, and tags each with a translated sidebar section that PagesView
 * groups on. It keeps IsPro in step with the license service and starts a license refresh and,
 * outside demo mode, an update check without waiting for either. Navigation goes through
 * CurrentPage: each change runs the new page's OnNavigatedToAsync through NavigatedSafeAsync,
 * which turns a load failure into a log entry and an error toast. The first-run guide and the
 * upgrade dialog are held in nullable properties and cleared by callbacks handed to them.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;

namespace AlsaLia.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    private readonly AppServices _services;

    public MainViewModel(AppServices services)
    {
        _services = services;

        Dashboard = new DashboardViewModel(services);
        Optimize = new OptimizeViewModel(services);
        Startup = new StartupViewModel(services);
        Games = new GamesViewModel(services);
        Network = new NetworkViewModel(services);
        Benchmark = new BenchmarkViewModel(services);
        Clean = new CleanViewModel(services);
        Debloat = new DebloatViewModel(services);
        Bios = new BiosViewModel(services);
        Undo = new UndoViewModel(services);
        Settings = new SettingsViewModel(services);

        // This order, not construction order, sets the sidebar order; Dashboard gets no Section.
        Pages = new ObservableCollection<PageViewModel>
        {
            Dashboard, Optimize, Games, Network, Startup, Benchmark, Bios, Clean, Debloat, Undo, Settings,
        };

        // The sidebar is built from Pages itself, so the group a page belongs
        // to lives on the page rather than being repeated in a second list.
        string boost = Loc.T("BOOST"), tools = Loc.T("TOOLS"), system = Loc.T("SYSTEM");
        // Section names are translated once, here, and assigned before PagesView is built and
        // grouped.
        foreach (PageViewModel p in new PageViewModel[] { Optimize, Games, Network, Startup })
            p.Section = boost;
        foreach (PageViewModel p in new PageViewModel[] { Benchmark, Bios, Clean, Debloat })
            p.Section = tools;
        foreach (PageViewModel p in new PageViewModel[] { Undo, Settings })
            p.Section = system;

        PagesView = new ListCollectionView(Pages);
        PagesView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PageViewModel.Section)));

        IsPro = services.License.IsPro;
        // The handler posts the assignment to the dispatcher so the bound IsPro is set on the UI
        // thread. If there is no current Application, the change is dropped.
        services.License.LicenseChanged += (_, _) =>
            Application.Current?.Dispatcher.BeginInvoke(new Func<bool>(() => IsPro = services.License.IsPro));

        // Started on the thread pool and not awaited, so the constructor returns at once and a
        // failure here is not observed.
        _ = Task.Run(() => services.License.RefreshAsync());
        // Offline users legitimately have no update, so this fails silently.
        if (!services.IsDemo) _ = CheckForUpdateAsync();

        // Start on the Dashboard, fully loaded.
        CurrentPage = Dashboard;

        // The callback clears FirstRun, which is how the guide closes itself.
        if (FirstRunViewModel.ShouldShow(services))
            FirstRun = new FirstRunViewModel(services, this, () => FirstRun = null);

        // Lets the Settings page reopen the guide through ShowFirstRun.
        Settings.ShowWelcomeGuide = ShowFirstRun;

        // The Games page can call this to bring the window forward; a minimized window is restored
        // before Activate.
        Games.OpenGamesPage = () =>
        {
            CurrentPage = Games;
            var win = Application.Current?.MainWindow;
            if (win is null) return;
            if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
            win.Activate();
        };
    }

    public void ShowFirstRun()
    {
        // The saved first-run state is reset before a new guide is created, and any guide already
        // open is replaced.
        FirstRunSettings.Reset(_services.IsDemo);
        FirstRun = new FirstRunViewModel(_services, this, () => FirstRun = null);
    }

    public DashboardViewModel Dashboard { get; }
    public OptimizeViewModel Optimize { get; }
    public StartupViewModel Startup { get; }
    public GamesViewModel Games { get; }
    public NetworkViewModel Network { get; }
    public DebloatViewModel Debloat { get; }
    public BiosViewModel Bios { get; }
    public BenchmarkViewModel Benchmark { get; }
    public CleanViewModel Clean { get; }
    public UndoViewModel Undo { get; }
    public SettingsViewModel Settings { get; }
    public ObservableCollection<PageViewModel> Pages { get; }
    public ListCollectionView PagesView { get; }
    public ObservableCollection<ToastItem> Toasts => _services.Toasts.Items;

    [ObservableProperty] private FirstRunViewModel? _firstRun;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PlanText))] private bool _isPro;
    [ObservableProperty] private PageViewModel? _currentPage;
    [ObservableProperty] private UpgradeViewModel? _upgrade;
    [ObservableProperty] private string? _updateVersion;

    public bool IsDemo => _services.IsDemo;

    // Running elevated *as someone else* is the misconfiguration: per-user
    // settings would silently change the other account.
    public bool HasElevationWarning => !string.IsNullOrEmpty(_services.ElevatedAsDifferentUser);
    public string ElevationWarning => Loc.T("AlsaLia is running with another account's admin rights. Per-user settings are disabled — sign in as an administrator or run AlsaLia from your own account.");
    /// <summary>
    /// Null when there is no warning, so no tooltip shows.
    /// </summary>
    public string? ElevationTooltip => HasElevationWarning
        ? Loc.F("Signed-in user: {0}", _services.ElevatedAsDifferentUser) : null;

    public string DemoTooltip =>
        Loc.T("AlsaLia is showing realistic sample data. Nothing on this PC is changed.") +
        (string.IsNullOrWhiteSpace(_services.DemoReason) ? "" : "\n\n" + Loc.F("Reason: {0}", _services.DemoReason));

    public string VersionText => "v" + AppServices.AppVersion;

    // States the actual tier, so an owner is never unsure which edition they hold.
    public string PlanText => IsPro ? "PRO" : Loc.T("FREE");

    private async Task NavigatedSafeAsync(PageViewModel page)
    {
        // ConfigureAwait(true) resumes on the captured context, so the log and toast in the catch
        // run back on the UI thread.
        try { await page.OnNavigatedToAsync().ConfigureAwait(true); }
        catch (Exception ex)
        {
            Log.Error(page.Title + " failed to load", ex);
            _services.Toasts.Error(Loc.F("{0} failed to load", page.Title), ex.Message);
        }
    }

    [RelayCommand]
    private void GoPro()
    {
        if (IsPro) { CurrentPage = Settings; return; }
        // Clicking the same button twice must not replace the dialog.
        Upgrade ??= new UpgradeViewModel(_services, () => Upgrade = null);
    }

    private async Task CheckForUpdateAsync()
    {
        // The check runs on the thread pool. Resuming on the captured context lets UpdateVersion
        // and the toast be set on the UI thread; null means no newer version.
        string? newer = await Task.Run(() => UpdateChecker.GetNewerVersionAsync()).ConfigureAwait(true);
        if (newer is null) return;
        UpdateVersion = newer;
        // No download button here — the user fetches the update themselves.
        _services.Toasts.Show(Loc.F("AlsaLia Boost {0} is available", newer),
            "Download it from alsalia.app. Your settings and tweaks are kept.",
            ToastKind.Info, 8);
    }

    [RelayCommand]
    private void OpenDownload() => _services.Links.Open("https://alsalia.example/#download", "AlsaLia download");

    [RelayCommand]
    private void OpenDiscord() => _services.Links.Open(AppServices.DiscordUrl, "Discord");

    [RelayCommand]
    private void Navigate(PageViewModel page)
    {
        // A null parameter is ignored, so the current page stays.
        if (page is not null) CurrentPage = page;
    }

    /// <summary>
    /// The generated setter only calls this when the value actually changes, so choosing the page
    /// already shown does not reload it. The load is not awaited; NavigatedSafeAsync handles its
    /// failures.
    /// </summary>
    partial void OnCurrentPageChanged(PageViewModel? value)
    {
        if (value is null) return;
        _ = NavigatedSafeAsync(value);
    }
}
