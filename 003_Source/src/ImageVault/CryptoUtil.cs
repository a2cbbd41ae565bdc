/*
 * Turns strings into Base64 tokens laid out as a 16-byte IV, then the AES ciphertext, then a
 * 32-byte HMAC tag, and back again. Encrypt and Decrypt build and check that layout with the
 * shared Transform and Sign helpers. EncryptIdentity and DecryptIdentity join a username and
 * password around a newline and wrap those two calls. Both keys are fixed in the constructor, so
 * any instance built from the same secret can read tokens made by any other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ImageVault
{
    /// <summary>
    /// Encrypts and decrypts strings (e.g. user credentials passed between ImageVault sites and services)
    /// with AES and a new IV for each string, signed with HMAC-SHA256; both keys are derived from a shared secret
    /// (the ServiceCryptoKey setting).
    /// </summary>
    public class CryptoUtil
    {
        /// <summary>
        /// The salt is fixed, so the same secret always derives the same keys in every process that
        /// shares it.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("ImageVault.CryptoUtil");
        /// <summary>
        /// EncryptIdentity rejects usernames that contain this character, so splitting at its first
        /// occurrence recovers the username exactly; the password may still contain it.
        /// </summary>
        private const char IdentitySeparator = '\n';

        private readonly byte[] _key;
        private readonly byte[] _macKey;

        public CryptoUtil(string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                throw new ArgumentException("A crypto key is needed", "secret");
            }

            // PBKDF2 with 1000 iterations. The two GetBytes calls return consecutive parts of one
            // derived stream: the first 32 bytes become the AES-256 key and the next 32 the HMAC
            // key. Swapping the calls would swap the keys and make older tokens unreadable.
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(secret, Salt, 1000);
            _key = deriveBytes.GetBytes(32);
            _macKey = deriveBytes.GetBytes(32);
        }

        public string Encrypt(string data)
        {
            // Null is encrypted as an empty string, so it decrypts to "" and not to null.
            byte[] bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
            byte[] iv = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(iv);
            }
            // Aes.Create defaults to CBC with PKCS7 padding, so the ciphertext is a whole number
            // of 16-byte blocks. A 5-byte input gives 16 bytes, which makes 16 + 16 + 32 = 64
            // bytes, or 88 Base64 characters.
            byte[] encrypted = Transform(bytes, iv, true);
            byte[] message = new byte[iv.Length + encrypted.Length];
            Buffer.BlockCopy(iv, 0, message, 0, iv.Length);
            Buffer.BlockCopy(encrypted, 0, message, iv.Length, encrypted.Length);
            // The tag covers both the IV and the ciphertext, so Decrypt rejects a change to either
            // one before it decrypts anything.
            byte[] mac = Sign(message);
            byte[] result = new byte[message.Length + mac.Length];
            Buffer.BlockCopy(message, 0, result, 0, message.Length);
            Buffer.BlockCopy(mac, 0, result, message.Length, mac.Length);
            return Convert.ToBase64String(result);
        }

        public string Decrypt(string data)
        {
            // Invalid Base64 throws FormatException here; DecryptIdentity catches it.
            byte[] bytes = Convert.FromBase64String(data);
            // Anything shorter cannot hold both the IV and the 32-byte tag.
            if (bytes.Length < 16 + 32)
            {
                throw new CryptographicException("The data is too short");
            }
            byte[] message = new byte[bytes.Length - 32];
            Buffer.BlockCopy(bytes, 0, message, 0, message.Length);
            byte[] mac = Sign(message);
            // All 32 bytes are OR-ed together with no early exit, so the time taken does not
            // depend on where the first mismatch is.
            int difference = 0;
            for (int i = 0; i < mac.Length; i++)
            {
                difference |= mac[i] ^ bytes[message.Length + i];
            }
            if (difference != 0)
            {
                throw new CryptographicException("The data is not signed with this key");
            }
            byte[] iv = new byte[16];
            Buffer.BlockCopy(message, 0, iv, 0, iv.Length);
            byte[] encrypted = new byte[message.Length - iv.Length];
            Buffer.BlockCopy(message, iv.Length, encrypted, 0, encrypted.Length);
            // Bad padding makes Transform throw CryptographicException.
            return Encoding.UTF8.GetString(Transform(encrypted, iv, false));
        }

        /// <summary>
        /// Encrypts a username and password into one string.
        /// </summary>
        public string EncryptIdentity(string username, string password)
        {
            // A null username passes this check and becomes an empty string through concatenation.
            if (username != null && username.IndexOf(IdentitySeparator) >= 0)
            {
                throw new ArgumentException("Invalid username", "username");
            }
            // For example, "bob" and "p\nw" become "bob\np\nw".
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

            // Only the first separator splits the string, so in "bob\np\nw" the password is
            // "p\nw".
            int index = identity.IndexOf(IdentitySeparator);
            if (index < 0)
            {
                return false;
            }

            username = identity.Substring(0, index);
            password = identity.Substring(index + 1);
            return true;
        }

        private byte[] Sign(byte[] message)
        {
            using (HMACSHA256 hmac = new HMACSHA256(_macKey))
            {
                return hmac.ComputeHash(message);
            }
        }

        /// <summary>
        /// Disposing the CryptoStream also closes the MemoryStream, but ToArray still works on a
        /// closed MemoryStream. FlushFinalBlock adds the padding when encrypting and removes it
        /// when decrypting.
        /// </summary>
        private byte[] Transform(byte[] data, byte[] iv, bool encrypt)
        {
            using (Aes provider = Aes.Create())
            {
                ICryptoTransform transform = encrypt ? provider.CreateEncryptor(_key, iv) : provider.CreateDecryptor(_key, iv);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                    return stream.ToArray();
                }
            }
        }
    }
}
