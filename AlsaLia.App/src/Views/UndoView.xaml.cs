/*
 * Code-behind for the undo view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AlsaLia.App.Views;

public partial class UndoView : UserControl
{
    public UndoView()
    {
        this.InitializeComponent();
    }
}
