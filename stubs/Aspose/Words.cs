// Stand-in for Aspose.Words (it needs a paid licence key), built on NPOI, PdfPig and
// HtmlAgilityPack (see Shared.cs): it reads .docx/.docm/.dotx paragraphs with bold and italic,
// legacy .doc paragraphs as plain text (no styles, tables or images), .txt, .rtf (control words
// taken out), .odt, .pdf text and HTML text, and saves them as a plain PDF or HTML. A .docx
// encrypted with a password is decrypted with the LoadOptions password (a wrong or missing one
// throws). XPS output and an encrypted .doc are beyond it and throw an exception that says so. The
// licence always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Pdf,
        Html,
        Xps
    }

    public class License
    {
        public void SetLicense(Stream stream) => throw new InvalidOperationException("No licence is available for this replacement.");
    }

    public class LoadOptions
    {
        public string Password { get; set; }
        /// <summary>
        /// The encoding of a text file; unset means it is detected.
        /// </summary>
        public Encoding Encoding { get; set; }
    }

    public class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string fileName)
            => new FileFormatInfo { IsEncrypted = Aspose.Content.IsEncryptedOffice(fileName) };
    }

    public class Document
    {
        internal readonly List<List<Run>> Paragraphs;

        public Document(string fileName) : this(fileName, null)
        {
        }

        public Document(string fileName, LoadOptions loadOptions)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            switch (ext)
            {
                case ".docx":
                case ".docm":
                case ".dotx":
                    Paragraphs = Aspose.Content.ReadDocx(fileName, loadOptions?.Password);
                    break;
                case ".txt":
                    Paragraphs = Aspose.Content.Lines(loadOptions?.Encoding != null
                        ? File.ReadAllText(fileName, loadOptions.Encoding) : File.ReadAllText(fileName));
                    break;
                case ".doc":
                    Paragraphs = Aspose.Content.ReadDoc(fileName);
                    break;
                case ".rtf":
                    Paragraphs = Aspose.Content.ReadRtf(fileName);
                    break;
                case ".odt":
                    Paragraphs = Aspose.Content.ReadOdt(fileName);
                    break;
                case ".htm":
                case ".html":
                case ".mhtml":
                    Paragraphs = Aspose.Content.ReadHtml(File.ReadAllText(fileName));
                    break;
                case ".pdf":
                    using (var stream = File.OpenRead(fileName))
                        Paragraphs = Aspose.Content.ReadPdfPages(stream, loadOptions?.Password).SelectMany(p => p).ToList();
                    break;
                default:
                    Aspose.Content.RefuseEncryptedOffice(fileName);
                    throw Aspose.Content.Unsupported("reading " + ext + " files (" + fileName + ")");
            }
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Xps) throw Aspose.Content.Unsupported("XPS output");
            using (var stream = File.Create(fileName))
                Save(stream, saveFormat);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Pdf) Aspose.Content.WritePdf(Paragraphs, stream);
            else if (saveFormat == SaveFormat.Html) Aspose.Content.WriteText(stream, Aspose.Content.ToHtml(Paragraphs));
            else throw Aspose.Content.Unsupported("XPS output");
        }

        public void Save(Stream stream, Saving.HtmlSaveOptions saveOptions) => Save(stream, saveOptions.SaveFormat);
    }
}

namespace Aspose.Words.Saving
{
    public class HtmlSaveOptions
    {
        public HtmlSaveOptions(SaveFormat saveFormat) => SaveFormat = saveFormat;

        public SaveFormat SaveFormat { get; }
        public bool ExportImagesAsBase64 { get; set; }
        public bool ExportFontsAsBase64 { get; set; }
        public bool ExportPageSetup { get; set; }
    }
}
