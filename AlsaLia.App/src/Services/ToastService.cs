/*
 * Holds the visible toasts that the UI binds to. Show moves itself onto the WPF dispatcher,
 * localizes the text, appends the toast, trims the oldest ones above four and starts a timer that
 * later calls Dismiss. Dismiss marks the toast as closing and removes it 260 ms later, and the
 * toast's own close command also goes to Dismiss. Success, Warning and Error differ only in kind
 * and duration.
 */
using System.Collections.ObjectModel;
using System.Windows;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services;

/// <summary>In-app toast notifications. Avoids Windows notification plumbing - no WinRT, no AppUserModelID.</summary>
public sealed class ToastService
{
    public ObservableCollection<ToastItem> Items { get; } = [];

    private const int MaxVisible = 4;

    public void Show(string title, string? message = null, ToastKind kind = ToastKind.Info, double seconds = 4.5)
    {
        var disp = System.Windows.Application.Current?.Dispatcher;
        // With no running Application, the toast is silently dropped.
        if (disp is null) return;
        // Off the UI thread, the same call is queued on the dispatcher and this one returns at
        // once; Items and the timers are only touched on the UI thread.
        if (!disp.CheckAccess()) { disp.BeginInvoke(() => Show(title, message, kind, seconds)); return; }

        var toast = new ToastItem
        {
            Title = Loc.T(title),
            Message = message is null ? null : Loc.T(message),
            Kind = kind,
            CloseAction = Dismiss
        };
        Items.Add(toast);
        while (Items.Count > MaxVisible) Items.RemoveAt(0);

        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
        timer.Tick += (_, _) => { timer.Stop(); Dismiss(toast); };
        timer.Start();
    }

    public void Success(string title, string? message = null) => Show(title, message, ToastKind.Success);
    public void Warning(string title, string? message = null) => Show(title, message, ToastKind.Warning, 6);
    public void Error(string title, string? message = null) => Show(title, message, ToastKind.Error, 7);

    private void Dismiss(ToastItem toast)
    {
        // Both the timer and the close button reach this method, so the guard keeps a toast from
        // being dismissed twice or after it was trimmed.
        if (toast.IsClosing || !Items.Contains(toast)) return;
        toast.IsClosing = true;
        // IsClosing stays true for 260 ms before the item leaves Items.
        var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(260) };
        t.Tick += (_, _) => { t.Stop(); Items.Remove(toast); };
        t.Start();
    }
}
