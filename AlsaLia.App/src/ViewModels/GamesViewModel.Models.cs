/*
 * Builds the small view models behind the game list and the per-vendor notes, plus the shared
 * colours and short labels they show. Each game item wraps a preset and gets its tile brush and
 * initials from GameVisuals when it is created. A picture found later arrives through SetPicture,
 * and setting either image turns ShowInitials off so the view can swap the initials for the
 * picture. GameVisuals keeps one frozen gradient brush per game id in a static cache, so every
 * tile for the same id shares one instance.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Games;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// One game in the left list.
/// </summary>
public sealed partial class GamePresetItemViewModel : ObservableObject
{
    public GamePresetItemViewModel(GamePreset preset, Brush tile, string initials)
    {
        Preset = preset;
        TileBrush = tile;
        Initials = initials;
    }

    public GamePreset Preset { get; }
    /// <summary>
    /// Name and Goal call Loc.T each time they are read instead of storing translated text once.
    /// </summary>
    public string Name => Loc.T(Preset.GameName);
    public string Goal => Loc.T(Preset.Goal);
    public IReadOnlyList<GameSettingTip> Tips => Preset.Tips;
    public Brush TileBrush { get; }
    public string Initials { get; }

    /// <summary>
    /// ShowInitials has no backing field, so this attribute raises its change notification whenever
    /// Icon or Mark changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowInitials))]
    private ImageSource? _icon;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowInitials))]
    private ImageSource? _mark;

    /// <summary>Initials only show until a picture has been loaded for this game.</summary>
    public bool ShowInitials => Icon is null && Mark is null;

    [ObservableProperty] private bool _isSelected;

    /// <summary>Apply the picture found on this PC, keeping the initials until it loads.</summary>
    internal void SetPicture(GameIcon icon)
    {
        // IsMark decides which slot gets the image; only that slot is set, so an image already in
        // the other slot stays.
        if (icon.IsMark) Mark = icon.Image; else Icon = icon.Image;
    }
}

/// <summary>A per-GPU-vendor note.</summary>
public sealed class VendorNoteViewModel
{
    public VendorNoteViewModel(GpuVendor vendor, string text)
    {
        Vendor = vendor;
        // Unlike the game item's Name and Goal, the note text is translated once, here.
        Text = Loc.T(text);

        // Vendor abbreviations are proper names, not translated text.
        (Label, Brush) = vendor switch
        {
            GpuVendor.Nvidia => ("NVIDIA", GameVisuals.Solid(118, 185, 0)),
            GpuVendor.Amd => ("AMD", GameVisuals.Solid(255, 77, 77)),
            GpuVendor.Intel => ("INTEL", GameVisuals.Solid(61, 155, 255)),
            _ => ("GPU", GameVisuals.Solid(138, 147, 166)),
        };
    }

    public GpuVendor Vendor { get; }
    public string Text { get; }
    public string Label { get; }
    public Brush Brush { get; }
}

/// <summary>Short labels and tile colours for the game icons.</summary>
internal static class GameVisuals
{
    private static Color C(byte r, byte g, byte b) => Color.FromRgb(r, g, b);

    /// <summary>
    /// Keys compare ignoring case, so "CS2" and "cs2" find the same entry.
    /// </summary>
    private static readonly Dictionary<string, string> Labels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = "CS2",
        ["valorant"] = "VAL",
        ["fortnite"] = "FN",
        ["apex"] = "APX",
        ["cod"] = "COD",
        ["overwatch"] = "OW2",
        ["r6"] = "R6",
        ["marvelrivals"] = "MR",
        ["lol"] = "LoL",
        ["dota2"] = "D2",
        ["rocketleague"] = "RL",
        ["gta5"] = "GTA",
        ["roblox"] = "RBX",
        ["minecraft"] = "MC",
    };

    private static readonly Dictionary<string, (Color A, Color B)> Gradients = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = (C(255, 166, 43), C(224, 90, 26)),
        ["valorant"] = (C(255, 70, 85), C(176, 30, 74)),
        ["fortnite"] = (C(123, 92, 255), C(46, 168, 255)),
        ["apex"] = (C(232, 58, 58), C(138, 28, 28)),
        ["cod"] = (C(154, 164, 176), C(58, 66, 78)),
        ["overwatch"] = (C(255, 156, 26), C(240, 90, 40)),
        ["r6"] = (C(91, 140, 255), C(42, 60, 140)),
        ["marvelrivals"] = (C(255, 196, 0), C(208, 43, 43)),
        ["lol"] = (C(200, 170, 110), C(10, 99, 140)),
        ["dota2"] = (C(224, 74, 44), C(106, 20, 20)),
        ["rocketleague"] = (C(0, 168, 255), C(255, 122, 26)),
        ["gta5"] = (C(60, 208, 112), C(20, 106, 60)),
        ["roblox"] = (C(232, 236, 244), C(106, 116, 134)),
        ["minecraft"] = (C(110, 194, 74), C(122, 78, 42)),
    };

    /// <summary>
    /// Colour pairs for ids that have no entry in Gradients, picked by the caller's index.
    /// </summary>
    private static readonly (Color A, Color B)[] Fallback =
    [
        (C(0, 224, 255), C(139, 92, 246)),
        (C(34, 227, 154), C(0, 140, 255)),
        (C(255, 77, 109), C(139, 92, 246)),
    ];

    public static string Initials(string id, string name)
    {
        // A known id returns its fixed label. Otherwise the name is split on spaces: no words
        // gives "?", one word gives its first two letters upper-cased (the whole word if shorter),
        // and two or more give the first letter of each of the first two. So "Dead Space Remake"
        // gives "DS" and "Terraria" gives "TE".
        if (Labels.TryGetValue(id, out var l)) return l;
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length switch
        {
            0 => "?",
            1 => words[0][..Math.Min(2, words[0].Length)].ToUpperInvariant(),
            _ => string.Concat(words.Take(2).Select(w => char.ToUpperInvariant(w[0]))),
        };
    }

    /// <summary>
    /// Shared by all callers and keyed by id only, with no locking.
    /// </summary>
    private static readonly Dictionary<string, Brush> Cache = new(StringComparer.OrdinalIgnoreCase);

    public static Brush Tile(string id, int index)
    {
        if (Cache.TryGetValue(id, out var cached)) return cached;
        (Color a, Color b) = Gradients.TryGetValue(id, out var g) ? g : Fallback[index % Fallback.Length];
        var brush = new LinearGradientBrush(a, b, new Point(0, 0), new Point(1, 1));
        // Freezing makes the brush read-only, so one instance can be shared by many tiles and read
        // from any thread.
        brush.Freeze();
        Cache[id] = brush;
        return brush;
    }

    public static Brush Solid(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }
}
