using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class BiosView : UserControl
{
    /// <summary>
    /// Markup only; no code-behind logic.
    /// </summary>
    public BiosView()
    {
        this.InitializeComponent();
    }
}
