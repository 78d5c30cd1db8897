/*
 * Keeps a dictionary of CachedModel records by key and stores it as one JSON string in the
 * application settings. Load first migrates settings from a previous version when UpgradeRequired
 * is set, copying HQ and Cache explicitly. It then deserializes Cache into the dictionary, and
 * Save serializes the dictionary back. Both return false on any exception instead of throwing.
 */
using BrateBex;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraroVik
{
    public static class UserPrefs
    {
        public static Dictionary<string, CachedModel> CacheDictionary { get; private set; } = new Dictionary<string, CachedModel>();

        public static bool Load()
        {
            try
            {
                if (Properties.Settings.Default.UpgradeRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.Reload();
                    Properties.Settings.Default.UpgradeRequired = false;
                    // If the previous version has no HQ value, this unboxing cast throws and Load
                    // returns false before the cache is read.
                    Properties.Settings.Default.HQ = (bool) Properties.Settings.Default.GetPreviousVersion("HQ");                    
                    Properties.Settings.Default.Cache = (string) Properties.Settings.Default.GetPreviousVersion("Cache");
                    Properties.Settings.Default.Save();
                }

                var csCacheJson = Properties.Settings.Default.Cache;
                // An empty or blank cache leaves the current dictionary as it is, which is empty
                // at start-up.
                if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.Cache))
                    CacheDictionary = Utils.FromJSon<Dictionary<string, CachedModel>>(ref csCacheJson);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Save()
        {
            try
            {
                string cJson = "";
                Utils.ToJson(CacheDictionary, ref cJson);
                Properties.Settings.Default.Cache = cJson;
                Properties.Settings.Default.Save();
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        public static CachedModel Get(string key)
        {
            CachedModel cOutObj;
            // A missing key leaves cOutObj null; a null key makes the dictionary throw
            // ArgumentNullException.
            CacheDictionary.TryGetValue(key, out cOutObj);
            return cOutObj;
        }

        public static void Set(string key, CachedModel model)
        {
            // The indexer adds a new entry or replaces an existing one under the same key, and
            // nothing is written to the settings until Save is called.
            CacheDictionary[key] = model;
        }
    }
}
