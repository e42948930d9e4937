/*
 * Implements the message box service by passing each request to StyledMessageBox, with the window
 * given at construction as owner.
 */
using TorroTia.Services;
using System.Windows;

namespace TorroTia
{
    public class MessageBoxService : IMessageBoxService
    {
        private readonly Window Owner;

        public MessageBoxService(Window owner) => Owner = owner;

        public MessageBoxResultEx Show(string title, string message,
            MessageBoxButtons buttons)
            => StyledMessageBox.Show(Owner, title, message, buttons);
    }
}
