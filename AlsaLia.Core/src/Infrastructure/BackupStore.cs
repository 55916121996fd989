using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Infrastructure;

/// <summary>
/// The undo history: every original value a tweak or startup change replaced. Kept as JSON in the
/// data folder, so undo still works after a restart; safe to use from several threads.
/// </summary>
public sealed class BackupStore : IBackupStore
{
    private readonly string _path;
    private readonly List<BackupEntry> _entries;
    private readonly object _gate = new();

    /// <param name="dataFolder">Folder of the backup file; null means <see cref="AlsaLiaServices.DataFolder"/>.</param>
    public BackupStore(string? dataFolder = null)
    {
        _path = Path.Combine(dataFolder ?? AlsaLiaServices.DataFolder, "backups.json");
        _entries = JsonFile.Read<List<BackupEntry>>(_path, () => []);
    }

    public IReadOnlyList<BackupEntry> GetAll()
    {
        lock (_gate) return _entries.ToArray();
    }

    public IReadOnlyList<BackupEntry> GetFor(string tweakId)
    {
        lock (_gate) return _entries.Where(e => e.TweakId == tweakId).ToArray();
    }

    public bool HasBackup(string tweakId)
    {
        lock (_gate) return _entries.Exists(e => e.TweakId == tweakId);
    }

    public void Add(BackupEntry entry)
    {
        lock (_gate)
        {
            _entries.Add(entry);
            JsonFile.WriteAtomic(_path, _entries);
        }
    }

    /// <summary>Drops every entry of <paramref name="tweakId"/>.</summary>
    public void Remove(string tweakId)
    {
        lock (_gate)
        {
            if (_entries.RemoveAll(e => e.TweakId == tweakId) > 0)
                JsonFile.WriteAtomic(_path, _entries);
        }
    }
}
