using System;
using System.IO;
using System.Windows.Forms;
namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// setup - folders, logs, etc...Each Application will have a unique configuration
    /// </summary>
    public abstract class Configuration
    {
        /// <summary>
        /// This generates a unique private folder for each crashReporter(APP)
        /// </summary>
        public abstract FileInfoData Generate();
    }

    /// <summary>
    /// This is the defaukt Configuration.
    /// It creates temporary folders, all the files needed for each application, 
    /// options to exit the application after crash, options to serialize the data
    /// Configuration for QBW Client
    /// </summary>
    public class DefaultConfiguration : Configuration
    {
        /// <summary>
        /// This method generates all the needed files - Crash Report Data (config variables
        /// </summary>
        public override FileInfoData Generate()
        {
            // A new FileInfoData is built on each call, with a millisecond timestamp in the folder
            // name so that every run gets its own folder.
            FileInfoData Config = new FileInfoData();
            string currentTimeStamp, tempFolderpath;

            // For example, 2:03:04.005 PM on the fourth of May in year 2021 gives
            // 20210504140304005.
            currentTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            tempFolderpath = Path.GetTempPath();
            // Path.GetTempPath ends with a backslash, so the joined path has a doubled separator,
            // which Windows accepts.
            Config.FolderPath = string.Format("{0}\\QBWinClient_{1}", tempFolderpath, currentTimeStamp);
            // SystemInformation is left out of this list, so no system data file is written by
            // default.
            Config.IncludeFiles = new InculdeFileList[] { InculdeFileList.UserInformation,
                                                           InculdeFileList.ProcessInformation,
                                                           InculdeFileList.ExceptionInformation,
                                                           InculdeFileList.CrashDumpInformation, 
                                                           InculdeFileList.ScreenShot 
                                                         };
            Config.FileOutputType = FileOutputType.XML;
            Config.FileInputType = FileInputType.XML;
            Config.DumpType = DumpTypeFlag.Normal;
            Config.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
            Config.SendMode = SendMode.POST;
            Config.ApplicationExitMode = ExecutionFlow.BreakExecution;
            // The zip sits beside the folder, not inside it, so compressing the folder does not
            // include the zip.
            Config.CompressedCrashReportFilePath = Config.FolderPath + ".ZIP";

            return Config;
        }
    }
}
