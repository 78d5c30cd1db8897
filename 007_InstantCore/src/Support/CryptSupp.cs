/*
 * Static helpers for hashing, base64 wrapping and AES encryption of strings. The MD5 and SHA-256
 * helpers return hex digests. SimpleCrypt and SimpleDecrypt are plain base64 of UTF-8 text.
 * Encrypt and Decrypt pass fixed key and IV strings to the AES-256-CBC pair. That pair turns the
 * strings into a 32-byte key and a 16-byte IV in GetHashKeys and produces or reads base64
 * ciphertext. DecryptAll tries AES first and then base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace InstantCore.Support
{
    public class CryptSupp
    {
        public static string CalculateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // ASCII encoding turns each non-ASCII character into '?' before hashing; the
                // result is 32 uppercase hex characters.
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Uses the platform default encoding and BitConverter format: 16 uppercase byte pairs
        /// joined by dashes, 47 characters. For the same input this differs from CalculateMD5Hash.
        /// </summary>
        public static string EncodeStringAsMd5(string csValue)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] valueBytes = System.Text.Encoding.Default.GetBytes(csValue);
            return BitConverter.ToString(md5.ComputeHash(valueBytes));
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes, e.g. "ab" gives "YWI=".
        /// </summary>
        public static string SimpleCrypt(string csValue)
        {
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(csValue));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that is not valid base64.
        /// </summary>
        public static string SimpleDecrypt(string csValue)
        {
            try
            {
                byte[] data;
                data = Convert.FromBase64String(csValue);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns 64 uppercase hex characters.
        /// </summary>
        public static string CalculateSha256Hash(byte[] inputBytes)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The output is base64 ciphertext; GetHashKeys shows how the two strings become the key
        /// and IV.
        /// </summary>
        public static string Encrypt(string data)
        {
            return EncryptAES_256_CBC("<ENCRYPTION_KEY>", "<ENCRYPTION_IV>", data);
        }

        public static string Decrypt(string data)
        {
            return DecryptAES_256_CBC("<ENCRYPTION_KEY>", "<ENCRYPTION_IV>", data);
        }

        /// <summary>
        /// Derives the key and IV and then delegates; every catch block rethrows, so errors reach
        /// the caller unchanged.
        /// </summary>
        public static string EncryptAES_256_CBC(string key, string iv, string data)
        {
            string encryptedData = null;
            byte[][] hashKeys = GetHashKeys(key, iv);

            try
            {
                encryptedData = EncryptStringToBytes_Aes(data, hashKeys[0], hashKeys[1]);
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

            return encryptedData;
        }

        public static string DecryptAES_256_CBC(string key, string iv, string data)
        {
            string decryptedData = null;
            byte[][] hashKeys = GetHashKeys(key, iv);

            try
            {
                decryptedData = DecryptStringFromBytes_Aes(data, hashKeys[0], hashKeys[1]);
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

            return decryptedData;
        }

        /// <summary>
        /// Each string goes through StringSupp.GenerateSHA256String, is lower-cased and is taken as
        /// ASCII bytes. Array.Resize then cuts or zero-pads the bytes to 32 for the key and 16 for
        /// the IV, the sizes AES-256 and its block need.
        /// </summary>
        private static byte[][] GetHashKeys(string key, string iv)
        {
            byte[][] result = new byte[2][];
            Encoding enc = Encoding.ASCII;

            byte[] rbKey = enc.GetBytes(StringSupp.GenerateSHA256String(key).ToLower());
            byte[] rbIV = enc.GetBytes(StringSupp.GenerateSHA256String(iv).ToLower());

            Array.Resize(ref rbKey, 32);
            Array.Resize(ref rbIV, 16);

            result[0] = rbKey;
            result[1] = rbIV;

            return result;
        }

        /// <summary>
        /// A null or empty plaintext throws ArgumentNullException, so an empty string cannot be
        /// encrypted.
        /// </summary>
        private static string EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }

            byte[] encrypted;
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.CBC;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // The writer must be disposed before ToArray: disposing it closes the
                        // CryptoStream, which writes the final padded block.
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(encrypted);
        }

        private static string DecryptStringFromBytes_Aes(string cipherTextString, byte[] Key, byte[] IV)
        {
            // The base64 is decoded before any check, so malformed text throws FormatException
            // first. A wrong key or altered data usually fails with a CryptographicException when
            // the padding is removed.
            byte[] cipherText = Convert.FromBase64String(cipherTextString);
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            string plaintext = null;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.CBC;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                        {
                            // StreamReader decodes as UTF-8 by default, matching the default
                            // encoding of StreamWriter on the encrypt side.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Tries AES first, then base64: AES output is itself base64, so base64 alone would
        /// return the ciphertext's bytes as text.
        /// </summary>
        public static string DecryptAll(string crypted)
        {
            try
            {
                return Decrypt(crypted);
            }
            catch
            {
                // Only reached when AES fails. If base64 also fails, the base64 exception
                // propagates and the AES one is lost.
                try
                {
                    return SimpleDecrypt(crypted);
                }
                catch
                {
                    throw;
                }

            }
        }
    }
}
