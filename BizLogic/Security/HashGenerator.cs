namespace Intuit.FenriVex.BizLogic.Security
{
    using Intuit.FenriVex.QBOWinClient.Common.Utility;

    /// <summary>
    /// Names cache files after their URL.
    /// </summary>
    public static class HashGenerator
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 text in lower-case hex (Checksum.GetChecksum): the same for the
        /// same text, and made only of characters a file name may hold.
        /// </summary>
        public static string GenerateKey(string text)
        {
            return Checksum.GetChecksum(text);
        }
    }
}
