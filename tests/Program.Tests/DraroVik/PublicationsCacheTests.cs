using System;
using DraroVik;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests.DraroVik
{
    /// <summary>UserPrefs is shared with the RealBIM publish test: both run in one collection.</summary>
    [Collection("RealBIM upload")]
    public class PublicationsCacheTests
    {
        [Fact]
        public void PublicationsAreKeptInTheSettingsAcrossSaveAndLoad()
        {
            // CachedModel.ThumbFilename reads App.StorageFolder, and App is a WPF Application that Mono
            // can't load: here the cache's JSON is written without that computed property.
            var previous = JsonConvert.DefaultSettings;
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Error = (o, e) => e.ErrorContext.Handled = e.ErrorContext.Member as string == nameof(CachedModel.ThumbFilename) };
            try
            {
                // The first start looks for the settings of a previous version (there is none here).
                UserPrefs.Load();
                UserPrefs.CacheDictionary.Clear();
                var published = new DateTime(2026, 3, 5, 14, 30, 0);
                UserPrefs.Set("Tower_A", new CachedModel { DocumentNameKey = "Tower_A", RealProjectName = "Site", RealUrl = "https://host/doc.zip", RealPublishedTimes = 2, RealPublishedDate = published });
                UserPrefs.Set("Tower_B", new CachedModel { DocumentNameKey = "Tower_B", InstantPublishedTimes = 1 });
                Assert.True(UserPrefs.Save());

                UserPrefs.CacheDictionary.Clear();
                Assert.True(UserPrefs.Load());

                var a = UserPrefs.Get("Tower_A");
                Assert.Equal(2, UserPrefs.CacheDictionary.Count);
                Assert.Equal(("Site", "https://host/doc.zip", 2, published), (a.RealProjectName, a.RealUrl, a.RealPublishedTimes, a.RealPublishedDate));
                Assert.False(a.IsPublishedOnDradarix);
                Assert.True(UserPrefs.Get("Tower_B").IsPublishedOnDradarix);
                Assert.Null(UserPrefs.Get("Tower_C"));
            }
            finally
            {
                UserPrefs.CacheDictionary.Clear();
                UserPrefs.Save();
                JsonConvert.DefaultSettings = previous;
            }
        }
    }
}
