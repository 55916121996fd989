using System.Windows.Media;

namespace AlsaLia.App.Services;

/// <summary>A game's icon image and whether it is the generic mark.</summary>
internal sealed record GameIcon(ImageSource Image, bool IsMark);
