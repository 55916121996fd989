/*
 * A view model for the settings page that mirrors the license service's state, changes the
 * license, keeps the chosen display language and opens outside links. Activation and deactivation
 * run the service call on a pool thread and then update the messages and IsPro once the call
 * finishes. IsActivating is shared by both commands, so only one license call runs at a time. When
 * the license service raises LicenseChanged, IsPro and the key text are synced again on the UI
 * dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core;

namespace AlsaLia.App.ViewModels;

public sealed partial class SettingsViewModel : PageViewModel
{
    /// <summary>
    /// Starts as the language now in use and then holds the saved choice, which takes effect only
    /// after a restart.
    /// </summary>
    private string _language = Loc.Language;
    private const string WebsiteUrl = "https://boost-site.example";

    public SettingsViewModel(AppServices services) : base(services, "Settings", "\uE713", "License, safety and information about AlsaLia Boost.")
    {
        IsPro = services.License.IsPro;
        // Refresh the page whenever the license changes.
        services.License.LicenseChanged += (_, _) => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            // Marshalled to the dispatcher because activation runs through Task.Run, so the event
            // may arrive on a pool thread. The two explicit notifications are needed because the
            // generated IsPro setter raises nothing when the value is unchanged.
            IsPro = services.License.IsPro;
            OnPropertyChanged(nameof(MaskedKey));
            OnPropertyChanged(nameof(LastCheckedText));
        });
    }

    /// <summary>
    /// A change to IsPro also refreshes the plan text and the key text that depend on it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PlanTitle), nameof(PlanDescription), nameof(MaskedKey), nameof(LastCheckedText))] private bool _isPro;
    /// <summary>
    /// Both LicenseKey and IsActivating feed CanActivate, so each change makes the Activate button
    /// query it again.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ActivateCommand))] private string _licenseKey = "";
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ActivateCommand))] private bool _isActivating;
    [ObservableProperty] private string _activationMessage = "";
    [ObservableProperty] private bool _activationFailed;

    /// <summary>The stored key in masked form, or empty when there is none.</summary>
    public string MaskedKey => Services.License.MaskedKey ?? "";

    /// <summary>"last checked ..." for the stored key, or empty when there is none.</summary>
    public string LastCheckedText
        => Services.License.LastValidatedUtc is { } validated
            ? Loc.F("last checked {0}", validated.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture))
            : "";

    /// <summary>
    /// An empty portal URL hides the account link.
    /// </summary>
    public bool HasAccountPortal => !string.IsNullOrEmpty(AppServices.AccountPortalUrl);

    public string PlanTitle => IsPro ? "AlsaLia Boost Pro" : Loc.T("AlsaLia Boost Free");
    public string PlanDescription => IsPro
        ? Loc.T("All tweaks unlocked. Thank you for supporting AlsaLia.")
        : Loc.T("Scan, safe tweaks, benchmark and cleaner are free forever. Pro unlocks advanced tweaks and auto-profiles.");

    public string Version => Loc.F("Version {0}", AppServices.AppVersion);
    public string DataFolder => AlsaLiaServices.DataFolder;
    public string LogFolder => Log.Folder;
    public bool IsDemo => Services.IsDemo;
    public string AntiCheatStatement => Loc.T("AlsaLia never touches game memory, injects code or disables Memory Integrity/VBS. Safe with Vanguard, EAC, BattlEye and FACEIT.");

    /// <summary>Display language: two radio buttons, one property per option.</summary>
    public bool IsEnglishSelected
    {
        get => _language is Loc.English;
        set { if (value) SetLanguage(Loc.English); }
    }
    public bool IsNorwegianSelected
    {
        get => _language is Loc.Norwegian;
        set { if (value) SetLanguage(Loc.Norwegian); }
    }

    private void SetLanguage(string language)
    {
        // Choosing the language that is already saved does nothing and writes nothing.
        if (_language == language) return;
        try { Loc.SaveLanguage(language); }
        catch (Exception ex)
        {
            Log.Error("Could not save the language choice", ex);
            Toasts.Error("Could not save the language choice", ex.Message);
            // Raising both flags again makes the radio buttons snap back to the unchanged
            // _language.
            OnPropertyChanged(nameof(IsEnglishSelected));
            OnPropertyChanged(nameof(IsNorwegianSelected));
            return;
        }

        _language = language;
        Log.Info("UI language set to " + language + " (applies after restart)");
        OnPropertyChanged(nameof(IsEnglishSelected));
        OnPropertyChanged(nameof(IsNorwegianSelected));
        // A toast appears only when the saved choice differs from the running language, so
        // switching back to it shows none.
        if (language != Loc.Language)
            Toasts.Show("Restart AlsaLia to switch language", null, ToastKind.Info, 6);
    }

    /// <summary>
    /// For example, "  ab  " trims to 2 characters and keeps the button disabled, while "ABCD"
    /// enables it.
    /// </summary>
    private bool CanActivate() => !IsActivating && LicenseKey.Trim().Length >= 4;

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task ActivateAsync()
    {
        // Setting this disables ActivateCommand while the call is awaited, which blocks double
        // submits.
        IsActivating = true;
        ActivationMessage = "";
        try
        {
            var key = LicenseKey.Trim();
            var license = Services.License;
            // Await resumes on the UI context, so the property sets that follow run on the UI
            // thread.
            var r = await Task.Run(() => license.ActivateAsync(key));
            ActivationFailed = !r.Success;
            ActivationMessage = Loc.T(r.Message);
            Log.Info("License activation: " + (r.Success ? "OK" : "FAILED") + " - " + r.Message);
            // IsPro is read back from the license service rather than taken from r.Success.
            IsPro = license.IsPro;
            // Clearing the key also disables Activate again through CanActivate.
            if (r.Success) { Toasts.Success("Pro activated", r.Message); LicenseKey = ""; }
        }
        catch (Exception ex) { ActivationFailed = true; ActivationMessage = Loc.T(ex.Message); }
        finally { IsActivating = false; }
    }

    /// <summary>Deactivates the license on this PC.</summary>
    [RelayCommand]
    private async Task DeactivateAsync()
    {
        // Deactivate has no CanExecute check, so this guard keeps it from overlapping an
        // activation.
        if (IsActivating) return;
        IsActivating = true;
        ActivationMessage = "";
        try
        {
            var license = Services.License;
            var r = await Task.Run(() => license.DeactivateAsync());
            ActivationFailed = !r.Success;
            ActivationMessage = Loc.T(r.Message);
            Log.Info("License deactivation: " + (r.Success ? "OK" : "FAILED") + " - " + r.Message);
            IsPro = license.IsPro;
            // Raised explicitly in case IsPro keeps its value and notifies nothing.
            OnPropertyChanged(nameof(MaskedKey));
            OnPropertyChanged(nameof(LastCheckedText));
        }
        catch (Exception ex) { ActivationFailed = true; ActivationMessage = Loc.T(ex.Message); }
        finally { IsActivating = false; }
    }

    [RelayCommand] private void OpenAccount() => Open(AppServices.AccountPortalUrl, "AlsaLia account");
    [RelayCommand] private void OpenDiscord() => Open(AppServices.DiscordUrl, "Discord");
    [RelayCommand] private void OpenWebsite() => Open(WebsiteUrl, "Website");

    /// <summary>Set by the host; opens the welcome guide again.</summary>
    public Action? ShowWelcomeGuide { get; set; }
    /// <summary>
    /// Does nothing while the host has not set ShowWelcomeGuide.
    /// </summary>
    [RelayCommand] private void ShowWelcome() => ShowWelcomeGuide?.Invoke();

    [RelayCommand] private void OpenLogFolder() => Services.Links.OpenDataSubfolder(LogFolder, "log folder");

    private void Open(string url, string name)
    {
        // A missing URL shows a coming-soon toast instead of opening anything.
        if (string.IsNullOrEmpty(url))
        {
            Toasts.Show(Loc.F("{0} coming soon", Loc.T(name)), "The link will be available at launch.", ToastKind.Info, 4.5);
            return;
        }
        Services.Links.Open(url, name);
    }
}
