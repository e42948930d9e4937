/*
 * Turns one source file into a restyled PDF in the chosen output folder and records the outcome in
 * a CSV report. ConvertToPdf picks a converter from the file extension, which writes an
 * intermediate PDF to the temp folder. ApplyPdfEnhancements then reopens that PDF, changes page
 * layout and text styling, adds stamps, an optional watermark and encryption, and saves it under
 * the output folder. AppendToCsv writes the report row. The only state shared between calls is a
 * static lock that serialises report writes across threads in this process.
 */
using System;
using System.IO;
using System.Linq;
using Aspose.Pdf;
using Aspose.Words;
using Aspose.Cells;
using Aspose.Html;
using Aspose.Html.Saving; // Required for PDF Conversion
using TorroTia.ViewModels;

// Explicit Aliases to resolve Ambiguity
using PdfDocument = Aspose.Pdf.Document;
using PdfPage = Aspose.Pdf.Page;
using PdfStamp = Aspose.Pdf.TextStamp;
using PdfFont = Aspose.Pdf.Text.Font;
using PdfState = Aspose.Pdf.Text.TextState;
using PdfAbsorber = Aspose.Pdf.Text.TextFragmentAbsorber;

namespace TorroTia.Services
{
    public abstract class ExportService
    {
        /// <summary>
        /// Guards AppendToCsv so concurrent conversions in this process cannot interleave rows or
        /// both decide to write the header; it does not coordinate separate processes writing the
        /// same report.
        /// </summary>
        private static readonly object _csvLock = new object();

        /// <summary>
        /// Converts through a temporary PDF that is then restyled into OutputPath. Every file that
        /// gets past the format check adds exactly one CSV row, either Success or Failed.
        /// </summary>
        public static void ConvertToPdf(FileEntry file, OutputSettingsControlViewModel settings, int fileIndex)
        {
            // Lower-casing lets ".DOCX" match the cases below; a path with no extension yields an
            // empty string and falls to the default branch.
            string ext = Path.GetExtension(file.FilePath).ToLower();

            // Temp file for converted PDF
            string tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");

            // STEP 1: Convert Source to Temp PDF
            switch (ext)
            {
                // The Words library loads plain text, RTF and ODT as well as Word formats, so all
                // five share one converter.
                case ".docx":
                case ".doc":
                case ".txt":
                case ".rtf":
                case ".odt":
                    ConvertWithWords(file, tempFileName);
                    break;
                case ".xlsx":
                case ".xls":
                case ".csv":
                    ConvertWithCells(file, tempFileName);
                    break;
                case ".html":
                    ConvertHtml(file, tempFileName);
                    break;
                // PDF input is loaded through the Words library and saved again as PDF, so it gets
                // the same later restyling as other formats; only the password is passed, not the
                // encoding.
                case ".pdf":
                    ConvertWithWordsDefault(file, tempFileName);
                    break;
                default:
                    // Thrown before the output folder is created or the try below is entered, so
                    // an unsupported extension writes no report row; an exception from any
                    // converter above also propagates from here directly.
                    throw new Exception("Unsupported file format: " + ext);
            }

            // STEP 2: Apply Page Settings and record the result
            if (!Directory.Exists(settings.OutputPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(settings.OutputPath);
            }

            // Every file sent to the same OutputPath appends to this one report, which grows
            // across runs because the writer opens it in append mode.
            string csvPath = Path.Combine(settings.OutputPath, "ConversionReport.csv");
            // Only the base name is kept, so "report.docx" becomes "report.pdf", and "report.docx"
            // and "report.xlsx" in one batch map to the same output path.
            string finalPdf = Path.Combine(settings.OutputPath, Path.GetFileNameWithoutExtension(file.FilePath) + ".pdf");

            // Any exception while restyling or saving is recorded as Failed and then rethrown, so
            // the caller counts the file as failed too.
            try
            {
                ApplyPdfEnhancements(tempFileName, finalPdf, settings, file);
                AppendToCsv(csvPath, file.FilePath, finalPdf, "Success");
            }
            catch
            {
                AppendToCsv(csvPath, file.FilePath, finalPdf, "Failed");
                throw;
            }
            finally
            {
                // Runs on success and failure alike; File.Delete does not throw when the file is
                // already gone.
                File.Delete(tempFileName);
            }
        }

        // --- CSV Logging with StreamWriter ---
        public static void AppendToCsv(string csvPath, string source, string destination, string status)
        {
            // The Enter overload with a ref flag sets lockTaken only once the lock is held, so the
            // finally releases it only if it was actually acquired.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(_csvLock, ref lockTaken);

                // Checked inside the lock, so exactly one caller sees the file missing and writes
                // the header.
                bool writeHeader = !File.Exists(csvPath);
                // With a UTF-8 encoding the writer emits a byte-order mark only when the stream
                // starts at position zero, so a new report gets one and appended rows do not.
                using (var sw = new StreamWriter(csvPath, true, System.Text.Encoding.UTF8))
                {
                    if (writeHeader)
                    {
                        sw.WriteLine("Source Path,Output Path,Status");
                    }

                    var lines = new[]
                    {
                        EscapeCsv(source),
                        EscapeCsv(destination),
                        EscapeCsv(status)
                    };

                    sw.WriteLine(string.Join(",", lines));
                }
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(_csvLock);
            }
        }

        // Quotes a field for CSV reporting
        private static string EscapeCsv(string field)
        {
            // Null and empty both become a pair of quotes, so each row always has three fields.
            if (string.IsNullOrEmpty(field)) return "\"\"";
            // Doubling quotes then wrapping the whole field keeps commas and line breaks inside
            // one field; for example, a"b becomes "a""b".
            field = field.Replace("\"", "\"\"");
            return "\"" + field + "\"";
        }

        // --- CONVERTERS (Word, Cells, HTML, Plain Word, Text) ---
        private static void ConvertWithWords(FileEntry file, string outputPath)
        {
            // Encoding matters for text-based inputs such as .txt; Password opens protected
            // documents and is passed through as given.
            var loadOpts = new Aspose.Words.LoadOptions();
            loadOpts.Encoding = file.Encoding;
            loadOpts.Password = file.PasswordRaw;
            new Aspose.Words.Document(file.FilePath, loadOpts).Save(outputPath, Aspose.Words.SaveFormat.Pdf);
        }

        private static void ConvertWithCells(FileEntry file, string outputPath)
        {
            // For .csv input the encoding decides how the characters are read; the password
            // applies to protected workbooks.
            var wbOpts = new Aspose.Cells.LoadOptions();
            wbOpts.Encoding = file.Encoding;
            wbOpts.Password = file.PasswordRaw;
            new Aspose.Cells.Workbook(file.FilePath, wbOpts).Save(outputPath, Aspose.Cells.SaveFormat.Pdf);
        }

        private static void ConvertHtml(FileEntry file, string outputPath)
        {
            // Reads the whole file as text, which uses a byte-order mark if present and otherwise
            // UTF-8.
            string htmlContent = File.ReadAllText(file.FilePath);
            var pdfSaveOpts = new Aspose.Html.Saving.PdfSaveOptions();
            // The second argument is the base URI, so relative images and stylesheets resolve
            // next to the file.
            using (var htmlDoc = new Aspose.Html.HTMLDocument(htmlContent, file.FilePath))
            {
                // The converter renders the loaded document and writes the PDF straight to
                // outputPath.
                Aspose.Html.Converters.Converter.ConvertHTML(htmlDoc, pdfSaveOpts, outputPath);
            }
        }

        private static void ConvertWithWordsDefault(FileEntry file, string outputPath)
        {
            new Aspose.Words.Document(file.FilePath, new Aspose.Words.LoadOptions { Password = file.PasswordRaw }).Save(outputPath, Aspose.Words.SaveFormat.Pdf);
        }

        /// <summary>
        /// Builds a PDF from raw text in 10-point Arial; the single paragraph is added to one page,
        /// and the PDF layout flows longer text onto following pages when saved.
        /// </summary>
        private static void ConvertTextToPdf(FileEntry file, string outputPath)
        {
            PdfDocument d = new PdfDocument();
            PdfPage p = d.Pages.Add();
            var txt = new Aspose.Pdf.Text.TextFragment(File.ReadAllText(file.FilePath));
            txt.TextState.FontSize = 10f;
            txt.TextState.Font = Aspose.Pdf.Text.FontRepository.FindFont("Arial");
            p.Paragraphs.Add(txt);
            d.Save(outputPath);
        }

        /// <summary>
        /// Runs each page through the same steps: layout, text restyling, header, footer, page
        /// number, date, watermark, encryption. It then saves once to finalPdf. Exceptions from the
        /// library or from a bad date format propagate to ConvertToPdf, which records Failed.
        /// </summary>
        public static void ApplyPdfEnhancements(string tempPdf, string finalPdf, OutputSettingsControlViewModel s, FileEntry file)
        {
            using PdfDocument document = new PdfDocument(tempPdf);
            // The counter moves only on pages where a number is stamped; with BatesStart 100 and
            // BatesIncrement 1, three pages read 100, 101 and 102, an increment of 0 repeats 100,
            // and a negative one counts down.
            int pageNumber = s.BatesStart;

            foreach (PdfPage page in document.Pages)
            {
                // Orientation and margins
                page.PageInfo.IsLandscape = string.Equals(s.Orientation, "Landscape", StringComparison.OrdinalIgnoreCase);
                Aspose.Pdf.MarginInfo margin = new Aspose.Pdf.MarginInfo();
                margin.Left = s.MarginLeft;
                margin.Right = s.MarginRight;
                margin.Top = s.MarginTop;
                margin.Bottom = s.MarginBottom;
                page.PageInfo.Margin = margin;

                // Stays null when font settings are off or the font lookup returns null; in either
                // case the body text keeps its original fonts.
                PdfState textState = null;
                if (s.UseFontSettings)
                {
                    PdfFont baseFont = Aspose.Pdf.Text.FontRepository.FindFont(s.FontName);
                    if (baseFont != null)
                    {
                        textState = new PdfState();
                        textState.Font = baseFont;
                        textState.FontSize = s.FontSize;
                        // Body text and every stamp take their colour from FontColor.
                        textState.ForegroundColor = GetColor(s.FontColor);
                    }
                }

                // Restyle the existing text, keeping bold and italic
                if (s.UseFontSettings && textState != null)
                {
                    // The absorber collects every text fragment on this page only, and each is
                    // restyled in place.
                    PdfAbsorber absorber = new PdfAbsorber();
                    page.Accept(absorber);
                    foreach (Aspose.Pdf.Text.TextFragment tf in absorber.TextFragments)
                    {
                        try
                        {
                            // Flag tests, so a fragment that is both bold and italic keeps both.
                            bool isBold = tf.TextState.FontStyle.HasFlag(Aspose.Pdf.Text.FontStyles.Bold);
                            bool isItalic = tf.TextState.FontStyle.HasFlag(Aspose.Pdf.Text.FontStyles.Italic);
                            tf.TextState.Font = Aspose.Pdf.Text.FontRepository.FindFont(s.FontName);
                            tf.TextState.FontSize = s.FontSize;
                            tf.TextState.ForegroundColor = GetColor(s.FontColor);
                            // Only bold and italic are carried over from the original style; all
                            // other text is set to Regular.
                            if (isBold && isItalic) tf.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold | Aspose.Pdf.Text.FontStyles.Italic;
                            else if (isBold) tf.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold;
                            else if (isItalic) tf.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Italic;
                            else tf.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Regular;
                        }
                        catch { }
                    }
                }

                // Header
                if (s.UseHeader && !string.IsNullOrWhiteSpace(s.HeaderText))
                {
                    // A whitespace-only header is skipped by the check above; the stamp is centred
                    // 10 points below the top edge.
                    PdfStamp header = new PdfStamp(s.HeaderText);
                    header.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                    header.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                    header.TopMargin = 10;
                    // If font settings are on but the font was not found, the size and colour
                    // still apply while the stamp keeps its default font.
                    if (s.UseFontSettings)
                    {
                        if (textState != null) header.TextState.Font = textState.Font;
                        header.TextState.FontSize = s.FontSize;
                        header.TextState.ForegroundColor = GetColor(s.FontColor);
                    }
                    page.AddStamp(header);
                }

                // Footer
                if (s.UseFooter && !string.IsNullOrWhiteSpace(s.FooterText))
                {
                    // Mirrors the header, centred 10 points above the bottom edge.
                    PdfStamp footer = new PdfStamp(s.FooterText);
                    footer.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
                    footer.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                    footer.BottomMargin = 10;
                    if (s.UseFontSettings)
                    {
                        if (textState != null) footer.TextState.Font = textState.Font;
                        footer.TextState.FontSize = s.FontSize;
                        footer.TextState.ForegroundColor = GetColor(s.FontColor);
                    }
                    page.AddStamp(footer);
                }

                // Page numbers
                if (s.UseBates)
                {
                    PdfStamp pageStamp = new PdfStamp(pageNumber.ToString());
                    // Positions match case-sensitively; any other string, such as "top left",
                    // leaves the stamp at the library's default alignment with no margins set.
                    string position = s.BatesPosition;
                    if (position == "Top Left")
                    {
                        pageStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        pageStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        pageStamp.TopMargin = 30;
                        pageStamp.LeftMargin = 30;
                    }
                    else if (position == "Top Right")
                    {
                        pageStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        pageStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        pageStamp.TopMargin = 30;
                        pageStamp.RightMargin = 30;
                    }
                    else if (position == "Bottom Left")
                    {
                        pageStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        pageStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        pageStamp.BottomMargin = 30;
                        pageStamp.LeftMargin = 30;
                    }
                    else if (position == "Bottom Right")
                    {
                        pageStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        pageStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        pageStamp.BottomMargin = 30;
                        pageStamp.RightMargin = 30;
                    }
                    if (s.UseFontSettings)
                    {
                        if (textState != null) pageStamp.TextState.Font = textState.Font;
                        pageStamp.TextState.FontSize = s.FontSize;
                        pageStamp.TextState.ForegroundColor = GetColor(s.FontColor);
                    }
                    page.AddStamp(pageStamp);
                    // Advanced after stamping, so the first page always shows BatesStart itself.
                    pageNumber += s.BatesIncrement;
                }

                // Date stamp
                if (s.UseDateStamp)
                {
                    // Read on each page, so pages rendered across a change of second or minute can
                    // show different times.
                    DateTime now = DateTime.Now;
                    // DateFormat is a .NET format string; an invalid one throws FormatException,
                    // and the file is reported as Failed.
                    PdfStamp dateStamp = new PdfStamp(now.ToString(s.DateFormat));
                    string datePosition = s.DatePosition;
                    if (datePosition == "Top Left")
                    {
                        dateStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        dateStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        dateStamp.TopMargin = 30;
                        dateStamp.LeftMargin = 30;
                    }
                    else if (datePosition == "Top Right")
                    {
                        dateStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        dateStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
                        dateStamp.TopMargin = 30;
                        dateStamp.RightMargin = 30;
                    }
                    else if (datePosition == "Bottom Left")
                    {
                        dateStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Left;
                        dateStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        dateStamp.BottomMargin = 30;
                        dateStamp.LeftMargin = 30;
                    }
                    else if (datePosition == "Bottom Right")
                    {
                        dateStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Right;
                        dateStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
                        dateStamp.BottomMargin = 30;
                        dateStamp.RightMargin = 30;
                    }
                    if (s.UseFontSettings)
                    {
                        if (textState != null) dateStamp.TextState.Font = textState.Font;
                        dateStamp.TextState.FontSize = s.FontSize;
                        dateStamp.TextState.ForegroundColor = GetColor(s.FontColor);
                    }
                    page.AddStamp(dateStamp);
                }

                // AddWatermark stamps every page of the whole document, not only the current one.
                if (!AppInfo.IsActivated)
                {
                    AddWatermark(document);
                }

                // The same string is used as user and owner password; a blank or whitespace-only
                // password leaves the document unencrypted even when this option is on.
                if (s.AddPasswordOnOutput)
                {
                    string password = file.OutputPasswordRaw;
                    // These flags grant printing, editing, copying, annotation, form filling and
                    // page assembly to anyone who opens the file with the password.
                    Aspose.Pdf.Permissions permissions = Aspose.Pdf.Permissions.PrintDocument
                        | Aspose.Pdf.Permissions.ModifyContent
                        | Aspose.Pdf.Permissions.ExtractContent
                        | Aspose.Pdf.Permissions.ModifyTextAnnotations
                        | Aspose.Pdf.Permissions.FillForm
                        | Aspose.Pdf.Permissions.AssembleDocument;
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        document.Encrypt(password, password, permissions, Aspose.Pdf.CryptoAlgorithm.AESx256);
                    }
                }
            }

            document.Save(finalPdf);
        }

        /// <summary>
        /// Adds one fixed-text stamp, centred and rotated 45 degrees, to each page of the document.
        /// </summary>
        private static void AddWatermark(PdfDocument document)
        {
            foreach (PdfPage page in document.Pages)
            {
                var watermark = new PdfStamp("CONFIDENTIAL") { HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center, VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center, RotateAngle = 45, Opacity = 20 };
                PdfFont font = Aspose.Pdf.Text.FontRepository.FindFont("Arial");
                // When Arial is not found, the stamp keeps the library's default font, size and
                // colour.
                if (font != null) {
                    watermark.TextState.Font = font; watermark.TextState.FontSize = 50;
                    watermark.TextState.ForegroundColor = Aspose.Pdf.Color.FromArgb(120, 120, 120);
                }
                page.AddStamp(watermark);
            }
        }

        private static Aspose.Pdf.Color GetColor(string c) {
            // Colour names match case-insensitively, and any unrecognised name, or none, gives black.
            string name = (c ?? "").ToLower();
            // Only these exact spellings match, so "grey" or "#FF0000" falls through to black.
            if (name == "red") return Aspose.Pdf.Color.Red; 
            if (name == "blue") return Aspose.Pdf.Color.Blue;  
            if (name == "green") return Aspose.Pdf.Color.Green; 
            if (name == "gray") return Aspose.Pdf.Color.Gray; 
            if (name == "yellow") return Aspose.Pdf.Color.Yellow;
            return Aspose.Pdf.Color.Black;
        }
    }
}
