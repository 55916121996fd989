using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Tweaks;

/// <summary>Base class: wraps Detect/Apply/Revert with backup orchestration and error capture.</summary>
public abstract class TweakBase : ITweak
{
    protected IBackupStore Backups { get; }

    public TweakInfo Info { get; }
    public string Id => Info.Id;
    public string Name => Info.Name;
    public string Description => Info.Description;
    public string Impact => Info.Impact;
    public TweakCategory Category => Info.Category;
    public RiskLevel Risk => Info.Risk;
    public bool IsPro => Info.IsPro;
    public bool RequiresReboot => Info.RequiresReboot;

    protected TweakBase(IBackupStore backups, TweakInfo info)
    {
        Backups = backups;
        Info = info;
    }

    public Task<TweakState> DetectAsync(CancellationToken ct = default) =>
        // WMI and registry calls are synchronous and can stall; run off the UI thread.
        Task.Run(async () =>
        {
            // Cancellation propagates; any other failure reports Unknown rather than failing the
            // caller.
            try { return await DetectCoreAsync(ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { throw; }
            catch { return TweakState.Unknown; }
        }, ct);

    public Task<TweakResult> ApplyAsync(CancellationToken ct = default)
    {
        // Never runs on the UI thread: BCD edits and powercfg spawn processes and wait on them,
        // which froze the window for seconds — and contradicted the progress spinner the UI shows.
        return Task.Run(async () =>
        {
            // The elevation check runs before ApplyCoreAsync, so a refused tweak makes no backup
            // and no change.
            try
            {
                // A tweak that writes the current user's registry hive would silently hit the
                // wrong account when AlsaLia runs elevated under someone else's admin credentials.
                if (UserContext.ElevatedAsDifferentUser != null && TouchesCurrentUser)
                    return TweakResult.Fail("AlsaLia was started with another account's admin password, so this setting would change that account instead of yours.");
                await ApplyCoreAsync(ct).ConfigureAwait(false);
                return TweakResult.Ok(RequiresReboot ? "Applied – restart Windows to take effect" : "Applied");
            }
            catch (Exception ex) { return Errors.ToResult(ex); }
        }, CancellationToken.None); // run to completion once started — never leave it half-applied
    }

    public Task<TweakResult> RevertAsync(CancellationToken ct = default)
    {
        return Task.Run(async () =>
        {
            // Checked before RevertCoreAsync so a tweak never applied reports "Nothing to undo"
            // instead of running.
            if (!Backups.HasBackup(Id)) return TweakResult.Fail("Nothing to undo");
            try
            {
                await RevertCoreAsync(ct).ConfigureAwait(false);
                return TweakResult.Ok(RequiresReboot ? "Reverted – restart Windows to take effect" : "Reverted");
            }
            catch (Exception ex) { return Errors.ToResult(ex); }
        }, CancellationToken.None); // keep the backup and undo consistent — don't stop mid-way
    }

    protected abstract Task<TweakState> DetectCoreAsync(CancellationToken ct);
    protected abstract Task ApplyCoreAsync(CancellationToken ct);
    protected abstract Task RevertCoreAsync(CancellationToken ct);

    /// <summary>
    /// Whether applying this tweak rewrites the current user's registry hive — what
    /// <see cref="UserContext.ElevatedAsDifferentUser"/> is wrong about.
    /// </summary>
    protected virtual bool TouchesCurrentUser => false;

    /// <summary>Convenience for building a backup entry stamped with this tweak's id.</summary>
    protected BackupEntry NewBackup(string kind, string target, string? oldValue, string? oldKind = null) =>
        new(Id, kind, target, oldValue, oldKind, DateTimeOffset.Now);
}
