/*
 * Immutable display data for one pro plan offering.
 */
namespace AlsaLia.App.ViewModels;

public sealed record ProPlan(string Name, string Price, string Period, string Note, string Url, bool IsBest)
{
    /// <summary>
    /// Plans not marked best get an empty badge string.
    /// </summary>
    public string Badge => IsBest ? Localization.Loc.T("BEST VALUE") : "";
}
