namespace AlsaLia.App.Services;

/// <summary>Kind of an in-app toast; picks its glyph and style.</summary>
public enum ToastKind { Info, Success, Warning, Error }
