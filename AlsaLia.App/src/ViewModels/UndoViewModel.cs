using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// The Undo Center: everything AlsaLia has ever changed, grouped by tweak, newest change on top.
/// Each group can be undone on its own ("Undo") or all at once.
/// </summary>
public sealed partial class UndoViewModel : PageViewModel
{
    public ObservableCollection<UndoGroupViewModel> Groups { get; } = [];

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(UndoEverythingCommand))]
    private bool _isBusy;
    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private int _changeCount;

    /// <summary>Guards <see cref="RefreshAsync"/> against re-entrant refreshes from overlapping events.</summary>
    private bool _refreshing, _refreshAgain;

    public UndoViewModel(AppServices services)
        : base(services, "Undo Center", "\uE7A7", "Every change AlsaLia made, with the original values. Undo anything, anytime.")
    {
        // When any tweak changes, make sure this page reflects it.
        services.Tweaks.TweakChanged += (_, _) => { if (!IsBusy) Refresh(); };
    }

    public override Task OnNavigatedToAsync() => RefreshAsync();

    private void Refresh() => _ = RefreshSafeAsync();

    private async Task RefreshSafeAsync()
    {
        try { await RefreshAsync(); }
        catch (Exception ex) { Log.Error("Undo Center refresh failed", ex); }
    }

    internal async Task RefreshAsync()
    {
        // A call that arrives mid-refresh only sets the flag; the running loop then rebuilds once
        // more, so the last event always wins without two rebuilds interleaving on Groups.
        if (_refreshing) { _refreshAgain = true; return; }
        _refreshing = true;
        try
        {
            do
            {
                // Cleared before each pass so only calls arriving during this pass trigger another
                // one.
                _refreshAgain = false;
                await RefreshCoreAsync();
            } while (_refreshAgain);
        }
        finally { _refreshing = false; }
    }

    private async Task RefreshCoreAsync()
    {
        IReadOnlyList<BackupEntry> all;
        try { all = Services.Core.Backups.GetAll(); }
        catch (Exception ex)
        {
            Log.Error("Could not read backups", ex);
            Toasts.Error("Could not read backups", ex.Message);
            return;
        }

        // Startup ids map to an app name; load the names once if we'll actually display startup rows.
        var startupNames = all.Any(e => IsStartupId(e.TweakId))
            ? await LoadStartupNamesAsync()
            : new Dictionary<string, string>();

        Groups.Clear();
        // Groups are ordered by their newest entry, so a tweak changed recently moves to the top
        // even if its first change is old.
        foreach (var g in all.GroupBy(e => e.TweakId).OrderByDescending(g => g.Max(e => e.CreatedAt)))
        {
            // Within a group entries run oldest first, the reverse of the group order.
            var items = g.OrderBy(e => e.CreatedAt).ToList();
            if (IsStartupId(g.Key))
            {
                string name = startupNames.TryGetValue(g.Key, out var known)
                    ? known
                    : NameFromStartupId(g.Key);
                Groups.Add(new UndoGroupViewModel(g.Key, tweak: null, items, this, isStartup: true, startupName: name));
                continue;
            }

            // An unknown tweak id (e.g. from a different version) can't be undone from here; we still show it.
            Groups.Add(new UndoGroupViewModel(g.Key, Services.Core.Tweaks.Get(g.Key), items, this));
        }
        ChangeCount = all.Count;
        IsEmpty = Groups.Count == 0;
    }

    /// <summary>Startup backups are stored with this prefix.</summary>
    internal static bool IsStartupId(string tweakId)
        => tweakId.StartsWith("startup.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Derives the name baked into a startup backup id (everything after its second dot),
    /// for when <see cref="LoadStartupNamesAsync"/> finds no live entry with the same id.
    /// </summary>
    private static string NameFromStartupId(string id)
    {
        // Three dot-separated segments; the last one holds the rest of the id.
        var parts = id.Split('.', 3);
        // A missing or empty third segment falls back to the whole id, e.g. "startup.run" shows as
        // "startup.run" while "startup.run.Foo" shows as "Foo".
        return parts.Length == 3 && parts[2].Length > 0 ? parts[2] : id;
    }

    /// <summary>Current startup entries, keyed by their (stable) backup id, for resolving names.</summary>
    private async Task<Dictionary<string, string>> LoadStartupNamesAsync()
    {
        // Case-insensitive to match IsStartupId, so ids differing only in case still resolve to a
        // name.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var startup = Services.Core.StartupApps;
        if (startup is null) return map;
        try
        {
            foreach (var e in await Task.Run(() => startup.GetEntriesAsync()))
                map.TryAdd(e.Id, e.Name);
        }
        catch (Exception ex)
        {
            // Failure here only costs display names; rows fall back to NameFromStartupId.
            Log.Warn("Could not read startup entries for Undo Center names: " + ex.Message);
        }
        return map;
    }

    internal async Task UndoAsync(UndoGroupViewModel group, bool quiet = false)
    {
        // Groups whose tweak is unknown to the catalog are still listed but stop here with a
        // warning.
        if (!group.CanBeUndone)
        {
            Toasts.Warning(
                "Can't undo automatically",
                Localization.Loc.F("The tweak \"{0}\" is not part of this version of AlsaLia Boost.", group.TweakId)
            );
            return;
        }
        group.IsBusy = true;
        try
        {
            if (group.IsStartup)
                await RestoreStartupAsync(group, quiet);
            else
                await Services.Tweaks.RevertAsync(group.Tweak!, quiet);
        }
        finally
        {
            // Reset in finally so a throwing revert cannot leave the group's Undo command
            // disabled.
            group.IsBusy = false;
        }
        // During Undo everything the page-level IsBusy is set, so per-group refreshes are skipped
        // and one refresh runs at the end.
        if (!IsBusy)
            await RefreshSafeAsync();
    }

    private async Task RestoreStartupAsync(UndoGroupViewModel group, bool quiet)
    {
        var startup = Services.Core.StartupApps;
        TweakResult result;
        if (startup is null)
        {
            result = TweakResult.Fail("Startup apps are not available in this version.");
        }
        else
        {
            try
            {
                result = await Task.Run(() => startup.RestoreOriginalAsync(group.TweakId));
            }
            catch (Exception ex)
            {
                Log.Error("Restore " + group.TweakId + " threw", ex);
                // Exceptions become a failed result so the log line and toast below still run.
                result = TweakResult.Fail(ex.Message);
            }
        }

        Log.Info($"Revert {group.TweakId}: {(result.Success ? "OK" : "FAILED")} - {result.Message}");
        // Quiet mode only logs; Undo everything reports a single summary toast instead.
        if (quiet) return;
        if (result.Success)
            Toasts.Success(Localization.Loc.F("{0} restored", group.Name), "Its startup setting is back to how it was before AlsaLia.");
        else
            Toasts.Error(Localization.Loc.F("Could not restore {0}", group.Name), result.Message);
    }

    private bool CanUndoEverything() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanUndoEverything))]
    private async Task UndoEverythingAsync()
    {
        // Snapshot taken before reverting, because the refreshes that follow clear and rebuild
        // Groups.
        var toUndo = Groups.Where(g => g.CanBeUndone).ToList();
        if (toUndo.Count == 0) return;
        IsBusy = true;
        Log.Info($"Undo everything: {toUndo.Count} items");
        try
        {
            foreach (var g in toUndo)
                await UndoAsync(g, quiet: true);
        }
        finally
        {
            IsBusy = false;
        }
        await RefreshSafeAsync();
        // IsEmpty comes from the refresh above, so any group still listed, including ones that
        // cannot be undone, yields the warning.
        if (IsEmpty)
            Toasts.Success("Everything undone", "All settings are back to how they were before AlsaLia.");
        else
            Toasts.Warning("Some changes could not be undone", "They are still listed. You can also use the Windows restore point.");
    }
}

/// <summary>One tweak with all its stored backup entries (oldest change first, see <see cref="UndoViewModel.RefreshAsync"/>).</summary>
public sealed partial class UndoGroupViewModel : ObservableObject
{
    private readonly UndoViewModel _owner;
    private readonly string? _startupName;

    public UndoGroupViewModel(
        string tweakId,
        ITweak? tweak,
        IReadOnlyList<BackupEntry> entries,
        UndoViewModel owner,
        bool isStartup = false,
        string? startupName = null
    )
    {
        TweakId = tweakId;
        Tweak = tweak;
        IsStartup = isStartup;
        _startupName = startupName;
        _owner = owner;
        Entries = entries.Select(e => new BackupEntryItem(e)).ToList();
        // Max throws on an empty list; groups built by RefreshCoreAsync always have at least one
        // entry.
        LatestAt = entries.Max(e => e.CreatedAt);
    }

    public string TweakId { get; }
    /// <summary>Null when the tweak id is unknown to this version. <see cref="IsStartup"/> groups never have one.</summary>
    public ITweak? Tweak { get; }
    /// <summary>True for grouped <c>startup.*</c> backups: restored through the startup-restore path, not <see cref="TweakId"/>'s tweak.</summary>
    public bool IsStartup { get; }
    /// <summary>True when this group can be auto-reverted: it's a startup backup, or its tweak is still known to the catalog.</summary>
    public bool CanBeUndone => IsStartup || Tweak is not null;

    public string Name
    {
        get
        {
            // Without a resolved name the raw id is shown.
            if (IsStartup) return Localization.Loc.F("Startup app: {0}", _startupName ?? TweakId);
            return Tweak == null ? TweakId : Localization.Loc.T(Tweak.Name);
        }
    }

    public string Category
    {
        get
        {
            if (IsStartup) return Localization.Loc.T("STARTUP");
            return Tweak == null
                ? Localization.Loc.T("UNKNOWN")
                : Localization.Loc.T(Tweak.Category.ToString()).ToUpper(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Startup and unknown groups have no tweak and report no reboot.
    /// </summary>
    public bool RequiresReboot => Tweak?.RequiresReboot ?? false;

    public IReadOnlyList<BackupEntryItem> Entries { get; }
    /// <summary>Timestamp of the most recent stored entry in this group.</summary>
    public DateTimeOffset LatestAt { get; }

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    private bool _isBusy;

    public string CountText => Entries.Count == 1
        ? Localization.Loc.T("1 change")
        : Localization.Loc.F("{0} changes", Entries.Count);

    private bool CanUndo() => !IsBusy && CanBeUndone;

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private Task UndoAsync() => _owner.UndoAsync(this);
}

public sealed class BackupEntryItem
{
    public BackupEntryItem(BackupEntry e)
    {
        Entry = e;
    }

    public BackupEntry Entry { get; }
    public string Kind => Localization.Loc.T(Entry.Kind).ToUpper(CultureInfo.CurrentCulture);
    public string Target => Entry.Target;
    /// <summary>
    /// A null old value means the target did not exist before the change.
    /// </summary>
    public string OldValueText => Entry.OldValue ?? Localization.Loc.T("did not exist");
    public DateTimeOffset CreatedAt => Entry.CreatedAt;
}
