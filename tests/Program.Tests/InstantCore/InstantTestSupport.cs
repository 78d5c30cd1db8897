using System;
using System.Collections.Generic;
using System.IO;
using InstantCore;
using InstantCore.Helpers;
using InstantCore.Interfaces;
using InstantCore.Managers;
using Servers;

namespace Program.Tests.InstantCore
{
    /// <summary>
    /// One Instant stand-in server for the InstantCore tests, with the outside hosts (push, Matomo,
    /// share server, translation) pointed at it; and the platform layer a caller hands in.
    /// </summary>
    static class InstantTestSupport
    {
        public const string USER = "ann", PASSWORD = "secret";
        static readonly Lazy<InstantServer> m_cServer = new Lazy<InstantServer>(() =>
        {
            var cServer = InstantServer.Start(USER, PASSWORD);
            FirebaseHelper.ServiceUrl = cServer.BaseUrl + "fcm/send";
            InstantStatsManager.StatsServerUrl = cServer.BaseUrl;
            DradarixManager.ShareServerUrl = cServer.BaseUrl;
            InstantTranslator.ServiceUrl = cServer.BaseUrl + "translate/";
            return cServer;
        });

        public static InstantServer Server => m_cServer.Value;

        public static InstantProvider Provider(string csId = "local") => new InstantProvider(csId, Server.BaseUrl);

        /// <summary>A service signed in as a new user of its own (so tests don't share menus or listings).</summary>
        public static DradarixService SignedIn(out InstantUser cUser)
        {
            var cService = new DradarixService(Provider());
            cUser = null;
            string csName = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var cNew = new InstantUser();
            if (cService.SaveLightUser(csName, csName, null, "pw", ref cNew).Status != InstantStatus.SUCCESS
                || cService.AccessWithCredentials(csName, "pw", out cUser).Status != InstantStatus.SUCCESS)
                throw new InvalidOperationException("sign-in failed");
            return cService;
        }

        /// <summary>Fails with the result's error when it is not SUCCESS.</summary>
        public static void Ok(InstantResult cResult)
        {
            if (cResult.Status != InstantStatus.SUCCESS)
                throw new Xunit.Sdk.XunitException(cResult.Status + ": " + cResult.Error);
        }

        public static string TempFolder()
        {
            string csFolder = Path.Combine(Path.GetTempPath(), "instant-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(csFolder);
            return csFolder;
        }
    }

    /// <summary>The platform key/value store, in memory.</summary>
    class MemoryAppData : InstantAppDataManager
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public override void SetString(string key, string value) => Values[key] = value;
        public override void SetInt(string key, int value) => Values[key] = value;
        public override void SetBool(string key, bool value) => Values[key] = value;
        public override string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public override int GetInt(string key) => Values.TryGetValue(key, out var v) ? (int)v : 0;
        public override bool GetBool(string key) => Values.TryGetValue(key, out var v) && (bool)v;
        public override void Save() { }
        public override void Unset(string key) => Values.Remove(key);
    }

    class KeyLanguage : ILanguageManager
    {
        public string GetString(string key, bool recursive = false) => key;
    }
}
