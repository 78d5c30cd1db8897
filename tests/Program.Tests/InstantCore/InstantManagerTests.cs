/*
 * Tests of the menu cache, analytics, stats, rating timers, translator and dialog actions against
 * the shared Server, using the Provider, SignedIn, TempFolder and Ok helpers imported from
 * InstantTestSupport. PublishMenu signs nothing in itself: it uses the caller's service to upload
 * one image and create a menu with a splash screen and one section of two items. The menu-cache
 * test then loads that menu into a DradarixManager folder and walks legacy reading, paging,
 * versions, expiry, search, notifications and sign-in events. Names and device ids include
 * user.Oid, so each test finds its own records among the shared server's hits and pushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstantCore;
using InstantCore.Managers;
using InstantCore.Search;
using InstantCore.Support;
using InstantCore.Workflow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Program.Tests.InstantCore.InstantTestSupport;

namespace Program.Tests.InstantCore
{
    /// <summary>The managers (menu cache, analytics, stats, translation) and the workflow against the stand-ins.</summary>
    public class InstantManagerTests
    {
        /// <summary>
        /// The content of every uploaded image. Downloads are compared byte for byte against it.
        /// </summary>
        static readonly byte[] IMAGE = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        /// <summary>A menu with one section of two items (each with an uploaded image) and a splash screen.</summary>
        static DradarixObj PublishMenu(DradarixService service, string name, DateTime expiration)
        {
            var image = new InstantMedia { FileName = "dish.png", Type = MediaType.Image, Data = IMAGE };
            // UploadMedia fills image.HyperLink through ref. That single link is reused for the
            // splash screen and for both items.
            Ok(service.UploadMedia(ref image, "BC_tblMenuSectionContent"));
            var menu = new DradarixObj(name, Provider()) { SplashScreen = new InstantMedia(image.HyperLink, MediaType.Image), Expiration = expiration };
            menu.Sections.Add(new InstantSection("Primi"));
            // InitDradarix runs before the items are saved, because SaveItemToSection needs the
            // section's Oid from the initialised menu.
            Assert.Equal(InstantStatus.SUCCESS, service.InitDradarix(ref menu));
            foreach (string label in new[] { "Carbonara", "Amatriciana" })
            {
                var item = new InstantItem(label);
                item.Medias.Add(new InstantMedia(image.HyperLink, MediaType.Image) { FileName = "dish.png" });
                Ok(service.SaveItemToSection(ref item, menu.Sections[0].Oid));
            }
            return menu;
        }

        [Fact]
        public void MenuCache_DownloadListVersionPagingSearchEventsAndStatistics()
        {
            var service = SignedIn(out InstantUser user);
            var menu = PublishMenu(service, "Trattoria " + user.Oid, DateTime.Now.AddDays(30));
            string app = TempFolder();
            var manager = new DradarixManager(app, new InstantMediaManager(), new MemoryAppData()) { Provider = Provider() };
            var splash = new TaskCompletionSource<InstantMedia>();
            // The event may complete on another thread, so the wait for it comes only after the
            // load.
            manager.SplashScreenDownloaded += (s, e) => splash.TrySetResult(e.Media);

            var local = new DradarixObj { Oid = menu.Oid, Provider = Provider(), OwnerId = user.Oid };
            // local carries only Oid, Provider and OwnerId. The load fills it through ref, and
            // first is true because nothing was stored yet.
            Assert.Equal(InstantStatus.SUCCESS, manager.LoadDradarix(ref local, new DradarixObj(local), out bool first, user: user));
            Assert.True(first);
            Assert.Equal(menu.Name, local.Name);
            Assert.Equal(new[] { "Carbonara", "Amatriciana" }, local.Sections.Single().Items.Select(i => i.Label));
            string folder = Path.GetDirectoryName(Assert.Single(Directory.GetFiles(app, DradarixObj.FILE_NAME, SearchOption.AllDirectories)));
            // The cache layout is app/Ieats/local/<user Oid>/<menu Oid>, for example
            // app/Ieats/local/7/12 for user 7 and menu 12.
            Assert.Equal(Path.Combine(app, "Ieats", "local", user.Oid.ToString(), menu.Oid.ToString()), folder);
            Assert.True(File.Exists(Path.Combine(folder, "descriptor.json")));
            // One ITM_ folder is expected per item, so two.
            Assert.Equal(2, Directory.GetDirectories(folder, "ITM_*").Length);
            Assert.True(splash.Task.Wait(5000));
            Assert.Equal(IMAGE, File.ReadAllBytes(splash.Task.Result.LocalUrl));

            // A menu stored only in the legacy place is read from there.
            string legacy = local.GetLegacyColoredFileName(folder);
            Directory.CreateDirectory(Path.GetDirectoryName(legacy));
            File.Move(Path.Combine(folder, DradarixObj.FILE_NAME), legacy);
            var old = new DradarixObj { Oid = menu.Oid, Provider = Provider(), OwnerId = user.Oid };
            Assert.Equal(InstantStatus.SUCCESS, manager.GetLocalDradarix(ref old));
            Assert.Equal(menu.Name, old.Name);
            File.Move(legacy, Path.Combine(folder, DradarixObj.FILE_NAME));

            // The next page of a section brings the missing item and its thumbnail.
            var section = local.Sections[0];
            // The second item is removed, so the next page must bring "Amatriciana" back at index
            // 1 with its thumbnail downloaded.
            section.Items.RemoveAt(1);
            Assert.Equal(InstantStatus.SUCCESS, manager.GetInstantSectionNextItems(ref local, ref section));
            Assert.Equal("Amatriciana", section.Items[1].Label);
            Assert.Equal(IMAGE, File.ReadAllBytes(section.Items[1].Thumbnail.LocalUrl));

            // The version check gives UPDATED while the server copy is unchanged, and OUTDATED
            // after SaveDradarix changes it.
            Assert.Equal(InstantStatus.UPDATED, manager.GetDradarixVersion(local));
            Ok(service.SaveDradarix(ref menu));
            Assert.Equal(InstantStatus.OUTDATED, manager.GetDradarixVersion(local));

            manager.GetStoredDradarixs();
            Assert.Equal(menu.Oid, Assert.Single(manager.DradarixDescriptors).Oid);
            Assert.Equal(2, Directory.GetDirectories(folder, "ITM_*").Length);
            // A stored menu whose expiration has passed is dropped from the list and the disk.
            var descriptor = JObject.Parse(File.ReadAllText(Path.Combine(folder, "descriptor.json")));
            // The stored descriptor is rewritten with yesterday's expiration, so the next
            // GetStoredDradarixs must drop both the list entry and the folder.
            descriptor["Expiration"] = DateTime.Now.AddDays(-1);
            File.WriteAllText(Path.Combine(folder, "descriptor.json"), descriptor.ToString());
            manager.GetStoredDradarixs();
            Assert.Empty(manager.DradarixDescriptors);
            Assert.False(Directory.Exists(folder));

            // An expired menu stays invalid: it is not stored.
            var expired = PublishMenu(service, "Old " + user.Oid, DateTime.Now.AddDays(-1));
            var stale = new DradarixObj { Oid = expired.Oid, Provider = Provider(), OwnerId = user.Oid };
            // The expired menu yields EXPIRED, and since the earlier folder was deleted, no menu
            // file remains anywhere under app.
            Assert.Equal(InstantStatus.EXPIRED, manager.LoadDradarix(ref stale, new DradarixObj(stale), out _, user: user));
            Assert.Empty(Directory.GetFiles(app, DradarixObj.FILE_NAME, SearchOption.AllDirectories));

            Assert.Equal(InstantStatus.SUCCESS, manager.GetDradarixAnalytics(local, out DradarixObj statistics));
            Assert.Equal(menu.Oid, statistics.Oid);
            // The full-text search uses the name with user.Oid in it, so exactly one menu matches.
            Assert.Equal(InstantStatus.SUCCESS, manager.SearchDradarixs(new DradarixSearchCriteria { FullText = "Trattoria " + user.Oid }, out int total, out List<InstantDescriptor> found));
            Assert.Equal(1, total);
            Assert.Equal(menu.Oid, Assert.Single(found).Oid);
            Assert.Equal(InstantStatus.SUCCESS, manager.SendDradarixNotification(local, "Today's special", "OPEN_ITEM", "4"));
            // The push goes to "/topics/" plus the menu's notification topic, and its data names
            // the provider and the menu Oid.
            var push = Server.Pushes.ToList().Single(p => (string)p["to"] == "/topics/" + local.GetNotificationsTopic());
            Assert.Equal("local", (string)push["data"]["ProviderOid"]);
            Assert.Equal(menu.Oid.ToString(), (string)push["data"]["DradarixOid"]);
            // EventSignInOut toggles: the first call reports signed in, the same call again
            // reports signed out.
            Assert.Equal(InstantStatus.SUCCESS, manager.EventSignInOut(Server.BaseUrl, "7", out bool? signedIn, user.Token));
            Assert.True(signedIn);
            manager.EventSignInOut(Server.BaseUrl, "7", out signedIn, user.Token);
            Assert.False(signedIn);
        }

        [Fact]
        public void Analytics_HitsStatsRatingsMatomo_AndQueuedWhenUnreachable()
        {
            var service = SignedIn(out InstantUser user);
            user.Type = eVisitorType.User;
            var menu = PublishMenu(service, "Bar " + user.Oid, DateTime.Now.AddDays(1));
            var appData = new MemoryAppData();
            // A device id made from user.Oid lets hit select only this test's records from the
            // shared server.
            string device = "dev-" + user.Oid;
            var analytics = new InstantAnalyticsManager(Provider(), user, new KeyLanguage(), new InstantAnalyticsManager.DeviceInfo(device), appData);
            var listing = new InstantListing { Oid = 5, CompanyOid = user.Oid, ShowcaseOid = 3 };
            string listingPath = InstantAnalyticsManager.GetListingRatingKey(listing);
            // Finds the first hit from this device with the given action path, or null.
            Func<string, JObject> hit = path => Server.Hits.ToList().FirstOrDefault(h => (string)h["DeviceIdentifier"] == device && (string)h["ActionPath"] == path);

            analytics.Send_DradarixOpen(menu);
            analytics.Send_GSEListingItemView(listing);
            var rating = new RatingManager(TempFolder(), analytics);
            // The timer is started, advanced by 40 and stopped, which sends a rating hit for the
            // listing.
            rating.StartTimer(listingPath);
            rating.IncreaseTimer(listingPath, 40);
            rating.StopTimer(listingPath);
            // The sends are asynchronous, so this waits up to 5 s for three hits from the device:
            // menu open, listing view and rating.
            Assert.True(SpinWait.SpinUntil(() => hit("dradarix/" + menu.Oid + "/open") != null && Server.Hits.ToList().Count(h => (string)h["DeviceIdentifier"] == device) == 3, 5000));
            Assert.Equal(user.Oid.ToString(), (string)hit(listingPath)["VisitorId"]);
            // The rating is at least 40: the 40 added by IncreaseTimer plus any time that really
            // passed.
            Assert.True((int)Server.Hits.ToList().Last(h => (string)h["DeviceIdentifier"] == device)["Rating"] >= 40);

            Assert.Equal(InstantStatus.SUCCESS, analytics.GSE_GetListingInfo(listing, out int visits, out int ratingSum, out _, out _, out _));
            // Both the view and the rating hit count as visits to the listing, giving 2.
            Assert.Equal(2, visits);
            Assert.True(ratingSum >= 40);
            Assert.Equal(InstantStatus.SUCCESS, analytics.GSE_GetVisitorDetail(device, listing, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), out var visitor, out int totalVisits, out _));
            Assert.Equal(device, visitor.DeviceIdentifier);
            Assert.Equal(2, totalVisits);
            Assert.Equal(InstantStatus.SUCCESS, analytics.GSE_GetListingsRating(new List<InstantListing> { listing }, null, null, out var actions, out _, out _, out _));
            Assert.Equal(2, Assert.Single(actions).VisitsCount);
            var from = DateTime.Now.AddHours(-1);
            Assert.Equal(InstantStatus.SUCCESS, analytics.GSE_GetListingVisits(listing, from, DateTime.Now.AddHours(1), out var visitors, out _, out _, out _));
            Assert.Equal(device, Assert.Single(visitors).DeviceIdentifier);
            Assert.Equal(InstantStatus.SUCCESS, analytics.GetDradarixAnalytics(menu, from, DateTime.Now.AddHours(1), out DradarixObj menuVisits));
            Assert.Equal(1, menuVisits.NumberOfAccesses);

            // Matomo hits, and a send that can't reach the service is queued.
            var stats = new InstantStatsManager("tests", device, new KeyLanguage());
            // StatsId is set to the menu Oid, so the hit must carry that value as idsite.
            menu.StatsId = menu.Oid;
            stats.SaveEvent(menu, InstantStatsManager.Events.OpenDradarix, false);
            Assert.Contains(Server.MatomoHits.ToList(), h => (string)h["idsite"] == menu.Oid.ToString() && (string)h["e_a"] == InstantStatsManager.Events.OpenDradarix.action);
            var offline = new InstantAnalyticsManager(new InstantProvider("gone", "http://127.0.0.1:9/"), user, new KeyLanguage(), new InstantAnalyticsManager.DeviceInfo(device), appData);
            offline.Send_DradarixOpen(menu);
            Assert.True(SpinWait.SpinUntil(() => appData.GetPendingOperations(out var pending) == InstantStatus.SUCCESS && pending.Count == 1, 5000));
        }

        [Fact]
        public void RatingTimers_EachPausedKeyKeepsItsStoredRow()
        {
            // No analytics manager is given, so the timers only store rows and send nothing.
            var rating = new RatingManager(TempFolder(), null);
            rating.StartTimer("dradarix/1");
            rating.StartTimer("dradarix/2");
            rating.PauseTimer("dradarix/1");
            rating.PauseTimer("dradarix/2");
            // Pausing "dradarix/1" a second time must not add a second row, so exactly one stored
            // row remains per key.
            rating.PauseTimer("dradarix/1");

            // Keys are sorted before comparing, so storage order doesn't matter.
            Assert.Equal(new[] { "dradarix/1", "dradarix/2" }, rating.GetStoredRatings().Select(t => t.Key).OrderBy(k => k));
        }

        [Fact]
        public void Translator_DetectsAndTranslatesThroughTheServiceWithItsCache()
        {
            // Server is read first, so the shared server exists before the translator is called.
            Assert.NotNull(Server);
            Assert.Equal(InstantStatus.SUCCESS, InstantTranslator.DetectLanguage("il pane e la pasta della casa", out string language));
            Assert.Equal("it", language);
            // A text made only of digits has no detectable language and gives FAILED.
            Assert.Equal(InstantStatus.FAILED, InstantTranslator.DetectLanguage("12345", out _));
            Assert.Equal("de", InstantTranslator.DetectLanguageAsync("der Hund und die Katze").Result.DetectedLanguage);

            // The translation answers with the input text, so each result equals what was sent,
            // HTML tags included.
            Assert.Equal(InstantStatus.SUCCESS, InstantTranslator.TranslateText("the soup of the day", "it", out string text));
            Assert.Equal("the soup of the day", text);
            Assert.Equal(InstantStatus.SUCCESS, InstantTranslator.TranslateHTML("<b>the wine</b> list", "it", out string html));
            Assert.Equal("<b>the wine</b> list", html);
            Assert.Equal(InstantStatus.SUCCESS, InstantTranslator.TranslateMultiple("fr", out List<string> many, "one", "two"));
            Assert.Equal(new[] { "one", "two" }, many);
            Assert.Equal(InstantStatus.SUCCESS, InstantTranslator.TranslateMultipleHTML("fr", out many, "<i>a</i>"));
            Assert.Equal("<i>a</i>", many.Single());
            var batch = InstantTranslator.TranslateMultipleAsync("es", "the bread", "the salad").Result;
            // Both texts of the batch are detected as "en".
            Assert.Equal(new[] { "en", "en" }, batch.Select(t => t.Translation.DetectedSourceLanguage));
            // A cached text is answered from the cache and not sent again.
            batch = InstantTranslator.TranslateMultipleAsync("es", "the bread", "the cheese").Result;
            // The batch mixes one cached text with one new text, and results still come back in
            // input order.
            Assert.Equal(new[] { "the bread", "the cheese" }, batch.Select(t => t.Translation.OriginalText));

            // The GUID makes the sentence new, so the first call goes to the service and the next
            // two are answered from the cache.
            string sentence = "fresh fish " + Guid.NewGuid();
            var fromService = InstantTranslator.TranslateTextAsync(sentence, "it").Result;
            Assert.Equal(InstantStatus.SUCCESS, fromService.Status);
            var cached = InstantTranslator.TranslateTextAsync(sentence, "it").Result;
            // Two cached calls return the very same result object.
            Assert.Same(cached, InstantTranslator.TranslateTextAsync(sentence, "it").Result);
            Assert.Equal(sentence, cached.Translation.TranslatedText);
        }

        [Fact]
        public void DialogAction_GetsTheFormUrlWithItsFields()
        {
            string form = Server.BaseUrl + "site/Menu?nMenuOid=0";
            var action = new InstantDialogAction(form, ActionType.GetRequest);
            var fields = new List<InstantDialogField> { new InstantDialogField("name", global::InstantCore.Workflow.FieldType.String, value: "Ann"), new InstantDialogField("empty", global::InstantCore.Workflow.FieldType.String),
                new InstantDialogField("dish", global::InstantCore.Workflow.FieldType.String, value: "fish & chips") };
            Ok(action.Execute(fields, 5000));
            // The fields are appended to the form's existing query: "empty" has no value and is
            // left out, and "fish & chips" is escaped to fish%20%26%20chips.
            Assert.Contains("GET /site/Menu?nMenuOid=0&name=Ann&dish=fish%20%26%20chips", Server.Log.ToList());
        }
    }
}
