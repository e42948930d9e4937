/*
 * Content of a styled message box that shows a title, a message and a caller-chosen set of
 * buttons. It records which button was pressed in Result and then closes whatever window hosts it.
 * The caller reads Result after that window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorroTia
{
    public partial class MessageBoxControl : UserControl
    {
        /// <summary>
        /// Keeps the enum's default value if the window closes without any button handler running.
        /// </summary>
        public MessageBoxResultEx Result { get; private set; }

        public MessageBoxControl(string title, string message, MessageBoxButtons buttons)
        {
            InitializeComponent();
            txtTitle.Text = title;
            txtMessage.Text = message;
            // Collapses all five buttons before the switch, so only the requested set shows; an
            // unlisted value leaves them all hidden.
            SetDefaultButtonsVisibility();

            switch (buttons)
            {
                case MessageBoxButtons.Ok:
                    btnOk.Visibility = Visibility.Visible; break;
                case MessageBoxButtons.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible; break;
                case MessageBoxButtons.SkipEnterPassword:
                    btnEnterPassword.Visibility = Visibility.Visible;
                    btnSkipFiles.Visibility = Visibility.Visible; break;
            }
        }

        private void SetDefaultButtonsVisibility()
        {
            btnOk.Visibility = btnYes.Visibility = btnNo.Visibility = btnEnterPassword.Visibility = btnSkipFiles.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each handler sets Result before closing, so the value is already in place when the
        /// hosting window finishes closing.
        /// </summary>
        private void Ok(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.Ok; Close(); }
        private void Yes(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.Yes; Close(); }
        private void No(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.No; Close(); }
        private void EnterPass(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.EnterPassword; Close(); }
        private void SkipFiles(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.SkipFiles; Close(); }
        private void Cancel(object c, RoutedEventArgs e) { Result = MessageBoxResultEx.Cancel; Close(); }

        private void Close()
        {
            // Does nothing when the control is not inside a window.
            Window win = Window.GetWindow(this);
            win?.Close();
        }
    }
}
