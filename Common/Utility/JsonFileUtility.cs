using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Intuit.FenriVex.QBOWinClient.Common.Logging;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    public static class JsonFileUtility
    {
        private static ILogService logService = new FileLogService(typeof(JsonFileUtility));

        /// <summary>
        /// Reads a JSON object of string values; a missing or unreadable file is logged and gives
        /// an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ReadStringResources(string jsonFilePath)
        {
            Dictionary<string, string> keyValuePairs = null;
            try
            {
                string json = File.ReadAllText(jsonFilePath);
                keyValuePairs = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
            }
            catch (Exception ex)
            {
                logService.Error("JsonFileUtility::ReadStringResources(), Unable to read the file:" + jsonFilePath + ", " + ex.Message);
            }
            return keyValuePairs ?? new Dictionary<string, string>();
        }
    }
}
