using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RBInterface
{
    /// <summary>
    /// Encrypts the password kept in the user settings: AES with a key derived from a fixed pass
    /// phrase; the random IV is stored before the cipher text, the whole as Base64.
    /// </summary>
    internal class AES
    {
        private static readonly byte[] m_cKey = new Rfc2898DeriveBytes("RBInterface.RealSettings", Encoding.UTF8.GetBytes("RealSettings.Pwd"), 1000).GetBytes(32);

        public string EncryptToString(string csText)
        {
            using (Aes cAes = Aes.Create())
            {
                cAes.Key = m_cKey;
                cAes.GenerateIV();
                byte[] cPlain = Encoding.UTF8.GetBytes(csText);
                return Convert.ToBase64String(cAes.IV.Concat(cAes.CreateEncryptor().TransformFinalBlock(cPlain, 0, cPlain.Length)).ToArray());
            }
        }

        public string DecryptString(string csEncrypted)
        {
            byte[] cData = Convert.FromBase64String(csEncrypted);
            using (Aes cAes = Aes.Create())
            {
                cAes.Key = m_cKey;
                cAes.IV = cData.Take(16).ToArray();
                return Encoding.UTF8.GetString(cAes.CreateDecryptor().TransformFinalBlock(cData, 16, cData.Length - 16));
            }
        }
    }
}
