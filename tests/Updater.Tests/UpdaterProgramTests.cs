using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Updater.Tests
{
    public class UpdaterProgramTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory("updater").FullName;

        public UpdaterProgramTests()
        {
            // The Updater built into one folder with the stand-in beside it, as the README has a user run it.
            foreach (var name in new[] { "Updater.dll", "Updater.runtimeconfig.json", "Updater.deps.json", "EvreZo.dll", "ICSharpCode.SharpZipLib.dll" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(folder, name));
            // Walks up from the test output until an ancestor holds stubs/VideoUrls.exe; if none
            // does, root becomes null and the loop throws.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "VideoUrls.exe")))
                root = root.Parent;
            File.Copy(Path.Combine(root.FullName, "stubs", "VideoUrls.exe"), Path.Combine(folder, "VideoUrls.exe"));
        }

        public void Dispose()
        {
            // Kills by name, which also reaches the copy the Updater restarted, since the test
            // holds no handle to it.
            foreach (var process in Process.GetProcesses().Where(p => p.ProcessName.Contains("VideoUrls")))
                process.Kill();
            Directory.Delete(folder, true);
        }

        string VideoUrlsLog => Path.Combine(folder, "VideoUrls.log");

        /// <summary>
        /// Reads the Updater's Caldanix_System daily log from the SimpleLog folder inside the
        /// temporary folder.
        /// </summary>
        string SystemLog() => File.ReadAllText(SimpleLogTests.Daily(Path.Combine(folder, "SimpleLog"), "Caldanix_System"));

        void RunUpdater(string zip)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder };
            start.ArgumentList.Add(Path.Combine(folder, "Updater.dll"));
            start.ArgumentList.Add(zip);
            using var updater = Process.Start(start);
            // Gives the Updater up to 60 seconds to stop the app, unpack the zip and restart the
            // app.
            Assert.True(updater.WaitForExit(60000));
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds, then checks once more for the
        /// result.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void StopsTheAppUnpacksTheZipBesideItselfAndStartsTheAppAgain()
        {
            var zip = Path.Combine(folder, "update.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("new.txt").Open())) writer.Write("top");
                using (var writer = new StreamWriter(archive.CreateEntry("sub/deep.txt").Open())) writer.Write("deep");
            }
            using var first = Process.Start(new ProcessStartInfo(Path.Combine(folder, "VideoUrls.exe")) { WorkingDirectory = folder });
            // The log file appearing shows the app is running before the Updater tries to stop it.
            Assert.True(WaitFor(() => File.Exists(VideoUrlsLog)));

            RunUpdater(zip);

            Assert.True(first.WaitForExit(5000));
            Assert.Equal("top", File.ReadAllText(Path.Combine(folder, "new.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(folder, "sub", "deep.txt")));
            // A second log line is taken as the app's second start.
            Assert.True(WaitFor(() => File.ReadAllLines(VideoUrlsLog).Length == 2));
            Assert.Contains($" Updater 参数1  值[{zip}]", SystemLog());
        }

        [Fact]
        public void AZipThatIsNotAZipIsLoggedAndTheStoppedAppIsStartedAgain()
        {
            var zip = Path.Combine(folder, "broken.zip");
            // A text file named .zip makes unpacking fail.
            File.WriteAllText(zip, "not a zip");
            using var first = Process.Start(new ProcessStartInfo(Path.Combine(folder, "VideoUrls.exe")) { WorkingDirectory = folder });
            Assert.True(WaitFor(() => File.Exists(VideoUrlsLog)));

            RunUpdater(zip);

            Assert.True(first.WaitForExit(5000));
            // The failure is logged, yet the app is still stopped and started again.
            Assert.Contains(" Updater  错误[", SystemLog());
            Assert.True(WaitFor(() => File.ReadAllLines(VideoUrlsLog).Length == 2));
        }
    }
}
