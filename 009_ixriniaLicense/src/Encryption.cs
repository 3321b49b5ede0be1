using System;
using System.Security.Cryptography;
using System.Text;

namespace ixrinia.License
{
    /// <summary>
    /// Decrypts the server unlock codes: Base64 text holding a Triple DES block (ECB, PKCS7)
    /// whose key is the MD5 hash of the licence file password.
    /// </summary>
    public class Encryption
    {
        private readonly byte[] m_Key;

        public Encryption(string password)
        {
            using (var md5 = MD5.Create())
            {
                m_Key = md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty));
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException when the text is not such a block.
        /// </summary>
        public byte[] DecryptBytes(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted.Trim());
            using (var tripleDes = TripleDES.Create())
            {
                tripleDes.Key = m_Key;
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
