/*
 * Wraps one tweak for display and toggling. Detection, apply and revert go to the shared
 * TweakRunner, and after a user toggle the item tells the owning OptimizeViewModel to update its
 * counts. Changes to State, IsLocked and IsBusy raise notices for the properties derived from them
 * and re-evaluate ToggleCommand. RefreshStateAsync has to run before the item can be toggled,
 * because CanToggle is false while State is still Unknown.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

public sealed partial class TweakItemViewModel : ObservableObject
{
    private readonly OptimizeViewModel _owner;
    private readonly TweakRunner _runner;

    public TweakItemViewModel(ITweak tweak, OptimizeViewModel owner, TweakRunner runner)
    {
        Tweak = tweak;
        _owner = owner;
        _runner = runner;
        // The lock is read only once here; RefreshLock must be called to pick up later changes.
        IsLocked = runner.IsLocked(tweak);
    }

    public ITweak Tweak { get; }
    public string Name => Localization.Loc.T(Tweak.Name);
    public string Description => Localization.Loc.T(Tweak.Description);
    public string Impact => Localization.Loc.T(Tweak.Impact);
    public RiskLevel Risk => Tweak.Risk;
    public string RiskText => Localization.Loc.T(Risk switch
    {
        RiskLevel.Safe => "SAFE",
        RiskLevel.Advanced => "ADVANCED",
        RiskLevel.Expert => "EXPERT",
        _ => "",
    });
    public bool IsPro => Tweak.IsPro;
    public bool RequiresReboot => Tweak.RequiresReboot;
    /// <summary>
    /// Unknown counts as not applied, and also as supported.
    /// </summary>
    public bool IsApplied => State == TweakState.Applied;
    public bool IsSupported => State != TweakState.NotSupported;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleCommand))]
    [NotifyPropertyChangedFor(nameof(CanToggle), nameof(CanSelect), nameof(StatusText), nameof(IsSupported), nameof(IsApplied))]
    private TweakState _state = TweakState.Unknown;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleCommand))]
    [NotifyPropertyChangedFor(nameof(CanToggle), nameof(CanSelect))]
    private bool _isLocked;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleCommand))]
    [NotifyPropertyChangedFor(nameof(CanToggle), nameof(StatusText))]
    private bool _isBusy;

    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isVisible = true;

    /// <summary>
    /// An Unknown state blocks toggling, so an item can't be flipped before detection has produced
    /// a result.
    /// </summary>
    public bool CanToggle => !IsBusy && !IsLocked && IsSupported && State != TweakState.Unknown;
    public bool CanSelect => !IsLocked && IsSupported;

    public string StatusText => Localization.Loc.T(IsBusy ? "Working…" : State switch
    {
        TweakState.Applied => "Active",
        TweakState.NotApplied => "Off",
        TweakState.NotSupported => "Not supported on this PC",
        _ => "Checking…",
    });

    internal void RefreshLock() => IsLocked = _runner.IsLocked(Tweak);

    internal async Task RefreshStateAsync()
    {
        State = await _runner.DetectAsync(Tweak);
        // Clears a selection the detected state no longer allows, such as a tweak found to be
        // unsupported.
        if (!CanSelect) IsSelected = false;
    }

    [RelayCommand(CanExecute = nameof(CanToggle))]
    private async Task ToggleAsync()
    {
        // Guards a direct call made while the command is disabled, and re-raises IsApplied so
        // bindings reread the unchanged value.
        if (!CanToggle) { OnPropertyChanged(nameof(IsApplied)); return; }
        await SetAppliedAsync(!IsApplied, quiet: false);
        // Runs only after the toggle has finished, so the owner's counts see the new state.
        _owner.UpdateCounts();
    }

    /// <summary>Applies or reverts without the "should we do this" decisions — the caller did that.</summary>
    internal async Task<bool> SetAppliedAsync(bool apply, bool quiet)
    {
        // IsBusy disables ToggleCommand while the action runs, and the finally block clears it
        // even if the runner throws.
        IsBusy = true;
        try
        {
            TweakResult result = apply ? await _runner.ApplyAsync(Tweak, quiet) : await _runner.RevertAsync(Tweak, quiet);
            // For example, a successful revert (apply false, Success true) followed by an Unknown
            // re-check sets NotApplied, because true differs from false.
            State = await _runner.DetectAsync(Tweak);
            // If the re-check is inconclusive, trust the action's own result rather than guessing.
            if (State == TweakState.Unknown)
                State = result.Success == apply ? TweakState.Applied : TweakState.NotApplied;
            return result.Success;
        }
        finally
        {
            IsBusy = false;
            // IsApplied is computed from State, so raising it after IsBusy clears makes bindings
            // reread it once the action is over.
            OnPropertyChanged(nameof(IsApplied));
        }
    }
}
