/*
 * Exposes three static AppInfo values as instance properties that WPF bindings can observe. The
 * getters read AppInfo on each access, so after changing those statics a caller must call Refresh
 * for bound controls to update.
 */
using System.ComponentModel;

namespace TorroTia
{
    public class AppInfoProxy : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Caption => AppInfo.Caption;
        public string ActivateButtonText => AppInfo.ActivateButtonText;
        public bool IsActivateButtonVisible => AppInfo.IsActivateButtonVisible;
        /// <summary>
        /// Raises one change notification per wrapped property; each name must match its property
        /// for bindings to re-read it.
        /// </summary>
        public void Refresh() {
            OnPropertyChanged(nameof(Caption));
            OnPropertyChanged(nameof(ActivateButtonText));
            OnPropertyChanged(nameof(IsActivateButtonVisible));
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
