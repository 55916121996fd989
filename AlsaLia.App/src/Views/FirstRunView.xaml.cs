/*
 * Code-behind for the first-run wizard. It follows a FirstRunViewModel's StepIndex across a fixed
 * array of six page elements, sliding between them and keeping a row of progress dots in step.
 * Subscriptions to the view model are swapped whenever DataContext changes, and window key and
 * closing handlers are attached on Loaded and removed on Unloaded. Loaded also blurs the siblings
 * of the nearest ancestor Panel, plays the intro and starts the welcome page's ambient loop;
 * Unloaded undoes both. A close request from the view model either completes at once or first
 * plays the outro, then calls CompleteClose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.ViewModels;

// WPF UserControl and Path are both named UserControl/Path in project-wide
// implicit usings; resolving them explicitly sidesteps the ambiguity.
using UserControl = System.Windows.Controls.UserControl;
using Path = System.Windows.Shapes.Path;

namespace AlsaLia.App.Views;

/// <summary>
/// First-run setup wizard: six steps (welcome, safety, scan, benchmark,
/// optimize, done) shown over the main window.
/// </summary>
public partial class FirstRunView : UserControl
{
    // Surround blur on intro, removed on outro. Subtle: leaving the main
    // window card-bordered, so the host crossfade reads as a clean handoff.
    private const double BackdropBlurRadius = 7d;

    /// <summary>
    /// Indexed by step number, so _pages[_shownIndex] is always the page on screen or the one
    /// sliding in.
    /// </summary>
    private readonly FrameworkElement[] _pages;
    /// <summary>
    /// Filled by BuildDots with one Border per step; UpdateDots restyles them in place.
    /// </summary>
    private readonly List<Border> _dots = [];
    private FirstRunViewModel? _vm;
    private Window? _window;
    /// <summary>
    /// Updated at the start of a transition, before any animation runs, so dots, ambient state and
    /// exit callbacks all read the new step.
    /// </summary>
    private int _shownIndex;
    /// <summary>
    /// Set once the host window starts closing, so a close request skips the outro and completes
    /// immediately.
    /// </summary>
    private bool _windowClosing;
    /// <summary>
    /// Keeps StartAmbient and StopAmbient idempotent across repeated step changes and
    /// Loaded/Unloaded pairs.
    /// </summary>
    private bool _ambientRunning;

    /// <summary>
    /// Siblings pushed behind the scrim, restored when the wizard leaves, so
    /// removing the blur cannot also erase any effect the main window itself
    /// might be using.
    /// </summary>
    private readonly List<(UIElement element, Effect? original)> _blurred = [];
    /// <summary>
    /// One BlurEffect instance is shared by every blurred sibling, so a single Radius animation
    /// fades them all together.
    /// </summary>
    private BlurEffect? _blur;

    public FirstRunView()
    {
        InitializeComponent();

        // This order defines the step mapping: StepIndex 2 shows PageScan and StepIndex 5 shows
        // PageDone.
        _pages =
        [
            PageWelcome,
            PageSafety,
            PageScan,
            PageBenchmark,
            PageOptimize,
            PageDone,
        ];

        // DataContextChanged can arrive before Loaded; dots and the first page are set up there,
        // while animation waits for Loaded.
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching from the old view model stops a replaced instance from still driving
        // navigation or closing this view.
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnVmPropertyChanged;
            _vm.CloseRequested -= OnCloseRequested;
        }

        _vm = e.NewValue as FirstRunViewModel;
        if (_vm is null)
        {
            return;
        }

        _vm.PropertyChanged += OnVmPropertyChanged;
        _vm.CloseRequested += OnCloseRequested;
        // Dots follow StepCount, while page navigation is clamped to the six pages.
        BuildDots(_vm.StepCount);
        // The initial page appears without a slide, since there is no previous page to leave.
        ShowPageInstant(_vm.StepIndex);
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only StepIndex changes move between pages; other property notifications are ignored
        // here.
        if (e.PropertyName == nameof(FirstRunViewModel.StepIndex) && _vm is not null)
        {
            GoTo(_vm.StepIndex);
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The window is looked up on each Loaded, because the view can be unloaded and reloaded,
        // and OnUnloaded releases it.
        _window = Window.GetWindow(this);
        if (_window is not null)
        {
            _window.PreviewKeyDown += OnWindowPreviewKeyDown;
            _window.Closing += OnWindowClosing;
        }

        // The blur is created before the intro so its radius animation starts alongside the scrim
        // fade.
        ApplyBackdropBlur();
        PlayIntro();
        UpdateAmbient();

        // Keyboard focus: prefer the Next button so it works immediately;
        // fall back to the view itself.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
        {
            // Queued at Input priority, this runs after the current Loaded work, so IsVisible
            // reflects the page actually shown.
            if (NextButton.IsVisible) NextButton.Focus();
            else Keyboard.Focus(this);
        }));
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_window is not null)
        {
            _window.PreviewKeyDown -= OnWindowPreviewKeyDown;
            _window.Closing -= OnWindowClosing;
            _window = null;
        }

        StopAmbient();
        RemoveBackdropBlur();
    }

    private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_vm is null)
        {
            return;
        }

        // Escape closes the wizard from any step.
        if (e.Key == Key.Escape)
        {
            // Marking the key handled keeps Escape from reaching other handlers in the window.
            e.Handled = true;
            _vm.Close();
        }
    }

    private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // The flag is set before Close, so if Close raises CloseRequested during this call, the
        // close completes without an outro on a window that is going away.
        _windowClosing = true;
        _vm?.Close();
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        // The local copy ensures the callback handed to PlayOutro completes the view model that
        // asked to close, even if DataContext changes mid-animation.
        var vm = _vm;
        if (vm is null)
        {
            return;
        }

        if (_windowClosing || !IsLoaded || !Motion.Enabled)
        {
            vm.CompleteClose();
            return;
        }

        // Disabling hit testing blocks clicks on the fading card while the outro runs.
        IsHitTestVisible = false;
        PlayOutro(vm.CompleteClose);
    }

    private void PlayIntro()
    {
        // With motion off, the scrim and card jump straight to full opacity.
        if (!Motion.Enabled)
        {
            Dim.Opacity = 1d;
            Card.Opacity = 1d;
            return;
        }

        // Scrim first (it lands underneath), card after, then the step
        // content rides its own stagger as a second beat of presence.
        Dim.BeginAnimation(OpacityProperty,
            Motion.FromTo(0d, 1d, 280, delayMs: 0));
        // The card's fade, scale from 0.94 to 1 and upward shift from 22 to 0 all get delayMs 40,
        // so they start together just after the scrim.
        Card.BeginAnimation(OpacityProperty,
            Motion.FromTo(0d, 1d, 320, Motion.EaseOut, delayMs: 40));
        CardScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.FromTo(0.94, 1d, 520, Motion.EaseOutStrong, delayMs: 40));
        CardScale.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.FromTo(0.94, 1d, 520, Motion.EaseOutStrong, delayMs: 40));
        CardShift.BeginAnimation(TranslateTransform.YProperty,
            Motion.FromTo(22, 0, 560, Motion.EaseOutStrong, delayMs: 40));

        // A base delay of 180 ms lets the page's tagged items enter after the card has begun to
        // settle.
        PlayStagger(_pages[_shownIndex], baseDelayMs: 180);
    }

    private void PlayOutro(Action done)
    {
        // Both the card timeline's Completed event and the fallback timer call Finish; whichever
        // comes first runs done, and the later call returns early.
        var finished = false;
        void Finish()
        {
            if (finished)
            {
                return;
            }

            finished = true;
            done();
        }

        // Only the 200 ms card opacity timeline triggers Finish; the 220 and 240 ms animations may
        // still be finishing when done runs.
        var timeline = Motion.To(0d, 200, Motion.EaseInOut);
        timeline.Completed += (_, _) => Finish();
        Card.BeginAnimation(OpacityProperty, timeline);
        CardScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.To(0.96, 220, Motion.EaseInOut));
        CardScale.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.To(0.96, 220, Motion.EaseInOut));
        CardShift.BeginAnimation(TranslateTransform.YProperty,
            Motion.To(10, 220, Motion.EaseInOut));
        Dim.BeginAnimation(OpacityProperty,
            Motion.To(0d, 240, Motion.EaseInOut));
        // The blur radius falls to 0 over the same 240 ms as the scrim, so the background sharpens
        // as the dim lifts.
        _blur?.BeginAnimation(BlurEffect.RadiusProperty,
            Motion.To(0d, 240, Motion.EaseInOut));

        // The host only fades the view out; the wizard swap waits for this
        // beat, with a fallback in case the animation clock never completes.
        var fallback = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(600),
        };
        // The timer stops itself on its first tick, so it calls Finish once, 600 ms after the
        // outro starts, even if the animation has already finished.
        fallback.Tick += (_, _) =>
        {
            fallback.Stop();
            Finish();
        };
        fallback.Start();
    }

    /// <summary>
    /// Frosted scrim under the card: the siblings of this view in the nearest
    /// ancestor Panel get a BlurEffect while the wizard is open, so the shell
    /// behind reads as focused rather than active. Purely decorative; any
    /// layout mismatch leaves the window unblurred with no other change.
    /// </summary>
    private void ApplyBackdropBlur()
    {
        // A non-empty list means the blur is already applied, so a second call does not stack
        // another effect.
        if (_blurred.Count > 0)
        {
            return;
        }

        DependencyObject? current = this;
        Panel? host = null;
        UIElement? hostChild = null;
        // The walk climbs at most 8 levels. If this view sits in a Border inside a Grid, depth 0
        // finds the Border and depth 1 finds the Grid, so host is the Grid and hostChild is the
        // Border.
        for (var depth = 0; depth < 8; depth++)
        {
            var parent = VisualTreeHelper.GetParent(current);
            if (parent is null)
            {
                break;
            }

            if (parent is Panel panel)
            {
                host = panel;
                hostChild = current as UIElement;
                break;
            }

            current = parent;
        }

        // With no Panel within 8 levels, nothing is blurred and the window is left unchanged.
        if (host is null || hostChild is null)
        {
            return;
        }

        // When animating, the radius starts at 0 and grows; without motion it is set to the full 7
        // at once.
        _blur = new BlurEffect
        {
            Radius = Motion.Enabled ? 0 : BackdropBlurRadius,
            KernelType = KernelType.Gaussian,
            RenderingBias = RenderingBias.Performance,
        };

        foreach (UIElement child in host.Children)
        {
            // The branch holding this view is skipped, and so is any sibling that already has an
            // effect, so no existing effect is replaced.
            if (!ReferenceEquals(child, hostChild) && child.Effect is null)
            {
                _blurred.Add((child, child.Effect));
                child.Effect = _blur;
            }
        }

        // The radius grows from 0 to 7 over 360 ms.
        if (Motion.Enabled)
        {
            _blur.BeginAnimation(BlurEffect.RadiusProperty,
                Motion.FromTo(0d, BackdropBlurRadius, 360));
        }
    }

    private void RemoveBackdropBlur()
    {
        foreach (var (element, original) in _blurred)
        {
            // An effect is restored only where our blur is still attached; if something else
            // replaced it in the meantime, that effect is left alone.
            if (ReferenceEquals(element.Effect, _blur))
            {
                element.Effect = original;
            }
        }

        _blurred.Clear();
        // Clearing the radius animation releases the clock before the effect is dropped.
        _blur?.BeginAnimation(BlurEffect.RadiusProperty, null);
        _blur = null;
    }

    private void ShowPageInstant(int index)
    {
        // Out-of-range indexes are clamped: with six pages, 9 shows the last page and -1 shows the
        // first.
        index = Math.Clamp(index, 0, _pages.Length - 1);
        _shownIndex = index;
        for (var i = 0; i < _pages.Length; i++)
        {
            // Every page is reset, including hidden ones, so leftover slide or fade animations
            // cannot carry into the next transition.
            ResetPage(_pages[i]);
            _pages[i].Visibility = i == index ? Visibility.Visible : Visibility.Collapsed;
        }

        UpdateDots(animate: false);
    }

    private void GoTo(int index)
    {
        index = Math.Clamp(index, 0, _pages.Length - 1);
        // A repeated notification for the page already shown does nothing and replays no
        // animation.
        if (index == _shownIndex)
        {
            return;
        }

        var previous = _pages[_shownIndex];
        var next = _pages[index];
        // Going forward, dir is 1: the old page slides to -56 and the new one enters from +72.
        // Going back mirrors both offsets.
        var dir = index > _shownIndex ? 1 : -1;
        _shownIndex = index;
        UpdateDots(animate: true);
        UpdateAmbient();

        // Focus is checked before the old page is collapsed, because after that it no longer holds
        // focus.
        var hadFocusInside = previous.IsKeyboardFocusWithin;

        // Without motion, or before the view is loaded, the swap is immediate and both pages are
        // reset to rest.
        if (!Motion.Enabled || !IsLoaded)
        {
            ResetPage(previous);
            previous.Visibility = Visibility.Collapsed;
            ResetPage(next);
            next.Visibility = Visibility.Visible;
        }
        else
        {
            var previousShift = EnsureTranslate(previous);
            var exit = Motion.To(0d, 170, Motion.EaseInOut);
            exit.Completed += (_, _) =>
            {
                // If navigation has already returned to this page before its exit fade ended, it
                // is left visible; otherwise it is reset and collapsed.
                if (!ReferenceEquals(_pages[_shownIndex], previous))
                {
                    ResetPage(previous);
                    previous.Visibility = Visibility.Collapsed;
                }
            };
            previous.BeginAnimation(OpacityProperty, exit);
            previousShift.BeginAnimation(TranslateTransform.XProperty,
                Motion.To(-56 * dir, 260, Motion.EaseInOut));

            var nextShift = EnsureTranslate(next);
            // The page is made visible before its fade-in, so the opacity animation has something
            // to show.
            next.Visibility = Visibility.Visible;
            next.BeginAnimation(OpacityProperty, Motion.FromTo(0d, 1d, 300, Motion.EaseOut));
            nextShift.BeginAnimation(TranslateTransform.XProperty,
                Motion.FromTo(72 * dir, 0, 480, Motion.EaseOutStrong));
            PlayStagger(next, 70);
        }

        // Focus moves only if it was inside the old page, landing on Next or, when Next is hidden,
        // on Finish.
        if (hadFocusInside)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                if (NextButton.IsVisible) NextButton.Focus();
                else FinishButton.Focus();
            }));
        }
    }

    /// <summary>
    /// Pages keep a TranslateTransform in their RenderTransform from the page
    /// slide; create one when it is missing or frozen.
    /// </summary>
    private static TranslateTransform EnsureTranslate(FrameworkElement element)
    {
        // A frozen transform cannot be animated, so a fresh one replaces it, along with any other
        // kind of RenderTransform.
        if (element.RenderTransform is TranslateTransform existing && !existing.IsFrozen)
        {
            return existing;
        }

        var created = new TranslateTransform();
        element.RenderTransform = created;
        return created;
    }

    private static void ResetPage(FrameworkElement page)
    {
        // Passing null removes the animation, so the local value of 1 set next takes effect.
        page.BeginAnimation(OpacityProperty, null);
        page.Opacity = 1d;
        // Only an unfrozen TranslateTransform is reset; any other transform is left as it is.
        if (page.RenderTransform is TranslateTransform translate && !translate.IsFrozen)
        {
            translate.BeginAnimation(TranslateTransform.XProperty, null);
            translate.X = 0;
        }
    }

    /// <summary>Step children opt in with Tag="stagger", in document order.</summary>
    private static void PlayStagger(FrameworkElement page, double baseDelayMs)
    {
        if (!Motion.Enabled)
        {
            return;
        }

        // Each tagged item is delayed by the base plus 55 ms per position; with a base of 180, the
        // third item starts at 290 ms.
        var index = 0;
        foreach (var item in FindTagged(page))
        {
            Motion.PlayEnter(item, offsetY: 10, ms: 360,
                delayMs: baseDelayMs + index * 55);
            index++;
        }
    }

    private static IEnumerable<FrameworkElement> FindTagged(DependencyObject root)
    {
        // The walk follows the logical tree. Once a tagged element is found, its children are not
        // searched, so tagged elements nested inside it do not animate separately.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (child is FrameworkElement element
                && element.Tag is string tag && tag == "stagger")
            {
                yield return element;
                continue;
            }

            foreach (var deeper in FindTagged(child))
            {
                yield return deeper;
            }
        }
    }

    private void BuildDots(int count)
    {
        DotsHost.Children.Clear();
        _dots.Clear();
        for (var i = 0; i < count; i++)
        {
            // A 6 by 6 border with a corner radius of 3 is a circle; the current step's dot widens
            // to 26, making a pill.
            var dot = new Border
            {
                Height = 6,
                Width = 6,
                CornerRadius = new CornerRadius(3),
                Margin = new Thickness(3, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center,
                SnapsToDevicePixels = true,
            };
            _dots.Add(dot);
            DotsHost.Children.Add(dot);
        }
    }

    private void UpdateDots(bool animate)
    {
        for (var i = 0; i < _dots.Count; i++)
        {
            var dot = _dots[i];
            var current = i == _shownIndex;
            var done = i < _shownIndex;
            // The current dot gets the accent gradient, completed dots the plain accent, and later
            // dots the strong border brush.
            dot.Background = (System.Windows.Media.Brush)FindResource(
                current ? "AccentGradientHBrush" : done ? "AccentBrush" : "BorderStrongBrush");
            // ElementAtOrDefault gives null when Steps has fewer entries than there are dots,
            // which leaves that dot with no tooltip.
            dot.ToolTip = _vm?.Steps.ElementAtOrDefault(i)?.Title;

            var width = current ? 26d : 6d;
            var opacity = done ? 0.55d : 1d;
            // Otherwise any running animation is cleared first, since a held animation value would
            // override the width and opacity set here.
            if (animate && Motion.Enabled && IsLoaded)
            {
                dot.BeginAnimation(WidthProperty, Motion.To(width, 380, Motion.EaseOutStrong));
                dot.BeginAnimation(OpacityProperty, Motion.To(opacity, 260));
            }
            else
            {
                dot.BeginAnimation(WidthProperty, null);
                dot.BeginAnimation(OpacityProperty, null);
                dot.Width = width;
                dot.Opacity = opacity;
            }
        }
    }

    private void UpdateAmbient()
    {
        // The ambient loop runs only on the welcome page, at index 0, while the view is loaded and
        // motion is on.
        if (IsLoaded && _shownIndex == 0 && Motion.Enabled)
        {
            StartAmbient();
        }
        else
        {
            StopAmbient();
        }
    }

    /// <summary>
    /// Step 1's word-mark drifts slowly and its glow pulses while the welcome
    /// page is shown.
    /// </summary>
    private void StartAmbient()
    {
        if (_ambientRunning)
        {
            return;
        }

        _ambientRunning = true;
        // The word-mark drifts between 0 and 2 pixels over 9 seconds each way, and the glow swings
        // between 0.25 and 0.6 every 2.8 seconds, both repeating forever.
        WordmarkShift.BeginAnimation(TranslateTransform.XProperty,
            new DoubleAnimation(0, 2, TimeSpan.FromSeconds(9)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
        WordGlow.BeginAnimation(OpacityProperty,
            new DoubleAnimation(0.25, 0.6, TimeSpan.FromSeconds(2.8))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
            });
    }

    private void StopAmbient()
    {
        if (!_ambientRunning)
        {
            return;
        }

        _ambientRunning = false;
        // Removing the animations returns both properties to their local values.
        WordmarkShift.BeginAnimation(TranslateTransform.XProperty, null);
        WordGlow.BeginAnimation(OpacityProperty, null);
    }
}
