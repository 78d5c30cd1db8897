using System.Security.Cryptography;
using System.Text;

namespace InstantCore.Support
{
    public static class StringSupp
    {
        /// <summary>
        /// Uppercase hex text of the SHA-256 of the string's UTF-8 bytes.
        /// </summary>
        public static string GenerateSHA256String(string text)
        {
            using (var sha = SHA256.Create())
            {
                var builder = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                    builder.Append(b.ToString("X2"));
                return builder.ToString();
            }
        }
    }
}
