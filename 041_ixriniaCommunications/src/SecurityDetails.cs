/*
 * Holds a fixed snapshot of an encrypted connection's negotiated protocol, cipher, key strength,
 * key exchange and hash. A display string for each value is computed once, in the constructor.
 * FromSslStream reads these values from an SslStream. The private helpers turn the framework enums
 * into readable names; a cipher they don't list falls back to its upper-cased enum name, and an
 * unlisted exchange or hash value falls back to "Unknown".
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ixrinia.Communications
{
    /// <summary>
    /// Basic telnet(TN5250) encryption (SSL) information of a known client.
    /// </summary>
    public class SecurityDetails
    {
        public SslProtocols EncryptionProtocol { get; }

        public CipherAlgorithmType EncryptionAlgorithm { get; }

        public int KeyLength { get; }

        public ExchangeAlgorithmType KeyExchange { get; }

        public HashAlgorithmType MessageDigest { get; }

        public string EncryptionProtocolAsString { get; }

        public string EncryptionAlgorithmAsString { get; }

        public string KeyLengthAsString { get; }

        public string KeyExchangeAsString { get; }

        public string MessageDigestAsString { get; }

        /// <summary>
        /// Stores the raw values and derives each display string once, so the strings always match
        /// the values they came from.
        /// </summary>
        public SecurityDetails(SslProtocols protocols, CipherAlgorithmType cipherAlgorithm, int keyLength, ExchangeAlgorithmType keyExchangeAlgorithm, HashAlgorithmType hashAlgorithm)
        {
            EncryptionProtocol = protocols;
            EncryptionAlgorithm = cipherAlgorithm;
            KeyLength = keyLength;
            KeyExchange = keyExchangeAlgorithm;
            MessageDigest = hashAlgorithm;

            EncryptionProtocolAsString = ProtocolToString(protocols);
            EncryptionAlgorithmAsString = AlgorithmToString(cipherAlgorithm);
            // For example, 256 gives "256 bits". Zero and negative values are formatted the same
            // way, without any check.
            KeyLengthAsString = $"{keyLength} bits";
            KeyExchangeAsString = ExchangeAlgorithmToString(keyExchangeAlgorithm);
            MessageDigestAsString = HashAlgorithmAsString(hashAlgorithm);
        }

        public static SecurityDetails FromSslStream(SslStream sslStream)
        {
            // CipherStrength becomes KeyLength.
            return new SecurityDetails(sslStream.SslProtocol,
                sslStream.CipherAlgorithm, sslStream.CipherStrength, sslStream.KeyExchangeAlgorithm, sslStream.HashAlgorithm);
        }

        private static string ProtocolToString(SslProtocols protocols)
        {
            if (protocols == SslProtocols.None)
                return "None";

            string result = string.Empty;
            // At most one TLS name is chosen, testing 1.0, then 1.1, then 1.2. At most one SSL
            // name is chosen, testing 2.0 then 3.0. The two names are joined with a slash, so
            // Tls12|Ssl3 gives "TLS 1.2/SSL 3.0". A value other than None that matches none of
            // these five flags gives an empty string.
            if ((protocols & SslProtocols.Tls) != 0)
                result = "TLS 1.0";
            else if ((protocols & SslProtocols.Tls11) != 0)
                result = "TLS 1.1";
            else if ((protocols & SslProtocols.Tls12) != 0)
                result = "TLS 1.2";

            if ((protocols & SslProtocols.Ssl2) != 0)
            {
                if (!string.IsNullOrEmpty(result))
                    result += "/";
                result += "SSL 2.0";
            }
            else if ((protocols & SslProtocols.Ssl3) != 0)
            {
                if (!string.IsNullOrEmpty(result))
                    result += "/";
                result += "SSL 3.0";
            }

            return result;
        }

        private static string AlgorithmToString(CipherAlgorithmType cipherAlgorithm)
        {
            switch (cipherAlgorithm)
            {
                case CipherAlgorithmType.None:
                    return "None";
                case CipherAlgorithmType.TripleDes:
                    return "3DES";
            }

            // Any other cipher uses its upper-cased enum name, so Aes256 becomes "AES256".
            return cipherAlgorithm.ToString().ToUpper();
        }

        private static string ExchangeAlgorithmToString(ExchangeAlgorithmType exchangeAlgorithm)
        {
            switch (exchangeAlgorithm)
            {
                case ExchangeAlgorithmType.None:
                    return "None";

                case ExchangeAlgorithmType.DiffieHellman:
                    return "Diffie Hellman";

                case ExchangeAlgorithmType.RsaKeyX:
                    return "RSA public-key exchange";

                case ExchangeAlgorithmType.RsaSign:
                    return "RSA public-key signature";
            }

            // Any exchange value not listed above maps to "Unknown".
            return "Unknown";
        }

        private static string HashAlgorithmAsString(HashAlgorithmType hashAlgorithm)
        {
            switch (hashAlgorithm)
            {
                case HashAlgorithmType.None:
                    return "None";

                case HashAlgorithmType.Md5:
                    return "MD5";

                case HashAlgorithmType.Sha1:
                    return "SHA-1";
            }

            // Only None, MD5 and SHA-1 are named; every other hash value gives "Unknown".
            return "Unknown";
        }
    }
}
