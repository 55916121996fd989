/*
 * Reports a startup failure in a dialog with a hint about where the log is and an optional
 * demo-mode button. AskOpenDemo shows the dialog modally and returns true only when the user
 * picked demo mode. If the window cannot be built or shown, it logs the error and falls back to a
 * MessageBox with the same message.
 */
using System;
using System.Windows;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;

namespace AlsaLia.App.Views;

public partial class StartupErrorWindow : Window
{
    /// <summary>
    /// Set only by the Demo button. Closing the window any other way leaves it false.
    /// </summary>
    public bool OpenDemo { get; private set; }

    public StartupErrorWindow(string message, bool allowDemo)
    {
        this.InitializeComponent();
        this.ErrorText.Text = message;
        // The hint names the log folder only when the log is being written to a file.
        this.LogHint.Text = Log.IsWritingToFile
            ? Loc.F("Details were written to {0}", Log.Folder)
            : Loc.T("Details could not be saved to a log file.");
        this.DemoButton.Visibility = allowDemo ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Demo_Click(object sender, RoutedEventArgs e)
    {
        this.OpenDemo = true;
        this.Close();
    }

    private void Exit_Click(object sender, RoutedEventArgs e) => this.Close();

    /// <summary>
    /// Native startup-error dialog.
    /// If the window itself can't render, fall back to a plain MessageBox so the user is never left
    /// with no explanation at all.
    /// </summary>
    public static bool AskOpenDemo(string message, bool allowDemo = true)
    {
        try
        {
            var dialog = new StartupErrorWindow(message, allowDemo);
            dialog.ShowDialog();
            return dialog.OpenDemo;
        }
        catch (Exception ex)
        {
            Log.Error("Startup error window failed", ex);

            // Without demo mode, the fallback box offers only OK and the result is always false.
            if (!allowDemo)
            {
                MessageBox.Show(
                    Loc.T("AlsaLia Boost couldn't start:") + "\n\n" + message,
                    "AlsaLia Boost",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            // The question is appended to the message, and Yes maps to true.
            return MessageBox.Show(
                       Loc.T("AlsaLia Boost couldn't start:") + "\n\n" + message + "\n\n" + Loc.T("Open in demo mode (sample data, nothing is changed)?"),
                       "AlsaLia Boost",
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Error) == MessageBoxResult.Yes;
        }
    }
}
