/*
 * A bindable model of one toast. Glyph picks an icon string from Kind, and Info or any unlisted
 * kind gets the default. The generated CloseCommand hands the item back to the CloseAction its
 * owner assigned, and the owner sets IsClosing when removal begins.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AlsaLia.App.Services;

/// <summary>A single in-app toast with its title, optional message, kind and close command.</summary>
public sealed partial class ToastItem : ObservableObject
{
    [ObservableProperty]
    private bool _isClosing;

    public required string Title { get; init; }
    public string? Message { get; init; }
    public ToastKind Kind { get; init; }

    public string Glyph => Kind switch
    {
        ToastKind.Success => "\uE73E",
        ToastKind.Warning => "\uE7BA",
        ToastKind.Error => "\uEA39",
        _ => "\uE946"
    };

    internal Action<ToastItem>? CloseAction { get; set; }

    [RelayCommand]
    private void Close() => CloseAction?.Invoke(this);
}
