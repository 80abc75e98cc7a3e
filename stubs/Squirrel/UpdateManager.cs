// Stands in for Squirrel.Windows' UpdateManager (the updater library, not served here): a small
// working replacement of the members App calls. The release folder or URL holds a RELEASES list and
// the .nupkg files it names. Packages are downloaded to <RootAppDirectory>\packages and a full
// package's lib/<tfm>/ files are unpacked to <RootAppDirectory>\app-<major.minor.build.revision>,
// the folder App starts after an update. Delta packages are not applied. Shortcuts are only
// handed to the ShellLink stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NuGet;
using Squirrel.Shell;

namespace Squirrel
{
    public enum ShortcutLocation
    {
        Desktop = 1
    }

    public class UpdateManager : IDisposable
    {
        private readonly string urlOrPath;

        public UpdateManager(string urlOrPath, string applicationName)
        {
            this.urlOrPath = urlOrPath;
            RootAppDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
        }

        public string RootAppDirectory { get; private set; }

        private string PackagesDirectory
        {
            get { return Path.Combine(RootAppDirectory, "packages"); }
        }

        /// <summary>
        /// The full releases newer than both the running exe and every app-&lt;version&gt; folder
        /// already unpacked.
        /// </summary>
        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.Run(() =>
            {
                string releaseFile;
                using (var client = new WebClient())
                {
                    releaseFile = client.DownloadString(ReleaseUri("RELEASES"));
                }
                SemanticVersion current = CurrentVersion();
                return new UpdateInfo(ReleaseEntry.ParseReleaseFile(releaseFile).Where(x => !x.IsDelta && x.Version > current).ToList());
            });
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(PackagesDirectory);
                using (var client = new WebClient())
                {
                    foreach (var release in releasesToDownload)
                    {
                        string target = Path.Combine(PackagesDirectory, Path.GetFileName(release.Filename));
                        client.DownloadFile(ReleaseUri(release.Filename), target);
                        if (new FileInfo(target).Length != release.Filesize || !String.Equals(GetSha1(target), release.SHA1, StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(target);
                            throw new InvalidDataException("Downloaded package does not match the release list: " + release.Filename);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Unpacks the highest release of the update (a full package holds the whole app) and
        /// returns the folder it went to.
        /// </summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo)
        {
            return Task.Run(() =>
            {
                var release = updateInfo.ReleasesToApply.OrderBy(x => x.Version).LastOrDefault();
                if (release == null)
                {
                    return null;
                }

                var version = release.Version.Version;
                string appDir = Path.GetFullPath(Path.Combine(RootAppDirectory, "app-" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision));
                using (var package = ZipFile.OpenRead(Path.Combine(PackagesDirectory, Path.GetFileName(release.Filename))))
                {
                    string libFolder = null;
                    foreach (var entry in package.Entries)
                    {
                        // lib/<tfm>/<path>; only the first target framework folder found is used.
                        string[] parts = Uri.UnescapeDataString(entry.FullName).Replace('\\', '/').Split(new[] { '/' }, 3);
                        if (parts.Length < 3 || parts[0] != "lib" || parts[2].Length == 0 || parts[2].EndsWith("/"))
                        {
                            continue;
                        }
                        libFolder = libFolder ?? parts[1];
                        if (parts[1] != libFolder)
                        {
                            continue;
                        }

                        string target = Path.Combine(appDir, parts[2]);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
                return appDir;
            });
        }

        /// <summary>
        /// Checks, downloads and applies the newest release in one go; null when there is none.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            var info = await CheckForUpdate().ConfigureAwait(false);
            var release = info.ReleasesToApply.OrderBy(x => x.Version).LastOrDefault();
            if (release != null)
            {
                await DownloadReleases(new[] { release }).ConfigureAwait(false);
                await ApplyReleases(info).ConfigureAwait(false);
            }
            return release;
        }

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly)
        {
            string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string target = Path.Combine(exeDir, exeName);
            var link = new ShellLink
            {
                Target = target,
                IconPath = target,
                IconIndex = 0,
                WorkingDirectory = exeDir,
                Description = Path.GetFileNameWithoutExtension(exeName)
            };
            link.Save(DesktopShortcutPath(exeName));
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            File.Delete(DesktopShortcutPath(exeName));
        }

        public void Dispose()
        {
        }

        private static string DesktopShortcutPath(string exeName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileNameWithoutExtension(exeName) + ".lnk");
        }

        /// <summary>
        /// A file beside RELEASES; the release location is a URL or a folder.
        /// </summary>
        private Uri ReleaseUri(string fileName)
        {
            Uri root;
            if (!Uri.TryCreate(urlOrPath, UriKind.Absolute, out root))
            {
                root = new Uri(Path.GetFullPath(urlOrPath));
            }
            return new Uri(new Uri(root.AbsoluteUri.TrimEnd('/') + "/"), fileName);
        }

        private SemanticVersion CurrentVersion()
        {
            var current = new SemanticVersion(Assembly.GetEntryAssembly().GetName().Version);
            if (Directory.Exists(RootAppDirectory))
            {
                foreach (string dir in Directory.GetDirectories(RootAppDirectory, "app-*"))
                {
                    SemanticVersion installed;
                    if (SemanticVersion.TryParse(Path.GetFileName(dir).Substring(4), out installed) && installed > current)
                    {
                        current = installed;
                    }
                }
            }
            return current;
        }

        private static string GetSha1(string file)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
