namespace AlsaLia.App.Controls;

/// <summary>How CountUpText formats its value.</summary>
public enum CountUpFormat { Number, Bytes, Percent, SignedPercent }
