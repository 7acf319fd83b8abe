using System;
using System.IO;
using System.IO.Compression;

namespace launcher
{
    /// <summary>
    /// Unpacks the downloaded game zip into the install folder. Runs on a worker thread.
    /// </summary>
    public static class GameInstaller
    {
        private const string VersionFile = "version.txt";

        /// <summary>
        /// A failure whose message is written for the player: MainWindow shows it as it is.
        /// </summary>
        public class InstallException : Exception
        {
            public InstallException(string message, Exception? inner = null) : base(message, inner) { }
        }

        /// <summary>
        /// Extracts every entry of the zip into installDir, overwriting what is there, reports 0 to
        /// 100 as it goes, and returns the game's version from version.txt at the zip's root.
        /// </summary>
        public static string Install(string zipPath, string installDir, IProgress<int> progress)
        {
            ZipArchive zip;
            try
            {
                zip = ZipFile.OpenRead(zipPath);
            }
            catch (InvalidDataException ex)
            {
                throw new InstallException("The download is damaged. Press Install to try again.", ex);
            }

            using (zip)
            {
                ZipArchiveEntry? versionEntry = zip.GetEntry(VersionFile);
                if (versionEntry == null)
                    throw new InstallException("The download holds no game version. Press Install to try again.");
                string version;
                using (var reader = new StreamReader(versionEntry.Open()))
                    version = reader.ReadToEnd().Trim();

                progress.Report(0);
                int done = 0;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(installDir, entry.FullName));
                    // Entries whose name ends in a slash are folders.
                    if (entry.Name.Length == 0)
                        Directory.CreateDirectory(target);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                        entry.ExtractToFile(target, overwrite: true);
                    }
                    progress.Report(++done * 100 / zip.Entries.Count);
                }
                return version;
            }
        }

        /// <summary>
        /// The trimmed text of installDir's version.txt, or "" when no game is installed there.
        /// </summary>
        public static string InstalledVersion(string installDir)
        {
            string path = Path.Combine(installDir, VersionFile);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
    }
}
