/*
 * Declares the contracts the core services expose: reversible tweaks with detect, apply and
 * revert, a registry that resolves them by id, and a backup store keyed by tweak id that holds
 * previous values for undo. It also declares the services for scanning, benchmarking, cleanup,
 * licensing, startup apps, game profiles, networking, debloat and firmware checks. Tweak ids tie
 * these pieces together, because the registry, the backup store and the startup service's undo all
 * look entries up by the same string. Every long-running call is asynchronous and takes a
 * cancellation token, and several report progress through IProgress.
 */
namespace AlsaLia.Core.Abstractions;

/// <summary>One reversible system change.</summary>
public interface ITweak
{
    /// <summary>
    /// The key under which backups are stored and by which the registry resolves the tweak; ids in
    /// the registry's list are unique.
    /// </summary>
    string Id { get; }
    string Name { get; }
    string Description { get; }
    string Impact { get; }
    TweakCategory Category { get; }
    RiskLevel Risk { get; }
    bool IsPro { get; }
    bool RequiresReboot { get; }
    Task<TweakState> DetectAsync(CancellationToken ct = default);
    Task<TweakResult> ApplyAsync(CancellationToken ct = default);
    /// <summary>
    /// Undoes the change; retired tweaks refuse ApplyAsync but can still be reverted.
    /// </summary>
    Task<TweakResult> RevertAsync(CancellationToken ct = default);
}

/// <summary>The tweak catalog. Get also finds retired tweaks, so their backups can be undone.</summary>
public interface ITweakRegistry
{
    /// <summary>
    /// Holds only current tweaks, each id once.
    /// </summary>
    IReadOnlyList<ITweak> All { get; }
    ITweak? Get(string id);
}

/// <summary>The undo history: the previous value of every change.</summary>
public interface IBackupStore
{
    IReadOnlyList<BackupEntry> GetAll();
    /// <summary>
    /// Every entry recorded for one tweak id, which can be more than one when a tweak changes
    /// several values.
    /// </summary>
    IReadOnlyList<BackupEntry> GetFor(string tweakId);
    void Add(BackupEntry entry);
    /// <summary>Drops every entry of the tweak id.</summary>
    void Remove(string tweakId);
    bool HasBackup(string tweakId);
}

public interface IRestorePointService
{
    Task<TweakResult> CreateAsync(string description, CancellationToken ct = default);
}

public interface ISystemScanner
{
    Task<ScanReport> ScanAsync(IProgress<ScanProgress>? progress = null, CancellationToken ct = default);
}

public interface IBenchmarkService
{
    IReadOnlyList<BenchmarkResult> History { get; }
    void Save(BenchmarkResult result);
    Task<BenchmarkResult> RunAsync(string label, TimeSpan duration, IProgress<BenchmarkSample>? live = null, CancellationToken ct = default);
}

public interface ICleanupService
{
    Task<IReadOnlyList<CleanTarget>> AnalyzeAsync(CancellationToken ct = default);
    IReadOnlyList<string> GetBlockingProcesses();
    Task<long> CleanAsync(IEnumerable<string> targetIds, IProgress<double>? progress = null, CancellationToken ct = default);
}

public interface ILicenseService
{
    bool IsPro { get; }
    string? MaskedKey { get; }
    DateTime? LastValidatedUtc { get; }
    event EventHandler? LicenseChanged;
    Task<TweakResult> ActivateAsync(string licenseKey, CancellationToken ct = default);
    Task<TweakResult> DeactivateAsync(CancellationToken ct = default);
    Task RefreshAsync(CancellationToken ct = default);
}

public interface IStartupAppsService
{
    Task<IReadOnlyList<StartupEntry>> GetEntriesAsync(CancellationToken ct = default);
    Task<TweakResult> EnableAsync(StartupEntry entry, CancellationToken ct = default);
    Task<TweakResult> DisableAsync(StartupEntry entry, CancellationToken ct = default);
    Task<TweakResult> RestoreOriginalAsync(StartupEntry entry, CancellationToken ct = default);
    /// <summary>
    /// Undo by id alone; ids outside the startup form are refused, and a startup id without a
    /// backup reports nothing to undo.
    /// </summary>
    Task<TweakResult> RestoreOriginalAsync(string entryId, CancellationToken ct = default);
}

public interface IGameProfileService
{
    IReadOnlyList<GameInfo> KnownGames { get; }
    IReadOnlyList<GameProfile> GetProfiles();
    void SaveProfile(GameProfile profile);
    bool IsWatching { get; }
    string? ActiveGameId { get; }
    event EventHandler<GameSessionEvent>? SessionChanged;
    /// <summary>
    /// Callback the service can await to get a BoostDecision for a detected game.
    /// </summary>
    Func<GameInfo, CancellationToken, Task<BoostDecision>>? ConfirmBoost { get; set; }
    void StartWatching();
    void StopWatching();
    IReadOnlyList<string> SuggestClosableApps();
}

public interface IAutoBoostPreference
{
    bool AutoBoostEnabled { get; set; }
}

public interface IGamePresetCatalog
{
    IReadOnlyList<GamePreset> All { get; }
}

public interface IInGameBenchmarkService
{
    bool IsAvailable { get; }
    string? UnavailableReason { get; }
    /// <summary>Running game processes, base names without ".exe".</summary>
    IReadOnlyList<string> GetCandidateProcesses();
    /// <summary>
    /// Throws InvalidOperationException with UnavailableReason as its message when the capture tool
    /// is missing, and ArgumentException for an invalid process name, which is checked first.
    /// </summary>
    Task<BenchmarkResult> CaptureAsync(string processName, string label, TimeSpan duration,
        IProgress<BenchmarkSample>? live = null, CancellationToken ct = default);
}

public interface ISystemHealthService
{
    Task<AntiCheatReadiness> CheckReadinessAsync(CancellationToken ct = default);
    Task<LiveStats> SampleAsync(CancellationToken ct = default);
    Task<DriverStatus?> CheckGpuDriverAsync(CancellationToken ct = default);
    Task<IReadOnlyList<TweakDrift>> DetectDriftAsync(CancellationToken ct = default);
}

public interface INetworkTester
{
    IReadOnlyList<GameRegion> Regions { get; }
    IReadOnlyList<DnsProvider> DnsProviders { get; }
    Task<ConnectionQuality> TestConnectionAsync(int count = 20, CancellationToken ct = default);
    Task<IReadOnlyList<PingStats>> TestRegionsAsync(IProgress<PingStats>? progress = null, CancellationToken ct = default);
    Task<IReadOnlyList<DnsBenchmarkResult>> BenchmarkDnsAsync(CancellationToken ct = default);
    IReadOnlyList<string> GetCurrentDnsServers();
}

public interface IDebloatService
{
    IReadOnlyList<RemovedApp> History { get; }
    Task<IReadOnlyList<BloatApp>> ScanAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns how many apps were removed and the names that failed; removals are recorded in
    /// History, which a new instance reads back.
    /// </summary>
    Task<(int Removed, IReadOnlyList<string> Failed)> RemoveAsync(IReadOnlyList<BloatApp> apps,
        IProgress<string>? progress = null, CancellationToken ct = default);
}

public interface IBiosService
{
    Task<BiosReport> CheckAsync(CancellationToken ct = default);
}
