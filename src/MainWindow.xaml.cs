using System.Windows;

namespace TorroTia
{
    public abstract class StyledMessageBox
    {
        /// <summary>
        /// Runs the dialog through the owner's dispatcher, so callers on worker threads block until
        /// the user answers. Returns None if the control sets no result.
        /// </summary>
        public static MessageBoxResultEx Show(Window owner, string title, string message, MessageBoxButtons buttons)
        {
            MessageBoxResultEx result = MessageBoxResultEx.None;
            owner.Dispatcher.Invoke(() => {
                MessageBoxControl control = new MessageBoxControl(title, message, buttons);
                DialogHost Dialog = new DialogHost(control) { Owner = owner };
                Dialog.ShowDialog();
                result = control.Result;
            });
            return result;
        }
    }
}
