using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AlsaLia.App.Localization;
using AlsaLia.Core.Input;

namespace AlsaLia.App.Controls;

/// <summary>
/// The "INPUT TOOLS" card: measures the mouse polling rate with Raw Input on the window for the 4
/// seconds its hint promises, then shows the rate, a verdict and the advice.
/// </summary>
public partial class PollingRateCard : UserControl
{
    /// <summary>The test length; the hint text says 4 seconds.</summary>
    private const int TestSeconds = 4;

    private PollingRateSession? _session;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private int _secondsLeft;

    public PollingRateCard()
    {
        this.InitializeComponent();
        _timer.Tick += OnTick;
    }

    private void OnStart(object sender, RoutedEventArgs e)
    {
        // Raw Input needs the HWND of a shown window.
        if (Window.GetWindow(this) is not { } window) return;
        ResultPanel.Visibility = Visibility.Collapsed;
        _session = new PollingRateSession(window);
        if (!_session.Start())
        {
            _session = null;
            StatusText.Text = Loc.T("Windows didn't allow the mouse test.");
            return;
        }
        StartButton.IsEnabled = false;
        _secondsLeft = TestSeconds;
        ShowCountdown();
        _timer.Start();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        if (--_secondsLeft > 0)
        {
            ShowCountdown();
            return;
        }
        _timer.Stop();
        var result = _session!.Finish();
        _session = null;
        StartButton.IsEnabled = true;
        StartButton.Content = Loc.T("Test again");
        ShowResult(result);
    }

    private void ShowCountdown()
        => StatusText.Text = Loc.T("Move your mouse fast in circles…") + " " + Loc.F("{0} s left", _secondsLeft);

    private void ShowResult(PollingRateResult result)
    {
        if (result.NearestStandardHz is not { } hz)
        {
            StatusText.Text = Loc.T("Not enough movement. Try again and keep the mouse moving.");
            return;
        }
        StatusText.Text = "";
        ResultText.Text = Loc.F("Your mouse runs at about {0}", Hz(hz));
        DetailText.Text = Loc.F("Average {0}, peak {1}.", Hz(result.AverageHz), Hz(result.PeakHz));
        VerdictText.Text = Loc.T(hz switch
        {
            <= 250 => "That's slow for gaming. If your mouse software allows it, set 1000 Hz.",
            500 => "Fine, but most gaming mice can do 1000 Hz in their software.",
            _ => "Great for gaming.",
        });
        // The monitor refresh rate is not known here, so the advice goes by the CPU alone.
        AdviceText.Text = Loc.T(PollingAdvice.For(hz, null, Environment.ProcessorCount));
        HowToText.Text = Loc.T(PollingAdvice.HowTo);
        ResultPanel.Visibility = Visibility.Visible;
    }

    private static string Hz(double hz) => hz.ToString("0", CultureInfo.CurrentCulture) + " Hz";

    /// <summary>Leaving the page ends a running test and releases Raw Input.</summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _timer.Stop();
        _session?.Dispose();
        _session = null;
        StartButton.IsEnabled = true;
    }
}
