/*
 * Backs the upgrade window with three plans and a perk list. Buying opens a plan's checkout link
 * through the shared link opener, and activating sends the trimmed key to the license service on a
 * background task, then shows the outcome. Closing takes two steps: Close raises CloseRequested
 * for the view, and CompleteClose later runs the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

public sealed partial class UpgradeViewModel : ObservableObject
{
    private readonly AppServices _services;
    private readonly Action _close;

    public UpgradeViewModel(AppServices services, Action close)
    {
        _services = services;
        _close = close;
        Plans =
        [
            new(Loc.T("Monthly"), "$4.99", Loc.T("/ month"), Loc.T("Cancel anytime."),
                "https://buy.polar.sh/polar_cl_PLACEHOLDER_MONTHLY", false),
            new(Loc.T("Yearly"), "$29.99", Loc.T("/ year"), Loc.T("Half the price of monthly."),
                "https://buy.polar.sh/polar_cl_PLACEHOLDER_YEARLY", true),
            new(Loc.T("Lifetime"), "$59", Loc.T("one time"), Loc.T("Pay once, Pro forever."),
                "https://buy.polar.sh/polar_cl_PLACEHOLDER_LIFETIME", false),
        ];
    }

    public IReadOnlyList<ProPlan> Plans { get; }

    public IReadOnlyList<string> Perks { get; } =
    [
        Loc.T("Advanced tweaks: NVIDIA low latency, max GPU performance and more"),
        Loc.T("Auto-Boost: game profiles that switch on when you start a game"),
        Loc.T("In-game FPS benchmark with history for every game"),
        Loc.T("One key works on 2 PCs"),
    ];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    public partial string LicenseKey { get; set; } = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    public partial bool IsActivating { get; set; }

    [ObservableProperty] public partial string ActivationMessage { get; set; } = "";
    [ObservableProperty] public partial bool ActivationFailed { get; set; }

    [RelayCommand]
    private void Buy(ProPlan? plan)
    {
        if (plan is null) return;
        // Logs at most the first 40 characters of the URL; Math.Min keeps the range valid for
        // shorter URLs.
        Log.Info("Get Pro: opening checkout for " + plan.Url[..Math.Min(plan.Url.Length, 40)]);
        // The hint toast appears only when Open reports that the link was opened.
        if (_services.Links.Open(plan.Url, "AlsaLia Pro"))
            _services.Toasts.Show(
                "Checkout opened in your browser",
                "Your license key arrives by email. Paste it below.",
                ToastKind.Info, seconds: 8);
    }

    /// <summary>
    /// Both LicenseKey and IsActivating notify this check, so the button updates as the user types:
    /// "  ab  " trims to 2 characters and stays disabled.
    /// </summary>
    private bool CanActivate() => !IsActivating && LicenseKey.Trim().Length >= 4;

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task ActivateAsync()
    {
        IsActivating = true;
        ActivationMessage = "";
        try
        {
            var key = LicenseKey.Trim();
            var license = _services.License;
            // Task.Run keeps the license call off the UI thread. The service is read into a local
            // before the lambda runs.
            var outcome = await Task.Run(() => license.ActivateAsync(key));

            ActivationFailed = !outcome.Success;
            ActivationMessage = Loc.T(outcome.Message);
            Log.Info("License activation (Get Pro): " + (outcome.Success ? "OK" : "FAILED") + " - " + outcome.Message);

            if (outcome.Success)
            {
                _services.Toasts.Success("Pro activated", outcome.Message);
                LicenseKey = "";
                // Only raises CloseRequested; the window closes when the view calls CompleteClose.
                Close();
            }
        }
        catch (Exception ex)
        {
            // A thrown exception is shown like a failed outcome, using its message.
            ActivationFailed = true;
            ActivationMessage = Loc.T(ex.Message);
        }
        finally
        {
            // Runs on every path, so the command becomes usable again after a failure or an
            // exception.
            IsActivating = false;
        }
    }

    [RelayCommand]
    public void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    public event EventHandler? CloseRequested;

    public void CompleteClose() => _close();
}
