/*
 * Code-behind for the games view; it plays an entrance animation on a panel whenever it becomes
 * visible.
 */
using System.Windows;
using System.Windows.Controls;
using AlsaLia.App.Infrastructure;

namespace AlsaLia.App.Views;

public partial class GamesView : UserControl
{
    public GamesView()
    {
        this.InitializeComponent();
    }

    private void OnPanelVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The IsLoaded check skips visibility changes made before the view has loaded.
        if (e.NewValue is bool visible
            && visible
            && sender is UIElement panel
            && this.IsLoaded)
        {
            Motion.PlayEnter(panel
                , offsetY: 10
                , ms: 300
                , delayMs: 0);
        }
    }
}
