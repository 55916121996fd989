using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class CleanView : UserControl
{
    /// <summary>
    /// Markup only; no code-behind logic.
    /// </summary>
    public CleanView()
    {
        this.InitializeComponent();
    }
}
