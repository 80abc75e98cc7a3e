// Stands in for Squirrel.Shell.ShellLink, the updater library's wrapper of the Windows shell's
// shortcut (.lnk) object. Plain stand-in: it keeps what is set and neither reads nor writes .lnk
// files, as there is no Windows shell here.
namespace Squirrel.Shell
{
    public class ShellLink
    {
        private string linkFile;

        public ShellLink()
        {
        }

        public ShellLink(string linkFile)
        {
            this.linkFile = linkFile;
        }

        public string Target { get; set; }

        public string IconPath { get; set; }

        public int IconIndex { get; set; }

        public string WorkingDirectory { get; set; }

        public string Description { get; set; }

        public string Arguments { get; set; }

        public void Save()
        {
            Save(linkFile);
        }

        public void Save(string linkFile)
        {
            this.linkFile = linkFile;
        }
    }
}
