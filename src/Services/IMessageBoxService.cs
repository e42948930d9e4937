/*
 * Shows a message with a title and a chosen set of buttons, and returns the outcome.
 */
namespace TorroTia.Services
{
    public interface IMessageBoxService
    {
        MessageBoxResultEx Show(string title, string message, MessageBoxButtons buttons);
    }
}
