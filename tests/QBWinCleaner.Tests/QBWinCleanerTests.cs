/*
 * Runs the built cleaner executable as a separate process in a temporary work folder, then checks
 * its effects. The first test checks that both client folders under the given install folder are
 * removed and that each deletion is written to QBWinCleaner.log in the working folder. The second
 * checks that a call with no argument is logged as invalid.
 */
using System.IO;
using Xunit;

namespace QBOWinClient.Tests
{
    public class QBWinCleanerTests
    {
        static readonly string Exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "QBWinCleaner.exe");

        [Fact]
        public void Main_DeletesClientAndUpdateFolders_AndLogsThem()
        {
            string work = TestUtil.NewTempDir();
            // The space in this folder name tests that the quoted path reaches the cleaner as one
            // argument rather than being split at the space.
            string install = Path.Combine(work, "install dir");
            foreach (var sub in new[] { "QBWinClient", "QBWinClientUpdate" })
            {
                Directory.CreateDirectory(Path.Combine(install, sub, "app-1.0"));
                File.WriteAllText(Path.Combine(install, sub, "app-1.0", "a.txt"), "x");
            }

            Assert.Equal(0, TestUtil.RunExe(Exe, "\"" + install + "\"", work));

            Assert.False(Directory.Exists(Path.Combine(install, "QBWinClient")));
            Assert.False(Directory.Exists(Path.Combine(install, "QBWinClientUpdate")));
            string log = File.ReadAllText(Path.Combine(work, "QBWinCleaner.log"));
            Assert.Contains("Deleted: " + Path.Combine(install, "QBWinClient"), log);
            Assert.Contains("Deleted: " + Path.Combine(install, "QBWinClientUpdate"), log);
        }

        [Fact]
        public void Main_WithNoArgument_LogsInvalidArguments()
        {
            string work = TestUtil.NewTempDir();

            TestUtil.RunExe(Exe, "", work);

            Assert.Contains("Invalid arguments", File.ReadAllText(Path.Combine(work, "QBWinCleaner.log")));
        }
    }
}
