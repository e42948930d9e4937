/*
 * Packs a lock call's arguments into a LockRequest and runs one lock pass on it.
 * LockFilesOrFolders copies the first path, the password, the two mode flags and the extension
 * strings into the record and hands it to ExecuteLockOperation. That method decides from Recursive
 * and LockAllFilesInFolder whether to encrypt. Each of its returns is a LockResult whose directory
 * path and file path both hold the request path.
 */
namespace LockService
{
    /// <summary>
    /// Both records are nested here. LockRequest carries the target path, its password, the
    /// Recursive and LockAllFilesInFolder flags and one extension string per file family.
    /// LockResult carries a directory path, a file path and the locked file names.
    /// </summary>
    public class LockService
    {
        private static LockService _instance;
        private static readonly object _lock = new object();

        // ----- Struktur für Lock-Anfrage -----
        public record LockRequest(
            string Path,
            string Password,
            bool Recursive,
            bool LockAllFilesInFolder,
            string ValidWordExtensions,
            string ValidPowerpointExtensions,
            string ValidExcelExtensions,
            string ValidCSVExtensions,
            string ValidALLOTHERExtensions,
            string ValidDataExtensions,
            string ValidPDFExtensions,
            string ValidTXTExtensions,
            string ValidVisioExtensions,
            string ValidJSONExtensions,
            string ValidWindowsNotificationExtensions,
            string ValidXMLExtensions,
            string ValidWADLExtensions,
            string ValidWebDAVExtensions,
            string ValidACCDBExtensions,
            string ValidSASExtensions,
            string ValidEMLExtensions,
            string ValidESPEXExtensions,
            string ValidEVTXExtensions,
            string ValidMSGExtensions,
            string ValidICALExtensions,
            string ValidRDLsExtensions
        );

        // ----- Ergebnisstruktur -----
        public record LockResult(
            string DirectoryPath,
            string FilePath,
            string[] LockedFiles
        );

        // ----- API-Funktion direkt exportierbar -----
        public LockResult
            LockFilesOrFolders(
                string[] path,
                string password,
                bool isRecursive,
                bool lockAllFilesInFolder,
                bool Word,
                bool Powerpoint,
                bool Excel,
                bool CSV,
                bool ALLOTHER,
                bool DATA,
                bool PDF,
                bool TXT,
                bool VISIO,
                bool JSON,
                bool WindowsNotification,
                bool XML,
                bool WADL,
                bool WebDAV,
                bool ACCDB,
                bool SAS,
                bool EML,
                bool ESPEX,
                bool EVTX,
                bool MSG,
                bool ICAL,
                bool RDLS,
                string validWordExtensions,
                string validPowerpointExtensions,
                string validExcelExtensions,
                string validCsvExtensions,
                string validAllExtensions,
                string validDataExtensions,
                string validPdfExtensions,
                string validTextExtensions,
                string validVisioExtensions,
                string validJsonExtensions,
                string validWindowsNotificationExtensions,
                string validXmlExtensions,
                string validWadlExtensions,
                string validWebDAVExtensions,
                string validAccdbExtensions,
                string validSasExtensions,
                string validEmlExtensions,
                string validEspexExtensions,
                string validEvtxExtensions,
                string validMsgExtensions,
                string validIcalExtensions,
                string validRdlsExtensions
            )
        {
            // Only path[0] reaches the request. An empty array throws IndexOutOfRangeException
            // here, before any lock work starts, and a null array throws NullReferenceException.
            var request = new LockRequest(
                path[0],
                password,
                isRecursive,
                lockAllFilesInFolder,
                validWordExtensions,
                validPowerpointExtensions,
                validExcelExtensions,
                validCsvExtensions,
                validAllExtensions,
                validDataExtensions,
                validPdfExtensions,
                validTextExtensions,
                validVisioExtensions,
                validJsonExtensions,
                validWindowsNotificationExtensions,
                validXmlExtensions,
                validWadlExtensions,
                validWebDAVExtensions,
                validAccdbExtensions,
                validSasExtensions,
                validEmlExtensions,
                validEspexExtensions,
                validEvtxExtensions,
                validMsgExtensions,
                validIcalExtensions,
                validRdlsExtensions
            );

            return ExecuteLockOperation(request);
        }

        // ----- Core-Operation -----
        public LockResult ExecuteLockOperation(LockRequest request)
        {
            // This starts as a one-element array holding an empty string, not as an empty array,
            // so every return that skips encryption reports [""] as its locked files.
            string[] lockedFiles = new[] { "" };

            // Neither all files nor recursive: there is nothing to lock.
            if (!request.LockAllFilesInFolder &&
                 request.Recursive == false)
            {
                // Example: with Recursive false and LockAllFilesInFolder false, the result is
                // (Path, Path, [""]) and nothing is encrypted.
                return new LockResult(request.Path, request.Path, lockedFiles);
            }

            // Einzelnes File, Passwort, kein Recursive
            if (request.Path != null && request.Password != null && !request.Recursive && request.LockAllFilesInFolder)
            {
                // Reached only with Recursive false, LockAllFilesInFolder true, and a non-null
                // Path and Password. The single string that EncryptFile returns becomes the only
                // entry of LockedFiles. With Recursive true, or with a null Path or Password, this
                // step is skipped and LockedFiles stays [""].
                lockedFiles = new[]{ new EncryptionDecryption.EncrDecr(request.Path, request.Password).EncryptFile(
                    request.Path, request.Password) };
            }

            // Leerer Pfad → Fallback
            if (string.IsNullOrWhiteSpace(request.Path))
            {
                // A null Path arrives here without any encryption attempt and comes back as (null,
                // null, [""]). A blank but non-null path with a password has already gone through
                // the encryption step above.
                return new LockResult(request.Path, request.Path, lockedFiles);
            }

            // Standard: ein Pfad
            return new LockResult(request.Path, request.Path, lockedFiles);
        }
    }
}
