// Stand-in for Aspose.Cells (it needs a paid licence key), built on NPOI (see Shared.cs): it reads
// the sheets of .xlsx/.xlsm/.xltx/.xls workbooks as text cells and .csv files split on commas (a
// field in double quotes is one cell, "" in it one quote; a line break inside quotes still ends
// the row), and saves them as a plain PDF (one line per row) or as HTML (a table per sheet).
// A workbook encrypted with a password is decrypted by NPOI with the LoadOptions password (a wrong
// or missing one throws); an encrypted legacy .xls is recognised but refused. Page setup is kept
// but not applied; XPS output throws. The licence always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using NPOI.SS.UserModel;

namespace Aspose.Cells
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
        /// The encoding of a .csv file; unset means it is detected.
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

    public class HtmlSaveOptions
    {
        public HtmlSaveOptions(SaveFormat saveFormat) => SaveFormat = saveFormat;

        public SaveFormat SaveFormat { get; }
        public bool ExportImagesAsBase64 { get; set; }
        public bool ExportWorksheetCSSSeparately { get; set; }
        public bool ExportGridLines { get; set; }
    }

    public class PageSetup
    {
        public string PrintArea { get; set; }
        public int FitToPagesWide { get; set; }
        public int FitToPagesTall { get; set; }
        public bool PrintGridlines { get; set; }
    }

    public class Range
    {
        internal Range(string address) => Address = address;

        public string Address { get; }
    }

    public class Cells
    {
        internal readonly List<List<string>> Rows = new List<List<string>>();

        /// <summary>
        /// The index of the last row with data, -1 on an empty sheet.
        /// </summary>
        public int MaxDataRow => Rows.Count - 1;

        public Range MaxDisplayRange
        {
            get
            {
                int columns = Math.Max(1, Rows.Select(r => r.Count).DefaultIfEmpty(0).Max());
                string letters = "";
                for (int n = columns; n > 0; n = (n - 1) / 26) letters = (char)('A' + (n - 1) % 26) + letters;
                return new Range("A1:" + letters + Math.Max(1, Rows.Count));
            }
        }
    }

    public class Worksheet
    {
        internal Worksheet(string name) => Name = name;

        public string Name { get; }
        public Cells Cells { get; } = new Cells();
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public int ActiveSheetIndex { get; set; }
    }

    public class Workbook
    {
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public Workbook(string file) : this(file, null)
        {
        }

        public Workbook(string file, LoadOptions loadOptions)
        {
            if (Path.GetExtension(file).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                var sheet = new Worksheet(Path.GetFileNameWithoutExtension(file));
                string[] lines = loadOptions?.Encoding != null ? File.ReadAllLines(file, loadOptions.Encoding) : File.ReadAllLines(file);
                sheet.Cells.Rows.AddRange(lines.Select(SplitCsv));
                Worksheets.Add(sheet);
                return;
            }
            using (var stream = Aspose.Content.OpenDecrypted(file, loadOptions?.Password))
            {
                IWorkbook workbook = WorkbookFactory.Create(stream, null, true);
                var formatter = new DataFormatter();
                var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                for (int s = 0; s < workbook.NumberOfSheets; s++)
                {
                    ISheet source = workbook.GetSheetAt(s);
                    var sheet = new Worksheet(source.SheetName);
                    for (int r = 0; r <= source.LastRowNum; r++)
                    {
                        IRow row = source.GetRow(r);
                        var cells = new List<string>();
                        for (int c = 0; row != null && c < row.LastCellNum; c++)
                            cells.Add(row.GetCell(c) == null ? "" : formatter.FormatCellValue(row.GetCell(c), evaluator));
                        sheet.Cells.Rows.Add(cells);
                    }
                    // Trailing empty rows hold no data.
                    while (sheet.Cells.Rows.Count > 0 && sheet.Cells.Rows[^1].All(string.IsNullOrEmpty))
                        sheet.Cells.Rows.RemoveAt(sheet.Cells.Rows.Count - 1);
                    Worksheets.Add(sheet);
                }
            }
        }

        /// <summary>
        /// The fields of one CSV line: a field in double quotes may hold commas, and "" inside it
        /// is one quote.
        /// </summary>
        private static List<string> SplitCsv(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') cell.Append(line[i++]);
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Xps) throw Aspose.Content.Unsupported("XPS output");
            using (var stream = File.Create(fileName))
                Save(stream, saveFormat);
        }

        public void Save(Stream stream, HtmlSaveOptions saveOptions) => Save(stream, saveOptions.SaveFormat);

        private void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Pdf)
            {
                var paragraphs = new List<List<Run>>();
                foreach (Worksheet sheet in Worksheets)
                {
                    paragraphs.Add(new List<Run> { new Run(sheet.Name, bold: true) });
                    paragraphs.AddRange(sheet.Cells.Rows.Select(r => new List<Run> { new Run(string.Join("    ", r)) }));
                }
                Aspose.Content.WritePdf(paragraphs, stream);
                return;
            }
            if (saveFormat == SaveFormat.Xps) throw Aspose.Content.Unsupported("XPS output");
            var html = new StringBuilder("<html><body>");
            foreach (Worksheet sheet in Worksheets)
            {
                html.Append("<table>");
                foreach (var row in sheet.Cells.Rows)
                    html.Append("<tr>").Append(string.Concat(row.Select(c => "<td>" + WebUtility.HtmlEncode(c) + "</td>"))).Append("</tr>");
                html.Append("</table>");
            }
            Aspose.Content.WriteText(stream, html.Append("</body></html>").ToString());
        }
    }
}
