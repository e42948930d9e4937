using System.IO;
using EncryptionDecryption;

namespace ExtensionService
{
    public static class Unlocker
    {
        /// <summary>
        /// Writes the unlocked content of the source (a plain copy when it is not locked) to
        /// targetDir under the same name and returns that path.
        /// </summary>
        public static string doUnlockFile(string sourceFile, string targetDir, string password)
        {
            Directory.CreateDirectory(targetDir);
            byte[] data = File.ReadAllBytes(sourceFile);
            string target = Path.Combine(targetDir, Path.GetFileName(sourceFile));
            File.WriteAllBytes(target, EncrDecr.IsLocked(data) ? EncrDecr.Unlock(data, password) : data);
            return target;
        }
    }
}
