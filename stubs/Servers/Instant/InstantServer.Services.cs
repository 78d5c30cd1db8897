// Stand-ins, on the same listener, for the lookups of the Instant service (cities, categories, extra
// fields: a small fixed table each) and for the outside services its client reaches:
//  - the service's analytics plug-in (MPAnalyticsWeb/tracking and MPAnalyticsWeb/Stats/...), the menu
//    statistics (admin/MPConfigWeb/Menu/GetStatistics): hits are kept and the stats counted from them;
//  - a Matomo tracker (matomo.php): hits are kept;
//  - the push service's send endpoint (fcm/send): messages to a topic are kept, nothing is delivered;
//  - the translation service (translate/v2, translate/v2/detect) in its JSON: it can't translate, so a
//    text comes back as sent, and the language is guessed from a few common words ("und" when none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class InstantServer
    {
        /// <summary>
        /// Each outside service is reached by its own path on the same listener, and what it
        /// receives lands in Rows tables that the stats routes and the Hits, MatomoHits and Pushes
        /// properties read back. Tracking hits become rows whose ActionPath, DeviceIdentifier,
        /// Rating and Entry are filtered by HitsOf and grouped by device in VisitorStats. Menu
        /// statistics count the hits whose path is dradarix/ followed by the menu's Oid, or starts
        /// with that path and a slash. The lookup rows are saved again each time MapServices runs.
        /// </summary>
        static readonly Dictionary<string, string[]> COMMON_WORDS = new Dictionary<string, string[]>
        {
            ["en"] = new[] { "the", "and", "with", "of", "is", "for", "our" },
            ["it"] = new[] { "il", "la", "di", "con", "e", "per", "del", "della" },
            ["fr"] = new[] { "le", "les", "et", "avec", "du", "des", "pour" },
            ["de"] = new[] { "der", "die", "das", "und", "mit", "für", "ist" },
            ["es"] = new[] { "el", "los", "y", "con", "del", "para", "las" }
        };

        /// <summary>Kept hits of the analytics plug-in, Matomo and the pushes sent (for tests and tries to read; the pushes
        /// as a copy taken under the routes' lock, since they arrive while a test reads).</summary>
        public List<JObject> Hits => Rows("Hits");
        public List<JObject> MatomoHits => Rows("MatomoHits");
        public List<JObject> Pushes { get { lock (m_cLock) return Rows("Pushes").ToList(); } }

        static string Guess(string csText)
        {
            var cWords = (csText ?? "").ToLowerInvariant().Split(" ,.;:!?<>/\"'()\r\n\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var cBest = COMMON_WORDS.Select(l => new { l.Key, Count = cWords.Count(w => l.Value.Contains(w)) }).OrderByDescending(l => l.Count).First();
            return cBest.Count > 0 ? cBest.Key : "und";
        }

        static DateTime? Date(string csValue) =>
            DateTime.TryParse(csValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(csValue, out d) ? d : (DateTime?)null;

        /// <summary>Hits of the analytics plug-in between the dates, on one path or under a path prefix, of one device when given.</summary>
        IEnumerable<JObject> HitsOf(Request r, string csPath = null, string csPrefix = null, string csDevice = null)
        {
            DateTime? dFrom = Date(r["DateFrom"]), dTo = Date(r["DateTo"]);
            return Hits.Where(h => (csPath == null || (string)h["ActionPath"] == csPath) && (csPrefix == null || ((string)h["ActionPath"]).StartsWith(csPrefix))
                && (csDevice == null || (string)h["DeviceIdentifier"] == csDevice)
                && (dFrom == null || (DateTime)h["Entry"] >= dFrom) && (dTo == null || (DateTime)h["Entry"] <= dTo));
        }

        static JObject VisitorOf(IGrouping<string, JObject> cHits) => new JObject
        {
            ["VisitorId"] = cHits.First()["VisitorId"], ["DeviceIdentifier"] = cHits.Key, ["VisitsCount"] = cHits.Count(), ["Rating"] = cHits.Sum(h => (int)h["Rating"]),
            ["FirstAction"] = cHits.Min(h => (DateTime)h["Entry"]), ["LastAction"] = cHits.Max(h => (DateTime)h["Entry"])
        };

        static JObject Visit(JObject cHit) => new JObject
        {
            ["Entry"] = cHit["Entry"], ["VisitorId"] = cHit["VisitorId"], ["DeviceIdentifier"] = cHit["DeviceIdentifier"], ["ActionPath"] = cHit["ActionPath"],
            ["Rating"] = cHit["Rating"], ["Latitude"] = cHit["Latitude"], ["Longitude"] = cHit["Longitude"]
        };

        /// <summary>The visitors (by device) with their summed ratings, and the totals the stats calls answer.</summary>
        static JObject VisitorStats(IEnumerable<JObject> cHits)
        {
            var cVisitors = cHits.GroupBy(h => (string)h["DeviceIdentifier"] ?? (string)h["VisitorId"]).Select(VisitorOf).ToList();
            return new JObject
            {
                ["Visitors"] = new JArray(cVisitors), ["Total"] = cVisitors.Count,
                ["TotalRating"] = cVisitors.Sum(v => (int)v["Rating"]), ["MaxRating"] = cVisitors.Select(v => (int)v["Rating"]).DefaultIfEmpty(0).Max()
            };
        }

        partial void MapServices()
        {
            // Lookups
            Save("Cities", new JObject { ["Name"] = "Roma", ["County"] = "Roma", ["CountyCode"] = "RM", ["ZIPCode"] = "00100", ["Region"] = "Lazio", ["Nation"] = "Italia", ["NationCode"] = "IT", ["Latitude"] = 41.9, ["Longitude"] = 12.5 });
            Save("Cities", new JObject { ["Name"] = "Milano", ["County"] = "Milano", ["CountyCode"] = "MI", ["ZIPCode"] = "20100", ["Region"] = "Lombardia", ["Nation"] = "Italia", ["NationCode"] = "IT", ["Latitude"] = 45.46, ["Longitude"] = 9.19 });
            Save("Cities", new JObject { ["Name"] = "Paris", ["County"] = "Paris", ["CountyCode"] = "75", ["ZIPCode"] = "75000", ["Region"] = "Île-de-France", ["Nation"] = "France", ["NationCode"] = "FR", ["Latitude"] = 48.86, ["Longitude"] = 2.35 });
            var cFood = Save("Categories", new JObject { ["Name"] = "Food", ["Sort"] = 1, ["ParentOid"] = 0 });
            Save("Categories", new JObject { ["Name"] = "Pizza", ["Sort"] = 1, ["ParentOid"] = cFood["Oid"] });
            Save("Categories", new JObject { ["Name"] = "Drinks", ["Sort"] = 2, ["ParentOid"] = 0 });
            Save("Fields", new JObject { ["TableName"] = "tblListing", ["Name"] = "Colour", ["Type"] = 0, ["State"] = 1, ["Sort"] = 1 });
            Save("Fields", new JObject { ["TableName"] = "tblListing", ["Name"] = "Internal note", ["Type"] = 0, ["State"] = 0, ["Sort"] = 2 });

            Map("admin/MPConfigWeb/City/Search", r => new JObject
            {
                ["Cities"] = new JArray(Rows("Cities").Where(c => ((string)c["Name"]).StartsWith(r["csName"] ?? "", StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(r["csNationCode"]) || (string)c["NationCode"] == r["csNationCode"])))
            });
            Map("admin/MPConfigWeb/Category/Get", r => new JObject { ["Category"] = Must("Categories", r.Int("nOid")) });
            Map("admin/MPConfigWeb/Category/Categories", r => Page(Rows("Categories").OrderBy(c => (int)c["Sort"]), r.Json?["searchModel"], "Categories"));
            Map("admin/MPConfigWeb/ExtraField/Get", r => new JObject
            {
                ["Fields"] = new JArray(Rows("Fields").Where(f => (string)f["TableName"] == r["csTableName"]).OrderBy(f => (int)f["Sort"]))
            });

            // Analytics plug-in of the service
            Map("MPAnalyticsWeb/tracking", r =>
            {
                Hits.Add(new JObject
                {
                    ["Oid"] = ++m_nLastOid, ["SiteId"] = r["sid"], ["ActionPath"] = r["apa"], ["ActionName"] = r["ana"], ["ActionType"] = r.Int("aty"),
                    ["Rating"] = r.Int("rtg"), ["VisitorId"] = r["vid"], ["VisitorType"] = r["vty"], ["DeviceIdentifier"] = r["dir"], ["UserAgent"] = r["vua"],
                    ["ScreenSize"] = r["vsr"], ["Latitude"] = r["vlt"] == null ? 0 : double.Parse(r["vlt"], CultureInfo.InvariantCulture),
                    ["Longitude"] = r["vln"] == null ? 0 : double.Parse(r["vln"], CultureInfo.InvariantCulture), ["Entry"] = Date(r["cdt"])?.ToLocalTime() ?? DateTime.Now
                });
                Send(r.Context, System.Text.Encoding.UTF8.GetBytes("OK"), "text/plain");
                return null;
            });
            Map("MPAnalyticsWeb/Stats/ActionsRating", r =>
            {
                var cActions = ((JArray)r.Json["ActionsPath"]).Select(p => (string)p).Select(p => new { Path = p, Hits = HitsOf(r, p).ToList() }).Select(a => new JObject
                {
                    ["ActionPath"] = a.Path, ["VisitsCount"] = a.Hits.Count, ["Rating"] = a.Hits.Sum(h => (int)h["Rating"]),
                    ["AverageRating"] = a.Hits.Count == 0 ? 0 : a.Hits.Average(h => (int)h["Rating"])
                }).ToList();
                return new JObject
                {
                    ["Actions"] = new JArray(cActions), ["Total"] = cActions.Count, ["TotalRating"] = cActions.Sum(a => (int)a["Rating"]),
                    ["MaxRating"] = cActions.Select(a => (int)a["Rating"]).DefaultIfEmpty(0).Max()
                };
            });
            Map("MPAnalyticsWeb/Stats/VisitorsRating", r => VisitorStats(HitsOf(r, r["ActionPath"], r["ActionPathContains"])));
            Map("MPAnalyticsWeb/Stats/GetVisits", r => new JObject { ["Visits"] = new JArray(HitsOf(r, null, r["ActionPathContains"]).Select(Visit)) });
            Map("MPAnalyticsWeb/Stats/VisitorDetail", r =>
            {
                var cHits = Hits.Where(h => (string)h["DeviceIdentifier"] == r["deviceId"] && (string)h["ActionPath"] == r["actionPath"]).ToList();
                if (cHits.Count == 0)
                    return Reply(NO_ITEM_FIND, "Message", "No visits");
                return new JObject { ["Visitor"] = VisitorOf(cHits.GroupBy(h => r["deviceId"]).First()), ["Visits"] = new JArray(cHits.Select(Visit)), ["TotalVisits"] = cHits.Count };
            });
            Map("MPAnalyticsWeb/Stats/SummaryVisitorRating", r =>
            {
                var cHits = HitsOf(r, null, r["ActionPathContains"], r["DeviceIdentifier"]).ToList();
                if (cHits.Count == 0)
                    return Reply(NO_ITEM_FIND, "Message", "No visits");
                var cStats = VisitorStats(HitsOf(r, null, r["ActionPathContains"]));
                return new JObject
                {
                    ["Visitor"] = VisitorOf(cHits.GroupBy(h => r["DeviceIdentifier"]).First()), ["Visits"] = new JArray(cHits.Select(Visit)), ["TotalVisits"] = cHits.Count,
                    ["TotalRating"] = cHits.Sum(h => (int)h["Rating"]), ["MaxRating"] = cStats["MaxRating"]
                };
            });
            Map("MPAnalyticsWeb/Stats/ActionInfo", r =>
            {
                var cRatings = VisitorStats(HitsOf(r, r["ActionPath"]))["Visitors"].Select(v => (int)v["Rating"]).ToList();
                return new JObject
                {
                    ["ActionInfo"] = new JObject
                    {
                        ["VisitsCount"] = HitsOf(r, r["ActionPath"]).Count(), ["Rating"] = cRatings.Sum(), ["MaxRating"] = cRatings.DefaultIfEmpty(0).Max(),
                        ["MinRating"] = cRatings.DefaultIfEmpty(0).Min(), ["AverageRating"] = cRatings.Count == 0 ? 0 : cRatings.Average()
                    }
                };
            });
            Map("admin/MPConfigWeb/Menu/GetStatistics", r =>
            {
                var cMenu = OwnMenu(r, r.Int("nMenuOid"));
                var cHits = Hits.Where(h => (string)h["ActionPath"] == "dradarix/" + cMenu["Oid"] || ((string)h["ActionPath"]).StartsWith("dradarix/" + cMenu["Oid"] + "/")).ToList();
                return new JObject
                {
                    ["Analytics"] = new JObject
                    {
                        ["Oid"] = cMenu["Oid"], ["Name"] = cMenu["MenuName"], ["OwnerId"] = cMenu["OwnerId"], ["NumberOfAccesses"] = cHits.Count,
                        ["LastAccessTime"] = cHits.Select(h => (DateTime)h["Entry"]).DefaultIfEmpty().Max()
                    }
                };
            });

            // Matomo tracker
            Map("matomo.php", r =>
            {
                if (r["idsite"] == null || r["rec"] != "1")
                    throw new Refusal(INVALID_INPUT, "idsite and rec=1 required");
                MatomoHits.Add(new JObject(r.Fields.Select(f => new JProperty(f.Key, f.Value))));
                r.Context.Response.StatusCode = 204;
                r.Context.Response.Close();
                return null;
            });

            // Push service
            Map("fcm/send", r =>
            {
                string csTo = (string)r.Json?["to"];
                // Only a to of the form /topics/... with a data object is accepted, and anything
                // else gets a 400; the real legacy send endpoint also takes a device token in to,
                // and a message with only a notification payload.
                if (csTo == null || !csTo.StartsWith("/topics/") || !(r.Json["data"] is JObject))
                {
                    r.Context.Response.StatusCode = 400;
                    return new JObject { ["error"] = "InvalidParameters" };
                }
                var cPush = Save("Pushes", (JObject)r.Json.DeepClone());
                return new JObject { ["message_id"] = cPush["Oid"] };
            });

            // Translation service
            Map("translate/v2", r =>
            {
                // The target language is ignored and each text comes back unchanged, where the
                // real translation service returns it translated into target.
                // detectedSourceLanguage is also filled from source when one is posted, which the
                // real service leaves out in that case.
                var cTexts = (r.Json?["q"] as JArray)?.Select(q => (string)q).ToList() ?? new List<string> { r["q"] };
                return new JObject
                {
                    ["data"] = new JObject
                    {
                        ["translations"] = new JArray(cTexts.Select(t => new JObject { ["translatedText"] = t, ["detectedSourceLanguage"] = (string)r.Json?["source"] ?? Guess(t) }))
                    }
                };
            });
            Map("translate/v2/detect", r =>
            {
                var cTexts = (r.Json?["q"] as JArray)?.Select(q => (string)q).ToList() ?? new List<string> { r["q"] };
                return new JObject
                {
                    ["data"] = new JObject
                    {
                        ["detections"] = new JArray(cTexts.Select(t => new JArray(new JObject { ["language"] = Guess(t), ["confidence"] = Guess(t) == "und" ? 0 : 0.5, ["isReliable"] = false })))
                    }
                };
            });
        }
    }
}
