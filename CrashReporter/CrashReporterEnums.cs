namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// The information files a crash report can hold; each name, with the output type as its
    /// extension, is the file name in the report folder.
    /// </summary>
    public enum InculdeFileList
    {
        UserInformation,
        ProcessInformation,
        ExceptionInformation,
        CrashDumpInformation,
        ScreenShot,
        SystemInformation
    }

    /// <summary>
    /// Format the information files are written in; its name is the file extension.
    /// </summary>
    public enum FileOutputType
    {
        XML,
        JSON
    }

    /// <summary>
    /// Format the information files are read in.
    /// </summary>
    public enum FileInputType
    {
        XML
    }

    /// <summary>
    /// The MINIDUMP_TYPE passed to MiniDumpWriteDump.
    /// </summary>
    public enum DumpTypeFlag : uint
    {
        Normal = 0
    }

    /// <summary>
    /// How the report is sent to the crash site.
    /// </summary>
    public enum SendMode
    {
        POST
    }

    /// <summary>
    /// What happens to the application after the report.
    /// </summary>
    public enum ExecutionFlow
    {
        BreakExecution
    }
}
