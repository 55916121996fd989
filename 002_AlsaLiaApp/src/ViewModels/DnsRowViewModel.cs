using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>One ranked DNS server row, with the matching vendor (if any) for the apply button.</summary>
public sealed partial class DnsRowViewModel : ObservableObject
{
    private readonly NetworkViewModel _owner;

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
