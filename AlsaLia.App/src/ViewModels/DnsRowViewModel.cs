using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Network;

namespace AlsaLia.App.ViewModels;

/// <summary>One ranked DNS server row, with the matching vendor (if any) for the apply button.</summary>
public sealed partial class DnsRowViewModel : ObservableObject
{
    private readonly NetworkViewModel _owner;

    /// <summary>An empty provider id counts as none; the note comes from the matching catalog provider.</summary>
    public DnsRowViewModel(NetworkViewModel owner, DnsBenchmarkResult result, bool isFastest)
    {
        _owner = owner;
        Name = Loc.T(result.Name);
        Server = result.Server;
        ProviderId = string.IsNullOrEmpty(result.ProviderId) ? null : result.ProviderId;
        IsCurrent = result.CurrentSystem;
        IsFastest = isFastest;
        MedianText = result.MedianMs is null ? Loc.T("No answer") : NetworkViewModel.Ms(result.MedianMs);
        Note = DnsCatalog.Providers.FirstOrDefault(p => p.Id == ProviderId)?.Note is { } note ? Loc.T(note) : null;
    }

    public string Name { get; }
    public string Server { get; }
    public string? ProviderId { get; }
    public bool IsCurrent { get; }
    public bool IsFastest { get; }
    public string MedianText { get; }
    public string? Note { get; }

    /// <summary>
    /// Changing IsInUse raises a change for CanUse too, so the apply button refreshes when the
    /// active server changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanUse))]
    private bool _isInUse;

    /// <summary>Applying is allowed only for known vendors that are not already active.</summary>
    public bool CanUse => ProviderId is not null && !IsInUse;

    /// <summary>
    /// The row only forwards to its owner, which performs the switch.
    /// </summary>
    [RelayCommand]
    private Task UseAsync() => _owner.UseDnsAsync(this);
}
