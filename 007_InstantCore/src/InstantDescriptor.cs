/*
 * Holds the metadata for one item, keyed by provider identifier, owner and Oid, and manages that
 * item's folder under a base directory. A descriptor is filled from a DradarixObj or from a
 * dynamic payload through Create, then written as indented JSON by Save. The path helpers build
 * baseDirectory/Identifier/OwnerId/Oid and create the folder if it is absent, so each path call
 * can touch the disk. GetDradarix loads the cached object file from that folder or rebuilds the
 * object from the descriptor.
 */
using InstantCore.Managers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace InstantCore
{
    public class InstantDescriptor
    {
        [JsonIgnore]
        public const string FILE_NAME = "descriptor.json";

        public int Oid { get; set; }
        public string Name { get; set; }
        public InstantProvider Provider { get; set; }
        public int OwnerId { get; set; }
        public DateTime Expiration { get; set; }
        public DateTime LastAccessTime { get; set; }
        public bool KeepOffline { get; set; }
        public InstantMedia SplashScreen { get; set; }
        public bool IsUnlocked { get; set; }
        public int DownloadCount { get; set; }

        public InstantDescriptor() { }
        /// <summary>
        /// Copies identity, expiry, access, splash and unlock fields; KeepOffline and DownloadCount
        /// keep their defaults.
        /// </summary>
        public InstantDescriptor(DradarixObj dradarix) 
        {
            Oid = dradarix.Oid;
            Name = dradarix.Name;
            Provider = dradarix.Provider;
            OwnerId = dradarix.OwnerId;
            Expiration = dradarix.Expiration;
            LastAccessTime = dradarix.LastAccessTime;
            SplashScreen = dradarix.SplashScreen;
            IsUnlocked = dradarix.IsUnlocked;
        }

        /// <summary>
        /// Reads MenuName, OwnerId, MenuOid, SplashScreen and SplashScreenType from the dynamic
        /// payload. The splash type arrives as text, and int.Parse throws when that text is not
        /// numeric. SUCCESS is returned whenever the method runs to the end.
        /// </summary>
        public InstantStatus Create(InstantProvider cProvider, dynamic cDynamicDescriptor)
        {
            Provider = cProvider;

            Name = cDynamicDescriptor.MenuName;
            OwnerId = cDynamicDescriptor.OwnerId;
            SplashScreen = new InstantMedia(cDynamicDescriptor.SplashScreen.ToString(), 
                                            (MediaType)int.Parse(cDynamicDescriptor.SplashScreenType.ToString()));
            Oid = cDynamicDescriptor.MenuOid;
            // A null count leaves DownloadCount unchanged, so a fresh descriptor keeps 0.
            if(cDynamicDescriptor.DownloadCount != null) DownloadCount = cDynamicDescriptor.DownloadCount;

            return InstantStatus.SUCCESS;
        }
        public InstantResult UpdateAccessAndSave(string baseDirectory, DateTime lastAccess)
        {
            // LastAccessTime changes in memory even when the save that follows fails.
            LastAccessTime = lastAccess;
            return Save(baseDirectory);
        }
        /// <summary>
        /// Hashes the decimal text of Oid with MD5 and writes the 16 bytes as 32 uppercase hex
        /// digits. It keeps the first five digits, lowercased, so the same Oid always gives the
        /// same code.
        /// </summary>
        public string GetAdminCode()
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(Oid.ToString());
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString().Substring(0, 5).ToLower();
            }
        }
        public bool IsValid()
        {
            if (OwnerId < 1) return false;
            if (Provider == null) return false;
            if (!Provider.IsValid()) return false;
            // Expiry counts only for dates after a fixed cutoff, so a default DateTime.MinValue
            // expiration never makes the descriptor invalid.
            if (Expiration > new DateTime(2016, 11, 29) && Expiration < DateTime.Now) return false;

            return true;
        }
        public string GetIdentifier()
        {
            // For Oid 345 this yields ieat[Identifier_345], where Identifier is the provider's
            // identifier.
            return string.Format("ieat[{0}_{1}]", Provider.Identifier, Oid.ToString());
        }

        public InstantResult Save(string baseDirectory)
        {
            InstantResult result = new InstantResult();

            try
            {
                string directoryPath = GetDradarixDirectoryPath(baseDirectory);
                // The directory is checked first because, for an empty directory path,
                // GetColoredFilePath falls back to the bare relative file name.
                if (string.IsNullOrEmpty(directoryPath)) InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
                if (!Directory.Exists(directoryPath)) InstantError.Throw("MISSING_DRADARIX_DIRECTORY");

                // FileMode.Create truncates an existing descriptor file, so each save fully
                // replaces it.
                using (FileStream stream = File.Open(GetColoredFilePath(baseDirectory), FileMode.Create, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(stream))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, this);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                // Failures come back in the result as FAILED with the exception instead of
                // propagating.
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        public string GetColoredFilePath(string baseDirectory)
        {
            return Path.Combine(GetDradarixDirectoryPath(baseDirectory), FILE_NAME);
        }
        public string GetDradarixDirectoryPath(string baseDirectory)
        {
            // Returns an empty string instead of a path when the provider or its identifier is
            // missing or OwnerId is below 1.
            if (Provider == null) return string.Empty;
            if (string.IsNullOrEmpty(Provider.Identifier)) return string.Empty;
            if (OwnerId < 1) return string.Empty;

            // With OwnerId 12 and Oid 345 this gives baseDirectory/Identifier/12/345.
            string directoryPath = Path.Combine(baseDirectory, Provider.Identifier, OwnerId.ToString(), Oid.ToString());
            if (string.IsNullOrEmpty(directoryPath)) InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
            return directoryPath;
        }
        public string GetDradarixFilePath(string baseDirectory, bool hasToExist = true)
        {
            // When hasToExist is false, the path is returned whether or not the file exists.
            string path = Path.Combine(GetDradarixDirectoryPath(baseDirectory), "DradarixObj.ieat");
            if (!File.Exists(path))
            {
                if (hasToExist)
                {
                    InstantError.Throw("MISSING_DRADARIX_FILE");
                }
            }
            return path;
        }
        public string GetLocalSplashScreen(string csBaseDirectory)
        {
            if (SplashScreen == null) return string.Empty;
            // The file name is SPLSCRN plus the extension for the splash media type, and it sits
            // inside the item folder.
            return Path.Combine(GetDradarixDirectoryPath(csBaseDirectory), "SPLSCRN" + InstantMedia.MediaTypeExtension(SplashScreen.Type));
        }
        public InstantResult GetDradarix(string baseDirectory, out DradarixObj dradarix)
        {
            InstantResult result = new InstantResult();
            dradarix = null;

            try 
            {
                string path = GetDradarixFilePath(baseDirectory, false);
                // An existing cached file is read; otherwise the object is built from this
                // descriptor.
                if (File.Exists(path))
                {
                    using (Stream stream = new FileStream(path, FileMode.Open))
                    using (StreamReader sr = new StreamReader(stream))
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        dradarix = serializer.Deserialize<DradarixObj>(reader);
                    }
                }
                else
                {
                    result = DradarixObj.BuildFromDescriptor(this, out dradarix);
                    if (result.Status != InstantStatus.SUCCESS) return result;
                }

                // An empty file deserializes to null, so the object is also rebuilt from the
                // descriptor in that case.
                if (dradarix == null)
                {
                    result = DradarixObj.BuildFromDescriptor(this, out dradarix);
                    if (result.Status != InstantStatus.SUCCESS) return result;
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                // On any exception the whole item folder is deleted recursively, discarding the
                // cached files with it.
                Directory.Delete(GetDradarixDirectoryPath(baseDirectory), true);
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// This overloads rather than overrides Equals, so collections using default equality do
        /// not call it. Two descriptors match when the provider identifier and the Oid agree;
        /// OwnerId is ignored.
        /// </summary>
        public bool Equals(InstantDescriptor descriptor)
        {
            return Provider.Identifier == descriptor.Provider.Identifier && Oid == descriptor.Oid;
        }
    }
}
