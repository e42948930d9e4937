/*
 * Code-behind for a grid control whose rows are bound to FileEntry objects. Its event handlers
 * connect row elements to the FileEntry each element inherits as its DataContext. Clicking the
 * expander icon flips the row's IsRootExpanded flag. PasswordBox text is copied into PasswordRaw
 * on every change and copied back when the box loads, because PasswordBox.Password is not a
 * dependency property and cannot be data-bound. A static extension set is compared
 * case-insensitively, so ".pdf" and ".PDF" match the same entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorroTia.Views
{
    public partial class DataGridControl : UserControl
    {
        /// <summary>
        /// Replacing the collection only swaps the stored reference, because the setter raises no
        /// change notification of its own.
        /// </summary>
        private ObservableCollection<FileEntry> _fileList;
        public ObservableCollection<FileEntry> FileList
        {
            get { return _fileList; }
            set { _fileList = value; }
        }

        // Danh sách các phần mở rộng file được phép
        private static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".3DS", ".3DM", ".3DM", ".3MF", ".8XK", ".AAF", ".ABW", ".AC", ".ACSM", ".AI", ".AIT",
            ".ANIM", ".ARW", ".ASP", ".ASX", ".AVIF", ".BMP", ".BPG", ".BRD", ".BSV", ".BZ2", ".C2G",
            ".CCF", ".CDR", ".CDX", ".CHM", ".CIF", ".CR2", ".CRF", ".CRT", ".CRW", ".CS", ".CSS", ".CSV",
            ".CW", ".DATA", ".DEX", ".DIB", ".DLA", ".DMD", ".DOC", ".DOCX", ".DOT", ".DOTX", ".DSF", ".DVI",
            ".DXF", ".ECF", ".EFX", ".EMF", ".EPS", ".EPUB", ".ERF", ".ERL", ".ERR", ".EXE", ".EXR", ".EXT",
            ".FAX", ".FB2", ".FDF", ".FFF", ".FIT", ".FPF", ".FPX", ".FRM", ".G", ".G4", ".GBL", ".GIF",
            ".GPX", ".HDP", ".HPSC", ".HTM", ".HTML", ".HTX", ".ICO", ".IDF", ".IIQ", ".IMG", ".IMOD", ".IMP",
            ".IMPS", ".INDD", ".INF", ".J2C", ".J2K", ".JB2", ".JBIG", ".JBIG2", ".JFIF", ".JIF", ".JPE", ".JPEG",
            ".JPF", ".JPG", ".JPM", ".JPX", ".JS", ".JSON", ".JXL", ".JXR", ".KEY", ".KOZ", ".LATEX", ".LOG", ".LWF",
            ".LZMA", ".M3D", ".M4V", ".MAF", ".MAT", ".MAX", ".MEF", ".MEL", ".MEX", ".MFA", ".MFC", ".MFS", ".MFT",
            ".MHTML", ".MJ2", ".MKA", ".MKS", ".MKV", ".MLP", ".MML", ".MND", ".MNG", ".MOS", ".MP4", ".MPO", ".MRF",
            ".MRN", ".MRV", ".MRW", ".MS3", ".MSF", ".MVA", ".MXD", ".NCT", ".NDD", ".NEF", ".NMS", ".NOF", ".NRRD",
            ".NRW", ".NTF", ".OFD", ".ODF", ".ODP", ".ODS", ".ODT", ".OFF", ".OFX", ".OMF", ".ORF", ".OTA", ".OTP",
            ".OXPS", ".PAGES", ".PBM", ".PCA", ".PCB", ".PCD", ".PCX", ".PDB", ".PDF", ".PDP", ".PEF", ".PFA", ".PFB",
            ".PFM", ".PGM", ".PHP", ".PICT", ".PLD", ".PM3", ".PM4", ".PM5", ".PMR", ".PNG", ".POTM", ".POTX", ".PPAM",
            ".PPM", ".PPSM", ".PPSX", ".PPTM", ".PPTX", ".PS", ".PS1", ".PS2", ".PSD", ".PST", ".PSM", ".PTEX", ".PTH",
            ".PTX", ".PUB", ".PY", ".QIF", ".RAF", ".RAW", ".RLC", ".RM", ".RML", ".RPF", ".RPM", ".RTF", ".RW2",
            ".RWA", ".RWZ", ".SAM", ".SCL", ".SKM", ".SLDASM", ".SLDPRT", ".SML", ".SNT", ".SPP", ".SR2", ".SRF",
            ".STC", ".STD", ".STI", ".STW", ".STX", ".SVG", ".SVGZ", ".SWC", ".SWF", ".SXC", ".SXI", ".SXM", ".SXW",
            ".T12", ".T5", ".TEX", ".THMX", ".TIFF", ".TLX", ".TMD", ".TMM", ".TMP", ".TMX", ".TMZ", ".TOTX", ".TS1",
            ".TS4", ".TSV", ".TXT", ".U3D", ".UDL", ".UFP", ".URJ", ".V2D", ".VBD", ".VND", ".VRML", ".VSD", ".VSE",
            ".VST", ".VSX", ".VTN", ".VTT", ".WAV", ".WBMP", ".WDP", ".WEBM", ".WEBP", ".WFL", ".WIA", ".WIM",
            ".WIRELESS", ".WMA", ".WMD", ".WMF", ".WML", ".WMV", ".WPD", ".WPL", ".WQ", ".WRZ", ".WSD", ".X3F",
            ".XHTML", ".XLA", ".XLAM", ".XLSB", ".XLSM", ".XLSX", ".XLT", ".XLTM", ".XLTX", ".XML", ".XMMAP",
            ".XMO", ".XMPS", ".XMS", ".XMW", ".XPS", ".XSF", ".XSN", ".YCA", ".YCM", ".YCO", ".YCS", ".YI", ".YS", ".ZIP",
            ".ZLAIB"
        };

        /// <summary>
        /// InitializeComponent builds the XAML-declared elements and must run before any named
        /// element or event hookup is used.
        /// </summary>
        public DataGridControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked icon gets its row from the DataContext it inherits from the row template. A
        /// click on another element type, or on a row whose context is not a FileEntry, does
        /// nothing. Each click inverts the flag, so a collapsed row (false) becomes expanded (true)
        /// and the next click collapses it again.
        /// </summary>
        private void RootDownArrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            if (sender is MahApps.Metro.IconPacks.PackIconFontAwesome icon)
            {
                if (icon.DataContext is FileEntry fe)
                {
                    fe.IsRootExpanded = !fe.IsRootExpanded;
                }
            }
        }

        /// <summary>
        /// Each keystroke pushes the full current text into the row's FileEntry, so PasswordRaw
        /// always holds the latest value shown in the box.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox pwdBox)
            {
                if (pwdBox.DataContext is FileEntry fe)
                {
                    fe.PasswordRaw = pwdBox.Password;
                }
            }
        }

        /// <summary>
        /// Loaded can fire again whenever the box re-enters the visual tree, so the stored value is
        /// restored each time. Setting Password raises PasswordChanged, and the handler above then
        /// writes the same text back to PasswordRaw.
        /// </summary>
        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox pwdBox)
            {
                if (pwdBox.DataContext is FileEntry fe)
                {
                    pwdBox.Password = fe.PasswordRaw;
                }
            }
        }

    }
}
