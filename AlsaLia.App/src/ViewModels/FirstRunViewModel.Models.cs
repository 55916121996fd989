/*
 * Holds bindable item models for a first-run flow: numbered steps with current and done flags,
 * tweak rows with a status and localized message, and summary lines whose icon and kind follow
 * from a three-state outcome.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

public sealed partial class FirstRunStepItem : ObservableObject
{
    public FirstRunStepItem(int index, string title)
    {
        Index = index;
        Title = title;
    }

    public int Index { get; }
    public string Title { get; }

    [ObservableProperty] private bool _isCurrent;
    [ObservableProperty] private bool _isDone;
}

public sealed partial class FirstRunTweakItem : ObservableObject
{
    public FirstRunTweakItem(ITweak tweak)
    {
        Tweak = tweak;
        // The message starts as the translated tweak description. The generated Message property
        // can replace it later and raise change notifications.
        _message = Loc.T(tweak.Description);
    }

    public ITweak Tweak { get; }
    /// <summary>
    /// Translated again on each read rather than stored.
    /// </summary>
    public string Name => Loc.T(Tweak.Name);
    public bool AnimationsEnabled => Motion.Enabled;

    [ObservableProperty] private FirstRunTweakStatus _status;
    [ObservableProperty] private string _message;
}

/// <summary>One line of the first-run summary screen.</summary>
public sealed class FirstRunSummaryItem
{
    public FirstRunSummaryItem(bool? ok, string text)
    {
        Ok = ok;
        Text = text;
    }

    public bool? Ok { get; }
    public string Text { get; }
    public string Glyph => Ok == null ? "\uE7BA" : Ok.Value ? "\uE73E" : "\uE738";
    /// <summary>
    /// A null Ok gives "note", true gives "ok" and false gives "skip". Glyph above uses the same
    /// three cases.
    /// </summary>
    public string Kind => Ok == null ? "note" : Ok.Value ? "ok" : "skip";
}
