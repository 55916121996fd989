namespace AlsaLia.App.ViewModels;

/// <summary>Progress of one tweak while the first-run wizard applies it.</summary>
public enum FirstRunTweakStatus { Pending, Working, Done, Failed }
