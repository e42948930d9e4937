/*
 * Holds the file-protection settings a view binds to and unlocks a file or folder with them. Each
 * file family has an on/off flag and a comma-separated extension string. IsListedExtension
 * flattens all the strings into one token list, and Unlock uses that list to choose between a
 * single-file branch and a folder branch. Both branches hand the flags, strings and password to
 * EncrDecr and Unlocker and stage unlocked output under a temp folder named from the source path's
 * hash code. Failures are rethrown as InvalidOperationException with the original as the inner
 * exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using EncryptionDecryption;
using ExtensionService;
using LockService;
using MessageBox = System.Windows.MessageBox;
using OperatingSystem = System.OperatingSystem;

namespace TorroTia.ViewModels
{
    public class FileProtectionViewModel : INotifyPropertyChanged, IDisposable
    {
        public bool Word { get; set; } = true;
        public bool Powerpoint { get; set; } = false;
        public bool Excel { get; set; } = true;
        public bool CSV { get; set; } = true;
        /// <summary>
        /// When true, IsListedExtension accepts every extension without regard to the lists. With
        /// this default, every existing file takes the single-file branch of Unlock.
        /// </summary>
        public bool ALL { get; set; } = true;
        public bool DATA { get; set; } = false;
        public bool PDF { get; set; } = true;
        public bool TXT { get; set; } = true;
        public bool VISIO { get; set; } = false;
        public bool JSON { get; set; } = true;
        public bool XML { get; set; } = true;
        public bool WADL { get; set; } = false;
        public bool WebDAV { get; set; } = false;
        public bool WINDOWS_NOTIFICATION { get; set; } = false;
        public bool ACCDB { get; set; } = false;
        public bool SAS { get; set; } = false;
        public bool EML { get; set; } = true;
        public bool ESPEX { get; set; } = false;
        public bool EVTX { get; set; } = false;
        public bool MSG { get; set; } = false;
        public bool ICAL { get; set; } = false;
        public bool RDLS { get; set; } = false;
        public bool Recursive { get; set; } = true;
        public bool ALLESDATEIEN { get; set; } = true;

        /// <summary>
        /// Forwarded unchanged to EncrDecr by both branches of Unlock.
        /// </summary>
        public bool createLockedFilesForUnencryptedFiles { get; set; } = false;

        /// <summary>
        /// Each extension string is split on commas, trimmed and lower-cased, and its tokens carry
        /// no leading dot. Empty tokens, such as the one after the trailing comma in XmlExtensions,
        /// are dropped, and a null string is skipped entirely. Duplicates such as "pdf, pdf" do no
        /// harm because only membership is tested.
        /// </summary>
        public string? WordExtensions { get; set; } =
            "doc, docx, docm, dot, dotx, rtf, odt, fodt, ott, olt, stw, sxw, wps, wri, pages";

        public string? PowerpointExtensions { get; set; } = "ppt, pptx, pptm, pps, ppsx, odp, fodp, otp, sxi, key";
        public string? ExcelExtensions { get; set; } = "xls, xlsx, xlsm, xls";
        public string? CsvExtensions { get; set; } = "csv, tsv, txt, dat, text, tab";
        /// <summary>
        /// The "*" token is compared literally and does not act as a wildcard; only the ALL flag
        /// accepts every extension.
        /// </summary>
        public string? AllExtensions { get; set; } = "*";
        public string? DataExtensions { get; set; } = "json, xml, yaml, yml, csv, xlsx";
        public string? PdfExtensions { get; set; } = "pdf, pdf";
        public string? TxtExtensions { get; set; } = "txt, log";
        public string? VisioExtensions { get; set; } = "vsd, vsdx, vss, vdx, drawio";
        public string? JsonExtensions { get; set; } = "json, jsonp";
        public string? WindowsNotificationExtensions { get; set; } = "toast, wpn, native, jsn, json, dat, bin";
        public string? XmlExtensions { get; set; } = "xml, xhtml, rss, atom, pom, jsp, jspx, jsf, html,";
        public string? WadlExtensions { get; set; } = "wadl, xml";
        public string? WebDavExtensions { get; set; } = "doc, exe, msg, xlsx, png, pptx, mht, moht, website";
        public string? AccdbExtensions { get; set; } = "accdb, mdb, accde, mde";
        public string? SasExtensions { get; set; } = "sas7bdat, sas7bndx, sas7bpgmc, sas7bbak, sas7bcat";
        public string? EmlExtensions { get; set; } = "eml, mime, txt";
        public string? EspexExtensions { get; set; } = "ces, espex";
        public string? EvtxExtensions { get; set; } = "evtx, evt, xml";
        public string? MsgExtensions { get; set; } = "msg, eml, mbox";
        public string? IcalExtensions { get; set; } = "ics, vcs";
        public string? RdlsExtensions { get; set; } = "rdls";

        public string Password { get; set; } = "";
        public bool locklogdatei { get; set; }

        public string? PathInput { get; set; } = "";

        public event PropertyChangedEventHandler? PropertyChanged;

        public void UpdateFileByAttribute(string file_Path)
        {
            try
            {
                // Path.GetExtension keeps the leading dot, so "C:\a\Report.PDF" gives ".pdf". A
                // null path gives null, and the ToLower call then throws, which the catch below
                // wraps.
                var extension = System.IO.Path.GetExtension(file_Path).ToLower();

                // Prüfung auf direkte Übereinstimmung
                if (ALL || new[]
                    {
                        TxtExtensions, PdfExtensions, RdlsExtensions, XmlExtensions, JsonExtensions, CsvExtensions,
                        VisioExtensions, AllExtensions, DataExtensions, WordExtensions, PowerpointExtensions,ExcelExtensions,
                        WindowsNotificationExtensions, WadlExtensions, WebDavExtensions, AccdbExtensions,
                        SasExtensions, EmlExtensions, EspexExtensions, EvtxExtensions, MsgExtensions,
                        IcalExtensions
                    }
                        .Where(c => c != null)
                        .SelectMany(c => c!.Split(',').Select(x => x.Trim().ToLower()).Where(x => !string.IsNullOrEmpty(x))).Contains(extension))
                {
                    return;
                }

                return;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error Method doesContainExtion try Block: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The branches are tried in order. First, an existing file whose extension
        /// IsListedExtension accepts. Second, a path that is neither a file nor a folder. Third,
        /// everything else, which covers folders and also existing files with an unlisted
        /// extension. Every exception, including the not-found one thrown below, leaves as
        /// InvalidOperationException.
        /// </summary>
        public (bool isEncrypted, string result) Unlock(string sourcePath, string password)
        {
            try
            {
                // Einzeldatei
                if (File.Exists(sourcePath) && IsListedExtension(Path.GetExtension(sourcePath).ToLower()))
                {
                    // In modern .NET, string.GetHashCode is randomized per process, so the folder
                    // name is stable for one path within a run but not across runs. A negative
                    // hash prints in two's-complement form, so -1 gives temp_FFFFFFFF.
                    var hash = sourcePath.GetHashCode().ToString("X");
                    var targetDir = Path.Combine(Path.GetTempPath(), "temp_" + hash);
                    var targetFile =
                        Unlocker.doUnlockFile(sourcePath, targetDir, password);

                    string? content = null;
                    if (IsListedExtension(".txt") && File.Exists(targetFile))
                    {
                        content = File.ReadAllText(targetFile);
                    }
                    
                    // Once this call returns without throwing, the branch reports success with the
                    // absolute source path.
                    var (processedFile, filerule) = new EncryptionDecryption.EncrDecr(sourcePath, password).DecryptFile(
                        sourcePath,
                        password, Recursive,
                        Word, Excel, CSV, ALL, DATA, PDF, TXT, VISIO, JSON, XML, WADL, WebDAV,
                        WINDOWS_NOTIFICATION, ACCDB, SAS, EML, ESPEX, EVTX, MSG, ICAL, RDLS,
                        createLockedFilesForUnencryptedFiles, PowerpointExtensions
                    );

                    return (true, Path.GetFullPath(sourcePath));
                }
                else if(!File.Exists(sourcePath) && !Directory.Exists(sourcePath))
                {
                    // A null sourcePath lands here too, because File.Exists and Directory.Exists
                    // both return false for null, and it yields (false, "").
                    return (false, sourcePath?? "");
                }
                // Ordner
                else
                {
                    // EncrDecr receives every flag and every extension string and returns an
                    // EncrDecr instance together with the decrypted file paths.
                    var (encrDecr, decryptedFiles) =
                        new EncryptionDecryption.EncrDecr(sourcePath, password).DecryptFileOrFolder(
                        sourcePath, password, Recursive, Word, Excel, CSV, ALL, DATA, PDF, TXT, VISIO, JSON, XML, WADL,
                        WebDAV,
                        WINDOWS_NOTIFICATION, ACCDB, SAS, EML, ESPEX, EVTX, MSG, ICAL, RDLS,
                        createLockedFilesForUnencryptedFiles, WordExtensions, PowerpointExtensions, ExcelExtensions, CsvExtensions,
                        AllExtensions, DataExtensions, PdfExtensions, TxtExtensions, VisioExtensions, JsonExtensions,
                        WindowsNotificationExtensions, XmlExtensions, WadlExtensions, WebDavExtensions, AccdbExtensions,
                        SasExtensions, EmlExtensions, EspexExtensions, EvtxExtensions, MsgExtensions, IcalExtensions,
                        RdlsExtensions);
                    // A null list, or a one-element list holding only an empty string, counts as
                    // nothing found. The throw is caught below and rethrown as
                    // InvalidOperationException.
                    if (decryptedFiles is [""] or null)
                        throw new Exception("No File(s) for Decryption found!");

                    foreach (string? file in decryptedFiles)
                    {
                        // The hash is taken from sourcePath, not from file, so every decrypted
                        // file is unlocked into the same temp folder.
                        string hash = sourcePath.GetHashCode().ToString("X");
                        string targetDir = Path.Combine(Path.GetTempPath(), "temp_" + hash);
                        string targetFile =
                            Unlocker.doUnlockFile(file, targetDir, password);
                    }
                    
                    // Only the first decrypted file is checked for an embedded RAR archive.
                    // ExtractEmbeddedRar's answer sets the flag, and in both cases the returned
                    // path is that first file's absolute path.
                    return encrDecr.ExtractEmbeddedRar(decryptedFiles[0], password)
            ? (true, Path.GetFullPath(decryptedFiles[0])
              )
            : (false, Path.GetFullPath(decryptedFiles[0]));
                }
                   
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error Method Unlock(string sourcePath,string password): {ex.Message}", ex);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns true for any extension when ALL is set. Otherwise the extension, with or without
        /// its leading dot and in any case, must equal one token from the extension strings.
        /// Example: with ALL false, ".DOCX" becomes "docx" and matches WordExtensions. The token
        /// list is rebuilt on each call, so edits to the strings take effect at once.
        /// </summary>
        private bool IsListedExtension(string extension)
        {
            try
            {
                // Extension-Listen aus den Public-Properties zusammenbauen
                var allExtensions = new[]
                    {
                        TxtExtensions, PdfExtensions, RdlsExtensions,
                        XmlExtensions, JsonExtensions, CsvExtensions,
                        VisioExtensions, AllExtensions, DataExtensions,
                        WordExtensions, PowerpointExtensions, ExcelExtensions,
                        WindowsNotificationExtensions, WadlExtensions,
                        WebDavExtensions, AccdbExtensions, SasExtensions,
                        EmlExtensions, EspexExtensions, EvtxExtensions,
                        MsgExtensions, IcalExtensions
                    }
                    .Where(c => c != null)
                    .SelectMany(c => c!.Split(',')
                        .Select(x => x.Trim().ToLower())
                        .Where(x => !string.IsNullOrEmpty(x))
                    )
                    .ToList();

                // Extension prüfen
                return (ALL || allExtensions.Contains( extension.TrimStart('.').ToLower()));
            }
            catch (Exception ex)
            {
                // MessageBox.Show blocks until the user closes the box, and only then does the
                // caller receive the wrapped exception.
                System.Windows.MessageBox.Show(
                    $"{ex.Message}: Internal File Decryption Error Sorry, this file can not be Unlocked.");
                throw new InvalidOperationException($"Error Method doesContainExtion try Block: {ex.Message}", ex);
            }
        }
    }
}
