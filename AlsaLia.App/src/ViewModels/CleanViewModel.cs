using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// The Clean page: analyze the caches, pick what to clean, clean with progress. Shader caches are
/// left alone by the core while games or launchers run; the banner and a toast say so.
/// </summary>
public sealed partial class CleanViewModel : PageViewModel
{
    public ObservableCollection<CleanTargetViewModel> Targets { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBusy))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeCommand), nameof(CleanCommand))]
    private bool _isAnalyzing;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBusy))]
    [NotifyCanExecuteChangedFor(nameof(AnalyzeCommand), nameof(CleanCommand))]
    private bool _isCleaning;

    [ObservableProperty] private bool _hasLoaded;
    [ObservableProperty] private string _status = "";
    /// <summary>Cleaning progress, 0–100.</summary>
    [ObservableProperty] private double _progress;
    /// <summary>Bytes freed by every clean since the app started.</summary>
    [ObservableProperty] private long _freedTotal;
    [ObservableProperty] private long _cleanableBytes;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CleanCommand))] private int _selectedCount;
    [ObservableProperty] private bool _hasBlockingProcesses;
    [ObservableProperty] private string _blockingText = "";

    public CleanViewModel(AppServices services)
        : base(services, "Clean", "\uEA99", "Free disk space from caches and leftovers. Locked files are skipped.")
    {
    }

    private ICleanupService Cleanup => Services.Core.Cleanup;

    public bool IsBusy => IsAnalyzing || IsCleaning;
    public long SelectedBytes => Targets.Where(t => t.IsSelected).Sum(t => t.SizeBytes);
    public string SelectedText => Loc.F("{0} selected", Formatting.Bytes(SelectedBytes));

    public override Task OnNavigatedToAsync()
    {
        // Only the first visit analyzes; later visits refresh the banner, since a game may have
        // started or closed in the meantime.
        if (!HasLoaded && !IsBusy) return AnalyzeAsync();
        return RefreshBlockingAsync();
    }

    private bool CanAnalyze() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanAnalyze))]
    private async Task AnalyzeAsync()
    {
        IsAnalyzing = true;
        Status = Loc.T("Analyzing your drives…");
        try
        {
            IReadOnlyList<CleanTarget> found = await Task.Run(() => Cleanup.AnalyzeAsync()).ConfigureAwait(true);
            // Earlier choices survive a new analysis; the first one selects everything.
            bool first = Targets.Count == 0;
            var selected = Targets.Where(t => t.IsSelected).Select(t => t.Id).ToHashSet();
            Targets.Clear();
            foreach (CleanTarget target in found)
            {
                var row = new CleanTargetViewModel(target) { IsSelected = first || selected.Contains(target.Id) };
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(CleanTargetViewModel.IsSelected)) Recount();
                };
                Targets.Add(row);
            }
            CleanableBytes = Targets.Sum(t => t.SizeBytes);
            Recount();
            await RefreshBlockingAsync();
        }
        catch (Exception ex)
        {
            Log.Warn("Clean analysis failed: " + ex.Message);
            Toasts.Error("Analysis failed", ex.Message);
        }
        finally
        {
            // Set even on failure, so a failed analysis is not retried on every visit.
            HasLoaded = true;
            Status = "";
            IsAnalyzing = false;
        }
    }

    private bool CanClean() => !IsBusy && SelectedCount > 0;

    [RelayCommand(CanExecute = nameof(CanClean))]
    private async Task CleanAsync()
    {
        // The selection is snapshotted first, so checkbox clicks during the clean change nothing.
        var chosen = Targets.Where(t => t.IsSelected).ToList();
        var ids = chosen.Select(t => t.Id).ToList();
        long selectedBytes = chosen.Sum(t => t.SizeBytes);

        IsCleaning = true;
        Progress = 0;
        Status = Loc.T("Cleaning… locked files are skipped");
        try
        {
            IReadOnlyList<string> blocking = await Task.Run(() => Cleanup.GetBlockingProcesses()).ConfigureAwait(true);
            // Progress<T> reports on the UI thread it was created on.
            var progress = new Progress<double>(p => Progress = p * 100);
            long freed = await Task.Run(() => Cleanup.CleanAsync(ids, progress)).ConfigureAwait(true);
            FreedTotal += freed;
            Toasts.Success(Loc.F("Freed {0}", Formatting.Bytes(freed)),
                freed < selectedBytes ? "Some files were in use and were skipped – that's normal." : null);
            // The core drops the shader caches while games run; the user is told which ones block.
            if (blocking.Count > 0 && chosen.Any(t => t.IsShaderCache))
                Toasts.Warning("Shader caches skipped", Loc.F(blocking.Count == 1
                        ? "{0} is running. Shader caches are skipped while games run – close them and clean again."
                        : "{0} are running. Shader caches are skipped while games run – close them and clean again.",
                    string.Join(", ", blocking)));
        }
        catch (Exception ex)
        {
            Log.Warn("Cleaning failed: " + ex.Message);
            Toasts.Error("Cleaning failed", ex.Message);
        }
        finally
        {
            Status = "";
            IsCleaning = false;
        }
        // Sizes are measured again so the list shows what is left.
        await AnalyzeAsync();
    }

    [RelayCommand]
    private void SelectAll()
    {
        foreach (CleanTargetViewModel t in Targets) t.IsSelected = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (CleanTargetViewModel t in Targets) t.IsSelected = false;
    }

    private void Recount()
    {
        SelectedCount = Targets.Count(t => t.IsSelected);
        // The selected size can change while the count stays the same (after a new analysis).
        OnPropertyChanged(nameof(SelectedBytes));
        OnPropertyChanged(nameof(SelectedText));
    }

    private async Task RefreshBlockingAsync()
    {
        IReadOnlyList<string> blocking = await Task.Run(() => Cleanup.GetBlockingProcesses()).ConfigureAwait(true);
        HasBlockingProcesses = blocking.Count > 0;
        BlockingText = HasBlockingProcesses
            ? Loc.F("Running now: {0}. Shader caches are skipped while games or launchers run – close them to clean those too. Everything else is cleaned normally.",
                string.Join(", ", blocking))
            : "";
    }
}

/// <summary>One cleanable target with its checkbox. Core names and descriptions are localization keys.</summary>
public sealed partial class CleanTargetViewModel : ObservableObject
{
    public CleanTargetViewModel(CleanTarget target)
    {
        Target = target;
        Name = Loc.T(target.Name);
        Description = Loc.T(target.Description);
    }

    public CleanTarget Target { get; }
    public string Id => Target.Id;
    public string Name { get; }
    public string Description { get; }
    public long SizeBytes => Target.SizeBytes;
    public string SizeText => Formatting.Bytes(SizeBytes);
    public int FileCount => Target.FileCount;
    public string FileCountText => FileCount == 1 ? Loc.T("1 file") : Loc.F("{0:N0} files", FileCount);
    /// <summary>Core shader-cache ids end in "shader-cache" (nvidia-, amd-, directx-).</summary>
    public bool IsShaderCache => Id.EndsWith("shader-cache", StringComparison.Ordinal);
    public string? Note => IsShaderCache ? Loc.T("Games will rebuild shaders on next launch (short stutter)") : null;

    [ObservableProperty] private bool _isSelected;
}
