/*
 * Shows one note at a time in the bottom-right corner of the screen's work area, with a title, a
 * detail line and an optional action button, and closes it after 8 seconds unless the mouse is
 * over it. ShowNote is the entry point: it dismisses the note on screen, builds a new one and
 * keeps it in a shared static slot. Loaded places the note, plays it in and starts the timer.
 * Dismiss runs once per note, fading and sliding it out before closing, or closing at once when
 * motion is off.
 */
using System;
using System.Windows;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;

namespace AlsaLia.App.Views;

public partial class GameDetectedWindow : Window
{
    /// <summary>
    /// Note most recently shown by ShowNote. The Closed handler clears it only while it still
    /// points at the closing window, so an old note that finishes closing late cannot clear its
    /// replacement.
    /// </summary>
    private static GameDetectedWindow? _current;

    private readonly System.Windows.Threading.DispatcherTimer _timer =
        new() { Interval = TimeSpan.FromSeconds(8) };

    private readonly Action? _action;
    /// <summary>
    /// Set when Dismiss starts. It stops repeat dismissals and keeps MouseLeave from restarting the
    /// timer during the exit animation.
    /// </summary>
    private bool _closing;

    private GameDetectedWindow(
        string title,
        string detail,
        string? actionText,
        Action? action)
    {
        this.InitializeComponent();
        this.TitleText.Text = title;
        this.DetailText.Text = detail;
        this._action = action;

        // A null actionText collapses the action button; otherwise the text becomes the button
        // label.
        if (actionText is null)
        {
            this.ActionButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            this.ActionText.Text = actionText;
        }

        this._timer.Tick += (_, _) => this.Dismiss();

        // Hovering pauses the countdown. Leaving starts a full 8-second interval again, unless the
        // note is already closing.
        this.MouseEnter += (_, _) => this._timer.Stop();
        this.MouseLeave += (_, _) =>
        {
            if (!this._closing)
            {
                this._timer.Start();
            }
        };

        this.Loaded += (_, _) =>
        {
            // ActualWidth and ActualHeight are known only after layout, which is why this runs in
            // Loaded. The bottom-right corner is aligned with the work area, which excludes the
            // taskbar.
            var area = SystemParameters.WorkArea;
            this.Left = area.Right - this.ActualWidth;
            this.Top = area.Bottom - this.ActualHeight;
            this.PlayIn();
            this._timer.Start();
        };

        this.Closed += (_, _) =>
        {
            this._timer.Stop();
            if (_current == this)
            {
                _current = null;
            }
        };
    }

    /// <summary>
    /// One note at a time; a newer detection replaces the one on screen.
    /// </summary>
    public static void ShowNote(
        string title,
        string detail,
        string? actionText,
        Action? action)
    {
        try
        {
            // The old note animates out while the new one appears.
            _current?.Dismiss();
            _current = new GameDetectedWindow(title, detail, actionText, action);
            _current.Show();
        }
        catch (Exception ex)
        {
            Log.Warn("Game-detected note failed: " + ex.Message);
        }
    }

    private void OnAction(object sender, RoutedEventArgs e)
    {
        this.Dismiss();
        this._action?.Invoke();
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        this.Dismiss();
    }

    private void Dismiss()
    {
        if (this._closing)
        {
            return;
        }

        this._closing = true;
        this._timer.Stop();

        if (!Motion.Enabled)
        {
            this.Close();
            return;
        }

        var ease = new System.Windows.Media.Animation.CubicEase
        {
            EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn,
        };

        // The fade starts from the current opacity, so a dismiss during the fade-in does not jump.
        var fade = new System.Windows.Media.Animation.DoubleAnimation(
            this.Root.Opacity,
            0,
            TimeSpan.FromMilliseconds(180))
        {
            EasingFunction = ease,
        };
        // Close waits for the fade. The slide has the same 180 ms length.
        fade.Completed += (_, _) => this.Close();

        var slide = new System.Windows.Media.Animation.DoubleAnimation(
            this.Slide.X,
            40,
            TimeSpan.FromMilliseconds(180))
        {
            EasingFunction = ease,
        };

        this.Slide.BeginAnimation(
            System.Windows.Media.TranslateTransform.XProperty,
            slide);
        this.Root.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    private void PlayIn()
    {
        // With motion off, the end state is set directly.
        if (!Motion.Enabled)
        {
            this.Root.Opacity = 1;
            this.Slide.X = 0;
            return;
        }

        var ease = new System.Windows.Media.Animation.QuinticEase
        {
            EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut,
        };

        var fade = new System.Windows.Media.Animation.DoubleAnimation(
            0,
            1,
            TimeSpan.FromMilliseconds(260))
        {
            EasingFunction = ease,
        };

        // The slide takes 340 ms, longer than the 260 ms fade, so it keeps settling after the note
        // is fully opaque.
        var slide = new System.Windows.Media.Animation.DoubleAnimation(
            40,
            0,
            TimeSpan.FromMilliseconds(340))
        {
            EasingFunction = ease,
        };

        this.Root.BeginAnimation(UIElement.OpacityProperty, fade);
        this.Slide.BeginAnimation(
            System.Windows.Media.TranslateTransform.XProperty,
            slide);
    }
}
