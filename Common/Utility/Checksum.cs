using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Intuit.FenriVex.QBOWinClient.Common.Utility
{
    /// <summary>
    /// Checksums that show a setting or a downloaded JSON file was not altered.
    /// </summary>
    public class Checksum
    {
        // The JSON file carries its own checksum as "Checksum": "<hex>" (at any depth).
        private static readonly Regex checksumProperty = new Regex("\"Checksum\"\\s*:\\s*\"([0-9A-Fa-f]*)\"");

        private Checksum(bool isChecksumOk)
        {
            IsChecksumOk = isChecksumOk;
        }

        public bool IsChecksumOk { get; private set; }

        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 text.
        /// </summary>
        public static string GetChecksum(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// Checks the JSON text against the checksum it carries: the text with that value
        /// emptied ("Checksum": "") must hash (GetChecksum) to it. Text without a checksum is not
        /// OK.
        /// </summary>
        public static Checksum GenerateChecksumFromJsonContent(string jsonContent)
        {
            Match match = checksumProperty.Match(jsonContent);
            if (!match.Success || match.Groups[1].Length == 0)
            {
                return new Checksum(false);
            }

            Group value = match.Groups[1];
            string unsigned = jsonContent.Remove(value.Index, value.Length);
            return new Checksum(string.Equals(GetChecksum(unsigned), value.Value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
