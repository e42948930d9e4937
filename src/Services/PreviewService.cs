/*
 * Turns a file on disk into a WPF element for previewing. LoadPreview picks a loader by lowercased
 * extension, and each loader converts the file to an HTML string with an Aspose library and hands
 * it to GetWebBrowserPreview; plain-text formats are instead HTML-encoded inside a pre block.
 * Failures end in a wrapped TextBlock carrying a message rather than an exception, both inside
 * each loader and in LoadPreview's own catch. LoadPreviewRaw runs the same path and reduces the
 * element to a tuple. No state is shared, but every call builds new WPF controls, so callers must
 * be on a thread that may create them.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Controls;
using System.Windows;

namespace TorroTia.Services
{
    public static class PreviewService
    {
        /// <summary>
        /// Returns a WebBrowser with HTML for supported extensions and a TextBlock for a missing
        /// file, an unsupported type or an error, so it never returns null. password is forwarded
        /// to the document loaders.
        /// </summary>
        public static FrameworkElement LoadPreview(string filePath, string password = null)
        {
            // A null, empty or nonexistent path stops here, before any extension check. A file
            // that vanishes or cannot be read after this point is handled by the catch below.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return GetTextBlockPreview("Файл не найден.");
            }

            // Lowercasing makes matching case-insensitive, e.g. "Report.DOCX" gives ".docx". A
            // file with no extension matches no case and falls to default.
            string ext = Path.GetExtension(filePath).ToLower();

            // Each loader catches its own errors, so this catch mainly covers the inline
            // File.ReadAllText cases and control creation.
            try
            {
                switch (ext)
                {
                    case ".doc":
                    case ".docx":
                    case ".docs":
                    case ".gdoc":
                    case ".rtf":
                    case ".wps":
                    case ".docm":
                    case ".dot":
                    case ".dotx":
                        return LoadWord(filePath, password);

                    case ".ppt":
                    case ".pptx":
                        return LoadPowerPoint(filePath, password);

                    case ".pdf":
                        return LoadPdfWithAspose(filePath, password);

                    // Every extension in this group, .csv and .txt included, is opened as an
                    // Aspose.Cells Workbook, so these files are rendered as a spreadsheet grid
                    // rather than as raw text.
                    case ".xls":
                    case ".xlsx":
                    case ".xlm":
                    case ".xlsm":
                    case ".gsheet":
                    case ".et":
                    case ".csv":
                    case ".tdv":
                    case ".txt":
                    case ".number":
                    case ".ods":
                    case ".pages":
                        return LoadExcel(filePath, password);

                    case ".gslide":
                    case ".key":
                    case ".odp":
                        return LoadDocumentAsHtml(filePath, password);

                    case ".html":
                    case ".htm":
                    case ".svg":
                        // The file text goes to the browser unescaped, so the markup is rendered
                        // rather than shown as source.
                        return GetWebBrowserPreview(File.ReadAllText(filePath));

                    case ".log":
                    case ".ini":
                    case ".cfg":
                    case ".conf":
                        // The text is HTML-encoded before being wrapped in pre, so characters such
                        // as < and & show literally; e.g. "a<b" becomes "a&lt;b". The two groups
                        // below follow the same path.
                        return GetWebBrowserPreview("<pre>" + EscapeHtml(File.ReadAllText(filePath)) + "</pre>");

                    case ".cs":
                    case ".js":
                    case ".css":
                    case ".json":
                    case ".xml":
                    case ".sql":
                    case ".py":
                    case ".java":
                    case ".cpp":
                        return GetWebBrowserPreview("<pre>" + EscapeHtml(File.ReadAllText(filePath)) + "</pre>");

                    case ".md":
                    case ".bat":
                    case ".ps1":
                        return GetWebBrowserPreview("<pre>" + EscapeHtml(File.ReadAllText(filePath)) + "</pre>");

                    default:
                        return GetTextBlockPreview("Для данного типа файла предпросмотр пока не поддерживается.");
                }
            }
            catch (System.Exception ex)
            {
                return GetTextBlockPreview($"Не удалось сформировать предпросмотр: {ex.Message}");
            }
        }

        /// <summary>
        /// Uses a LoadOptions only when a password is given. Images and fonts are exported as
        /// Base64, so the single HTML string needs no side files, and the saved bytes are decoded
        /// as UTF-8.
        /// </summary>
        private static FrameworkElement LoadWord(string path, string password)
        {
            try
            {
                Aspose.Words.LoadOptions loadOpts = null;
                if (!string.IsNullOrEmpty(password))
                {
                    loadOpts = new Aspose.Words.LoadOptions();
                    loadOpts.Password = password;
                }
                Aspose.Words.Document doc = loadOpts != null ? new Aspose.Words.Document(path, loadOpts) : new Aspose.Words.Document(path);
                Aspose.Words.Saving.HtmlSaveOptions saveOptions = new Aspose.Words.Saving.HtmlSaveOptions(Aspose.Words.SaveFormat.Html);
                saveOptions.ExportImagesAsBase64 = true;
                saveOptions.ExportFontsAsBase64 = true;
                using (var ms = new MemoryStream())
                {
                    doc.Save(ms, saveOptions);
                    string html = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    return GetWebBrowserPreview(html);
                }
            }
            catch (System.Exception ex)
            {
                // Only a message containing lowercase "password" is treated as a protection error,
                // because the check is case-sensitive. Any other wording falls through to the
                // generic message that includes the exception text.
                if (ex.Message.Contains("password"))
                {
                    return GetTextBlockPreview("Документ защищён паролем. Укажите верный пароль.");
                }
                return GetTextBlockPreview($"Ошибка предпросмотра Word: {ex.Message}");
            }
        }

        /// <summary>
        /// Follows the same pattern as LoadWord but through Aspose.Cells, with its own
        /// password-message check in the catch.
        /// </summary>
        private static FrameworkElement LoadExcel(string path, string password)
        {
            try
            {
                Aspose.Cells.Workbook wb = null;
                if (!string.IsNullOrEmpty(password))
                {
                    Aspose.Cells.LoadOptions loadOptions = new Aspose.Cells.LoadOptions();
                    loadOptions.Password = password;
                    wb = new Aspose.Cells.Workbook(path, loadOptions);
                }
                else
                {
                    // A default LoadOptions is still passed when no password is given.
                    wb = new Aspose.Cells.Workbook(path, new Aspose.Cells.LoadOptions());
                }

                Aspose.Cells.HtmlSaveOptions saveOptions = new Aspose.Cells.HtmlSaveOptions(Aspose.Cells.SaveFormat.Html);
                saveOptions.ExportImagesAsBase64 = true;
                // Gridlines are exported so that cell boundaries stay visible in the HTML.
                saveOptions.ExportGridLines = true;

                using (var ms = new MemoryStream())
                {
                    wb.Save(ms, saveOptions);
                    // Save leaves the stream positioned at its end, so without this rewind
                    // ReadToEnd would return an empty string.
                    ms.Position = 0;
                    return GetWebBrowserPreview(new StreamReader(ms).ReadToEnd());
                }
            }
            catch (System.Exception ex)
            {
                if (ex.Message.Contains("password"))
                {
                    return GetTextBlockPreview("Книга Excel защищена паролем. Укажите верный пароль.");
                }
                return GetTextBlockPreview($"Ошибка чтения контента Excel: {ex.Message}");
            }
        }

        /// <summary>
        /// Loads the file through Aspose.Words and renders it to HTML the same way as LoadWord.
        /// </summary>
        private static FrameworkElement LoadPowerPoint(string path, string password)
        {
            try
            {
                // Unlike LoadWord, the LoadOptions is always created, and Password is set even
                // when password is null or empty.
                Aspose.Words.LoadOptions loadOpts = new Aspose.Words.LoadOptions();
                loadOpts.Password = password;
                Aspose.Words.Document doc = new Aspose.Words.Document(path, loadOpts);
                Aspose.Words.Saving.HtmlSaveOptions saveOptions = new Aspose.Words.Saving.HtmlSaveOptions(Aspose.Words.SaveFormat.Html);
                saveOptions.ExportImagesAsBase64 = true;
                saveOptions.ExportFontsAsBase64 = true;
                using (var ms = new MemoryStream())
                {
                    doc.Save(ms, saveOptions);
                    string html = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    return GetWebBrowserPreview(html);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("password"))
                {
                    return GetTextBlockPreview("Презентация защищена паролем. Укажите верный пароль.");
                }
                return GetTextBlockPreview($"Ошибка предпросмотра PowerPoint: {ex.Message}");
            }
        }

        /// <summary>
        /// Aspose.Pdf takes the password as a constructor argument rather than through options. The
        /// HTML is read back after rewinding the stream, as in LoadExcel.
        /// </summary>
        private static FrameworkElement LoadPdfWithAspose(string path, string password)
        {
            try
            {
                Aspose.Pdf.Document doc;
                if (!string.IsNullOrEmpty(password))
                {
                    doc = new Aspose.Pdf.Document(path, password);
                }
                else
                {
                    doc = new Aspose.Pdf.Document(path);
                }
                using (var ms = new MemoryStream())
                {
                    doc.Save(ms, Aspose.Pdf.SaveFormat.Html);
                    ms.Position = 0;
                    return GetWebBrowserPreview(new StreamReader(ms).ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("password"))
                {
                    return GetTextBlockPreview("PDF-файл защищён паролем. Укажите верный пароль.");
                }
                return GetTextBlockPreview($"Ошибка предпросмотра PDF: {ex.Message}");
            }
        }

        /// <summary>
        /// Opens the file with Aspose.Words default loading and converts it through ConvertToHtml.
        /// Every error produces the generic document message, with no branch for password errors.
        /// </summary>
        private static FrameworkElement LoadDocumentAsHtml(string path, string password)
        {
            try
            {
                return GetWebBrowserPreview(ConvertToHtml(new Aspose.Words.Document(path)));
            }
            catch (Exception ex)
            {
                return GetTextBlockPreview($"Ошибка предпросмотра документа: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves with the plain Html format and no custom options, so images and fonts are not
        /// forced into Base64 as they are in LoadWord. The bytes are decoded as UTF-8.
        /// </summary>
        private static string ConvertToHtml(Aspose.Words.Document doc)
        {
            using (var ms = new MemoryStream())
            {
                doc.Save(ms, Aspose.Words.SaveFormat.Html);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        // Вспомогательная функция для превью в виде WebBrowser WPF
        private static FrameworkElement GetWebBrowserPreview(string content)
        {
            // Each call creates a new WebBrowser. NavigateToString loads the given string as the
            // page itself rather than treating it as a URL.
            var html = new System.Windows.Controls.WebBrowser();
            html.NavigateToString(content);
            return html;
        }

        private static string EscapeHtml(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        // Вспомогательная функция для превью в виде текста
        private static System.Windows.Controls.TextBlock GetTextBlockPreview(string text)
        {
            // Wrapping and a fixed margin keep long texts readable, such as error messages that
            // carry ex.Message.
            var textBlock = new System.Windows.Controls.TextBlock();
            textBlock.Foreground = System.Windows.Media.Brushes.Black;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Margin = new Thickness(20);
            textBlock.FontSize = 14;
            textBlock.Text = text;

            return textBlock;
        }

        /// <summary>
        /// Reduces a preview to (text, error). Any browser preview yields only the marker "HTML"
        /// without its content, and a TextBlock yields its own text, including not-found and error
        /// messages, with error left null. The result is (null, message) only when an exception
        /// escapes LoadPreview.
        /// </summary>
        public static (string, string) LoadPreviewRaw(string filePath, string password = null)
        {
            try
            {
                FrameworkElement preview = LoadPreview(filePath, password);
                if (preview is WebBrowser) return ("HTML", null);
                if (preview is System.Windows.Controls.TextBlock tb) return (tb.Text, null);
                return ("Binary", null);
            }
            catch (System.Exception ex)
            {
                return (null, ex.Message);
            }
        }
    }
}
