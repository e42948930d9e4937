/*
 * Splash window whose constructor builds the title from the product version, reads one value from
 * a registry subkey under HKEY_CLASSES_ROOT, and sets the license fields on AppInfo by matching
 * that value against fixed strings. When its routed event fires, DelayShowWindow waits, then shows
 * a new MainWindow as the application's main window and closes the splash.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace TorroTia
{
    /// <summary>
    /// Startup.xaml 的交互逻辑
    /// </summary>
    public partial class Startup : Window
    {
        private async void DelayShowWindow(object sender, RoutedEventArgs e)
        {
            // Two awaits give a pause of about 1.5 seconds before the switch, without blocking the
            // UI thread.
            await Task.Delay(500);
            await Task.Delay(1000);
            // The wizard's window becomes the application's main window, which its steps look up.
            Application.Current.MainWindow = new MainWindow();
            Application.Current.MainWindow.Show();
            // Closed only after the new main window is shown, so a window stays open throughout.
            this.Close();
        }
        public Startup()
        {
            string sRegistryValue = null;
            InitializeComponent();

            string version = AppInfo.ProductVersion;
            // Keeps the first three characters, e.g. "2.1.5" gives "2.1"; shorter strings are used
            // whole.
            string shortVersion = version.Length >= 3 ? version.Substring(0, 3) : version;
            AppInfo.Title = AppInfo.ProductName + " " + shortVersion;

            byte[] encoded = Encoding.UTF8.GetBytes("REGISTRY_KEY_PLACEHOLDER");
            // The subkey name is the literal's bytes XORed with 10 by GetBytes, read back as
            // UTF-8.
            AppInfo.regcode = Encoding.UTF8.GetString(GetBytes(encoded, 10));

            RegistryKey key = Registry.ClassesRoot;
            // Opened read-only; a missing subkey gives null, which leaves sRegistryValue null and
            // falls to the Unregistered branch.
            RegistryKey keyPathFind = key.OpenSubKey(AppInfo.regcode, false);

            try
            {
                if (keyPathFind != null)
                {
                    // A value of another registry type becomes null here rather than throwing.
                    sRegistryValue = keyPathFind.GetValue("LICENSE_VALUE_NAME_PLACEHOLDER") as string;
                }
            }
            finally
            {

                // The finally closes the handle even if GetValue throws.
                if (keyPathFind != null)
                {
                    keyPathFind.Close();
                }
            }

            // Matches are exact and case-sensitive; each branch sets the same five AppInfo fields,
            // so later code finds all of them filled.
            if (sRegistryValue == "VBRwL#rt5Cr?JC!qhc5SC3V?A?q6er?VeS=7atVZcEN$A&YpK5L4ntNNb$RiPVuER2%rDgFc@w#Ru=rt$8737VfXH_Ar^ev#$GPsRS!z$ZTXE&=v4t2d_x,5sWp@7j9kX9h%Kq#,Qwpu@dw")
            {
                AppInfo.LicenseType = "Permanent";
                AppInfo.WindowTitle = AppInfo.ProductName + " " + shortVersion + " (Permanent)";
                AppInfo.LicenseMessage = "Permanent Authorized successful";
                AppInfo.ShowLicenseMessage = true;
                AppInfo.IsActivated = true;
            }
            else if (sRegistryValue == "LICENSE_VALUE_STANDARD_PLACEHOLDER")
            {
                AppInfo.LicenseType = "Registered";
                AppInfo.WindowTitle = AppInfo.ProductName + " " + shortVersion + " (Registered)";
                AppInfo.LicenseMessage = "Permanent Authorized successful";
                AppInfo.ShowLicenseMessage = true;
                AppInfo.IsActivated = true;
            }
            else if (sRegistryValue == "LICENSE_VALUE_FREE_PLACEHOLDER")
            {
                // Free counts as activated but hides the license message.
                AppInfo.LicenseType = "Free";
                AppInfo.WindowTitle = AppInfo.ProductName + " " + shortVersion + " (Free)";
                AppInfo.LicenseMessage = "";
                AppInfo.ShowLicenseMessage = false;
                AppInfo.IsActivated = true;
            }
            else
            {
                AppInfo.LicenseType = "Unregistered";
                AppInfo.WindowTitle = AppInfo.ProductName + " " + shortVersion + " (Unregistered)";
                AppInfo.LicenseMessage = "Authorization Activation Failed";
                AppInfo.ShowLicenseMessage = true;
                AppInfo.IsActivated = false;
            }
        }
        /// <summary>
        /// XORs every byte with the low byte of iValue into a new array of the same length;
        /// applying it twice with the same value restores the input.
        /// </summary>
        public byte[] GetBytes(byte[] szData, int iValue)
        {

            byte[] result = new byte[szData.Length];
            for (int i = 0; i < szData.Length; i++)
            {
                result[i] = (byte)(szData[i] ^ (byte)iValue);
            }
            return result;
        }
    }
}
