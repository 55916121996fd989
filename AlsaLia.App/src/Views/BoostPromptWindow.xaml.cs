using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Views;

/// <summary>
/// The "boost now?" prompt Auto-Boost shows when a game starts. Topmost and never activated, one at
/// a time; no answer, a cancelled token or closing it counts as No.
/// </summary>
public partial class BoostPromptWindow : Window
{
    /// <summary>The service cancels the prompt after 30 seconds; the countdown shows the same.</summary>
    private const int TimeoutSeconds = 30;

    private static BoostPromptWindow? _current;

    private readonly TaskCompletionSource<BoostDecision> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private int _secondsLeft = TimeoutSeconds;
    private bool _closing;

    private BoostPromptWindow(string gameName, string summary)
    {
        InitializeComponent();
        TitleText.Text = Loc.F("{0} started — boost now?", gameName);
        SummaryText.Text = summary;
        ShowCountdown();
        _timer.Tick += (_, _) =>
        {
            if (--_secondsLeft <= 0) Answer(BoostDecision.No);
            else ShowCountdown();
        };
        // Placement needs the measured size, so it waits for Loaded.
        Loaded += (_, _) =>
        {
            var area = SystemParameters.WorkArea;
            Left = area.Right - ActualWidth;
            Top = area.Bottom - ActualHeight;
            Root.BeginAnimation(OpacityProperty, Motion.To(1, 260, Motion.EaseOutStrong));
            Slide.BeginAnimation(TranslateTransform.XProperty, Motion.To(0, 340, Motion.EaseOutStrong));
            _timer.Start();
        };
        Closed += (_, _) =>
        {
            _timer.Stop();
            _answer.TrySetResult(BoostDecision.No);
            if (_current == this) _current = null;
        };
    }

    /// <summary>Asks whether to boost <paramref name="gameName"/>; callable from any thread.</summary>
    public static Task<BoostDecision> AskAsync(string gameName, string summary, CancellationToken ct)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null) return Task.FromResult(BoostDecision.No);
        return dispatcher.InvokeAsync(() => Open(gameName, summary, ct)).Task.Unwrap();
    }

    private static Task<BoostDecision> Open(string gameName, string summary, CancellationToken ct)
    {
        // A prompt still on screen is answered No before the new one replaces it.
        _current?.Answer(BoostDecision.No);
        var prompt = new BoostPromptWindow(gameName, summary);
        _current = prompt;
        var registration = ct.Register(() => prompt.Dispatcher.BeginInvoke(() => prompt.Answer(BoostDecision.No)));
        prompt._answer.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
        prompt.Show();
        return prompt._answer.Task;
    }

    private void ShowCountdown() => CountdownText.Text = Loc.F("No boost in {0} s if you don't answer", _secondsLeft);

    private void OnYes(object sender, RoutedEventArgs e) => Answer(BoostDecision.Yes);
    private void OnNo(object sender, RoutedEventArgs e) => Answer(BoostDecision.No);
    private void OnAlways(object sender, RoutedEventArgs e) => Answer(BoostDecision.Always);
    private void OnNever(object sender, RoutedEventArgs e) => Answer(BoostDecision.Never);

    /// <summary>The first answer wins; the window then slides out and closes.</summary>
    private void Answer(BoostDecision decision)
    {
        _answer.TrySetResult(decision);
        if (_closing) return;
        _closing = true;
        _timer.Stop();
        var fade = Motion.To(0, 180);
        fade.Completed += (_, _) => Close();
        Slide.BeginAnimation(TranslateTransform.XProperty, Motion.To(40, 180));
        Root.BeginAnimation(OpacityProperty, fade);
    }
}
