/*
 * xUnit tests that build small zips in a temporary folder and run GameInstaller.Install and
 * InstalledVersion on them, checking the returned version, the extracted files, the progress
 * reports and the failures worded for the player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using launcher;
using Xunit;

namespace launcher.Tests
{
    public class GameInstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own fresh folder, and
        /// Dispose deletes it with everything inside.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("launcher-tests").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string MakeZip(params (string name, string text)[] entries)
        {
            string path = Path.Combine(dir, "game.zip");
            // ZipArchiveMode.Create opens the file with FileMode.CreateNew, so MakeZip can run
            // only once per test: a second call would find game.zip already there and throw.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var (name, text) in entries)
            {
                // Disposing the writer at the end of each pass closes the entry before the next
                // CreateEntry, because a zip being created can have only one entry open at a time.
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(text);
            }
            return path;
        }

        // Progress<T> posts to the thread pool; this one records synchronously.
        private class Recorder : IProgress<int>
        {
            public readonly List<int> Values = new();
            public void Report(int value) => Values.Add(value);
        }

        [Fact]
        public void InstallUnpacksTheZipAndReturnsItsVersion()
        {
            // The padded version text checks that Install trims it. With two entries, progress
            // goes 0, then 1*100/2 = 50, then 2*100/2 = 100.
            string zip = MakeZip(("version.txt", " 1.2.3\n"), ("Windows/Game.exe", "game"));
            // The folder does not exist yet, so Install has to create it itself.
            string installDir = Path.Combine(dir, "install");
            var progress = new Recorder();

            string version = GameInstaller.Install(zip, installDir, progress);

            Assert.Equal("1.2.3", version);
            Assert.Equal("game", File.ReadAllText(Path.Combine(installDir, "Windows", "Game.exe")));
            Assert.Equal(0, progress.Values[0]);
            Assert.Equal(100, progress.Values[^1]);
            Assert.Equal("1.2.3", GameInstaller.InstalledVersion(installDir));
        }

        [Fact]
        public void InstallRefusesBrokenDownloadsAndEmptyFolderHasNoVersion()
        {
            string notZip = Path.Combine(dir, "broken.zip");
            File.WriteAllText(notZip, "not a zip");
            // A text file is no zip, so OpenRead throws InvalidDataException, which Install wraps.
            Assert.Throws<GameInstaller.InstallException>(() => GameInstaller.Install(notZip, dir, new Recorder()));

            string noVersion = MakeZip(("Windows/Game.exe", "game"));
            // Install finds no version.txt and fails before it extracts any entry.
            Assert.Throws<GameInstaller.InstallException>(() => GameInstaller.Install(noVersion, dir, new Recorder()));

            Assert.Equal("", GameInstaller.InstalledVersion(Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName));
        }
    }
}
