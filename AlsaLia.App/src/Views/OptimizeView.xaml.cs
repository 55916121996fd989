/*
 * Code-behind for the optimize view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class OptimizeView : UserControl
{
    public OptimizeView()
    {
        this.InitializeComponent();
    }
}
