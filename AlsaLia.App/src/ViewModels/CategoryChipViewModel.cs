/*
 * Holds one selectable chip: an optional category, a title and a glyph fixed at construction, plus
 * an observable selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

public sealed partial class CategoryChipViewModel : ObservableObject
{
    public CategoryChipViewModel(TweakCategory? category, string title, string glyph)
    {
        Category = category;
        Title = title;
        Glyph = glyph;
    }

    public TweakCategory? Category { get; }
    public string Title { get; }
    public string Glyph { get; }
    /// <summary>
    /// An empty glyph string gives false, so a chip can be text-only.
    /// </summary>
    public bool HasGlyph => Glyph.Length > 0;

    [ObservableProperty] private bool _isSelected;
}
