using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class BenchmarkView : UserControl
{
    /// <summary>
    /// Markup only; no code-behind logic.
    /// </summary>
    public BenchmarkView()
    {
        this.InitializeComponent();
    }
}
