using System.Windows;
using System.Windows.Controls;
using AlsaLia.App.ViewModels;

namespace AlsaLia.App.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// Kept from Loaded, since the inherited DataContext may already be gone when Unloaded runs.
    /// </summary>
    private DashboardViewModel? _viewModel;

    public DashboardView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Live sampling runs only while the page is on screen: it starts when the view loads (a second
    /// start does nothing) and stops when it unloads.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _viewModel = DataContext as DashboardViewModel;
        _viewModel?.StartMonitoring();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e) => _viewModel?.StopMonitoring();
}
