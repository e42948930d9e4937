/*
 * Opens the activation and about dialogs; only the activation dialog returns a result.
 */
namespace TorroTia.Services
{
    public interface IWindowService
    {
        bool ShowActivateDialog();
        void ShowAboutDialog();
    }
}
