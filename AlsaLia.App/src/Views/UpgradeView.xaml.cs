using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.ViewModels;

namespace AlsaLia.App.Views;

/// <summary>
/// Overlay for applying a license key.
/// Esc, a click on the dim and closing the host window all route through UpgradeViewModel.Close;
/// the view plays its close animation on CloseRequested and only then hands back to
/// UpgradeViewModel.CompleteClose. A close while the window is closing, before Loaded, or with
/// Motion disabled completes at once without animating.
/// </summary>
public partial class UpgradeView : UserControl
{
    /// <summary>
    /// Tracked so CloseRequested can be unsubscribed from the old view model when DataContext
    /// changes, avoiding a stale handler closing through a replaced model.
    /// </summary>
    private UpgradeViewModel? _vm;
    private Window? _window;
    /// <summary>
    /// Set when the host window starts closing; from then on closes skip the animation because the
    /// window is going away anyway.
    /// </summary>
    private bool _windowClosing;

    public UpgradeView()
    {
        this.InitializeComponent();
        this.DataContextChanged += (_, e) =>
        {
            if (this._vm is not null)
            {
                this._vm.CloseRequested -= this.OnCloseRequested;
            }

            this._vm = e.NewValue as UpgradeViewModel;

            if (this._vm is not null)
            {
                this._vm.CloseRequested += this.OnCloseRequested;
            }
        };
        this.Loaded += this.OnLoaded;
        this.Unloaded += this.OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Window handlers are attached per Loaded and detached in Unloaded, so a view reloaded
        // into a window doesn't stack duplicate handlers.
        this._window = Window.GetWindow(this);
        if (this._window is not null)
        {
            // PreviewKeyDown on the Window sees Esc first regardless of which control has keyboard focus.
            this._window.PreviewKeyDown += this.OnWindowPreviewKeyDown;
            this._window.Closing += this.OnWindowClosing;
        }

        if (Motion.Enabled)
        {
            // Card animations start 30 ms after the dim, so the dim leads slightly.
            this.Dim.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 240, null, 0));
            this.Card.BeginAnimation(
                OpacityProperty,
                Motion.FromTo(
                    0,
                    1,
                    300,
                    Motion.EaseOut,
                    30));
            this.CardScale.BeginAnimation(
                System.Windows.Media.ScaleTransform.ScaleXProperty,
                Motion.FromTo(0.95, 1, 480, Motion.EaseOutStrong, 30));
            this.CardScale.BeginAnimation(
                System.Windows.Media.ScaleTransform.ScaleYProperty,
                Motion.FromTo(0.95, 1, 480, Motion.EaseOutStrong, 30));
            this.CardShift.BeginAnimation(
                System.Windows.Media.TranslateTransform.YProperty,
                Motion.FromTo(
                    18,
                    0,
                    520,
                    Motion.EaseOutStrong,
                    30));
        }
        else
        {
            // Without motion, the end state is set directly; the XAML starts these at zero opacity.
            this.Dim.Opacity = 1;
            this.Card.Opacity = 1;
        }

        // Focus the key box once the dispatcher has caught up with Loaded.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => this.KeyBox.Focus()));
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (this._window is null)
        {
            return;
        }

        this._window.PreviewKeyDown -= this.OnWindowPreviewKeyDown;
        this._window.Closing -= this.OnWindowClosing;
        this._window = null;
    }

    private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape || this._vm is null)
        {
            return;
        }

        // Handled so Esc doesn't also reach other controls or the window.
        e.Handled = true;
        this._vm.Close();
    }

    /// <summary>
    /// Host window closing: closes the view model without animating.
    /// </summary>
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        this._windowClosing = true;
        this._vm?.Close();
    }

    private void Dim_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => this._vm?.Close();

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        if (this._vm is not { } vm)
        {
            return;
        }

        // Closes that can't or shouldn't animate hand straight back to the view model.
        if (this._windowClosing || !this.IsLoaded || !Motion.Enabled)
        {
            vm.CompleteClose();
            return;
        }

        // Blocks further clicks on the dim or card during the exit animation.
        this.IsHitTestVisible = false;

        // Guards CompleteClose so the fade and the safety timer can't both complete the close.
        var done = false;
        void Complete()
        {
            if (done)
            {
                return;
            }

            done = true;
            vm.CompleteClose();
        }

        // Only the card fade signals completion; the 200 ms scale and 220 ms dim run on past it,
        // and CompleteClose may remove the view before the dim finishes.
        var fade = Motion.To(0, 180, Motion.EaseInOut, 0);
        fade.Completed += (_, _) => Complete();
        this.Card.BeginAnimation(OpacityProperty, fade);
        this.CardScale.BeginAnimation(System.Windows.Media.ScaleTransform
            .ScaleXProperty, Motion.To(0.97, 200, Motion.EaseInOut, 0));
        this.CardScale.BeginAnimation(System.Windows.Media.ScaleTransform
            .ScaleYProperty, Motion.To(0.97, 200, Motion.EaseInOut, 0));
        this.Dim.BeginAnimation(OpacityProperty, Motion.To(0, 220, Motion.EaseInOut, 0));

        // Safety net: complete the close even if the animation never finishes.
        var timer = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(500),
        };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            Complete();
        };
        timer.Start();
    }
}
