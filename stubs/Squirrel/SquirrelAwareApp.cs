// Stands in for Squirrel.Windows' SquirrelAwareApp (the updater library, not served here): a small
// working replacement of HandleEvents as App.Main calls it. The updater starts the exe with
// "--squirrel-install <ver>", "--squirrel-updated <ver>" or "--squirrel-uninstall <ver>"; the
// matching callback runs and the process then ends, since such a launch only runs the hook.
using System;
using NuGet;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null, Action<Version> onAppUninstall = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 3)
            {
                return;
            }

            Action<Version> callback;
            switch (args[1])
            {
                case "--squirrel-install":
                    callback = onInitialInstall;
                    break;
                case "--squirrel-updated":
                    callback = onAppUpdate;
                    break;
                case "--squirrel-uninstall":
                    callback = onAppUninstall;
                    break;
                default:
                    return;
            }

            if (callback != null)
            {
                callback(SemanticVersion.Parse(args[2]).Version);
            }
            Environment.Exit(0);
        }
    }
}
