/*
 * Shows a modal dialog holding a message control over a given owner window and returns the button
 * result, and sets up the main window's data context. The dialog is always built and shown on the
 * owner's UI thread, whichever thread calls Show. The main window hands itself to both services it
 * gives its view model.
 */
using TorroTia.Services;
using TorroTia.ViewModels;
using System.Collections.Concurrent;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;

namespace TorroTia
{
    public abstract class StyledMessageBox
    {
        public static MessageBoxResultEx Show(Window owner, string title, string message, MessageBoxButtons buttons)
        {
            MessageBoxResultEx result = MessageBoxResultEx.None;
            // Dispatcher.Invoke blocks until the delegate has run, so result is filled in before
            // Show returns, even when called from a background thread.
            owner.Dispatcher.Invoke(() => {
                MessageBoxControl control = new MessageBoxControl(title, message, buttons);
                DialogHost dialog = new DialogHost(control) { Owner = owner };
                dialog.ShowDialog();
                // Read only after ShowDialog returns; if the dialog closes without a choice, this
                // is whatever the control holds.
                result = control.Result;
            });
            return result;
        }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();


           
            DataContext = new MainWindowViewModel(new MessageBoxService(this), new WindowService(this));


        }
    }
}
