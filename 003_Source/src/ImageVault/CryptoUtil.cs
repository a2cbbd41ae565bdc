using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ImageVault
{
    /// <summary>
    /// Encrypts and decrypts strings (e.g. user credentials passed between ImageVault sites and services)
    /// with TripleDES, using a key and IV derived from a shared secret (the ServiceCryptoKey setting).
    /// </summary>
    public class CryptoUtil
    {
        /// <summary>
        /// The salt and the iteration count must stay fixed, together with the secret. Changing any
        /// of them makes text encrypted earlier undecryptable.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("ImageVault.CryptoUtil");
        private const char IdentitySeparator = '\n';

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public CryptoUtil(string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                throw new ArgumentException("A crypto key is needed", "secret");
            }

            // The key is the first 24 bytes of the derivation stream and the IV is the next 8. The
            // same secret therefore always yields the same key and IV.
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(secret, Salt, 1000);
            _key = deriveBytes.GetBytes(24);
            _iv = deriveBytes.GetBytes(8);
        }

        public string Encrypt(string data)
        {
            // A null input encrypts exactly like an empty string.
            byte[] bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
            return Convert.ToBase64String(Transform(bytes, true));
        }

        public string Decrypt(string data)
        {
            // Null input throws ArgumentNullException, and malformed Base64 throws
            // FormatException.
            byte[] bytes = Convert.FromBase64String(data);
            return Encoding.UTF8.GetString(Transform(bytes, false));
        }

        /// <summary>
        /// Encrypts a username and password into one string.
        /// </summary>
        public string EncryptIdentity(string username, string password)
        {
            // The username must not contain the separator, because decryption splits at its first
            // occurrence. The password may contain it. A null username is joined as empty, so it
            // decrypts to "" rather than null.
            if (username != null && username.IndexOf(IdentitySeparator) >= 0)
            {
                throw new ArgumentException("Invalid username", "username");
            }
            return Encrypt(username + IdentitySeparator + password);
        }

        /// <summary>
        /// Decrypts a string made by EncryptIdentity. Returns false if the data can't be decrypted.
        /// </summary>
        public bool DecryptIdentity(string data, out string username, out string password)
        {
            username = null;
            password = null;

            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            string identity;
            try
            {
                identity = Decrypt(data);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }

            // Splits at the first separator only. For example, "bob\npa\nss" gives "bob" and
            // "pa\nss".
            int index = identity.IndexOf(IdentitySeparator);
            if (index < 0)
            {
                return false;
            }

            username = identity.Substring(0, index);
            password = identity.Substring(index + 1);
            return true;
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider())
            {
                ICryptoTransform transform = encrypt ? provider.CreateEncryptor(_key, _iv) : provider.CreateDecryptor(_key, _iv);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        // Padding is added here when encrypting, and checked and removed when
                        // decrypting. Bad padding throws CryptographicException at this point.
                        cryptoStream.FlushFinalBlock();
                    }
                    return stream.ToArray();
                }
            }
        }
    }
}
