using System.Windows;

namespace AlsaLia.App.Views;

/// <summary>The shell: sidebar, page host, toasts and the overlays. Markup only; App sets the DataContext.</summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
