// Stands in for HttpClientExtras' OAuthTools (an outside library, not served here): a small
// working replacement of UrlEncodeStrict.
using System;
using System.Text;

namespace HttpClientExtras
{
    public static class OAuthTools
    {
        private const string Unreserved = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of every character but the unreserved ones of RFC 3986
        /// (letters, digits, "-", ".", "_", "~"), with upper-case hex digits.
        /// </summary>
        public static string UrlEncodeStrict(string value)
        {
            var encoded = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (b < 128 && Unreserved.IndexOf((char)b) >= 0)
                {
                    encoded.Append((char)b);
                }
                else
                {
                    encoded.Append('%').Append(b.ToString("X2"));
                }
            }
            return encoded.ToString();
        }
    }
}
