/*
 * Models a provider row in the SQLite "Providers" table, keyed by identifier and carrying a URL.
 * When no identifier is given, the constructor takes the host name of the URL. CreateFromBase64
 * decodes a base64 URL and returns the shared Master instance when the URL is the master one. The
 * helpers build a prefixed identifier and a per-provider directory under a base directory.
 * CreateFolder creates that directory and reports any failure through an InstantResult instead of
 * throwing.
 */
using InstantCore.Support;
using System;
using System.IO;

namespace InstantCore
{
    [SQLite.Table("Providers")]
    public class InstantProvider
    {
        public const string PREFIX = "IN_";
        [SQLite.Column("Identifier")]
        [SQLite.PrimaryKey]
        public string Identifier { get; set; }
        [SQLite.Column("url")]
        public string Url { get; set; }

        /// <summary>
        /// Compares identifiers only; a null argument gives true only when this identifier is also
        /// null.
        /// </summary>
        public bool Equals(InstantProvider provider)
        {
            return Identifier == provider?.Identifier;
        }

        public string GetColoredIdentifier()
        {
            return PREFIX + Identifier;
        }

        public string GetColoredDirectory(string csBaseDirectory)
        {
            return Path.Combine(csBaseDirectory, Identifier);
        }

        /// <summary>
        /// Valid only when both the identifier and the URL are non-empty.
        /// </summary>
        public bool IsValid()
        {
            if (String.IsNullOrEmpty(Identifier))
            {
                return false;
            }
            if (String.IsNullOrEmpty(Url))
            {
                return false;
            }
            return true;
        }

        public InstantProvider() { }
        public InstantProvider(string identifier, string url)
        {
            // Url is assigned first because resolveIdentifier below reads it.
            Url = url;
            Identifier = identifier;
            if (String.IsNullOrEmpty(Identifier))
            {
                resolveIdentifier();
            }
        }

        private void resolveIdentifier()
        {
            // new Uri throws on a null or relative URL, so the constructor throws in that case.
            Identifier = new Uri(Url).Host;
        }

        /// <summary>
        /// An existing directory is left as is; any exception is caught and returned as a FAILED
        /// result holding the exception.
        /// </summary>
        internal InstantResult CreateFolder(string baseDirectory)
        {
            InstantResult result = new InstantResult();
            try
            {
                string csColoredDirectory = GetColoredDirectory(baseDirectory);
                if (!Directory.Exists(csColoredDirectory))
                {
                    Directory.CreateDirectory(csColoredDirectory);
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Status = InstantStatus.FAILED;
                result.Error = ex;
                return result;
            }
        }

        private static string m_csUrl = "http://master.provider.example/";
        /// <summary>
        /// Must come after m_csUrl: static field initialisers run in textual order, so declaring
        /// Master first would build it with a null URL.
        /// </summary>
        public static InstantProvider Master = new InstantProvider("master", m_csUrl);

        /// <summary>
        /// SimpleDecrypt throws on input that is not valid base64. The master URL yields the shared
        /// Master object. Any other URL yields a new provider named after its host.
        /// </summary>
        public static InstantProvider CreateFromBase64(string csBase64)
        {
            String csUrl = CryptSupp.SimpleDecrypt(csBase64);
            if (csUrl == "http://master.provider.example/")
            {
                return InstantProvider.Master;
            }
            return new InstantProvider("", csUrl);
        }
    }
}
