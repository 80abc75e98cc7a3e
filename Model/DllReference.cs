/*
 * Loads a name-to-value string map from DllReference.json in the executable's directory into one
 * static dictionary shared by the whole process.
 */
using System.IO;
using System.Collections.Generic;
using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace Intuit.FenriVex.QBOWinClient.Model
{
    public class DllReference
    {
        /// <summary>
        /// Stays null until Initialize runs, so readers must call Initialize first.
        /// </summary>
        public static Dictionary<string, string> ReferencesDictionary { get; set; }

        public static void Initialize()
        {
            string jsonFilePath = Path.Combine(UtilityMethods.GetQBWinClientExePath(), "DllReference.json");
            ReferencesDictionary = JsonFileUtility.ReadStringResources(jsonFilePath);
        }
    }
}
