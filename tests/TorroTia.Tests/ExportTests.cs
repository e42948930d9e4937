/*
 * Exercises ExportService.ConvertToPdf end to end: each test writes small source files into its
 * own temporary folder, converts them and reads the PDFs back with PdfPig. Settings points every
 * conversion at an "out" subfolder, Output predicts the PDF name there, and Report reads the
 * ConversionReport.csv the service writes beside it. LegacyDoc builds a minimal Word 97 compound
 * file with NPOI, and PreviewTests reuses it. The tests cover page stamps, output and input
 * passwords, each listed input kind, and how failures are thrown and recorded in the report.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using TorroTia.Services;
using TorroTia.ViewModels;
using UglyToad.PdfPig;
using Xunit;

namespace TorroTia.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder and
        /// outputs never collide between tests.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private OutputSettingsControlViewModel Settings()
            => new OutputSettingsControlViewModel { OutputPath = Path.Combine(dir, "out") };

        private static FileEntry Entry(string path) => new FileEntry { FileName = Path.GetFileName(path), FilePath = path };

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A legacy Word file: a FIB of Word 97 sizes and a one-piece CLX over 8-bit text.
        /// </summary>
        internal static string LegacyDoc(string path, string body, bool encrypted = false)
        {
            // The word stream is 1024 header bytes followed by the body as Latin-1. For
            // "First\rSecond\r" (13 characters) the array is 1037 bytes, with the text starting at
            // offset 1024.
            var word = new byte[1024 + body.Length];
            // Set to 1, this byte makes conversion throw InvalidOperationException, as
            // UnsupportedFilesThrowAndFailuresAreReportedQuoted expects; the default 0 leaves the
            // file readable.
            word[0x0B] = (byte)(encrypted ? 1 : 0);
            BitConverter.GetBytes((ushort)14).CopyTo(word, 32);
            BitConverter.GetBytes((ushort)22).CopyTo(word, 62);
            BitConverter.GetBytes(body.Length).CopyTo(word, 76);
            BitConverter.GetBytes((ushort)93).CopyTo(word, 152);
            BitConverter.GetBytes(21).CopyTo(word, 422);
            Encoding.Latin1.GetBytes(body).CopyTo(word, 1024);
            // The table stream carries the one-piece CLX and repeats body.Length, so both streams
            // must be built from the same body.
            var table = new MemoryStream();
            table.WriteByte(2);
            foreach (int value in new[] { 16, 0, body.Length }) table.Write(BitConverter.GetBytes(value));
            table.Write(new byte[2]);
            table.Write(BitConverter.GetBytes(2048 | 0x40000000));
            table.Write(new byte[2]);
            // The two streams are stored in an NPOI compound file under the names WordDocument and
            // 0Table, which is then written to path.
            var fs = new POIFSFileSystem();
            fs.CreateDocument(new MemoryStream(word), "WordDocument");
            fs.CreateDocument(new MemoryStream(table.ToArray()), "0Table");
            using (var file = File.Create(path)) fs.WriteFileSystem(file);
            return path;
        }

        /// <summary>
        /// memo.txt converted with Settings() is expected at out/memo.pdf, so two sources sharing a
        /// base name would map to the same PDF.
        /// </summary>
        private static string Output(OutputSettingsControlViewModel s, string source)
            => Path.Combine(s.OutputPath, Path.GetFileNameWithoutExtension(source) + ".pdf");

        private string[] Report(OutputSettingsControlViewModel s) => File.ReadAllLines(Path.Combine(s.OutputPath, "ConversionReport.csv"));

        [Fact]
        public void ExportStampsEachPageAndReportsSuccess()
        {
            // Seventy identical lines are more than one page holds; the test expects exactly two
            // pages.
            string source = Write("memo.txt", string.Join("\n", Enumerable.Range(0, 70).Select(i => "alpha beta gamma")));
            var s = Settings();
            s.UseHeader = true; s.HeaderText = "HEADERTEXT";
            s.UseFooter = true; s.FooterText = "FOOTERTEXT";
            // Bates numbering starts at 5 and steps by 2, so pages one and two must carry 5 and 7,
            // the values zipped with the pages below.
            s.UseBates = true; s.BatesStart = 5; s.BatesIncrement = 2; s.BatesPosition = "Bottom Right";
            s.UseDateStamp = true; s.DateFormat = "yyyy-MM-dd"; s.DatePosition = "Top Left";
            s.UseFontSettings = true; s.FontName = "DejaVu Serif"; s.FontSize = 9; s.FontColor = "Red";

            ExportService.ConvertToPdf(Entry(source), s, 0);

            using (var pdf = PdfDocument.Open(Output(s, source)))
            {
                // Font and colour are checked only on the body word alpha, so the stamps may be
                // styled differently. EndsWith allows a prefix before the embedded font name, and
                // Red must come out as RGB (1, 0, 0).
                var alphas = pdf.GetPages().SelectMany(p => p.GetWords()).Where(w => w.Text == "alpha").ToList();
                Assert.Equal(70, alphas.Count);
                Assert.All(alphas.SelectMany(w => w.Letters), l =>
                {
                    Assert.EndsWith("DejaVu Serif", l.FontName);
                    Assert.Equal((1.0, 0.0, 0.0), l.Color.ToRGBValues());
                });
            }

            using (var pdf = PdfDocument.Open(Output(s, source)))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                string date = DateTime.Now.ToString("yyyy-MM-dd");
                foreach (var (page, number) in pdf.GetPages().Zip(new[] { "5", "7" }))
                {
                    var words = page.GetWords().Select(w => w.Text).ToList();
                    Assert.Contains("alpha", words);
                    Assert.Contains("HEADERTEXT", words);
                    Assert.Contains("FOOTERTEXT", words);
                    Assert.Contains(number, words);
                    Assert.Contains(date, words);
                    // No option here sets CONFIDENTIAL, yet every page must contain it; it is
                    // searched in the raw page text rather than among the extracted words.
                    Assert.Contains("CONFIDENTIAL", page.Text);
                }
            }
            // A successful run leaves the header plus one row whose three fields are all
            // double-quoted.
            Assert.Equal(new[] { "Source Path,Output Path,Status", $"\"{source}\",\"{Output(s, source)}\",\"Success\"" }, Report(s));
        }

        [Fact]
        public void ExportWithANewPasswordNeedsItToOpen()
        {
            string source = Write("memo.txt", "alpha");
            var s = Settings();
            s.AddPasswordOnOutput = true;
            var entry = Entry(source);
            // The output password comes from the entry; the settings only switch the option on.
            entry.OutputPasswordRaw = "s3cret";

            ExportService.ConvertToPdf(entry, s, 0);

            // Opening without the password must fail, which proves the output is actually
            // encrypted.
            Assert.ThrowsAny<Exception>(() => PdfDocument.Open(Output(s, source)).Dispose());
            using (var pdf = PdfDocument.Open(Output(s, source), new ParsingOptions { Password = "s3cret" }))
                Assert.Contains("alpha", pdf.GetPage(1).Text);

            // The encrypted output goes back in as a source, with PasswordRaw as its input
            // password and fresh settings that add no output password. The second PDF must
            // therefore open without one, and it lands in the same out folder.
            string locked = Path.Combine(dir, "locked.pdf");
            File.Copy(Output(s, source), locked);
            var again = Entry(locked);
            again.PasswordRaw = "s3cret";
            ExportService.ConvertToPdf(again, Settings(), 0);

            using (var pdf = PdfDocument.Open(Output(s, locked)))
                Assert.Contains("alpha", pdf.GetPage(1).Text);
            Assert.EndsWith("\"Success\"", Report(s)[^1]);
        }

        [Fact]
        public void OfficeFilesEncryptedWithAPasswordOpenWithIt()
        {
            // The sealed fixtures sit beside the test binary; sealed.docx opens with Sesam-42.
            string fixtures = Path.Combine(AppContext.BaseDirectory, "Fixtures");
            var s = Settings();
            var entry = Entry(Path.Combine(fixtures, "sealed.docx"));
            entry.PasswordRaw = "Sesam-42";

            ExportService.ConvertToPdf(entry, s, 0);

            using (var pdf = PdfDocument.Open(Output(s, entry.FilePath)))
                Assert.Contains("Sealed letter words", string.Join(" ", pdf.GetPage(1).GetWords().Select(w => w.Text)));
            Assert.EndsWith("\"Success\"", Report(s)[^1]);
            // Converting the same entry with a wrong password must throw InvalidOperationException
            // whose message says the password is wrong.
            entry.PasswordRaw = "wrong";
            Assert.Contains("password is wrong", Assert.Throws<InvalidOperationException>(() => ExportService.ConvertToPdf(entry, s, 0)).Message);
            // Preview shares the password handling: the encrypted xlsx opens and shows its
            // content, while the legacy xls returns a password-protected message even with the
            // correct password.
            var (html, _, _) = TreeViewControlViewModel.PreviewServiceRaw.LoadPreviewRaw(Path.Combine(fixtures, "sealed.xlsx"), "Sesam-42");
            Assert.Contains("salary", html);
            var (_, message, _) = TreeViewControlViewModel.PreviewServiceRaw.LoadPreviewRaw(Path.Combine(fixtures, "sealed.xls"), "Sesam-42");
            Assert.Contains("password-protected", message);
        }

        [Fact]
        public void EachInputKindConverts()
        {
            // Each source holds "word" plus its own extension, so one assertion fits every kind.
            // The HTML script text must be dropped.
            var sources = new[]
            {
                Write("a.txt", "word txt"),
                Write("b.rtf", @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 word \b rtf\b0\par}"),
                Write("c.html", "<html><body><p>word html</p><script>hidden()</script></body></html>"),
                Write("d.csv", "word,csv"),
            }.ToList();
            string docx = Path.Combine(dir, "e.docx");
            var doc = new XWPFDocument();
            doc.CreateParagraph().CreateRun().SetText("word docx");
            using (var fs = File.Create(docx)) doc.Write(fs);
            sources.Add(docx);
            // The cell text comes from the file name: "f.xlsx".Substring(2) is "xlsx", giving
            // "word xlsx", and g.xls gives "word xls".
            foreach (var (name, book) in new (string, IWorkbook)[] { ("f.xlsx", new XSSFWorkbook()), ("g.xls", new HSSFWorkbook()) })
            {
                book.CreateSheet("S").CreateRow(0).CreateCell(0).SetCellValue("word " + name.Substring(2));
                using (var fs = File.Create(Path.Combine(dir, name))) book.Write(fs);
                sources.Add(Path.Combine(dir, name));
            }
            // A minimal ODT: a zip that holds only content.xml with one text paragraph.
            string odt = Path.Combine(dir, "h.odt");
            using (var zip = ZipFile.Open(odt, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("content.xml").Open()))
                w.Write("<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><office:body><office:text><text:p>word odt</text:p></office:text></office:body></office:document-content>");
            sources.Add(odt);
            sources.Add(LegacyDoc(Path.Combine(dir, "j.doc"), "word doc\r"));
            var s = Settings();
            // The PDF input is made by the service itself from made.txt and copied to i.pdf, so
            // its text reads "word pdf".
            string made = Write("made.txt", "word pdf");
            ExportService.ConvertToPdf(Entry(made), s, 0);
            sources.Add(Path.Combine(dir, "i.pdf"));
            File.Copy(Output(s, made), sources[^1]);

            foreach (string source in sources)
            {
                // All sources share one output folder; the distinct letters a to j keep each
                // output name apart.
                ExportService.ConvertToPdf(Entry(source), s, 0);
                string text = string.Join(" ", PdfDocument.Open(Output(s, source)).GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
                string kind = Path.GetExtension(source).TrimStart('.');
                Assert.Contains("word " + kind, text);
                Assert.DoesNotContain("hidden", text);
            }
        }

        [Fact]
        public void UnsupportedFilesThrowAndFailuresAreReportedQuoted()
        {
            var s = Settings();
            // An unknown extension must throw exactly Exception, and the encrypted legacy doc must
            // throw InvalidOperationException; neither failure creates a report.
            Assert.Throws<Exception>(() => ExportService.ConvertToPdf(Entry(Write("x.xyz", "x")), s, 0));
            Assert.Throws<InvalidOperationException>(() => ExportService.ConvertToPdf(Entry(LegacyDoc(Path.Combine(dir, "locked.doc"), "x", encrypted: true)), s, 0));
            Assert.False(File.Exists(Path.Combine(s.OutputPath, "ConversionReport.csv")));

            string source = Write("say \"hi\".txt", "alpha");
            s.UseDateStamp = true;
            // A lone "%" is not a valid .NET date format, so this conversion fails while stamping,
            // and unlike the two failures above it is recorded in the report.
            s.DateFormat = "%";
            Assert.ThrowsAny<Exception>(() => ExportService.ConvertToPdf(Entry(source), s, 0));

            // Embedded quotes are doubled inside a quoted field, so say "hi".txt appears as say
            // ""hi"".txt. Report(s)[1] is the first row after the header.
            string quoted = "\"" + source.Replace("\"", "\"\"") + "\"";
            Assert.Equal(quoted + ",\"" + Output(s, source).Replace("\"", "\"\"") + "\",\"Failed\"", Report(s)[1]);
        }
    }
}
