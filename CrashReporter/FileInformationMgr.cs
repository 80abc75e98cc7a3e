/*
 * Lists the files directly inside one folder, putting each one's name, byte size as text and
 * directory into a FileInformation entry.
 */
using System.Collections.Generic;
using System.IO;
namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    public class FileInformation
    {
        public string FileSize { get; set; }
        public string FileName { get; set; }
        public string FileDirectory { get; set; }
    }

    public class FileInformationMgr
    {
        // Extract the name, size of all the files in the folder(Input Folder Path)
        public List<FileInformation> ExtractFileInformation(string FolderPath)
        {
            List<FileInformation> Files = new List<FileInformation>();
            DirectoryInfo directory = new DirectoryInfo(FolderPath);
            // GetFiles does not recurse, so subfolders are left out; a missing folder throws here,
            // uncaught.
            FileInfo[] fileNames = directory.GetFiles();
            foreach (FileInfo FI in fileNames)
            {
                FileInformation tempFile = new FileInformation();
                tempFile.FileName = FI.Name;
                // The size is in bytes, e.g. a 2048-byte file gives "2048".
                tempFile.FileSize = FI.Length.ToString();
                tempFile.FileDirectory = FI.DirectoryName;
                Files.Add(tempFile);
            }
            return Files;
        }
    }
}
