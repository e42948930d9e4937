/*
 * Checks TreeViewControlViewModel.PreviewServiceRaw.LoadPreviewRaw, which returns HTML, a message
 * and a flag that marks raw text. Documents come back as HTML with their text escaped, while plain
 * text comes back unchanged with the flag set. Missing, unsupported or locked files give a message
 * instead of content.
 */
using System.IO;
using NPOI.XWPF.UserModel;
using TorroTia.Services;
using TorroTia.ViewModels;
using Xunit;
using Preview = TorroTia.ViewModels.TreeViewControlViewModel.PreviewServiceRaw;

namespace TorroTia.Tests
{
    public class PreviewTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void DocumentsGiveHtmlAndTextGivesRawText()
        {
            string docx = Path.Combine(dir, "a.docx");
            var doc = new XWPFDocument();
            var run = doc.CreateParagraph().CreateRun();
            run.SetText("Bold <words>");
            run.IsBold = true;
            using (var fs = File.Create(docx)) doc.Write(fs);
            string txt = Path.Combine(dir, "b.txt");
            File.WriteAllText(txt, "plain <text>");

            // The bold run maps to <b> and its angle brackets are escaped, while the .txt result
            // keeps its brackets as they are.
            Assert.Equal(("<html><body><p><b>Bold &lt;words&gt;</b></p></body></html>", null, false), Preview.LoadPreviewRaw(docx, null));
            Assert.Equal(("plain <text>", null, true), Preview.LoadPreviewRaw(txt, null));
            string legacy = ExportTests.LegacyDoc(Path.Combine(dir, "c.doc"), "First\rSecond\r");
            // Each carriage return in the legacy body ends a paragraph, so "First\rSecond\r" gives
            // two <p> elements.
            Assert.Equal(("<html><body><p>First</p><p>Second</p></body></html>", null, false), Preview.LoadPreviewRaw(legacy, null));
            string csv = Path.Combine(dir, "d.csv");
            File.WriteAllText(csv, "\"Smith, J\",\"say \"\"hi\"\"\"");
            // A quoted field keeps its comma, and its doubled quotes collapse to one before being
            // escaped as &quot;.
            Assert.Contains("<tr><td>Smith, J</td><td>say &quot;hi&quot;</td></tr>", Preview.LoadPreviewRaw(csv, null).htmlContent);
        }

        [Fact]
        public void MissingAndUnsupportedFilesGiveMessages()
        {
            string other = Path.Combine(dir, "c.xyz");
            File.WriteAllText(other, "x");

            Assert.Equal((null, "File does not exist.", false), Preview.LoadPreviewRaw(Path.Combine(dir, "none.docx"), null));
            Assert.Equal((null, "Unsupported file extension.", false), Preview.LoadPreviewRaw(other, null));
        }

        [Fact]
        public void APdfWithAPasswordPreviewsOnlyWithIt()
        {
            string source = Path.Combine(dir, "locked.txt");
            File.WriteAllText(source, "hidden words");
            var settings = new OutputSettingsControlViewModel { OutputPath = Path.Combine(dir, "out"), AddPasswordOnOutput = true };
            // Only FilePath is set, yet the output name still follows the source file:
            // out/locked.pdf.
            ExportService.ConvertToPdf(new FileEntry { FilePath = source, OutputPasswordRaw = "pw" }, settings, 0);
            string pdf = Path.Combine(dir, "out", "locked.pdf");

            var (html, message, _) = Preview.LoadPreviewRaw(pdf, null);
            Assert.Null(html);
            Assert.Contains("password", message);

            (html, message, _) = Preview.LoadPreviewRaw(pdf, "pw");
            Assert.Null(message);
            Assert.Contains("hidden words", html);
        }
    }
}
