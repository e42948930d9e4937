using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace EncryptionDecryption
{
    /// <summary>
    /// Locks and unlocks files in place. A locked file starts with a marker, then the salt, nonce
    /// and tag, then its former bytes encrypted with AES-GCM under a key derived from the password
    /// by PBKDF2; a wrong password fails with an exception.
    /// </summary>
    public class EncrDecr
    {
        private static readonly byte[] Marker = Encoding.ASCII.GetBytes("TTLOCK1\n");
        private static readonly byte[] RarSignature = { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07 };
        private const int SaltSize = 16, NonceSize = 12, TagSize = 16, Iterations = 100000;

        public string FilePath { get; }
        public string Password { get; }

        public EncrDecr(string path, string password)
        {
            FilePath = path;
            Password = password;
        }

        public static bool IsLocked(byte[] data) => data.AsSpan().StartsWith(Marker);

        private static byte[] Key(string password, byte[] salt)
            => Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, Iterations, HashAlgorithmName.SHA256, 32);

        public static byte[] Lock(byte[] plain, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize), nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] tag = new byte[TagSize], cipher = new byte[plain.Length];
            using (var aes = new AesGcm(Key(password, salt), TagSize))
                aes.Encrypt(nonce, plain, cipher, tag);
            return Marker.Concat(salt).Concat(nonce).Concat(tag).Concat(cipher).ToArray();
        }

        public static byte[] Unlock(byte[] locked, string password)
        {
            int at = Marker.Length;
            byte[] salt = locked[at..(at += SaltSize)], nonce = locked[at..(at += NonceSize)], tag = locked[at..(at += TagSize)];
            byte[] plain = new byte[locked.Length - at];
            using (var aes = new AesGcm(Key(password, salt), TagSize))
                aes.Decrypt(nonce, locked.AsSpan(at), tag, plain);
            return plain;
        }

        public string EncryptFile(string path, string password)
        {
            File.WriteAllBytes(path, Lock(File.ReadAllBytes(path), password));
            return path;
        }

        /// <summary>
        /// Unlocks the file when it is locked, or locks it when it is not and createLocked is set.
        /// Returns the path and the type rule that admits it (ALL, or none).
        /// </summary>
        public (string processedFile, string filerule) DecryptFile(string path, string password, bool recursive,
            bool Word, bool Excel, bool CSV, bool ALL, bool DATA, bool PDF, bool TXT, bool VISIO, bool JSON, bool XML,
            bool WADL, bool WebDAV, bool WINDOWS_NOTIFICATION, bool ACCDB, bool SAS, bool EML, bool ESPEX, bool EVTX,
            bool MSG, bool ICAL, bool RDLS, bool createLocked, string powerpointExtensions)
        {
            Process(path, password, createLocked);
            return (path, ALL ? nameof(ALL) : "");
        }

        /// <summary>
        /// Does what DecryptFile does for every file under the folder (subfolders when recursive)
        /// whose extension is in the list of a type whose flag is on; ALL admits every file. Returns
        /// the paths that were unlocked or locked, or a single empty string when there are none.
        /// </summary>
        public (EncrDecr encrDecr, string[] files) DecryptFileOrFolder(string path, string password, bool recursive,
            bool Word, bool Excel, bool CSV, bool ALL, bool DATA, bool PDF, bool TXT, bool VISIO, bool JSON, bool XML,
            bool WADL, bool WebDAV, bool WINDOWS_NOTIFICATION, bool ACCDB, bool SAS, bool EML, bool ESPEX, bool EVTX,
            bool MSG, bool ICAL, bool RDLS, bool createLocked,
            string wordExtensions, string powerpointExtensions, string excelExtensions, string csvExtensions,
            string allExtensions, string dataExtensions, string pdfExtensions, string txtExtensions,
            string visioExtensions, string jsonExtensions, string windowsNotificationExtensions, string xmlExtensions,
            string wadlExtensions, string webDavExtensions, string accdbExtensions, string sasExtensions,
            string emlExtensions, string espexExtensions, string evtxExtensions, string msgExtensions,
            string icalExtensions, string rdlsExtensions)
        {
            var lists = new (bool on, string extensions)[]
            {
                (Word, wordExtensions), (Excel, excelExtensions), (CSV, csvExtensions), (DATA, dataExtensions),
                (PDF, pdfExtensions), (TXT, txtExtensions), (VISIO, visioExtensions), (JSON, jsonExtensions),
                (XML, xmlExtensions), (WADL, wadlExtensions), (WebDAV, webDavExtensions),
                (WINDOWS_NOTIFICATION, windowsNotificationExtensions), (ACCDB, accdbExtensions), (SAS, sasExtensions),
                (EML, emlExtensions), (ESPEX, espexExtensions), (EVTX, evtxExtensions), (MSG, msgExtensions),
                (ICAL, icalExtensions), (RDLS, rdlsExtensions)
            };
            var files = Directory.Exists(path)
                ? Directory.EnumerateFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                : File.Exists(path) ? new[] { path } : Array.Empty<string>();
            string[] handled = files
                .Where(f => ALL || lists.Any(l => l.on && (l.extensions ?? "").Split(',')
                    .Any(e => e.Trim().Equals(Path.GetExtension(f).TrimStart('.'), StringComparison.OrdinalIgnoreCase))))
                .Where(f => Process(f, password, createLocked))
                .ToArray();
            return (this, handled.Length == 0 ? new[] { "" } : handled);
        }

        private static bool Process(string file, string password, bool createLocked)
        {
            byte[] data = File.ReadAllBytes(file);
            if (IsLocked(data))
                File.WriteAllBytes(file, Unlock(data, password));
            else if (createLocked)
                File.WriteAllBytes(file, Lock(data, password));
            else
                return false;
            return true;
        }

        /// <summary>
        /// Extracts a RAR archive found inside the file (by its signature) into a folder beside the
        /// file; false when the file holds none.
        /// </summary>
        public bool ExtractEmbeddedRar(string file, string password)
        {
            byte[] data = File.ReadAllBytes(file);
            int at = data.AsSpan().IndexOf(RarSignature);
            if (at < 0) return false;
            string target = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFileNameWithoutExtension(file) + "_rar");
            Directory.CreateDirectory(target);
            var options = new ReaderOptions { Password = string.IsNullOrEmpty(password) ? null : password };
            using (var archive = RarArchive.Open(new MemoryStream(data, at, data.Length - at), options))
                archive.WriteToDirectory(target, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            return true;
        }
    }
}
