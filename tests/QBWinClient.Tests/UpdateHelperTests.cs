using System;
using System.Configuration;
using System.IO;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.QBOWinClient.QBWinClient;
using Xunit;

namespace QBOWinClient.Tests
{
    /// <summary>
    /// UpdateHelper.DownloadFiles against a local update folder that the ServerUrl setting points
    /// at. Under Mono there is no public documents folder, so the helper's document folder is
    /// Intuit\QBWinClient under the current directory, which each test sets to a new folder.
    /// </summary>
    public class UpdateHelperTests
    {
        private const string NewVersion = "1.0.1.0";
        // config.json and menu files are encrypted in a real update; here they are only
        // downloaded, so opaque bytes stand in for them.
        private static readonly byte[] CurrentConfig = { 0x51, 0x02, 0xA3, 0x14 };
        private static readonly byte[] NewConfig = { 0x7E, 0x26, 0x00, 0xC9 };
        private static readonly byte[] Menu = { 0x03, 0xF1, 0x5B, 0x88 };

        // The settings are read once per process, so one update folder serves every test.
        private static readonly string updates = PointServerUrlAtNewFolder();
        private readonly string documents;

        public UpdateHelperTests()
        {
            // UpdateHelper reads its own version from "QBWinClient.Exe"; a case-sensitive file
            // system needs that name as a copy of the built QBWinClient.exe.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            if (!File.Exists(Path.Combine(bin, UpdateHelper.QB_WIN_CLIENT_EXE)))
            {
                File.Copy(Path.Combine(bin, "QBWinClient.exe"), Path.Combine(bin, UpdateHelper.QB_WIN_CLIENT_EXE));
            }

            Directory.SetCurrentDirectory(TestUtil.NewTempDir());
            documents = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Intuit\\QBWinClient"));

            string current = typeof(UpdateHelper).Assembly.GetName().Version.ToString();
            Write(Path.Combine(current, "config.json"), CurrentConfig);
            Write(Path.Combine(NewVersion, "config.json"), NewConfig);
            Write(Path.Combine(NewVersion, "Menus", "QBMenuDetails.xml"), Menu);
            Write(Path.Combine(NewVersion, "Resources", "Strings", "Resources.json"), "{\"StrToolbarTooltipBack\": \"Back\"}");
            Write(Path.Combine(NewVersion, "HelpPdfs", "Help.pdf"), "%PDF-1.4");
            Write(Path.Combine(NewVersion, "outside.xml"), Menu);
            Write(Path.Combine(NewVersion, "GlobalEntities.json"),
                "{\"version\": \"1\", \"Menus\": [\"QBMenuDetails.xml\", \"../outside.xml\"], \"Resources\": [\"Resources.json\"], \"HelpPdfs\": [\"Help.pdf\"]}");
        }

        [Fact]
        public void DownloadFiles_NewerSignedVersion_FetchesItsConfigAndGlobalEntities_InsideTheirFolders()
        {
            WriteUpdateJson(NewVersion, sign: true);

            UpdateHelper.DownloadFiles();

            Assert.True(File.Exists(Path.Combine(documents, "Install-Temp", "update.json")));
            Assert.Equal(NewConfig, File.ReadAllBytes(Path.Combine(documents, "Config", "config.json")));
            Assert.True(File.Exists(Path.Combine(documents, "Config", "GlobalEntities.json")));
            Assert.Equal(Menu, File.ReadAllBytes(Path.Combine(documents, "Menus", "QBMenuDetails.xml")));
            Assert.True(File.Exists(Path.Combine(documents, "Resources", "Strings", "Resources.json")));
            Assert.True(File.Exists(Path.Combine(documents, "HelpPdfs", "Help.pdf")));
            Assert.False(File.Exists(Path.Combine(documents, "outside.xml")));
            Assert.Equal(30, UpdateHelper.GetPollingPeriod());
            Assert.True(UpdateHelper.IsCritical);
        }

        [Fact]
        public void DownloadFiles_BadChecksum_KeepsToTheRunningVersion()
        {
            WriteUpdateJson(NewVersion, sign: false);

            UpdateHelper.DownloadFiles();

            Assert.Equal(CurrentConfig, File.ReadAllBytes(Path.Combine(documents, "Config", "config.json")));
            Assert.False(File.Exists(Path.Combine(documents, "Config", "GlobalEntities.json")));
            Assert.False(Directory.Exists(Path.Combine(documents, "Menus")));
        }

        private static string PointServerUrlAtNewFolder()
        {
            string folder = TestUtil.NewTempDir();
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
            config.AppSettings.Settings["ServerUrl"].Value = folder;
            config.AppSettings.Settings["ServerUrlChecksum"].Value = Checksum.GetChecksum(folder);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            return folder;
        }

        /// <summary>
        /// update.json with its checksum inside the UpdateInfo object: the hash of the text with
        /// the value emptied. Unsigned, the checksum is that of another version's text.
        /// </summary>
        private void WriteUpdateJson(string version, bool sign)
        {
            const string template = "{{\"UpdateInfo\": {{\"Version\": \"{0}\", \"PollIntervalInMinutes\": 30, \"Critical\": true, \"ReleaseNotes\": \"Fixes\", \"Checksum\": \"{1}\"}}}}";
            string signedVersion = sign ? version : "9.9.9.9";
            string checksum = Checksum.GetChecksum(string.Format(template, signedVersion, ""));
            Write("update.json", string.Format(template, version, checksum));
        }

        private void Write(string relativePath, object content)
        {
            string path = Path.Combine(updates, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (content is byte[])
            {
                File.WriteAllBytes(path, (byte[])content);
            }
            else
            {
                File.WriteAllText(path, (string)content);
            }
        }
    }
}
