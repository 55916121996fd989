namespace AlsaLia.App.ViewModels;

/// <summary>Rating of a measured value, in ascending order of badness, so Max() is the worst; None means not measured.</summary>
public enum Quality { None, Good, Okay, Bad }
