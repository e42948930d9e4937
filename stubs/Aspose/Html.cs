// Stand-in for Aspose.Html (it needs a paid licence key), built on HtmlAgilityPack and PDFsharp (see
// Shared.cs): an HTML document converts to a PDF that holds its text, one paragraph per block
// element; styles, images and scripts are not kept.
using System;
using System.IO;

namespace Aspose.Html
{
    public class HTMLDocument : IDisposable
    {
        internal readonly string Content;

        public HTMLDocument(string content, string baseUri) => Content = content;

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Html.Saving
{
    public class PdfSaveOptions
    {
    }
}

namespace Aspose.Html.Converters
{
    public static class Converter
    {
        public static void ConvertHTML(HTMLDocument document, Saving.PdfSaveOptions options, string outputPath)
        {
            var paragraphs = Aspose.Content.ReadHtml(document.Content);
            using (var stream = File.Create(outputPath))
                Aspose.Content.WritePdf(paragraphs, stream);
        }
    }
}
