namespace Intuit.FenriVex.BizLogic.Security
{
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Names cache files after their URL.
    /// </summary>
    public static class HashGenerator
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 text in lower-case hex: the same for the same text, and made
        /// only of characters a file name may hold.
        /// </summary>
        public static string GenerateKey(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                StringBuilder key = new StringBuilder();
                foreach (byte b in sha256.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    key.Append(b.ToString("x2"));
                }

                return key.ToString();
            }
        }
    }
}
