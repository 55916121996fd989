using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class DebloatView : UserControl
{
    /// <summary>
    /// Markup only; no code-behind logic.
    /// </summary>
    public DebloatView()
    {
        this.InitializeComponent();
    }
}
