// Stand-in for Aspose.Pdf (it needs a paid licence key), built on PDFsharp and PdfPig (see
// Shared.cs): it opens PDFs with or without a password, turns pages, draws text stamps at their
// alignment and margins with their font, size, colour, rotation and opacity, encrypts with AES-256
// and saves the result; HTML output holds the text of each line. TextFragmentAbsorber lists the
// words of a page with their font style and place; when one is changed, the page's content is
// replaced by its words, each drawn again at its place in its new font, size, colour and style.
// That drops whatever else the page held, so it suits only the text-only PDFs that this
// replacement lays out; text is not re-flowed. XPS output throws. The licence always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace Aspose.Pdf
{
    public enum SaveFormat
    {
        Html,
        Xps
    }

    public enum HorizontalAlignment
    {
        None,
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        None,
        Top,
        Center,
        Bottom
    }

    public enum CryptoAlgorithm
    {
        AESx256
    }

    [Flags]
    public enum Permissions
    {
        PrintDocument = 1,
        ModifyContent = 2,
        ExtractContent = 4,
        ModifyTextAnnotations = 8,
        FillForm = 16,
        AssembleDocument = 32
    }

    public class License
    {
        public void SetLicense(Stream stream) => throw new InvalidOperationException("No licence is available for this replacement.");
    }

    public sealed class Color
    {
        internal readonly XColor Value;

        private Color(XColor value) => Value = value;

        public static Color Black => new Color(XColors.Black);
        public static Color Red => new Color(XColors.Red);
        public static Color Blue => new Color(XColors.Blue);
        public static Color Green => new Color(XColors.Green);
        public static Color Gray => new Color(XColors.Gray);
        public static Color Yellow => new Color(XColors.Yellow);

        public static Color FromArgb(int r, int g, int b) => new Color(XColor.FromArgb(r, g, b));
    }

    public class MarginInfo
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public class PageInfo
    {
        public bool IsLandscape { get; set; }
        public MarginInfo Margin { get; set; } = new MarginInfo();
    }

    public class TextStamp
    {
        public TextStamp(string value) => Value = value;

        public string Value { get; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Center;
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        public double RotateAngle { get; set; }
        /// <summary>
        /// From 0 (clear) to 1 (solid); larger values count as 1.
        /// </summary>
        public double Opacity { get; set; } = 1;
        public Text.TextState TextState { get; } = new Text.TextState();
    }

    public class Page
    {
        internal readonly SharpPage Source;
        internal readonly int Index;
        private readonly Document owner;
        private readonly List<TextStamp> stamps = new List<TextStamp>();
        private readonly List<Text.TextFragment> absorbed = new List<Text.TextFragment>();

        internal Page(Document owner, SharpPage source, int index)
        {
            this.owner = owner;
            Source = source;
            Index = index;
        }

        public PageInfo PageInfo { get; } = new PageInfo();
        public List<Text.TextFragment> Paragraphs { get; } = new List<Text.TextFragment>();

        public void AddStamp(TextStamp stamp) => stamps.Add(stamp);

        public void Accept(Text.TextFragmentAbsorber absorber)
        {
            absorber.TextFragments.Clear();
            absorbed.Clear();
            // A page added since the file was read has no text yet.
            var pages = owner.ReadPages();
            if (Index >= pages.Count) return;
            foreach (var run in pages[Index].SelectMany(line => line).Where(r => r.Text != " "))
            {
                var fragment = new Text.TextFragment(run.Text) { Box = run.Box };
                fragment.TextState.FontStyle = (run.Bold ? Text.FontStyles.Bold : 0) | (run.Italic ? Text.FontStyles.Italic : 0);
                fragment.TextState.Changed = false;
                absorber.TextFragments.Add(fragment);
                absorbed.Add(fragment);
            }
        }

        /// <summary>
        /// Turns the page, then draws its paragraphs and stamps once. When a fragment of its text
        /// was changed, the page's content is replaced by its fragments, each at its place in its
        /// own font, size, colour and style (the text that this replacement lays out is all a page
        /// holds).
        /// </summary>
        internal void Render()
        {
            if (PageInfo.IsLandscape && Source.Width.Point < Source.Height.Point && Source.Rotate % 180 == 0)
                Source.Rotate = (Source.Rotate + 90) % 360;
            bool restyled = absorbed.Any(f => f.TextState.Changed);
            if (Paragraphs.Count == 0 && stamps.Count == 0 && !restyled) return;
            Aspose.InstalledFonts.Install();
            using (var gfx = XGraphics.FromPdfPage(Source, restyled ? XGraphicsPdfPageOptions.Replace : XGraphicsPdfPageOptions.Append))
            {
                // In the page's own coordinates, so the text of a turned page stays where it was.
                if (restyled)
                    foreach (var fragment in absorbed)
                        gfx.DrawString(fragment.Text, fragment.TextState.ToXFont(), new XSolidBrush(fragment.TextState.ForegroundColor.Value),
                            fragment.Box.Left, Source.Height.Point - fragment.Box.Bottom, XStringFormats.BaseLineLeft);
                // On a turned page, drawing follows the page as it is shown.
                XSize shown = new XSize(Source.Width.Point, Source.Height.Point);
                if (Source.Rotate == 90)
                {
                    gfx.TranslateTransform(0, shown.Height);
                    gfx.RotateTransform(-90);
                    shown = new XSize(shown.Height, shown.Width);
                }
                double y = PageInfo.Margin.Top;
                foreach (var fragment in Paragraphs)
                {
                    XFont font = fragment.TextState.ToXFont();
                    gfx.DrawString(fragment.Text, font, new XSolidBrush(fragment.TextState.ForegroundColor.Value), PageInfo.Margin.Left, y, XStringFormats.TopLeft);
                    y += font.GetHeight();
                }
                foreach (var stamp in stamps)
                    DrawStamp(gfx, stamp, shown);
            }
            Paragraphs.Clear();
            stamps.Clear();
            absorbed.Clear();
        }

        private void DrawStamp(XGraphics gfx, TextStamp stamp, XSize shown)
        {
            XFont font = stamp.TextState.ToXFont();
            XSize size = gfx.MeasureString(stamp.Value, font);
            double width = shown.Width, height = shown.Height;
            MarginInfo margin = PageInfo.Margin;
            double x = stamp.HorizontalAlignment == HorizontalAlignment.Left ? margin.Left + stamp.LeftMargin
                : stamp.HorizontalAlignment == HorizontalAlignment.Right ? width - margin.Right - stamp.RightMargin - size.Width
                : (width - size.Width) / 2;
            double y = stamp.VerticalAlignment == VerticalAlignment.Top ? margin.Top + stamp.TopMargin
                : stamp.VerticalAlignment == VerticalAlignment.Bottom ? height - margin.Bottom - stamp.BottomMargin - size.Height
                : (height - size.Height) / 2;
            XGraphicsState state = gfx.Save();
            if (stamp.RotateAngle != 0)
                gfx.RotateAtTransform(-stamp.RotateAngle, new XPoint(x + size.Width / 2, y + size.Height / 2));
            XColor color = stamp.TextState.ForegroundColor.Value;
            int alpha = (int)Math.Round(Math.Clamp(stamp.Opacity, 0, 1) * color.A * 255);
            gfx.DrawString(stamp.Value, font, new XSolidBrush(XColor.FromArgb(alpha, color)), x, y, XStringFormats.TopLeft);
            gfx.Restore(state);
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly Document owner;
        private readonly List<Page> pages = new List<Page>();

        internal PageCollection(Document owner)
        {
            this.owner = owner;
            if (owner.Source == null) return;
            for (int i = 0; i < owner.Source.PageCount; i++)
                pages.Add(new Page(owner, owner.Source.Pages[i], i));
        }

        public int Count => pages.Count;

        public Page Add()
        {
            var page = new Page(owner, owner.Source.AddPage(), pages.Count);
            page.Source.Size = PdfSharp.PageSize.A4;
            pages.Add(page);
            return page;
        }

        public IEnumerator<Page> GetEnumerator() => pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Document : IDisposable
    {
        private readonly SharpDocument source;
        private readonly byte[] bytes;
        private readonly string password;
        private PageCollection pages;
        private List<List<List<Run>>> text;
        private (string user, string owner, Permissions permissions)? encryption;

        public Document()
        {
            source = new SharpDocument();
        }

        public Document(string fileName) : this(fileName, null)
        {
        }

        /// <summary>
        /// Opens the file with the password. A file that needs one and has none given opens
        /// locked: IsEncrypted is true, and its pages cannot be read or saved. A wrong password
        /// throws.
        /// </summary>
        public Document(string fileName, string password)
        {
            bytes = File.ReadAllBytes(fileName);
            this.password = password;
            // Without a password, the reader gives up (null) on a file that needs one.
            source = string.IsNullOrEmpty(password)
                ? PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify, args => args.Abort = true)
                : PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Modify);
            IsEncrypted = source == null || source.SecuritySettings.IsEncrypted;
        }

        public bool IsEncrypted { get; }

        public void Dispose() => source?.Dispose();

        internal SharpDocument Source => source;

        public PageCollection Pages => pages ?? (pages = new PageCollection(Opened()));

        public void Encrypt(string userPassword, string ownerPassword, Permissions permissions, CryptoAlgorithm cryptoAlgorithm)
            => encryption = (userPassword, ownerPassword, permissions);

        public void Save(string outputFileName)
        {
            Render();
            source.Save(outputFileName);
        }

        public void Save(string outputFileName, SaveFormat format)
        {
            if (format == SaveFormat.Xps) throw Aspose.Content.Unsupported("XPS output");
            using (var stream = File.Create(outputFileName))
                Save(stream, format);
        }

        public void Save(Stream outputStream, SaveFormat format)
        {
            if (format == SaveFormat.Xps) throw Aspose.Content.Unsupported("XPS output");
            Aspose.Content.WriteText(outputStream, Aspose.Content.ToHtml(ReadPages().SelectMany(p => p)));
        }

        /// <summary>
        /// The text of each page of the file as it was opened.
        /// </summary>
        internal List<List<List<Run>>> ReadPages()
        {
            Opened();
            return text ?? (text = bytes == null ? new List<List<List<Run>>>() : Aspose.Content.ReadPdfPages(new MemoryStream(bytes), password));
        }

        private Document Opened()
            => source != null ? this : throw new InvalidOperationException("The PDF document is encrypted: a password is required to open it.");

        private void Render()
        {
            Opened();
            foreach (Page page in Pages) page.Render();
            if (encryption is var (user, owner, permissions))
            {
                var security = source.SecuritySettings;
                security.UserPassword = user;
                security.OwnerPassword = owner;
                security.PermitPrint = security.PermitFullQualityPrint = permissions.HasFlag(Permissions.PrintDocument);
                security.PermitModifyDocument = permissions.HasFlag(Permissions.ModifyContent);
                security.PermitExtractContent = permissions.HasFlag(Permissions.ExtractContent);
                security.PermitAnnotations = permissions.HasFlag(Permissions.ModifyTextAnnotations);
                security.PermitFormsFill = permissions.HasFlag(Permissions.FillForm);
                security.PermitAssembleDocument = permissions.HasFlag(Permissions.AssembleDocument);
                source.SecurityHandler.SetEncryptionToV5();
            }
        }
    }
}

namespace Aspose.Pdf.Text
{
    [Flags]
    public enum FontStyles
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public class Font
    {
        internal Font(string fontName) => FontName = fontName;

        public string FontName { get; }
    }

    public static class FontRepository
    {
        /// <summary>
        /// The installed font family of that name, or null when there is none.
        /// </summary>
        public static Font FindFont(string fontName) => Aspose.InstalledFonts.Has(fontName) ? new Font(fontName) : null;
    }

    public class TextState
    {
        private Font font;
        private float fontSize = 12;
        private Color foregroundColor = Color.Black;
        private FontStyles fontStyle;

        public Font Font { get => font; set { font = value; Changed = true; } }
        public float FontSize { get => fontSize; set { fontSize = value; Changed = true; } }
        public Color ForegroundColor { get => foregroundColor; set { foregroundColor = value; Changed = true; } }
        public FontStyles FontStyle { get => fontStyle; set { fontStyle = value; Changed = true; } }

        /// <summary>
        /// Set by every change; a page's text is drawn anew only when a fragment of it changed.
        /// </summary>
        internal bool Changed { get; set; }

        internal XFont ToXFont()
            => new XFont(Font?.FontName ?? Aspose.InstalledFonts.DefaultFamily, FontSize > 0 ? FontSize : 12,
                (FontStyle.HasFlag(FontStyles.Bold) ? XFontStyleEx.Bold : XFontStyleEx.Regular)
                | (FontStyle.HasFlag(FontStyles.Italic) ? XFontStyleEx.Italic : XFontStyleEx.Regular));
    }

    public class TextFragment
    {
        public TextFragment(string text) => Text = text;

        public string Text { get; set; }
        public TextState TextState { get; } = new TextState();
        /// <summary>
        /// The place of a fragment read from the page, from its baseline up, in PDF points.
        /// </summary>
        internal UglyToad.PdfPig.Core.PdfRectangle Box { get; set; }
    }

    public class TextFragmentAbsorber
    {
        public List<TextFragment> TextFragments { get; } = new List<TextFragment>();
    }
}
