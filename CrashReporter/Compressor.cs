using System;
using System.IO;
using System.IO.Compression;
namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Thin wrappers over ZipFile that swallow every exception, so callers cannot tell whether the
    /// zip was written.
    /// </summary>
    public static class Compressor
    {
        /// <summary>
        /// The function compresses the folder in the given path.
        /// The compressed folder can be found in the ZipFilePath(output)
        /// </summary>
        /// <param name="FolderPath">The path of the folder.</param>
        /// <param name="ZipFilePath">The zip file path.</param>
        public static void CompressFolder(string FolderPath, string ZipFilePath)
        {
            try
            {
                // Throws when ZipFilePath already exists; the catch hides that too.
                ZipFile.CreateFromDirectory(FolderPath, ZipFilePath);
            }
            catch (Exception)
            {
                // Failed to Compress the . File doesnt Exist.
            }
        }

        /// <summary>
        /// Extracts the zipped folder.
        /// The extracted folder can be found in the DestFolderPath(output)
        /// </summary>
        /// <param name="ZipFilePath">The zip file path.</param>
        /// <param name="DestFolderPath">The dest folder path.</param>
        public static void ExtractFolder(string ZipFilePath, string DestFolderPath)
        {
            try
            {
                // Throws when a target file already exists; the error is swallowed and no files
                // are written.
                ZipFile.ExtractToDirectory(ZipFilePath, DestFolderPath);
            }
            catch (Exception)
            {
                //Failed to extract the folder
            }
        }
    }
}
