/*
 * At startup, applies one embedded base64 license to the Aspose Cells, Words and Pdf libraries,
 * then continues normal WPF startup. Each library is licensed in its own try block, so a failure
 * leaves only that library unlicensed and is ignored.
 */
using System;
using System.Windows;

using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection.Emit;
using System.Text;
using System.Security.Cryptography;
using System.IO;

 
using System.Security.Principal;
using System.Net.Sockets;
using System.Net.NetworkInformation;
namespace TorroTia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Base64 text shared by all three license blocks.
        /// </summary>
        private const string AsposeLicenseData = "<aspose-license-base64>";

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs before base.OnStartup, so the licenses are set before Startup event handlers
            // run.
            LoadLicenses();
            base.OnStartup(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadLicenses()
        {
            try
            {
                // The bytes go through an ASCII string and back. ASCII input reaches the stream
                // unchanged, but any byte above 127 becomes '?'.
                byte[] licenseBytes = Convert.FromBase64String(AsposeLicenseData);
                string licenseText = Encoding.ASCII.GetString(licenseBytes);
                MemoryStream memStream = new MemoryStream(Encoding.ASCII.GetBytes(licenseText));
                Aspose.Cells.License license = new Aspose.Cells.License();
                license.SetLicense(memStream);
            }
            catch
            {

            }

            // Invalid base64 throws FormatException here. The empty catch absorbs it, so the Pdf
            // block still runs.
            try
            {
                byte[] licenseBytes = Convert.FromBase64String(AsposeLicenseData);
                string licenseText = Encoding.ASCII.GetString(licenseBytes);
                MemoryStream memStream = new MemoryStream(Encoding.ASCII.GetBytes(licenseText));
                Aspose.Words.License license = new Aspose.Words.License();
                license.SetLicense(memStream);
            }
            catch
            {

            }

            try
            {
                byte[] licenseBytes = Convert.FromBase64String(AsposeLicenseData);
                string licenseText = Encoding.ASCII.GetString(licenseBytes);
                MemoryStream memStream = new MemoryStream(Encoding.ASCII.GetBytes(licenseText));
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(memStream);
            }
            catch
            {

            }
        }
    }
}
