namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// The update installed in this run, kept by the updater for the update dialog.
    /// </summary>
    public static class NewUpdateInfo
    {
        /// <summary>
        /// Shared by the whole process: each setter overwrites the last value, and the string
        /// getters give null until their setter has run.
        /// </summary>
        private static bool isNewUpdateCritical;
        private static string newVersion;
        private static string newReleaseNotes;

        public static void SetIsNewUpdateCritical(bool isCritical)
        {
            isNewUpdateCritical = isCritical;
        }

        public static void SetNewVersion(string version)
        {
            newVersion = version;
        }

        public static string GetNewVersion()
        {
            return newVersion;
        }

        public static void SetNewReleaseNotes(string releaseNotes)
        {
            newReleaseNotes = releaseNotes;
        }

        public static string GetNewReleaseNotes()
        {
            return newReleaseNotes;
        }
    }
}
