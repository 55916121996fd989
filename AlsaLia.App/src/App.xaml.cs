using System.Windows;
using System.Windows.Threading;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.App.Services.Demo;
using AlsaLia.App.ViewModels;
using AlsaLia.App.Views;
using AlsaLia.Core;

namespace AlsaLia.App;

/// <summary>
/// Start-up: failure handlers, language, the real or the demo services, then the shell. Demo mode
/// starts with --demo, or when the real services fail and the user picks it.
/// </summary>
public partial class App : Application
{
    private AppServices? _services;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // ShutdownMode stays OnExplicitShutdown (App.xaml) until the shell is shown, so closing the
        // start-up error window does not end the app.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        // Before any view model or view: page constructors and {loc:T} read the language once.
        Loc.Init(e.Args);

        bool isDemo = e.Args.Any(a => a.Equals("--demo", StringComparison.OrdinalIgnoreCase));
        string? reason = isDemo ? Loc.T("Started with --demo") : null;
        AlsaLiaServices core;
        if (isDemo)
        {
            core = DemoServices.Create();
        }
        else
        {
            try
            {
                core = AlsaLiaServices.CreateDefault();
                // Only now is the data folder secured; attaching earlier would create it unprotected.
                Log.EnableFileOutput();
            }
            catch (Exception ex)
            {
                Log.Error("Start-up failed", ex);
                // Attaches only to an already trusted folder; the error window says whether a log exists.
                Log.EnableFileOutput();
                if (!StartupErrorWindow.AskOpenDemo(FailureMessage(ex)))
                {
                    Shutdown(1);
                    return;
                }
                try
                {
                    core = DemoServices.Create();
                }
                catch (Exception demoEx)
                {
                    Log.Error("Demo start-up failed", demoEx);
                    StartupErrorWindow.AskOpenDemo(FailureMessage(demoEx), allowDemo: false);
                    Shutdown(1);
                    return;
                }
                isDemo = true;
                reason = Loc.T("AlsaLia could not start normally:") + " " + Loc.T(ex.Message);
            }
        }

        var services = new AppServices(core, isDemo, reason);
        var window = new MainWindow { DataContext = new MainViewModel(services) };
        // From here the shell is up, so UI errors become toasts instead of the fatal error.
        _services = services;
        MainWindow = window;
        // From here the app ends with the shell, even while a game note or boost prompt is open.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();

        if (isDemo)
            _services.Toasts.Show("Demo mode", "Showing sample data – nothing on this PC will be changed.");
    }

    /// <summary>The start-up error text; the data-folder messages translate by pattern.</summary>
    private static string FailureMessage(Exception ex) =>
        Loc.T("Something went wrong while connecting to your system. Nothing on your PC was changed.")
        + "\n\n" + Loc.F("Details: {0}", Loc.T(ex.Message));

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Log.Error("Unhandled UI error", e.Exception);
        // Before the shell is up there is nowhere to show it; the fatal handler takes over.
        if (_services is null) return;
        _services.Toasts.Error("Something went wrong", Loc.F("Details: {0}", Loc.T(e.Exception.Message)));
        e.Handled = true;
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Log.Error("Unobserved task error", e.Exception);
        _services?.Toasts.Error("A background task failed", e.Exception.InnerException?.Message ?? e.Exception.Message);
        e.SetObserved();
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var ex = e.ExceptionObject as Exception;
        Log.Error("Fatal error", ex);
        MessageBox.Show(
            Loc.T("AlsaLia Boost hit an unexpected error and has to close.") + "\n\n" + Loc.F("Details: {0}", ex?.Message ?? ""),
            "AlsaLia Boost", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
