using TorroTia.Services;
using System.Windows;

namespace TorroTia
{
    public class WindowService : IWindowService
    {
        /// <summary>
        /// Owner of every window opened here, so they open against this window.
        /// </summary>
        private readonly Window Owner;

        public WindowService(Window owner) => Owner = owner;

        public bool ShowActivateDialog()
            => new ActivateWindow { Owner = Owner }.ShowDialog() == true;

        public void ShowAboutDialog()
            => new About { Owner = Owner }.ShowDialog();
    }
}
