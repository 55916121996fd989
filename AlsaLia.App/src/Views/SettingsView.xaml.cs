/*
 * Code-behind for the settings view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        this.InitializeComponent();
    }
}
