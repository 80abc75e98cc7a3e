using System.Collections.Generic;
using System.Linq;

namespace Intuit.FenriVex.QBOWinClient.Common.Constants
{
    /// <summary>
    /// The URLs and settings read from config.json (and, in the render process, handed over by
    /// the browser process), by key.
    /// </summary>
    public static class URLConfig
    {
        public static Dictionary<string, string> URLMap = new Dictionary<string, string>();

        /// <summary>
        /// Sets the key; a key already present takes the new value.
        /// </summary>
        public static void AddToMap(string key, string value)
        {
            URLMap[key] = value;
        }

        /// <summary>
        /// The value of the key, or null when it is absent.
        /// </summary>
        public static string GetUrl(string key)
        {
            string value;
            return URLMap.TryGetValue(key, out value) ? value : null;
        }

        public static bool isKeyPresent(string key)
        {
            return URLMap.ContainsKey(key);
        }

        /// <summary>
        /// The value of the key as a list: split at commas, each item stripped of blanks, quotes
        /// and brackets (so a JSON array reads too), empty items dropped. Empty when absent.
        /// </summary>
        public static IReadOnlyList<string> GetList(string key)
        {
            string value = GetUrl(key);
            if (string.IsNullOrEmpty(value))
            {
                return new List<string>();
            }

            return value.Split(',')
                .Select(item => item.Trim(' ', '\t', '\r', '\n', '"', '[', ']'))
                .Where(item => item.Length > 0)
                .ToList();
        }
    }
}
