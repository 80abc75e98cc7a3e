using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using CrashSite;
using Intuit.FenriVex.CrashReporter.UploadCrash;
using Intuit.FenriVex.QBOWinClient.CrashReporter;
using Xunit;

namespace QBOWinClient.Tests
{
    public class CrashReporterTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // Runs ReportCrashChild under Xvfb, with the crash site stand-in on a free local port and
        // the child's temp and app data folders in work; checks that the report's temp folder is
        // gone and returns what the child printed.
        static string ReportCrash(string work, string button, string comment)
        {
            // Binding to port 0 makes the system pick a free port. The listener is then stopped,
            // so the crash site can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The child reads CrashReportUrl from its own config file. The file is rewritten on
            // every run so that the URL carries this run's port.
            File.WriteAllText(Path.Combine(Bin, "ReportCrashChild.exe.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"CrashReportUrl\" value=\"http://localhost:" + port + "/j/sfloop\"/></appSettings></configuration>");
            Directory.CreateDirectory(Path.Combine(work, "tmp"));

            using (new CrashSiteServer("http://localhost:" + port + "/", Path.Combine(work, "site")))
            {
                // The button to press and the comment are passed as arguments, with the comment
                // quoted so it can contain spaces. The -a option makes xvfb-run pick a free
                // display number.
                var psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + Path.Combine(Bin, "ReportCrashChild.exe") + "\" " + button + " \"" + comment + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                psi.EnvironmentVariables["MONO_IOMAP"] = "all"; // the reporter builds Windows paths
                psi.EnvironmentVariables["TMPDIR"] = Path.Combine(work, "tmp");
                // Under Mono the application data folder comes from XDG_CONFIG_HOME. So the client
                // log the first test writes under work/appdata/Intuit is where the reporter looks.
                psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(work, "appdata");
                using (var p = Process.Start(psi))
                {
                    // The wait is two minutes. A child still running after that is killed, so the
                    // test fails instead of hanging.
                    bool exited = p.WaitForExit(120000);
                    if (!exited) p.Kill();
                    Assert.True(exited);
                    string output = p.StandardOutput.ReadToEnd();
                    // The reporter's temp folder has QBWinClient_ in its name. Whichever button
                    // was pressed, no such entry may be left in TMPDIR.
                    Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(work, "tmp"), "*QBWinClient_*"));
                    return output;
                }
            }
        }

        [Fact]
        public void ReportCrash_Send_UploadsTheZippedReportWithTheCommentAndRemovesTheTempFolder()
        {
            string work = TestUtil.NewTempDir();
            string log = Path.Combine(work, "appdata", "Intuit", "QBWinClient", "Log", "QBWinclient.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "client log line");

            Assert.Contains("pressed sendButton", ReportCrash(work, "sendButton", "I clicked Save"));

            string site = Path.Combine(work, "site");
            var request = new XmlDocument();
            request.XmlResolver = null;
            request.Load(XmlReader.Create(Path.Combine(site, "1.xml"), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }));
            // The error code must be eight upper-case hex digits. The same code must also appear
            // in ExceptionInformation.XML, which ties the record to the archive.
            string crashCode = request.SelectSingleNode("//ReportInfo/ErrorCode").InnerText;
            Assert.Matches("^[0-9A-F]{8}$", crashCode);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(site, "1.zip")))
            {
                // Single throws when an entry is missing or appears twice, so each read also
                // checks that the archive holds exactly one entry of that name.
                Func<string, string> read = name => new StreamReader(zip.Entries.Single(e => e.Name == name).Open()).ReadToEnd();
                Assert.Contains("<UserComments>I clicked Save</UserComments>", read("UserInformation.XML"));
                // The start-up info must show the child's path followed by the button argument and
                // a space, ahead of the comment.
                Assert.Matches("<StartUpInfo>.*ReportCrashChild.exe.* sendButton ", read("ProcessInformation.XML"));
                string exception = read("ExceptionInformation.XML");
                Assert.Contains("<Message>Test crash</Message>", exception);
                Assert.Contains("<CrashCode>" + crashCode + "</CrashCode>", exception);
                Assert.Equal("client log line", read("QBWinclient.log"));
            }
        }

        // The report id was given, but the zip cannot be sent: the caller must keep the zip.
        // App.config points CrashReportUrl at the port used here.
        [Fact]
        public void Upload_WhenTheZipCannotBeSent_ReturnsNoReportId()
        {
            string work = TestUtil.NewTempDir();

            using (new CrashSiteServer("http://localhost:8091/", Path.Combine(work, "site")))
            {
                // The archive path does not exist, so the record is sent (1.xml appears) but the
                // zip upload fails and no ID comes back.
                string id = UploadCrashFactory.GetUploadCrashToVOC().AddRecord("f", "m", "1", "0000ABCD", "os", "Beta", "64", Path.Combine(work, "missing.zip"));

                Assert.True(File.Exists(Path.Combine(work, "site", "1.xml")));
                Assert.Equal("", id);
            }
        }

        // SerializeUserInputs rewrites UserInformation.XML over the first pass's file.
        [Fact]
        public void XmlReport_WrittenOverALongerFile_IsReadable()
        {
            string file = Path.Combine(TestUtil.NewTempDir(), "UserInformation.XML");
            // The 500 characters are longer than what the serializer writes. If the file were not
            // cut to the new length, leftover characters after the root element would make the
            // load fail.
            File.WriteAllText(file, new string('x', 500));
            // XMLSerializer is not public, so it is made through reflection with nonPublic set to
            // true and then used through its Serializer base type.
            var serializer = (Serializer)Activator.CreateInstance(typeof(Serializer).Assembly.GetType("Intuit.FenriVex.QBOWinClient.CrashReporter.XMLSerializer"), true);

            serializer.SerializeData("short", file);

            var doc = new XmlDocument();
            doc.Load(file);
            Assert.Equal("short", doc.DocumentElement.InnerText);
        }

        // With no client log file the report is sent without it.
        [Fact]
        public void ReportCrash_Send_WithoutTheClientLog_StillUploads()
        {
            string work = TestUtil.NewTempDir();

            // No log file is written here, so the app data folder does not even exist when the
            // reporter runs.
            Assert.Contains("pressed sendButton", ReportCrash(work, "sendButton", "no log"));

            Assert.True(File.Exists(Path.Combine(work, "site", "1.zip")));
        }

        [Fact]
        public void ReportCrash_DontSend_UploadsNothingAndRemovesTheTempFolder()
        {
            string work = TestUtil.NewTempDir();

            Assert.Contains("pressed dontSendButton", ReportCrash(work, "dontSendButton", "no"));

            // Pressing Don't Send must leave the site with no files at all, neither a record nor
            // an archive.
            Assert.Empty(Directory.GetFiles(Path.Combine(work, "site")));
        }
    }
}
