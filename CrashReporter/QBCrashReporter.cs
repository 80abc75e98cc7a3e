using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Intuit.FenriVex.CrashReporter.UploadCrash;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Entry point for the crash flow. It is not thread-safe, and its fields are overwritten on
    /// every call to ReportCrash.
    /// </summary>
    public class QBCrashReporter
    {
        // Singleton to access the crashreporter
        private static QBCrashReporter _Instance = null;

        // Members
        private string FileName { get; set; }
        /// <summary>
        /// Kept as a string because it is serialized and uploaded as text.
        /// </summary>
        private string LineNumber { get; set; }
        private string FunctionName { get; set; }
        private FileInfoData ConfigData { get; set; }
        private Exception InnerException { get; set; }
        private string UserEMail { get; set; }
        private string UserComments { get; set; }
        private string CrashCode { get; set; }        
       
        /// <summary>
        /// Constructor to init the environment.
        /// </summary>
        private QBCrashReporter()
        {
            ConfigData = null;
            InnerException = null;
            FileName = string.Empty;
            CrashCode = string.Empty;
            LineNumber = string.Empty;            
            FunctionName = string.Empty; 
                        
        }

        /// <summary>
        /// Singleton Pattern
        /// Intent is to access the Reporter through out the application.
        /// </summary>
        public static QBCrashReporter Instance
        {
            get 
            {
                // Lazy creation without locking; two threads can each build an instance.
                if (_Instance == null)
                {
                    _Instance = new QBCrashReporter();
                }

                return _Instance;
            }
            set 
            {
                // The public setter lets callers replace or clear the shared instance; setting it
                // to null causes a new one to be created on next access.
                _Instance = value;
            }
        }

        /// <summary>
        /// Method to handle the crash.
        /// </summary>       
        public void ReportCrash(Exception ex = null, [CallerMemberNameAttribute] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
        {
        
            // The caller-info attributes fill these at compile time from the calling site, unless
            // the caller passes them explicitly.
            FileName = filePath;
            InnerException = ex;
            LineNumber = lineNumber.ToString();
            FunctionName = memberName;

            GenerateCrashReport();

            // Kill ends the process at once, with no finally blocks or shutdown handlers, so
            // everything must be finished before this line.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Setting up the Crash Bed.
        /// </summary>
        private void SetupCrashBed()
        {
            try
            {
                Configuration config = new DefaultConfiguration();
                ConfigData = config.Generate();

                // Clears any leftover folder of the same name before creating a fresh one.
                if (Directory.Exists(ConfigData.FolderPath))
                {
                    Directory.Delete(ConfigData.FolderPath,true);
                }

                Directory.CreateDirectory(ConfigData.FolderPath);
            }
            catch (Exception)
            {
                //Failed.
            }
        }

        /// <summary>
        /// Serialize the User Inputs.
        /// </summary>
        private void SerializeUserInputs()
        {
            // Rewrites UserInformation.XML now that UserComments is set; the first pass ran before
            // the dialog, when the comments were still null.
            try
            {
                InculdeFileList fileInfo = InculdeFileList.UserInformation;
                Information information = GetInformation(fileInfo);

                Data data = information.Generate();
                // Same naming rule as GetFilePath, so this overwrites the earlier user file.
                string filePath = ConfigData.FolderPath + @"\" + fileInfo.ToString() + "." + ConfigData.FileOutputType.ToString();


                Serializer serializer = GetSerializer(ConfigData.FileOutputType);
                serializer.SerializeData(data, filePath);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            
        }

        /// <summary>
        /// Generates the Crash Report
        /// Collects all the needed Informations. 
        /// Launches the UI to get consent from user, packages the report (zip) and uploads it.
        /// </summary>
        private void GenerateCrashReport()
        {
            try
            {
                //1. Get config Data
                SetupCrashBed();

                CrashCode CCode = new CrashCode();
                // Uses FileName and LineNumber, so ReportCrash must set them before this call.
                CrashCode  = CCode.Generate(FileName, LineNumber);

                //2. Get the Required informations and generate .XML files.
                foreach (InculdeFileList fileInfo in ConfigData.IncludeFiles)
                {
                    // Each item becomes <FolderPath>\<enum name>.XML, for example
                    // ProcessInformation.XML.
                    string filePath = GetFilePath(fileInfo);
                    Serializer serializer = GetSerializer(ConfigData.FileOutputType);

                    Information information = GetInformation(fileInfo);

                    Data data = information.Generate();
                    // Dump and screenshot return null Data; the serializer's catch absorbs the
                    // resulting failure, and their files are written directly instead.
                    serializer.SerializeData(data, filePath);
                }               

                // 3. Show Crash UI                
               
                CrashUI crashUI = new CrashUI( ConfigData.FolderPath);

                // The upload runs only with the user's consent; any other result goes straight to
                // cleanup.
                if (System.Windows.Forms.DialogResult.OK == crashUI.ShowDialog())
                {
                    UserComments = crashUI.UserMessage;
                    SerializeUserInputs();

                    // copy the log file to the crash report folder.
                    string sourceLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Intuit\\QBWinClient\\Log\\QBWinclient.log";
                    string dstLogPath = ConfigData.FolderPath + "\\QBWinclient.log";
                    // A missing or locked log file is left out; the report is still sent.
                    try
                    {
                        System.IO.File.Copy(sourceLogPath, dstLogPath);
                    }
                    catch (IOException)
                    {
                    }

                    // Package the Zip file.
                    string osMode = "32";
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        osMode = "64";
                    }

                    //set to Beta version for the time being
                    string build = "Beta";

                    // Compress the crash report folder.
                    Compressor.CompressFolder(ConfigData.FolderPath, ConfigData.CompressedCrashReportFilePath);
    
                    // Upload
                    UploadCrashtoVOCSite uploader = UploadCrashFactory.GetUploadCrashToVOC();
                    // An empty result means failure; the zip is then left in the temp folder.
                    string message = uploader.AddRecord(FileName, FunctionName, LineNumber, CrashCode, Environment.OSVersion.ToString(), build, osMode, ConfigData.CompressedCrashReportFilePath);
                    if ( (message.Length > 0) && File.Exists(ConfigData.CompressedCrashReportFilePath) )
                    {
                        // Upload has string - successfull. Delete the zip file.
                        File.Delete(ConfigData.CompressedCrashReportFilePath);
                    } 
                } 
                
                // The folder is removed whether or not the user agreed.
                if (Directory.Exists(ConfigData.FolderPath))
                {
                    Directory.Delete(ConfigData.FolderPath, true);
                }          
            }                                
            catch (Exception)
            {
                //Clean up the folder if crash generation fails.

                if (Directory.Exists(ConfigData.FolderPath))
                {
                    // If ConfigData is null because setup failed, these lines throw out of the
                    // catch and escape to the caller.
                    Directory.Delete(ConfigData.FolderPath, true);
                }

                //deleting the compressed file if the folder removal is failed.
                if (File.Exists(ConfigData.CompressedCrashReportFilePath))
                {
                    File.Delete(ConfigData.CompressedCrashReportFilePath);
                }
            }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <param name="file">InculdeFileList element.</param>
        /// <returns>FilePath of the needed file.</returns>
        private string GetFilePath(InculdeFileList file)
        {
            string val = string.Empty;
            try
            {
                val = ConfigData.FolderPath + @"\" + file.ToString() + "." + ConfigData.FileOutputType.ToString();
            }
            catch (Exception)
            { 
                //Could not find the file.
            }

            return val;
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="outType">What type of Serializer. XML or JSON</param>
        /// <returns>Needed Serializer</returns>
        private Serializer GetSerializer(FileOutputType outType)
        {
            // Returns null for any FileOutputType other than JSON or XML.
            Serializer ser = null;
            switch (outType)
            {
                case FileOutputType.JSON:
                    {
                        ser = new JSONSerializer();
                        break;
                    }
                case FileOutputType.XML:
                    {
                        ser = new XMLSerializer();
                        break;
                    }
            }

            return ser;
        }

        /// <summary>
        /// Gets the needed Informations
        /// </summary>
        /// <param name="fileInfo">What kind of information is needed called within the needed inforamtion class</param>
        /// <returns>Needed Information</returns>
        private Information GetInformation(InculdeFileList fileInfo)
        {
            // Returns null for unlisted values, which makes the following Generate call throw.
            Information information = null;
            switch (fileInfo)
            {
                case InculdeFileList.CrashDumpInformation:
                    {
                        information = new CrashInformation(ConfigData.DumpType, ConfigData.FolderPath + @"\" + ConfigData.CrashDumpFileName);
                        break;
                    }
                case InculdeFileList.ExceptionInformation:
                    {
                        information = new ExceptionInformation(InnerException, FileName, LineNumber, FunctionName, CrashCode);
                        break;
                    }
                case InculdeFileList.ProcessInformation:
                    {
                        information = new ProcessInformation();
                        break;
                    }
                case InculdeFileList.ScreenShot:
                    {
                        // Always writes PNG to a fixed name; ConfigData.ImageFormat is not used
                        // here.
                        information = new ScreenshotInformation(ConfigData.FolderPath + @"\Screenshot.png", System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    }
                case InculdeFileList.SystemInformation:
                    {
                        information = new SystemInformation();
                        break;
                    }
                case InculdeFileList.UserInformation:
                    {
                        // UserEMail is never assigned in this class, and UserInformation ignores
                        // the value it is given.
                        information = new UserInformation(UserEMail, UserComments);
                        break;
                    }
            }

            return information;
        }
    }
}
