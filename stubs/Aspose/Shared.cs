// Part of the stand-in for the Aspose document libraries (they need a paid licence key): what the
// Words, Cells, Pdf and Html replacements share. Documents are read as text paragraphs (NPOI for
// Office files, PdfPig for PDFs, HtmlAgilityPack for HTML) and laid out again as plain text on A4
// pages with PDFsharp; legacy Word files (.doc) give their plain paragraphs through their piece
// table. Layout, images, tables and pictures of the source are not kept. Office files encrypted
// with a password (EncryptionInfo) are decrypted with NPOI and the password given; an encrypted
// legacy .doc or .xls is recognised but refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HtmlAgilityPack;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using NPOI.XWPF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using UglyToad.PdfPig;

namespace Aspose
{
    /// <summary>
    /// A piece of text with one style.
    /// </summary>
    internal sealed class Run
    {
        public string Text;
        public bool Bold;
        public bool Italic;
        /// <summary>
        /// A word read from a PDF: its place on the page, from its baseline up, in PDF points.
        /// </summary>
        public UglyToad.PdfPig.Core.PdfRectangle Box;

        public Run(string text, bool bold = false, bool italic = false)
        {
            Text = text;
            Bold = bold;
            Italic = italic;
        }
    }

    /// <summary>
    /// The TrueType fonts installed on this machine (Linux font folders and the Windows Fonts
    /// folder), found by the family and style names in each file's name table.
    /// </summary>
    internal sealed class InstalledFonts : IFontResolver
    {
        private static readonly Dictionary<string, string> Faces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly object Sync = new object();
        public static string DefaultFamily { get; }

        static InstalledFonts()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folders = new[]
            {
                "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"),
                Path.Combine(home, ".local", "share", "fonts"), Environment.GetFolderPath(Environment.SpecialFolder.Fonts)
            };
            foreach (string folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    try
                    {
                        var (family, style) = ReadNames(file);
                        if (family == null) continue;
                        bool bold = style.Contains("Bold", StringComparison.OrdinalIgnoreCase);
                        bool italic = style.Contains("Italic", StringComparison.OrdinalIgnoreCase) || style.Contains("Oblique", StringComparison.OrdinalIgnoreCase);
                        Faces.TryAdd(Key(family, bold, italic), file);
                    }
                    catch (Exception)
                    {
                        // A file that is not a readable TrueType font is passed over.
                    }
                }
            }
            string[] preferred = { "Arial", "Liberation Sans", "DejaVu Sans", "Segoe UI" };
            DefaultFamily = preferred.FirstOrDefault(f => Faces.ContainsKey(Key(f, false, false)))
                ?? Faces.Keys.Select(k => k.Split('|')[0]).FirstOrDefault();
        }

        private static string Key(string family, bool bold, bool italic) => family + "|" + (bold ? "B" : "") + (italic ? "I" : "");

        public static bool Has(string family) => !string.IsNullOrEmpty(family) && Faces.ContainsKey(Key(family, false, false));

        /// <summary>
        /// Makes PDFsharp take its fonts from here; called before anything is drawn.
        /// </summary>
        public static void Install()
        {
            lock (Sync)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    if (DefaultFamily == null)
                        throw new InvalidOperationException("No TrueType font is installed.");
                    GlobalFontSettings.FontResolver = new InstalledFonts();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string family = Has(familyName) ? familyName : DefaultFamily;
            if (Faces.TryGetValue(Key(family, bold, italic), out string file))
                return new FontResolverInfo(file);
            // A missing style is simulated from the regular face.
            var simulation = (bold ? XStyleSimulations.BoldSimulation : XStyleSimulations.None)
                | (italic ? XStyleSimulations.ItalicSimulation : XStyleSimulations.None);
            return new FontResolverInfo(Faces[Key(family, false, false)], simulation);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);

        /// <summary>
        /// The family (name ID 1) and style (name ID 2) of a TrueType file.
        /// </summary>
        private static (string family, string style) ReadNames(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                byte[] Read(long at, int count)
                {
                    var bytes = new byte[count];
                    stream.Position = at;
                    stream.ReadExactly(bytes);
                    return bytes;
                }
                int U16(byte[] b, int at) => (b[at] << 8) | b[at + 1];
                byte[] head = Read(0, 12);
                byte[] entries = Read(12, 16 * U16(head, 4));
                for (int entry = 0; entry < entries.Length; entry += 16)
                {
                    if (Encoding.ASCII.GetString(entries, entry, 4) != "name") continue;
                    long offset = ((long)U16(entries, entry + 8) << 16) | (uint)U16(entries, entry + 10);
                    int length = (U16(entries, entry + 12) << 16) | U16(entries, entry + 14);
                    byte[] b = Read(offset, length);
                    int count = U16(b, 2), strings = U16(b, 4);
                    string family = null, style = "";
                    for (int r = 0; r < count; r++)
                    {
                        int rec = 6 + 12 * r;
                        int platform = U16(b, rec), nameId = U16(b, rec + 6), size = U16(b, rec + 8), at = strings + U16(b, rec + 10);
                        if (nameId != 1 && nameId != 2) continue;
                        string text = platform == 3 ? Encoding.BigEndianUnicode.GetString(b, at, size)
                            : platform == 1 ? Encoding.Latin1.GetString(b, at, size) : null;
                        if (text == null) continue;
                        if (nameId == 1 && (family == null || platform == 3)) family = text;
                        if (nameId == 2 && (style.Length == 0 || platform == 3)) style = text;
                    }
                    return (family, style);
                }
                return (null, "");
            }
        }
    }

    /// <summary>
    /// Reads documents as paragraphs of styled text, and writes paragraphs as PDF or HTML.
    /// </summary>
    internal static class Content
    {
        public static List<List<Run>> Lines(string text)
            => text.Replace("\r\n", "\n").Split('\n').Select(l => new List<Run> { new Run(l) }).ToList();

        /// <summary>
        /// True when the file is an Office file locked with a password (an OLE compound file that
        /// holds an EncryptionInfo stream, a legacy Word file whose FIB says it is encrypted, or a
        /// legacy workbook with a FilePass record).
        /// </summary>
        public static bool IsEncryptedOffice(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var head = new byte[8];
                if (stream.Read(head, 0, 8) < 8 || BitConverter.ToUInt64(head, 0) != 0xE11AB1A1E011CFD0) return false;
                stream.Position = 0;
                var fs = new POIFSFileSystem(stream);
                return fs.Root.HasEntry("EncryptionInfo")
                    || fs.Root.HasEntry("WordDocument") && (BitConverter.ToUInt16(ReadStream(fs, "WordDocument"), 0x0A) & FibEncrypted) != 0
                    || fs.Root.HasEntry("Workbook") && HasFilePass(ReadStream(fs, "Workbook"));
            }
        }

        private const int FibEncrypted = 0x0100, FibWhichTableStream = 0x0200, FilePass = 0x002F;

        /// <summary>
        /// Whether a BIFF8 Workbook stream is encrypted: a FilePass record follows its first record
        /// (the BOF), each record being a 2-byte id and a 2-byte length before its data.
        /// </summary>
        private static bool HasFilePass(byte[] workbook)
        {
            int next = workbook.Length < 4 ? 0 : 4 + BitConverter.ToUInt16(workbook, 2);
            return next + 2 <= workbook.Length && BitConverter.ToUInt16(workbook, next) == FilePass;
        }

        private static byte[] ReadStream(POIFSFileSystem fs, string name)
        {
            using (var input = fs.CreateDocumentInputStream(name))
            using (var bytes = new MemoryStream())
            {
                input.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        public static void RefuseEncryptedOffice(string path)
        {
            if (IsEncryptedOffice(path))
                throw new InvalidOperationException("The file is password-protected and cannot be opened: " + path);
        }

        /// <summary>
        /// The file to read: the file itself, or the package of an Office file encrypted with a
        /// password (an EncryptionInfo stream), decrypted with that password into memory (NPOI's
        /// WorkbookFactory does not recognise the decrypting stream itself).
        /// </summary>
        public static Stream OpenDecrypted(string path, string password)
        {
            if (!IsEncryptedOffice(path)) return File.OpenRead(path);
            POIFSFileSystem fs;
            using (var stream = File.OpenRead(path))
                fs = new POIFSFileSystem(stream);
            if (!fs.Root.HasEntry("EncryptionInfo")) RefuseEncryptedOffice(path);
            Decryptor decryptor = Decryptor.GetInstance(new EncryptionInfo(fs));
            if (string.IsNullOrEmpty(password) || !decryptor.VerifyPassword(password))
                throw new InvalidOperationException("The password is wrong or missing: " + path);
            var package = new MemoryStream();
            using (var data = decryptor.GetDataStream(fs))
                data.CopyTo(package);
            package.Position = 0;
            return package;
        }

        public static List<List<Run>> ReadDocx(string path, string password)
        {
            using (var stream = OpenDecrypted(path, password))
            {
                return new XWPFDocument(stream).Paragraphs
                    .Select(p => p.Runs.Select(r => new Run(r.ToString(), r.IsBold, r.IsItalic)).ToList())
                    .ToList();
            }
        }

        /// <summary>
        /// The paragraphs of a legacy Word file (.doc), plain text only: the FIB at the start of
        /// the WordDocument stream says which table stream holds the piece table (in the CLX) and
        /// how long the main text is; each piece is 8-bit (Windows-1252) or UTF-16 text in the
        /// WordDocument stream, and a paragraph ends at '\r'.
        /// </summary>
        public static List<List<Run>> ReadDoc(string path)
        {
            RefuseEncryptedOffice(path);
            POIFSFileSystem fs;
            using (var stream = File.OpenRead(path))
                fs = new POIFSFileSystem(stream);
            byte[] word = ReadStream(fs, "WordDocument");
            byte[] table = ReadStream(fs, (BitConverter.ToUInt16(word, 0x0A) & FibWhichTableStream) != 0 ? "1Table" : "0Table");
            // The 32-byte FibBase is followed by FibRgW, FibRgLw and FibRgFcLcb, each after its
            // count; ccpText is the fourth FibRgLw value and fcClx the 34th FibRgFcLcb pair.
            int rgLw = 34 + 2 * BitConverter.ToUInt16(word, 32) + 2;
            int ccpText = BitConverter.ToInt32(word, rgLw + 12);
            int clx = BitConverter.ToInt32(word, rgLw + 4 * BitConverter.ToUInt16(word, rgLw - 2) + 2 + 33 * 8);
            // Prc entries (0x01) come first, then the Pcdt (0x02): its PlcPcd holds n + 1
            // character positions and n 8-byte piece descriptors.
            while (table[clx] == 0x01) clx += 3 + BitConverter.ToInt16(table, clx + 1);
            int pieces = (BitConverter.ToInt32(table, clx + 1) - 4) / 12, cps = clx + 5;
            var text = new StringBuilder();
            for (int i = 0; i < pieces; i++)
            {
                int count = BitConverter.ToInt32(table, cps + 4 * (i + 1)) - BitConverter.ToInt32(table, cps + 4 * i);
                uint fc = BitConverter.ToUInt32(table, cps + 4 * (pieces + 1) + 8 * i + 2);
                text.Append((fc & 0x40000000) != 0
                    ? CodePagesEncodingProvider.Instance.GetEncoding(1252).GetString(word, (int)(fc & 0x3FFFFFFF) / 2, count)
                    : Encoding.Unicode.GetString(word, (int)fc, 2 * count));
            }
            // Footnotes, headers and the rest follow the main text; other control marks (fields,
            // cells, pictures) are left out.
            return text.ToString(0, Math.Min(ccpText, text.Length)).TrimEnd('\r').Split('\r')
                .Select(p => new List<Run> { new Run(new string(p.Where(c => c == '\t' || !char.IsControl(c)).ToArray())) })
                .ToList();
        }

        /// <summary>
        /// Plain text with the RTF control words, groups of fonts, colours and styles and braces
        /// taken out.
        /// </summary>
        private static readonly Regex RtfSkippedGroup = new Regex(@"\G\\(\*|fonttbl|colortbl|stylesheet|info|pict)");
        private static readonly Regex RtfControl = new Regex(@"\G([{}\\]|'[0-9a-fA-F]{2}|([a-zA-Z]+)(-?\d+)? ?)");

        public static List<List<Run>> ReadRtf(string path)
        {
            string rtf = File.ReadAllText(path, Encoding.Latin1);
            var text = new StringBuilder();
            int depth = 0, skipFrom = -1;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    depth++;
                    var head = RtfSkippedGroup.Match(rtf, i + 1);
                    if (skipFrom < 0 && head.Success) skipFrom = depth;
                }
                else if (c == '}')
                {
                    if (depth == skipFrom) skipFrom = -1;
                    depth--;
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    var word = RtfControl.Match(rtf, i + 1);
                    i += word.Length;
                    if (skipFrom >= 0 || !word.Success) continue;
                    string name = word.Groups[2].Value;
                    if (word.Value.Length == 1) text.Append(word.Value);
                    else if (word.Value[0] == '\'') text.Append((char)Convert.ToInt32(word.Value.Substring(1), 16));
                    else if (name == "par" || name == "line") text.Append('\n');
                    else if (name == "tab") text.Append('\t');
                }
                else if (skipFrom < 0 && c != '\r' && c != '\n')
                {
                    text.Append(c);
                }
            }
            return Lines(text.ToString().TrimEnd('\n'));
        }

        public static List<List<Run>> ReadOdt(string path)
        {
            using (var zip = ZipFile.OpenRead(path))
            using (var content = zip.GetEntry("content.xml").Open())
            {
                XNamespace text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
                return XDocument.Load(content).Descendants()
                    .Where(e => e.Name == text + "p" || e.Name == text + "h")
                    .Select(e => new List<Run> { new Run(e.Value) })
                    .ToList();
            }
        }

        /// <summary>
        /// The text of each block element (paragraphs, headings, list items, cells); a page with
        /// none gives its whole text line by line.
        /// </summary>
        public static List<List<Run>> ReadHtml(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            foreach (var node in doc.DocumentNode.Descendants().Where(n => n.Name == "script" || n.Name == "style").ToList())
                node.Remove();
            var blocks = doc.DocumentNode.SelectNodes("//p|//h1|//h2|//h3|//h4|//h5|//h6|//li|//td|//th|//pre|//blockquote");
            if (blocks == null)
                return Lines(HtmlEntity.DeEntitize(doc.DocumentNode.InnerText).Trim());
            return blocks.Select(n => new List<Run> { new Run(HtmlEntity.DeEntitize(n.InnerText).Trim()) }).ToList();
        }

        /// <summary>
        /// The words of each page, one paragraph per line, ordered from the top; a word set in a
        /// bold or italic font keeps that style, and each word its place.
        /// </summary>
        public static List<List<List<Run>>> ReadPdfPages(Stream pdf, string password)
        {
            var options = new ParsingOptions();
            if (!string.IsNullOrEmpty(password)) options.Password = password;
            var pages = new List<List<List<Run>>>();
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf, options))
            {
                foreach (var page in doc.GetPages())
                {
                    var lines = new List<List<Run>>();
                    double lastY = double.NaN;
                    foreach (var word in page.GetWords().Where(w => w.TextOrientation == UglyToad.PdfPig.Content.TextOrientation.Horizontal)
                        .OrderByDescending(w => Math.Round(w.BoundingBox.Bottom)).ThenBy(w => w.BoundingBox.Left))
                    {
                        if (double.IsNaN(lastY) || Math.Abs(word.BoundingBox.Bottom - lastY) > 2)
                            lines.Add(new List<Run>());
                        else
                            lines[lines.Count - 1].Add(new Run(" "));
                        lastY = word.BoundingBox.Bottom;
                        string font = word.FontName ?? "";
                        lines[lines.Count - 1].Add(new Run(word.Text, font.Contains("Bold", StringComparison.OrdinalIgnoreCase),
                            font.Contains("Italic", StringComparison.OrdinalIgnoreCase) || font.Contains("Oblique", StringComparison.OrdinalIgnoreCase))
                        {
                            Box = new UglyToad.PdfPig.Core.PdfRectangle(word.BoundingBox.Left, word.Letters[0].StartBaseLine.Y, word.BoundingBox.Right, word.BoundingBox.Top)
                        });
                    }
                    pages.Add(lines);
                }
            }
            return pages;
        }

        /// <summary>
        /// Lays the paragraphs out on A4 pages, wrapped at the margins, with new pages as needed.
        /// </summary>
        public static void WritePdf(IEnumerable<List<Run>> paragraphs, Stream output)
        {
            InstalledFonts.Install();
            const double margin = 56.7, size = 11;
            var doc = new PdfSharp.Pdf.PdfDocument();
            PdfPage page = null;
            XGraphics gfx = null;
            double x = 0, y = 0, lineHeight = size * 1.4;
            void NewPage()
            {
                gfx?.Dispose();
                page = doc.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                gfx = XGraphics.FromPdfPage(page);
                x = margin;
                y = margin;
            }
            void NewLine()
            {
                x = margin;
                y += lineHeight;
                if (y + lineHeight > page.Height.Point - margin) NewPage();
            }
            NewPage();
            foreach (var paragraph in paragraphs)
            {
                foreach (var run in paragraph)
                {
                    var font = new XFont(InstalledFonts.DefaultFamily, size,
                        (run.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (run.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular));
                    foreach (string word in Regex.Split(run.Text ?? "", @"(?<=\s)"))
                    {
                        if (word.Length == 0) continue;
                        double width = gfx.MeasureString(word, font).Width;
                        if (x > margin && x + width > page.Width.Point - margin && word.Trim().Length > 0) NewLine();
                        if (word.Trim().Length > 0)
                            gfx.DrawString(word.TrimEnd(), font, XBrushes.Black, x, y, XStringFormats.TopLeft);
                        x += width;
                    }
                }
                NewLine();
            }
            gfx.Dispose();
            doc.Save(output, false);
        }

        /// <summary>
        /// One &lt;p&gt; per paragraph, HTML-encoded, bold and italic kept.
        /// </summary>
        public static string ToHtml(IEnumerable<List<Run>> paragraphs)
        {
            var html = new StringBuilder("<html><body>");
            foreach (var paragraph in paragraphs)
            {
                html.Append("<p>");
                foreach (var run in paragraph)
                {
                    string text = WebUtility.HtmlEncode(run.Text);
                    if (run.Bold) text = "<b>" + text + "</b>";
                    if (run.Italic) text = "<i>" + text + "</i>";
                    html.Append(text);
                }
                html.Append("</p>");
            }
            return html.Append("</body></html>").ToString();
        }

        public static void WriteText(Stream output, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }

        public static NotSupportedException Unsupported(string what)
            => new NotSupportedException("The document library replacement does not support " + what + ".");
    }
}
