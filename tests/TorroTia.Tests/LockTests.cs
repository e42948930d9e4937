/*
 * Checks locking and unlocking on real files. Locked encrypts a new text file in place with
 * EncrDecr and confirms its content changed, and FileProtectionViewModel.Unlock must reverse that.
 * Unlock returns a flag and a path, and the tests pin down both for a single file, a folder, a
 * missing path and a wrong password. The last test locks with LockService.LockFilesOrFolders and
 * restores with Unlock, so the two must agree on the file format.
 */
using System;
using System.IO;
using TorroTia.ViewModels;
using Xunit;

namespace TorroTia.Tests
{
    public class LockTests
    {
        private static string Locked(string dir, string name, string text, string password)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            new EncryptionDecryption.EncrDecr(file, password).EncryptFile(file, password);
            Assert.NotEqual(text, File.ReadAllText(file));
            return file;
        }

        [Fact]
        public void UnlockOfALockedFileRestoresItAndCopiesItToTheTempFolder()
        {
            string file = Locked(Directory.CreateTempSubdirectory().FullName, "report.txt", "secret text", "pw");

            var (ok, result) = new FileProtectionViewModel().Unlock(file, "pw");

            Assert.True(ok);
            Assert.Equal(Path.GetFullPath(file), result);
            Assert.Equal("secret text", File.ReadAllText(file));
            // The copy's folder name is "temp_" plus the hex hash of the path string. String
            // hashes can differ between processes, so the test recomputes the hash within the same
            // run.
            string copy = Path.Combine(Path.GetTempPath(), "temp_" + file.GetHashCode().ToString("X"), "report.txt");
            Assert.Equal("secret text", File.ReadAllText(copy));
        }

        [Fact]
        public void UnlockWithAWrongPasswordFailsAndLeavesTheFileLocked()
        {
            string file = Locked(Directory.CreateTempSubdirectory().FullName, "report.txt", "secret text", "pw");

            // A wrong password throws rather than returning false, and the file stays encrypted.
            Assert.Throws<InvalidOperationException>(() => new FileProtectionViewModel().Unlock(file, "wrong"));
            Assert.NotEqual("secret text", File.ReadAllText(file));
        }

        [Fact]
        public void UnlockOfAFolderUnlocksItsFilesAndReportsTheFirstWithoutAnEmbeddedArchive()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The locked file sits one level down, in sub, so unlocking the parent folder must
            // reach it there.
            string file = Locked(Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName, "a.txt", "alpha", "pw");

            // The flag comes back false for the folder even though its file is restored, and the
            // path names that file.
            var (ok, result) = new FileProtectionViewModel().Unlock(dir, "pw");

            Assert.False(ok);
            Assert.Equal(Path.GetFullPath(file), result);
            Assert.Equal("alpha", File.ReadAllText(file));
        }

        [Fact]
        public void UnlockOfAMissingPathOrAFolderWithNothingLocked()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string missing = Path.Combine(dir, "none.txt");
            // A missing path returns false with the path unchanged instead of throwing, while a
            // folder holding only plain files throws.
            Assert.Equal((false, missing), new FileProtectionViewModel().Unlock(missing, "pw"));

            File.WriteAllText(Path.Combine(dir, "plain.txt"), "plain");
            var ex = Assert.Throws<InvalidOperationException>(() => new FileProtectionViewModel().Unlock(dir, "pw"));
            Assert.Contains("No File(s) for Decryption found!", ex.Message);
        }

        [Fact]
        public void LockFilesOrFoldersLocksTheFileOnlyWhenItLocksAllWithoutRecursion()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "alpha");
            string e = "txt";
            // Every other flag is true and each extension argument is "txt", so only recursive and
            // lockAll vary.
            LockService.LockService.LockResult Lock(bool recursive, bool lockAll)
                => new LockService.LockService().LockFilesOrFolders(new[] { file }, "pw", recursive, lockAll,
                    true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
                    e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e, e);
            // For these three combinations nothing is locked: both paths echo the file,
            // LockedFiles holds one empty string and the text is unchanged.
            foreach (var (recursive, lockAll) in new[] { (true, true), (true, false), (false, false) })
            {
                var result = Lock(recursive, lockAll);

                Assert.Equal(file, result.DirectoryPath);
                Assert.Equal(file, result.FilePath);
                Assert.Equal(new[] { "" }, result.LockedFiles);
                Assert.Equal("alpha", File.ReadAllText(file));
            }

            // Only the non-recursive call with lockAll set locks the file, and Unlock then
            // restores the original text.
            Assert.Equal(new[] { file }, Lock(false, true).LockedFiles);
            Assert.NotEqual("alpha", File.ReadAllText(file));
            new FileProtectionViewModel().Unlock(file, "pw");
            Assert.Equal("alpha", File.ReadAllText(file));
        }
    }
}
