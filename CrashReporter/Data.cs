using System;
using System.Drawing.Imaging;
using System.Runtime.Serialization;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Serlizable Object
    /// </summary>
    public abstract class Data
    {

    }

    /// <summary>
    /// This Class contans information about the Exception.
    /// </summary>
    [DataContract]
    public class ExceptionData : Data
    {
        /// <summary>
        /// Get or Sets the Message.
        /// </summary>
        [DataMember]
        public string Message
        {
            // DataMember marks this for the JSON serializer; the XML serializer writes every
            // public property whether it is marked or not.
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Source.
        /// </summary>
        [DataMember]
        public string Source
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Stack Trace.
        /// </summary>
        [DataMember]
        public string StackTrace
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Target Site.
        /// </summary>
        [DataMember]
        public string TargetSite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the HRSULT.
        /// </summary>
        [DataMember]
        public string HRESULT
        {
            get;
            set;
        }

        // Unique Name of each exception
        public string FileName
        {
            // No DataMember attribute, so the JSON serializer skips this and the next three
            // properties, while XML output still includes them.
            get;
            set;
        }

        public string FunctionName
        {
            get;
            set;
        }

        public string LineNumber
        {
            get;
            set;
        }

        public string CrashCode
        {
            get;
            set;
        }
    }
    
    /// <summary>
    /// This Class Defines Process Information.
    /// </summary>
    [DataContract]
    public class ProcessData : Data
    {
        /// <summary>
        /// Gets or Sets the Process Name.
        /// </summary>
        [DataMember]
        public string ProcessName
        {
            // Every field here is stored as a preformatted string, so the serializers write the
            // values without knowing their types.
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Start Time.
        /// </summary>
        [DataMember]
        public string StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Start up Info.
        /// </summary>
        [DataMember]
        public string StartUpInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Handle Count.
        /// </summary>
        [DataMember]
        public string HandleCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Modules.
        /// </summary>
        [DataMember]
        public string Modules
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Threads.
        /// </summary>
        [DataMember]
        public string Threads
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the Total Processor Time.
        /// </summary>
        [DataMember]
        public string TotalProcessorTime
        {
            get;
            set;
        }

    }

    /// <summary>
    /// This Class Defines System Information.
    /// </summary>
    [DataContract]
    public class SystemData : Data
    {
        /// <summary>
        /// Gets or Sets the Operating System.
        /// </summary>
        [DataMember]
        public string OperatingSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the System Directory.
        /// </summary>
        [DataMember]
        public string SystemDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets a value whether the OS is 64 bit.
        /// </summary>
        [DataMember]
        public string Is64BitSystem
        {
            // Holds bool.ToString() output, "True" or "False".
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets Dot Net Version.
        /// </summary>
        [DataMember]
        public string DotNetVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the ScreenResolution.
        /// </summary>
        [DataMember]
        public string ScreenResolution
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This Class Defines the User Information.
    /// </summary>
    [DataContract]
    public class UserData : Data
    {
        /// <summary>
        /// Gets or Sets the User E-Mail.
        /// </summary>
        [DataMember]
        public string UserEMail
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the User Comments.
        /// </summary>
        [DataMember]
        public string UserComments
        {
            get;
            set;
        }
    }

    /// <summary>
    /// FileInfoData to store all the needed files and FolderPath and options to Serialize the Data.
    /// </summary>
    public class FileInfoData : Data
    {
        /// <summary>
        /// The order of this array sets the order in which the information files are generated.
        /// </summary>
        public InculdeFileList[] IncludeFiles
        {
            get;
            set;
        }   

        /// <summary>
        /// The working folder; every generated file lives under it, and it is deleted after the
        /// run.
        /// </summary>
        public string FolderPath
        {
            get;
            set;
        }

        public SendMode SendMode
        {
            get;
            set;
        }

        public DumpTypeFlag DumpType
        {
            get;
            set;
        }

        public ImageFormat ImageFormat
        {
            get;
            set;
        }

        public FileInputType FileInputType
        {
            get;
            set;
        }

        public FileOutputType FileOutputType
        {
            get;
            set;
        }

        public ExecutionFlow ApplicationExitMode
        {
            get;
            set;
        }

        /// <summary>
        /// FolderPath plus ".ZIP"; it is deleted only after a non-empty upload result or on
        /// failure.
        /// </summary>
        public string CompressedCrashReportFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// FileName for the CrashDump File.
        ///Not changed.
        /// </summary>
        public string CrashDumpFileName
        {
            // A fixed name inside FolderPath.
            get
            {
                return "CrashDump.dmp";            
            }
        }  
    }
}
