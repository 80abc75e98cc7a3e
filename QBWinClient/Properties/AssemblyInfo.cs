using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("QBWinClient")]
[assembly: AssemblyProduct("QBWinClient")]
[assembly: ComVisible(false)]

// UpdateHelper compares this version with the one in update.json.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

// Marks the exe as one the updater starts with its install, update and uninstall arguments.
[assembly: AssemblyMetadata("SquirrelAwareVersion", "1")]
