// Stands in for Squirrel.Windows' ReleaseEntry and UpdateInfo (the updater library, not served
// here). A release list (RELEASES) has one line per package: "SHA1 filename size", where the file
// name is "<id>-<version>[-full|-delta].nupkg".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NuGet;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public SemanticVersion Version { get; private set; }

        internal string SHA1 { get; private set; }

        internal string Filename { get; private set; }

        internal long Filesize { get; private set; }

        internal bool IsDelta { get; private set; }

        internal static List<ReleaseEntry> ParseReleaseFile(string releaseFile)
        {
            var entries = new List<ReleaseEntry>();
            foreach (string line in releaseFile.TrimStart('\uFEFF').Split('\n'))
            {
                string[] parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                {
                    continue;
                }

                string name = Path.GetFileNameWithoutExtension(parts[1]);
                entries.Add(new ReleaseEntry
                {
                    SHA1 = parts[0],
                    Filename = parts[1],
                    Filesize = Int64.Parse(parts[2]),
                    IsDelta = name.EndsWith("-delta", StringComparison.OrdinalIgnoreCase),
                    // The version follows the package id: the first "-<digits>.<digits>" of the name.
                    Version = SemanticVersion.Parse(Regex.Match(Regex.Replace(name, "-(full|delta)$", "", RegexOptions.IgnoreCase), @"-(\d+(\.\d+)+.*)$").Groups[1].Value)
                });
            }
            return entries;
        }
    }

    public class UpdateInfo
    {
        internal UpdateInfo(List<ReleaseEntry> releasesToApply)
        {
            ReleasesToApply = releasesToApply;
        }

        public List<ReleaseEntry> ReleasesToApply { get; private set; }
    }
}
