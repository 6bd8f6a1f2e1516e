/*
 * Tests pin down where SimpleLog and BaseLog put their text and what each call returns. The
 * SimpleLog tests write through static writers and read back daily files under the test's base
 * directory. Those files are never removed there, so each entry carries a fresh GUID to make it
 * identifiable. The BaseLog tests work inside a temporary folder that is made for each test and
 * deleted afterwards. Daily and the exact header format are shared with the Updater tests.
 */
using System;
using System.IO;
using EvreZo.Infrastructure;
using Xunit;

namespace Updater.Tests
{
    public class SimpleLogTests
    {
        /// <summary>
        /// Builds the expected daily file name from the current local date, with month and day not
        /// zero-padded, followed by an underscore and the log name.
        /// </summary>
        internal static string Daily(string folder, string name)
        {
            var now = DateTime.Now;
            return Path.Combine(folder, $"{now.Year}-{now.Month}-{now.Day}_{name}.txt");
        }

        /// <summary>
        /// The exact first line the log code writes into every new daily file, with the log name
        /// between the asterisks.
        /// </summary>
        static string Header(string name) => $"================Caldanix==============***{name}***===";

        [Fact]
        public void EachLogLandsInItsOwnDailyFileUnderSimpleLog()
        {
            // The daily files grow across runs, so the GUID makes the last line identifiable as
            // this run's entry.
            var marker = Guid.NewGuid().ToString();
            SimpleLog.WriteSysLog(marker + "sys");
            SimpleLog.WriteLog(marker + "log");
            SimpleLog.WriteTaskLog(marker + "task");
            SimpleLog.WriteUpdateCacheLog(marker + "cache");

            var folder = Path.Combine(AppContext.BaseDirectory, "SimpleLog");
            // Pairs each file name with its writer's suffix; WriteLog lands in Caldanix_System,
            // while WriteSysLog lands in a separate System file.
            foreach (var (name, content) in new[] { ("System", "sys"), ("Caldanix_System", "log"), ("Caldanix_Task", "task"), ("Caldanix_UpdateCache", "cache") })
            {
                var lines = File.ReadAllLines(Daily(folder, name));
                Assert.Equal(Header(name), lines[0]);
                // Each entry ends with a tab and a label, followed by the message.
                Assert.EndsWith("\t内容:" + marker + content, lines[^1]);
            }
        }

        [Fact]
        public void ASubfolderEntryLandsInItsOwnFolder()
        {
            // A new GUID subfolder guarantees new files, so index 1 is the first entry right after
            // the header.
            var sub = Guid.NewGuid().ToString();
            SimpleLog.WriteLog("log", sub);
            SimpleLog.WriteTaskLog("task", sub);
            SimpleLog.WriteUpdateCacheLog("cache", sub);

            var folder = Path.Combine(AppContext.BaseDirectory, "SimpleLog", sub);
            Assert.EndsWith("log", File.ReadAllLines(Daily(folder, "Caldanix_System"))[1]);
            Assert.EndsWith("task", File.ReadAllLines(Daily(folder, "Caldanix_Task"))[1]);
            Assert.EndsWith("cache", File.ReadAllLines(Daily(folder, "Caldanix_UpdateCache"))[1]);
        }
    }

    public class BaseLogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder, and
        /// Dispose removes it recursively.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("baselog").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void CreateLogWritesTheHeaderOnceAndWriteLogAppends()
        {
            var path = Path.Combine(folder, "a.txt");
            Assert.True(BaseLog.createLog(path, "head", false));
            Assert.True(BaseLog.writeLog(path, "one"));
            // With overwrite false, an existing file is left as it is, yet the call still reports
            // true.
            Assert.True(BaseLog.createLog(path, "other", false));
            Assert.Equal(new[] { "head", "one" }, File.ReadAllLines(path));

            Assert.True(BaseLog.createLog(path, "anew", true));
            Assert.Equal(new[] { "anew" }, File.ReadAllLines(path));

            var missing = Path.Combine(folder, "missing.txt");
            // writeLog only appends to an existing file: it returns false and creates nothing.
            Assert.False(BaseLog.writeLog(missing, "one"));
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void WriteOperLogKeepsOneDailyFilePerUser()
        {
            // The folder is passed with a trailing separator, and the result is read back from
            // Daily in that folder.
            BaseLog.writeOperLog("user", folder + "/", "one");
            BaseLog.writeOperLog("user", folder + "/", "two");

            var lines = File.ReadAllLines(SimpleLogTests.Daily(folder, "user"));
            Assert.Equal(new[] { "================Caldanix==============***user***===", "one", "two" }, lines);
        }

        [Fact]
        public void ReadStringReadsTheWholeTextOrItsBody()
        {
            var path = Path.Combine(folder, "page.html");
            // The file uses bare \n, but the expected text uses the platform newline, so
            // readString rebuilds the lines.
            File.WriteAllText(path, "head\n<body>in\nside</body>\ntail\n");

            var nl = Environment.NewLine;
            Assert.Equal($"head{nl}<body>in{nl}side</body>{nl}tail{nl}", BaseLog.readString(path, true));
            // Passing false returns only the text between the body tags, without the tags.
            Assert.Equal($"in{nl}side", BaseLog.readString(path, false));
        }

        [Fact]
        public void WriteAllStringCreatesOnlyWhenAskedAndReplaces()
        {
            var path = Path.Combine(folder, "all.txt");
            // Returns -1 when the file is absent and creation was not requested, and 1 when the
            // text is written.
            Assert.Equal(-1, BaseLog.writeAllString(path, "text", false));
            Assert.False(File.Exists(path));

            Assert.Equal(1, BaseLog.writeAllString(path, "text", true));
            Assert.Equal("text", File.ReadAllText(path));

            Assert.Equal(1, BaseLog.writeAllString(path, "new", false));
            Assert.Equal("new", File.ReadAllText(path));
        }

        [Fact]
        public void WriteTxtFileCreatesFoldersAndNeverOverwrites()
        {
            var path = Path.Combine(folder, "x", "y", "note.txt");
            Assert.Equal(path, BaseLog.WriteTxtFile(path, "first"));

            // When the target exists, a second call writes to a different "note…txt" file in the
            // same folder and leaves the first file untouched.
            var second = BaseLog.WriteTxtFile(path, "second");
            Assert.NotEqual(path, second);
            Assert.Equal(Path.GetDirectoryName(path), Path.GetDirectoryName(Path.GetFullPath(second)));
            Assert.StartsWith("note", Path.GetFileName(second));
            Assert.EndsWith(".txt", second);
            Assert.Equal("first" + Environment.NewLine, File.ReadAllText(path));
            Assert.Equal("second" + Environment.NewLine, File.ReadAllText(second));
        }
    }
}
