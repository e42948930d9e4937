/*
 * Backs a tree of files under one "Document" root and shows a preview of the selected leaf.
 * BuildTreeModel turns FileEntry records into TreeItems that carry a path and a password. Setting
 * SelectedItem to a leaf starts LoadPreviewSafeAsync, which shows a placeholder and then either
 * loads a text-like file straight into a PreviewControl or has PreviewServiceRaw render the file
 * to HTML with Aspose on a pool thread. The _previewLoad counter keeps an older, slower load from
 * overwriting a newer one in PreviewContent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using TorroTia.Views;

namespace TorroTia.ViewModels
{
    public class TreeViewControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// BuildTreeModel returns its list without touching this collection.
        /// </summary>
        public ObservableCollection<TreeItem> TreeItems { get; set; }

        public TreeViewControlViewModel()
        {
            TreeItems = new ObservableCollection<TreeItem>();
        }

        private FrameworkElement _selectedPreview;

        public FrameworkElement SelectedPreview
        {
            get => _selectedPreview;
            set
            {
                _selectedPreview = value;
                OnPropertyChanged(nameof(SelectedPreview));
            }
        }

        private TreeItem _selectedItem;

        public TreeItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (ReferenceEquals(_selectedItem, value))
                    return;

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));

                // Folder nodes such as the single "Document" root are grouping nodes and never
                // get a preview; null clears the selection without touching the current preview.
                if (value != null && !value.IsFolder)
                    _ = LoadPreviewSafeAsync(value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Counts the loads started, so that only the newest one fills the pane.
        /// </summary>
        private int _previewLoad;

        /// <summary>
        /// Fire-and-forget from the SelectedItem setter, so every failure is turned into a red
        /// error text here instead of escaping. Two quick selections can both run; only the one
        /// started last sets PreviewContent and clears the loading flag.
        /// </summary>
        private async Task LoadPreviewSafeAsync(TreeItem item)
        {
            // When this runs on the UI thread, as it does from a bound setter, the await below
            // resumes there too, so the counter is read and compared on one thread. Example:
            // select A (load 1), then select B (load 2) before A's worker finishes. A sees 1 != 2
            // and returns, which leaves the pane to B.
            int load = ++_previewLoad;
            try
            {
                IsPreviewLoading = true;

                PreviewContent = BuildLoadingPreview();

                var browser = new PreviewControl();

                // "Data.JSON" gives ".json", the dotted lower-case form that every extension check
                // here expects.
                string ext = Path.GetExtension(item.Path).ToLowerInvariant();

                if (IsTextPreviewExtension(ext))
                {
                    // This branch never awaits, so no other selection on the same thread can start
                    // before PreviewContent is set, and no staleness check is needed here.
                    browser.LoadText(item.Path);
                }
                else
                {
                    // LoadPreviewRaw turns its own failures into the message element instead of
                    // throwing. The tree item's password travels with the call to the Aspose
                    // loaders.
                    var (html, message, isRaw) = await Task.Run(() => PreviewServiceRaw.LoadPreviewRaw(item.Path, item.Password));
                    if (load != _previewLoad)
                        return;

                    // A null or blank message means success. Any text in it, such as "File does
                    // not exist.", is shown through LoadError instead of as HTML.
                    if (string.IsNullOrWhiteSpace(message))
                        browser.LoadHtml(html);
                    else
                        browser.LoadError(message);
                }

                PreviewContent = browser;
            }
            catch (Exception ex)
            {
                // Because PreviewContent is assigned only after the browser is built, this red
                // text replaces the loading placeholder.
                var txt = new TextBlock();
                txt.Text = ex.Message;
                txt.Foreground = System.Windows.Media.Brushes.Red;
                txt.Margin = new Thickness(10);

                PreviewContent = txt;
            }
            finally
            {
                // Runs on success and failure alike; a newer load still running keeps the flag.
                if (load == _previewLoad)
                    IsPreviewLoading = false;
            }
        }

        /// <summary>
        /// Renders a Word, PDF or Excel file to a new XPS file in the temp folder and returns its
        /// path; the file is not deleted here. The GUID name keeps separate conversions from
        /// colliding. Word documents get the password through LoadOptions, PDFs use it only when it
        /// is not blank, and workbooks are opened without it. Any other extension throws
        /// NotSupportedException.
        /// </summary>
        private string ConvertToXps(string path, string password)
        {
            string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xps");

            string ext = Path.GetExtension(path).ToLowerInvariant();

            if (ext == ".doc" || ext == ".docx" || ext == ".dot" || ext == ".wml")
            {
                var options = new Aspose.Words.LoadOptions
                {
                    Password = password
                };
                new Aspose.Words.Document(path, options).Save(tempFile, Aspose.Words.SaveFormat.Xps);
                return tempFile;
            }

            if (ext == ".pdf")
            {
                Aspose.Pdf.Document pdf = string.IsNullOrWhiteSpace(password)
                    ? new Aspose.Pdf.Document(path)
                    : new Aspose.Pdf.Document(path, password);
                pdf.Save(tempFile, Aspose.Pdf.SaveFormat.Xps);
                return tempFile;
            }

            if (ext == ".xls" || ext == ".xlsx")
            {
                var workbook = new Aspose.Cells.Workbook(path);
                workbook.Worksheets.ActiveSheetIndex = 0;

                foreach (Aspose.Cells.Worksheet sheet in workbook.Worksheets)
                {
                    // A negative MaxDataRow marks a sheet without data, and such sheets keep their
                    // default page setup.
                    if (sheet.Cells.MaxDataRow < 0)
                        continue;

                    // Prints exactly the displayed range and scales it to one page wide and one
                    // page tall, so each non-empty sheet becomes a single XPS page with gridlines.
                    sheet.PageSetup.PrintArea = sheet.Cells.MaxDisplayRange.Address;
                    sheet.PageSetup.FitToPagesWide = 1;
                    sheet.PageSetup.FitToPagesTall = 1;
                    sheet.PageSetup.PrintGridlines = true;
                }

                workbook.Save(tempFile, Aspose.Cells.SaveFormat.Xps);
                return tempFile;
            }

            throw new NotSupportedException("Unsupported file type for conversion.");
        }

        /// <summary>
        /// Expects the dotted lower-case form from GetExtension and ToLowerInvariant, so ".TXT" or
        /// "txt" would not match.
        /// </summary>
        private bool IsTextPreviewExtension(string ext)
        {
            return ext == ".json" || ext == ".js" || ext == ".css" ||
                   ext == ".ts" || ext == ".txt" || ext == ".xml";
        }

        private FrameworkElement BuildLoadingPreview()
        {
            var textBlock = new TextBlock();
            textBlock.Text = "Loading preview...";
            textBlock.FontSize = 15;
            textBlock.Foreground = System.Windows.Media.Brushes.Gray;
            textBlock.Margin = new Thickness(20);
            return textBlock;
        }

        /// <summary>
        /// Runs a function on a new dedicated thread marked STA and exposes its result as a Task.
        /// The apartment state has to be set before Start. As a foreground thread, it keeps the
        /// process alive until func returns. An exception from func faults the task instead of
        /// ending the thread unhandled.
        /// </summary>
        public static class StaRunner
        {
            public static Task<T> Run<T>(Func<T> func)
            {
                var tcs = new TaskCompletionSource<T>();
                var t = new Thread(() =>
                {
                    try { tcs.SetResult(func()); }
                    catch (Exception ex) { tcs.SetException(ex); }
                });

                t.SetApartmentState(ApartmentState.STA);
                t.Start();

                return tcs.Task;
            }
        }

        /// <summary>
        /// Words-, Excel-, PDF- oder Text-Datei laden und als HTML oder Text anzeigen.
        /// </summary>
        public static class PreviewServiceRaw
        {
            /// <summary>
            /// Dispatches on the lower-cased extension. On success it returns (html, null, isRaw),
            /// and failures inside the try come back as (null, message, false). isRaw is true only
            /// for .json, .js, .css, .ts and .txt, whose text is returned as read. Example: a .docx
            /// opened with a wrong password makes the Aspose load throw and returns (null,
            /// ex.Message, false).
            /// </summary>
            public static (string htmlContent, string message, bool isRaw) LoadPreviewRaw(string path,
                string password)
            {
                if (!File.Exists(path))
                    return (null, "File does not exist.", false);

                string ext = Path
                    .GetExtension(path)
                    .ToLowerInvariant();

                try
                {
                    // 1) Aspose.Words → HTML
                    if (ext == ".doc" || ext == ".docx" || ext == ".rtf" ||
                        ext == ".docm" || ext == ".dotx" || ext == ".dotm" || ext == ".dot" ||
                        ext == ".odt" || ext == ".ott")
                    {
                        return (PreviewViaAsposeWords(path, password).html, null, false);
                    }

                    if (ext == ".wml" || ext == ".wpd")
                    {
                        return (PreviewViaAsposeWords(path, password).html, null, false);
                    }

                    // 2) Aspose.Pdf → HTML
                    if (ext == ".pdf")
                    {
                        return (PreviewViaAsposePdf(path, password).html, null, false);
                    }

                    // 3) Aspose.Cells → HTML
                    if (ext == ".xls" || ext == ".xlsx" || ext == ".xlsm" ||
                        ext == ".xltx" || ext == ".xltm" || ext == ".xlt"||ext == ".xlsb"||ext==".csv")
                    {
                        return (PreviewViaAsposeCells(path, password).html, null, false);
                    }

                    // HTML and MHTML files are loaded through Aspose.Words, without a password,
                    // and saved again as HTML.
                    if (ext == ".mhtml" || ext == ".htm" || ext == ".html")
                    {
                        return (PreviewViaAsposeHtml(path).html, null, false);
                    }

                    if (ext == ".xml")
                    {
                        return (File.ReadAllText(path), null, false);
                    }

                    // 4) Textartige Formate (RAW)
                    if (ext == ".json" || ext == ".js" || ext == ".css")
                    {
                        return (File.ReadAllText(path), null, true);
                    }

                    if (ext == ".ts" || ext == ".txt")
                    {
                        return (File.ReadAllText(path), null, true);
                    }

                    // These files are read as text and HTML-encoded inside a pre block, so any
                    // markup in a mail body shows literally instead of being rendered.
                    if (ext == ".pcl" || ext == ".msg" || ext == ".eml")
                    {
                        return (WrapInPre(File.ReadAllText(path)), null, false);
                    }

                    return (null, "Unsupported file extension.", false);
                }
                catch (Exception ex)
                {
                    return (null, ex.Message, false);
                }
            }
            
            
            // ---------------------------------------------------------------
            // Hilfsfunktionen
            // ---------------------------------------------------------------

            private static (string html, string error) PreviewViaAsposeWords(string path, string? password)
            {
                // The password reaches Aspose through LoadOptions, so protected documents can
                // open. Images are embedded as Base64, which makes the whole page one
                // self-contained string with no side files.
                Aspose.Words.LoadOptions options = new Aspose.Words.LoadOptions
                {
                    Password = password
                };
                var doc = new Aspose.Words.Document(path, options);
                var saveOptions = new Aspose.Words.Saving.HtmlSaveOptions(Aspose.Words.SaveFormat.Html)
                {
                    ExportImagesAsBase64 = true,
                    ExportPageSetup = true
                };

                using (var ms = new MemoryStream())
                {
                    doc.Save(ms, saveOptions);
                    // Save leaves the stream at its end; without this rewind, ReadToEnd would
                    // return an empty string.
                    ms.Position = 0;
                    return (new StreamReader(ms, Encoding.UTF8).ReadToEnd(), null);
                }
            }

            private static (string html, string error) PreviewViaAsposePdf(string path, string? password)
            {
                // The password overload is used only for a non-blank password, so "" or whitespace
                // opens the PDF as unprotected.
                Aspose.Pdf.Document pdf = string.IsNullOrWhiteSpace(password)
                    ? new Aspose.Pdf.Document(path)
                    : new Aspose.Pdf.Document(path, password);
                using (var ms = new MemoryStream())
                {
                    pdf.Save(ms, Aspose.Pdf.SaveFormat.Html);
                    ms.Position = 0;
                    // No encoding is given, so StreamReader defaults to UTF-8 and honors a
                    // byte-order mark if one is present.
                    return (new StreamReader(ms).ReadToEnd(), null);
                }
            }

            private static (string html, string error) PreviewViaAsposeCells(string path, string? password)
            {
                Aspose.Cells.LoadOptions options = new Aspose.Cells.LoadOptions
                {
                    Password = password
                };
                var wb = new Aspose.Cells.Workbook(path, options);
                var saveOptions = new Aspose.Cells.HtmlSaveOptions(Aspose.Cells.SaveFormat.Html)
                {
                    ExportImagesAsBase64 = true,
                    ExportWorksheetCSSSeparately=true
                };

                using (var ms = new MemoryStream())
                {
                    wb.Save(ms, saveOptions);
                    ms.Position = 0;
                    return (new StreamReader(ms, Encoding.UTF8).ReadToEnd(), null);
                }
            }

            private static (string html, string error) PreviewViaAsposeHtml(string path)
            {
                using (var ms = new MemoryStream())
                {
                    var doc = new Aspose.Words.Document(path);
                    doc.Save(ms, Aspose.Words.SaveFormat.Html);

                    ms.Position = 0;
                    return (new StreamReader(ms, Encoding.UTF8).ReadToEnd(), null);
                }
            }

            private static string WrapInPre(string text)
            {
                // HtmlEncode turns markup characters into entities, so "<b>&" becomes
                // "&lt;b&gt;&amp;" and displays as written.
                return "<pre>" + WebUtility.HtmlEncode(text) + "</pre>";
            }
        }

        private FrameworkElement _previewContent;

        /// <summary>
        /// Like the other notifying properties here, the setter raises PropertyChanged on every
        /// assignment, even of the same element.
        /// </summary>
        public FrameworkElement PreviewContent
        {
            get => _previewContent;
            set
            {
                _previewContent = value;
                OnPropertyChanged(nameof(PreviewContent));
            }
        }

        private bool _isPreviewLoading;

        public bool IsPreviewLoading
        {
            get => _isPreviewLoading;
            set
            {
                _isPreviewLoading = value;
                OnPropertyChanged(nameof(IsPreviewLoading));
            }
        }

        /// <summary>
        /// Returns a one-element list: a "Document" folder root whose Path is not a file path, with
        /// one leaf per FileEntry in input order. An empty input still yields the root, with no
        /// children.
        /// </summary>
        public List<TreeItem> BuildTreeModel(List<FileEntry> files)
        {
            // Eine einzige Wurzel: "Document" mit Checkbox

            var root = new TreeItem
            {
                Name = "Document",
                Path = "Document",
                IsFolder = true
            };


            // Genau EIN Child-Enumerator, der alles abdeckt:
            foreach (var f in files)
            {
                // The leaf keeps the entry's raw password, which LoadPreviewSafeAsync passes to
                // the Aspose loaders when the leaf is selected.
                var leaf = new TreeItem
                {
                    Name = f.FileName,
                    Path = f.FilePath,
                    IsFolder = false,
                    PasswordProtected = f.IsPasswordRequired,
                    Password = f.PasswordRaw
                };
                root.Children.Add(leaf);
            }

            // Wir übergeben nur root.
            return new List<TreeItem> { root };
        }

        /// <summary>
        /// Marks the item and every descendant as checked, depth-first. The recursion is as deep as
        /// the tree, which is two levels for a BuildTreeModel tree.
        /// </summary>
        private void CheckTree(TreeItem item)
        {
            item.IsChecked = true;
            foreach (var entry in item.Children)
            {
                CheckTree(entry);
            }
        }

        private static string RemoveInvalidXmlChars(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // Nur in XML gültige Zeichen übernehmen
                if (c == '\t' || c == '\n' || c == '\r' ||
                    (c >= ' ' && c <= '\uD7FF') ||
                    (c >= '\uE000' && c <= '\uFFFD'))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
        
    }
}
