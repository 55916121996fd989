/*
 * Wraps each tweak call with checks, logging and feedback. ApplyAsync refuses Pro tweaks without a
 * Pro license, makes sure one restore-point attempt has happened, runs the tweak on the thread
 * pool, turns exceptions into failed results, logs, optionally shows a toast and raises
 * TweakChanged. RevertAsync does the same without the license and restore-point steps. DetectAsync
 * maps any exception to Unknown.
 */
using AlsaLia.App.Infrastructure;
using AlsaLia.Core;
using AlsaLia.Core.Abstractions;
using AlsaLia.App.Localization;

namespace AlsaLia.App.Services;

/// <summary>
/// Runs tweaks in a fire-and-forget way that is still safe: check Pro → (once) create a system
/// restore point → execute on a background thread → toast the outcome. The first real change
/// triggers the restore point attempt (after a brief head-start toast) so the user can always walk
/// everything back from Windows' own recovery system.
/// </summary>
public sealed class TweakRunner
{
    private readonly AlsaLiaServices _core;
    private readonly ToastService _toasts;
    /// <summary>
    /// Set after the first attempt whether it succeeded or not, so a failed restore point is not
    /// retried for this instance.
    /// </summary>
    private bool _restorePointAttempted;
    /// <summary>
    /// Single permit: concurrent first applies wait here, and each one after the first finds the
    /// flag set and returns.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _restoreGate = new(1, 1);

    public TweakRunner(AlsaLiaServices core, ToastService toasts)
    {
        _core = core;
        _toasts = toasts;
    }

    public event EventHandler<string>? TweakChanged;

    public bool IsLocked(ITweak tweak) => tweak.IsPro && !_core.License.IsPro;

    public async Task EnsureRestorePointAsync()
    {
        // Fast path without the gate; the flag is checked again once the gate is held.
        if (_restorePointAttempted) return;
        await _restoreGate.WaitAsync();
        try
        {
            if (_restorePointAttempted) return;
            _toasts.Show("Creating restore point…", "A Windows restore point is created before the first change.", ToastKind.Info, 3.0);
            TweakResult result;
            // A thrown exception becomes a failed result, so the tweak still runs after a failed
            // restore point.
            try { result = await Task.Run(() => _core.RestorePoints.CreateAsync(Loc.T("AlsaLia Boost – before tweaks"))); }
            catch (Exception ex) { result = TweakResult.Fail(ex.Message); }
            Log.Info("Restore point: " + (result.Success ? "OK" : "FAILED") + " - " + result.Message);
            _restorePointAttempted = true;
            if (result.Success) _toasts.Success("Restore point created", result.Message);
            else _toasts.Warning("Restore point not created", Loc.T(result.Message) + " " + Loc.T("Your changes are still individually undoable in the Undo Center."));
        }
        finally { _restoreGate.Release(); }
    }

    public async Task<TweakResult> ApplyAsync(ITweak tweak, bool quiet = false)
    {
        if (IsLocked(tweak))
        {
            Log.Info("Apply " + tweak.Id + ": blocked (Pro required)");
            _toasts.Warning("Pro feature", Loc.F("\"{0}\" is part of AlsaLia Boost Pro.", Loc.T(tweak.Name)));
            // Returns before any restore point and without raising TweakChanged.
            return TweakResult.Fail("Requires Pro");
        }

        await EnsureRestorePointAsync();

        TweakResult result;
        // The tweak runs on the thread pool so its synchronous part does not block the caller's
        // thread.
        try { result = await Task.Run(() => tweak.ApplyAsync()); }
        catch (Exception ex) { Log.Error("Apply " + tweak.Id + " threw", ex); result = TweakResult.Fail(ex.Message); }
        Log.Info($"Apply {tweak.Id}: {(result.Success ? "OK" : "FAILED")} - {result.Message}");

        // quiet only skips the toasts; logging and TweakChanged still happen.
        if (!quiet)
        {
            if (result.Success)
                _toasts.Success(Loc.F("{0} applied", Loc.T(tweak.Name)),
                    tweak.RequiresReboot ? "Restart your PC to finish." : result.Message);
            else
                _toasts.Error(Loc.F("{0} failed", Loc.T(tweak.Name)), result.Message);
        }
        // Raised on both success and failure with the tweak's Id.
        TweakChanged?.Invoke(this, tweak.Id);
        return result;
    }

    /// <summary>
    /// There is no Pro check here, so a locked tweak can still be reverted, and no restore point is
    /// created.
    /// </summary>
    public async Task<TweakResult> RevertAsync(ITweak tweak, bool quiet = false)
    {
        TweakResult result;
        try { result = await Task.Run(() => tweak.RevertAsync()); }
        catch (Exception ex) { Log.Error("Revert " + tweak.Id + " threw", ex); result = TweakResult.Fail(ex.Message); }
        Log.Info($"Revert {tweak.Id}: {(result.Success ? "OK" : "FAILED")} - {result.Message}");

        if (!quiet)
        {
            if (result.Success)
                _toasts.Success(Loc.F("{0} reverted", Loc.T(tweak.Name)),
                    tweak.RequiresReboot ? "Restart your PC to finish." : result.Message);
            else
                _toasts.Error(Loc.F("Could not revert {0}", Loc.T(tweak.Name)), result.Message);
        }
        TweakChanged?.Invoke(this, tweak.Id);
        return result;
    }

    public async Task<TweakState> DetectAsync(ITweak tweak)
    {
        // Any exception, including one from the tweak itself, becomes Unknown and is not logged.
        try { return await Task.Run(() => tweak.DetectAsync()); }
        catch { return TweakState.Unknown; }
    }
}
