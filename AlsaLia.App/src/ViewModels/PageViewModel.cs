/*
 * Base for page view models: keeps the shared services, a glyph, and a title and subtitle that are
 * passed through Loc.T once at construction.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.App.Services;

namespace AlsaLia.App.ViewModels;

public abstract class PageViewModel : ObservableObject
{
    protected PageViewModel(AppServices services, string title, string glyph, string subtitle)
    {
        Services = services;
        Title = Localization.Loc.T(title);
        Glyph = glyph;
        Subtitle = Localization.Loc.T(subtitle);
    }

    protected AppServices Services { get; }
    protected ToastService Toasts => Services.Toasts;

    /// <summary>
    /// Starts empty, and only code in the same assembly can assign it.
    /// </summary>
    public string Section { get; internal set; } = "";

    public string Title { get; }
    public string Glyph { get; }
    public string Subtitle { get; }

    /// <summary>
    /// Does nothing by default; derived pages override it for work done on arrival.
    /// </summary>
    public virtual Task OnNavigatedToAsync() => Task.CompletedTask;
}
