namespace Intuit.FenriVex.BizLogic.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using Intuit.FenriVex.BizLogic.Authentication;

    /// <summary>
    /// File encryption. The cache files are encrypted with the per-install key (UserInfo.EncKey):
    /// AES with the key and IV drawn by Rfc2898DeriveBytes from that key and a random salt, which
    /// is written in front of the encrypted bytes.
    /// The Constant* pair, for the files shipped hidden under the product's constant key (the menu
    /// XML and config.json), does nothing: no such file is read here, so callers go on as if
    /// there were none.
    /// </summary>
    public static class EncryptionHelpers
    {
        private const int SaltLength = 16;

        /// <summary>
        /// Makes the per-install key into UserInfo.EncKey when there is none yet (WindowManager
        /// reads it from the database first and stores it afterwards).
        /// </summary>
        public static string GetEncryptedKey()
        {
            if (string.IsNullOrEmpty(UserInfo.EncKey))
            {
                UserInfo.EncKey = Convert.ToBase64String(RandomBytes(32));
            }

            return UserInfo.EncKey;
        }

        public static void EncryptUsingRfc2898DeriveBytes(string sourceFile, string targetFile)
        {
            byte[] salt = RandomBytes(SaltLength);
            using (Aes aes = CreateAes(salt))
            using (FileStream target = File.Create(targetFile))
            {
                target.Write(salt, 0, salt.Length);
                using (CryptoStream encrypted = new CryptoStream(target, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (FileStream source = File.OpenRead(sourceFile))
                {
                    source.CopyTo(encrypted);
                }
            }
        }

        /// <summary>
        /// The target file is written only once the whole source has decrypted.
        /// </summary>
        public static void DecryptUsingRfc2898DeriveBytes(string sourceFile, string targetFile)
        {
            using (FileStream source = File.OpenRead(sourceFile))
            using (MemoryStream plain = new MemoryStream())
            {
                byte[] salt = new byte[SaltLength];
                source.Read(salt, 0, salt.Length);
                using (Aes aes = CreateAes(salt))
                using (CryptoStream decrypted = new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    decrypted.CopyTo(plain);
                }

                File.WriteAllBytes(targetFile, plain.ToArray());
            }
        }

        public static void ConstantEncryptUsingRfc2898DeriveBytes(string sourceFile, string targetFile)
        {
        }

        public static void ConstantDecryptUsingRfc2898DeriveBytes(string sourceFile, string targetFile)
        {
        }

        private static Aes CreateAes(byte[] salt)
        {
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(UserInfo.EncKey, salt))
            {
                Aes aes = Aes.Create();
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                return aes;
            }
        }

        private static byte[] RandomBytes(int length)
        {
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }
    }
}
