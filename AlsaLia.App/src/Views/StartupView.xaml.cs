/*
 * Code-behind for the startup view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class StartupView : UserControl
{
    public StartupView()
    {
        this.InitializeComponent();
    }
}
