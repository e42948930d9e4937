using System;
using System.ComponentModel;

namespace TorroTia
{
    public abstract class AppInfo
    {
        public static string regcode;

        public static string ProductName { get; set; } = "BelvoTo Executor";
        public static string ProductVersion { get; set; } = "1.0.0";
        public static event PropertyChangedEventHandler StaticPropertyChanged;
        /// <summary>
        /// Raised with a null sender because the members are static; nothing calls it, so static
        /// bindings get no updates from here.
        /// </summary>
        private static void OnStaticPropertyChanged(string propertyName) {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        private static string caption = "";
        /// <summary>
        /// Null is stored as an empty string, so readers of Caption never see null.
        /// </summary>
        public static string Caption { get { return caption ?? ""; } set { caption = value ?? ""; } }
        public static string LicenseType { get; set; }
        public static bool IsActivated { get; set; } = false;
        public static string ActivateButtonText { get; set; } = "Aktywuj";
        public static bool IsActivateButtonVisible { get; set; }
        public static string StatusCaption { get; set; }
        public static string NextText { get; set; } = "Dalej";
        public static string StartExportText { get; set; } = "Rozpocznij eksport";
        public static string HelpUrl { get; set; } = "https://www.product.example/";
        public static string SupportUrl { get; set; } = "https://www.product.example/support";
        public static string AboutUsUrl { get; set; } = "https://www.product.example/";
        /// <summary>
        /// Nothing stores a licence end date, so this stays unset.
        /// </summary>
        public static DateTime? LicenseValidTo { get; set; }
        public static string Title { get; set; }
        public static string WindowTitle { get; set; }
        public static string LicenseMessage { get; set; }
        public static bool ShowLicenseMessage { get; set; }
        public static string Edition { get; set; }
        public static string LimitNotice { get; set; }
        public static bool IsLimited { get; set; }

        public static void SetTitle(string title) => WindowTitle = title;

        /// <summary>
        /// Formats the end date; an unset date gives empty text. The two numbers change nothing
        /// in this plain form.
        /// </summary>
        public static string UpdatedDataAsText(DateTime? date, int first, int second)
            => date.HasValue ? date.Value.ToShortDateString() : "";

        public static string Copyright {
            get {
                // Built from the local clock on every read, so the year changes with no restart.
                DateTime now = DateTime.Now;
                return string.Format("Copyright © {0}", now.Year);
            }
        }


        public static int PIN1 = 427;
        public static int PIN2 = 428;
        public static int PIN3 = 429;
    }
}
