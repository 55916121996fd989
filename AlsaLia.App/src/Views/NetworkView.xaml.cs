/*
 * Code-behind for the network view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class NetworkView : UserControl
{
    public NetworkView()
    {
        this.InitializeComponent();
    }
}
