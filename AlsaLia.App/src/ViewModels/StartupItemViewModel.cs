using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;
using WinApplication = System.Windows.Application;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// One row on the Startup page - a startup program with an On toggle. Carries display data and
/// forwards the toggle to its owning view-model.
/// </summary>
public sealed partial class StartupItemViewModel : ObservableObject
{
    /// <summary>
    /// Rows read the owner's PerUserLocked and route every write through it, so a row never writes
    /// on its own.
    /// </summary>
    private readonly StartupViewModel _owner;

    /// <summary>
    /// Entry is the single source for these derived properties; replacing it raises all four at
    /// once.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEnabled), nameof(StateText), nameof(Name), nameof(Command))]
    private StartupEntry _entry;

    /// <summary>
    /// True while this row's write is in flight - disables the toggle so it can't be flipped
    /// twice.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanToggle))]
    [NotifyCanExecuteChangedFor(nameof(ToggleCommand), nameof(ConfirmDisableCommand))]
    private bool _isBusy;

    /// <summary>
    /// Shows the inline confirm prompt for turning off a warned entry; the commands below clear it.
    /// </summary>
    [ObservableProperty] private bool _isConfirming;

    public StartupItemViewModel(StartupEntry entry, StartupViewModel owner)
    {
        _owner = owner;
        _entry = entry;
    }

    public string Name => Entry.Name;

    /// <summary>
    /// First letter of the app name, uppercased, for the circular letter-badge.
    /// </summary>
    public string Initial
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Entry.Name))
            {
                // TrimStart ensures the first character taken is not leading whitespace; the
                // whitespace check above guarantees one remains, so Substring cannot fail.
                return Entry.Name.TrimStart().Substring(0, 1).ToUpperInvariant();
            }
            return "?";
        }
    }
    public string Command => Entry.Command;
    public bool IsEnabled => Entry.IsEnabled;

    /// <summary>
    /// The right-hand state caption. Follows the entry live so the toggle and the word can't
    /// disagree.
    /// </summary>
    public string StateText => Loc.T(Entry.IsEnabled ? "On" : "Off");

    /// <summary>
    /// True for the two per-user scopes - these apply to only this account.
    /// </summary>
    public bool IsUserScope => Entry.Source is StartupSource.HkcuRun or StartupSource.UserStartupFolder;

    /// <summary>
    /// Where the entry lives, as a two-state word for the mini badge under the toggle.
    /// </summary>
    public string SourceText => Loc.T(IsUserScope ? "USER" : "ALL USERS");

    /// <summary>
    /// The exact registry key / folder behind the badge, for anyone who wants the real location.
    /// </summary>
    public string SourceTooltip => Loc.T(Entry.Source switch
    {
        StartupSource.HkcuRun => """Registry: HKCU\…\CurrentVersion\Run (only your account)""",
        StartupSource.HklmRun => """Registry: HKLM\…\CurrentVersion\Run (every account)""",
        StartupSource.HklmRunWow6432 => """Registry: HKLM\WOW6432Node\…\Run (32-bit app, every account)""",
        StartupSource.UserStartupFolder => "Your Startup folder (only your account)",
        StartupSource.CommonStartupFolder => "Common Startup folder (every account)",
        _ => Entry.Source.ToString(),
    });

    /// <summary>
    /// Blocked entries can never be toggled (see CanToggle); Warn entries can, but need
    /// confirmation to turn off.
    /// </summary>
    public bool IsBlocked => Entry.Protection == StartupProtection.Blocked;
    public bool IsWarn => Entry.Protection == StartupProtection.Warn;

    /// <summary>
    /// True when this is a per-user entry and AlsaLia is an admin with a different account's
    /// username - changing it would touch the wrong account.
    /// </summary>
    public bool IsPerUserLocked => IsUserScope && _owner.PerUserLocked;

    /// <summary>
    /// Why this entry is protected. <c>null</c> means nothing special to say.
    /// </summary>
    public string? ProtectionReason =>
        !string.IsNullOrWhiteSpace(Entry.ProtectionReason)
            ? Loc.T(Entry.ProtectionReason)
            : IsBlocked ? Loc.T("Windows needs this entry. AlsaLia never turns it off.")
            : IsWarn ? Loc.T("Turning this off may affect how the app works.")
            : null;

    /// <summary>
    /// Exactly one reason a row is locked, for the single tooltip the whole row carries. Returns
    /// <c>null</c> for a row you're free to toggle.
    /// </summary>
    public string? LockReason =>
        IsBlocked ? ProtectionReason
        : IsPerUserLocked
            ? Loc.T("AlsaLia is running with another account's admin rights, so your per-user startup apps can't be changed.")
            : null;

    /// <summary>
    /// False while a write is in flight or for a blocked/per-user-locked entry.
    /// <c>NotifyCanExecuteChangedFor</c> re-queries the two commands, so their <c>IsEnabled</c>
    /// bindings stay in sync with it.
    /// </summary>
    public bool CanToggle => !IsBlocked && !IsPerUserLocked && !IsBusy;

    /// <summary>
    /// Swaps in a fresh entry after a write, which also raises <c>IsEnabled</c>,
    /// <c>StateText</c>, <c>Name</c> and <c>Command</c>.
    /// </summary>
    internal void Update(StartupEntry entry) => Entry = entry;

    /// <summary>Re-raises IsEnabled on the dispatcher so a self-flipped toggle shows the real state.</summary>
    internal void SyncToggle() => WinApplication.Current?.Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(nameof(IsEnabled))));

    /// <summary>
    /// Shared by both commands, so a busy, blocked or per-user-locked row cannot toggle or confirm.
    /// </summary>
    private bool CanRunToggle() => CanToggle;

    [RelayCommand(CanExecute = nameof(CanRunToggle))]
    private async Task ToggleAsync()
    {
        // The switch has already flipped visually, so the target state is taken from the entry,
        // not from the control.
        var enable = !IsEnabled;

        // Turning off a warned entry needs a confirm first - reveal it; SetEnabledAsync runs only
        // when the user confirms. IsConfirming drops false on every other path so a stale confirm
        // can't linger.
        if (!enable && IsWarn)
        {
            // Nothing is written yet; the entry stays enabled until ConfirmDisable runs.
            IsConfirming = true;
            // Snaps the already-flipped switch back to On while the confirm prompt is shown.
            SyncToggle();
            return;
        }

        IsConfirming = false;
        await _owner.SetEnabledAsync(this, enable);
    }

    [RelayCommand(CanExecute = nameof(CanRunToggle))]
    private async Task ConfirmDisableAsync()
    {
        IsConfirming = false;
        // Skips the write if the entry is already off by the time the user confirms, so no
        // redundant disable is sent.
        if (IsEnabled)
        {
            await _owner.SetEnabledAsync(this, false);
        }
    }

    [RelayCommand]
    private void CancelConfirm() => IsConfirming = false;
}
