/*
 * Sends usage-tracking actions to, and reads statistics from, a remote analytics service reached
 * through a RESTManager whose base is the provider URL plus "MPAnalyticsWeb/". On the sending
 * side, each Send_ method fills a path template with object ids, splits it on '/' and passes the
 * segments to SaveAction. SaveAction, on a background task, adds them to a base query string built
 * from device and visitor data and issues a GET; a failed GET is stored as a pending operation
 * with a UTC timestamp. On the reading side, each GSE_ method and GetDradarixAnalytics asks the
 * nested AnalyticsAPICalls for an endpoint and body, posts them through SendRequest with a 30000
 * ms timeout and copies fields of the result into out parameters. The constructor fixes the base
 * query string, the site id and the placeholder path list that later calls depend on.
 */
using InstantCore.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace InstantCore.Managers {

    public class InstantAnalyticsManager {
        /// <summary>
        /// Each member's integer value is what goes into the aty parameter of a tracking request,
        /// so inserting or reordering members changes the numbers sent; CONTENT is 0 and EVENT is
        /// 1.
        /// </summary>
        public enum ActionType {
            CONTENT = 0,
            EVENT,
            CLICK,
            PAGE_URL,
            OUTLINK,
            DOWNLOAD,
            PAGE_TITLE,
            ECOMMERCE_ITEM_SKU,
            ECOMMERCE_ITEM_NAME,
            ECOMMERCE_ITEM_CATEGORY,
            SITE_SEARCH,
            EVENT_CATEGORY,
            EVENT_ACTION,
            EVENT_NAME,
            CONTENT_NAME,
            CONTENT_TARGET,
            CONTENT_INTERACTION
        }

        /// <summary>
        /// The four events live in static fields, so every new Events instance, or any call to
        /// InitEvents, overwrites the values that all readers see. All four use Category.dradarix,
        /// and their names are looked up in the language manager at that moment.
        /// </summary>
        public class Events {

            public static InstantEvent OpenDradarix;
            public static InstantEvent CloseDradarix;            
            public static InstantEvent CloseApp;
            public static InstantEvent OpenListing;

            public Events(ILanguageManager langManager) {
                InitEvents(langManager);
            }

            /// <summary>
            /// Calling this again replaces all four static events with names looked up anew from
            /// the given language manager.
            /// </summary>
            public void InitEvents(ILanguageManager langManager) {

                OpenDradarix = new InstantEvent {
                    action = "open_dradarix",
                    name = langManager.GetString("stats_open_dradarix"),
                    category = Category.dradarix
                };
                CloseDradarix = new InstantEvent {
                    action = "close_dradarix",
                    name = langManager.GetString("stats_close_dradarix"),
                    category = Category.dradarix
                };
                CloseApp = new InstantEvent {
                    action = "close_app",
                    name = langManager.GetString("stats_close_app"),
                    category = Category.dradarix
                };
                OpenListing = new InstantEvent {
                    action = "open_listing",
                    name = langManager.GetString("stats_open_listing"),
                    category = Category.dradarix
                };
            }
        }

        /// <summary>
        /// Pairs a fixed action key with a display name taken from the language manager and a
        /// Category.
        /// </summary>
        public class InstantEvent {
            public string action;
            public string name;
            public Category category;
        }

        /// <summary>
        /// Size and Location are read on every getAnalyticsPath call, so changes to them show up in
        /// later requests. Identifier and UserAgent are copied into analyticsPath once, in the
        /// constructor.
        /// </summary>
        public DeviceInfo deviceInfo;

        //End API path to search between publicized paths
        public List<ActionPath> ActionsPath { get; private set; } = new List<ActionPath>();

        /// <summary>
        /// Its Oid and Type are read only when the constructor builds analyticsPath.
        /// </summary>
        private InstantUser visitor;

        /// <summary>
        /// Sent as sid with every tracking request; it becomes "1" when the provider has no
        /// identifier, so SaveAction's empty-id check does not drop actions sent with this field.
        /// </summary>
        private string siteId = "";
        /// <summary>
        /// Base query string fixed in the constructor; getAnalyticsPath appends to a local copy and
        /// never changes this field.
        /// </summary>
        private string analyticsPath = null;

        private ILanguageManager languageManager;

        /// <summary>
        /// May be null when passed to the constructor, but ChangeProvider reads users through it
        /// and postponeRequest stores failed requests in it.
        /// </summary>
        private InstantAppDataManager appDataManager;

        private Events events;
        private RESTManager restManager;

        private InstantProvider provider;

        public enum Category {
            dradarix = 0,
            section = 1,
            item = 2
        }

        private const string PACKAGE_NAME = "com.beltelin.dradarix";
        /// <summary>
        /// Joined directly to the provider URL; relative request paths such as "tracking?..." and
        /// "Stats/ActionInfo" are resolved against the result.
        /// </summary>
        private const string REMOTE_PLUGIN_PATH = "MPAnalyticsWeb/";

        /// <summary>
        /// Public path templates for listing screens. Their {Name} placeholders are filled by plain
        /// string Replace. The filled strings are sent as tracking paths and also used as keys in
        /// ActionsPath, GetListingRatingKey and the Stats request bodies, so every use must produce
        /// identical text.
        /// </summary>
        public const string GSE_listingRoot = "gse";
        public const string GSE_listingSearch = "gse/search";

        /// <summary>
        /// A shop path is the prefix of every item path beneath it; GetSummaryVisitorRating relies
        /// on this when it filters by the shop path plus '/'.
        /// </summary>
        public const string GSE_listingShop = "gse/shop/{CompanyOid}/{ShowcaseOid}";
        public const string GSE_listingItem = "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}";
        public const string GSE_listingItemEdit = "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/edit";
        /// <summary>
        /// Concatenated at compile time, so the saved path is the edit path with "/saved" added and
        /// its last segment, sent as ana, is "saved".
        /// </summary>
        public const string GSE_listingItemEditSaved = GSE_listingItemEdit + "/saved";

        public const string GSE_listingItemNew = "gse/item/new";
        public const string GSE_listingItemNewSaved = GSE_listingItemNew + "/saved";

        public const string GSE_listingItemMediaView = "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/media/{MediaOid}";

        /// <summary>
        /// The Dradarix paths are private. They are only produced through the Send_Dradarix
        /// methods and GetDradarixAnalytics.
        /// </summary>
        private const string Dradarix = "dradarix/{Oid}";
        private const string Dradarix_open = Dradarix + "/open";
        private const string Dradarix_close = Dradarix + "/close";
        /// <summary>
        /// Send_DradarixSectionView fills {SectionOid} with several ids joined by '/', so this one
        /// placeholder can become several path segments.
        /// </summary>
        private const string Dradarix_sectionView = Dradarix + "/section/{SectionOid}";
        /// <summary>
        /// The item, slideshow and media paths nest under the section path, so all of them keep the
        /// "dradarix/{Oid}/" prefix that GetDradarixAnalytics filters on.
        /// </summary>
        private const string Dradarix_sectionItemView = Dradarix_sectionView + "/item/{ItemOid}";
        private const string Dradarix_sectionItemSlideshowView = Dradarix_sectionItemView + "/slideshow";
        private const string Dradarix_sectionItemMediaView = Dradarix_sectionItemView + "/media/{MediaOid}";

        #region DeviceInfo
        /// <summary>
        /// Identifier and UserAgent feed the fixed part of the query string, while Size and
        /// Location are read again for each request.
        /// </summary>
        public class DeviceInfo {

            public string Identifier;

            public string UserAgent;

            public DeviceSize Size;

            public DeviceLocation Location;

            public DeviceInfo(string id, string userAgent = null, DeviceSize size = null, DeviceLocation location = null) {

                Identifier = id;

                UserAgent = userAgent;

                Size = size;

                Location = location;
            }

            /// <summary>
            /// Returns an empty string for a null or empty agent, so vua is still present but
            /// blank; otherwise characters not allowed in a URI, such as spaces, are
            /// percent-escaped.
            /// </summary>
            public string GetUserAgent() {

                if (string.IsNullOrEmpty(UserAgent))
                    return "";
                return Uri.EscapeUriString(UserAgent);
            }
        }

        /// <summary>
        /// getAnalyticsPath sends these as vsr in the form width, 'x', height; 1080 and 1920 give
        /// "1080x1920".
        /// </summary>
        public class DeviceSize {

            public int WidthPixels,  //the screen width in pixel
            HeightPixels;            //the screen height in pixel

            public DeviceSize(int width, int height) {

                WidthPixels = width;

                HeightPixels = height;
            }
        }

        /// <summary>
        /// Sent as vlt and vln by appendLocation, which turns a comma decimal separator into a dot.
        /// </summary>
        public class DeviceLocation {
            public double Latitude;  //the device location latitude result
            public double Longitude; //the device location longitude result
            public DeviceLocation(double latitude, double longitude) {
                Latitude = latitude;
                Longitude = longitude;
            }
        }
        #endregion DeviceInfo

        /// <summary>
        /// provider, visitor and deviceInfo must be non-null because members of each are read here.
        /// The order matters: analyticsPath needs deviceInfo and visitor, and
        /// initPlaceholderActionsPath needs languageManager, so it runs last.
        /// </summary>
        public InstantAnalyticsManager(InstantProvider provider, InstantUser visitor, ILanguageManager langManager, DeviceInfo deviceInfo, InstantAppDataManager appDataManager = null) {

            this.provider = provider;
            siteId = provider.Identifier;
            if (string.IsNullOrEmpty(siteId))
                siteId = "1";

            this.deviceInfo = deviceInfo;
            this.visitor = visitor;

            // For agent "App 1.0" and visitor Oid 7 this starts
            // "tracking?vua=App%201.0&vid=7&vty=", followed by the visitor type text.
            analyticsPath = "tracking?vua=" + deviceInfo.GetUserAgent()
                + "&vid=" + visitor.Oid.ToString()
                + "&vty=" + visitor.Type.ToString();

            // dir is added only when the device has an identifier; requests from devices without
            // one lack the parameter.
            if (!string.IsNullOrEmpty(deviceInfo.Identifier))
                analyticsPath += "&dir=" + Uri.EscapeUriString(deviceInfo.Identifier);


            this.appDataManager = appDataManager;

            languageManager = langManager;

            events = new Events(langManager);

            // The relative "tracking?..." and "Stats/..." paths are resolved against this base.
            restManager = new RESTManager(provider.Url + REMOTE_PLUGIN_PATH);

            initPlaceholderActionsPath();
        }

        /// <summary>
        /// Replaces the whole list each call, so ActionsPath holds exactly these nine entries, one
        /// per public GSE template with a localized title; the private dradarix templates are not
        /// listed.
        /// </summary>
        void initPlaceholderActionsPath() {

            ActionsPath = new List<ActionPath>
            {
                new ActionPath(GSE_listingRoot, languageManager.GetString("GSE_Access")),
                new ActionPath(GSE_listingSearch, languageManager.GetString("GSE_AccessSearch")),
                new ActionPath(GSE_listingShop, languageManager.GetString("GSE_AccessShop")),
                new ActionPath(GSE_listingItem, languageManager.GetString("GSE_AccessElementDetail")),
                new ActionPath(GSE_listingItemEdit, languageManager.GetString("GSE_EditItem")),
                new ActionPath(GSE_listingItemEditSaved, languageManager.GetString("GSE_EditItemSaved")),
                new ActionPath(GSE_listingItemNew, languageManager.GetString("GSE_NewItem")),
                new ActionPath(GSE_listingItemNewSaved, languageManager.GetString("GSE_NewItemSaved")),
                new ActionPath(GSE_listingItemMediaView, languageManager.GetString("GSE_AccessElementMedia"))
            };
        }

        #region ChangeProvider
        /// <summary>
        /// ActionsPath and the static events stay as they were built in the constructor.
        /// </summary>
        public void ChangeProvider(InstantProvider provider) {

            this.provider = provider;

            // The REST base URL, siteId and the visitor are swapped. The base analytics path keeps
            // the values from the first provider.
            siteId = string.IsNullOrEmpty(provider.Identifier) ? "1" : provider.Identifier;
            restManager.BaseUrl = provider.Url + REMOTE_PLUGIN_PATH;

            // appDataManager must be non-null here, since GetUser is called on it to load the
            // visitor for the new provider.
            appDataManager.GetUser(provider, out visitor);
        }
        #endregion ChangeProvider

        #region DeviceRegion
        /// <summary>
        /// Later requests pick up the new location because appendLocation reads deviceInfo on every
        /// call; passing null stops vlt and vln from being sent.
        /// </summary>
        public void UpdateDeviceLocation(DeviceLocation location) {
            deviceInfo.Location = location;
        }
        #endregion DeviceRegion

        #region NewPaths
        /// <summary>
        /// Works on a copy of the base string, adding vsr and then vlt and vln. For a 1080 by 1920
        /// screen at 45.5, 9.2 it appends "&amp;vsr=1080x1920&amp;vlt=45.5&amp;vln=9.2".
        /// </summary>
        public string getAnalyticsPath() {

            string path = analyticsPath;

            if (deviceInfo.Size != null)
                path += "&vsr=" + deviceInfo.Size.WidthPixels.ToString() + "x" + deviceInfo.Size.HeightPixels.ToString();

            appendLocation(ref path);

            return path;
        }

        /// <summary>
        /// apa is the whole path joined again with '/', and ana is its last segment. Segments
        /// "gse", "shop", "3", "4" with site "1", CONTENT and duration 0 append
        /// "&amp;sid=1&amp;apa=gse/shop/3/4&amp;ana=4&amp;aty=0&amp;rtg=0". path needs at least one
        /// element, since its last index is read.
        /// </summary>
        private string buildPath(string idSite, int nDuration, ActionType actionType = ActionType.CONTENT, params string[] path) {

            return getAnalyticsPath()
                + "&sid=" + idSite
                + "&apa=" + string.Join("/", path)
                + "&ana=" + path[path.Count() - 1]
                + "&aty=" + ((int)actionType).ToString()
                + "&rtg=" + nDuration.ToString();
        }
        #endregion NewPaths

        /// <summary>
        /// Parsing is handed to a fresh ActionPath, which is given this manager as an argument.
        /// </summary>
        public InstantResult GetListing(InstantSearchManager searchManager, string actionPathToParse, out InstantCore.Search.InstantListing instantListing) {

            var actionResult = new ActionPath();

            return actionResult.GetListing(searchManager, this, actionPathToParse, out instantListing);
        }

        /// <summary>
        /// double.ToString follows the current culture, which may write a comma as the decimal
        /// separator; the Replace turns 45,5 into 45.5. With no location nothing is appended.
        /// </summary>
        private void appendLocation(ref string request) {
            if (deviceInfo.Location != null)
                request += "&vlt=" + deviceInfo.Location.Latitude.ToString().Replace(",", ".")
                    + "&vln=" + deviceInfo.Location.Longitude.ToString().Replace(",", ".");
        }

        /// <summary>
        /// Returns SUCCESS at once, before the request runs, so the returned status says nothing
        /// about delivery. The work runs on a thread-pool task; an empty site id or an empty list
        /// ends it, and any exception while building or sending the request is swallowed.
        /// </summary>
        public InstantStatus SaveAction(string siteId, ActionType actionType = ActionType.CONTENT, List<string> path = null, int nDuration = 0) {

            Task.Run(() => {
                try {

                    if (string.IsNullOrEmpty(siteId) || path?.Count == 0)
                        return;
                    string request = buildPath(siteId, nDuration, actionType, path.ToArray());
                    sendRequest(request);
                }
                catch { }
            });

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Makes one GET with a 1000 ms timeout and ignores the body; any status other than SUCCESS
        /// sends the request to the pending store instead of retrying here.
        /// </summary>
        private void sendRequest(string request) {

            var status = restManager.Get(request, ResultType.String, out _, 1000);
            if (status == InstantStatus.SUCCESS)
                return;

            postponeRequest(request);
        }

        /// <summary>
        /// Adds the current UTC time as cdt in the format yyyy-MM-dd HH:mm:ss, where escaping turns
        /// the space between date and time into %20, then stores the whole relative request as a
        /// GetRequest pending operation.
        /// </summary>
        void postponeRequest(string request) {

            string dateFormatted = "";
            string parameterFormat = "yyyy-MM-dd HH:mm:ss";

            DateTime date = DateTime.Now;

            date = date.ToUniversalTime();

            dateFormatted = date.ToString(parameterFormat);

            //swapping back DateTime to string after format specifier
            request += "&cdt=" + Uri.EscapeUriString(dateFormatted);

            appDataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.GetRequest, request));
        }

        /// <summary>
        /// For company 3, showcase 4 and listing 12 this gives "gse/shop/3/4/item/12", the same
        /// text Send_GSEListingItemView sends. A key like this passed back through SendRating
        /// yields the same apa.
        /// </summary>
        public static string GetListingRatingKey(InstantCore.Search.InstantListing listing) {

            return GSE_listingItem.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                         .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                         .Replace("{Oid}", listing.Oid.ToString());
        }

        /// <summary>
        /// The key is split into segments for SaveAction and Ticks becomes rtg, so the duration
        /// travels with an ordinary CONTENT action; like SaveAction, this returns SUCCESS without
        /// waiting.
        /// </summary>
        public InstantStatus SendRating(RatingManager.RatingTimer ratingTimer) {

            string key = ratingTimer.Key;
            return SaveAction(siteId, ActionType.CONTENT, key.Split('/').ToList(), ratingTimer.Ticks);
        }
        #region SendStats
        /// <summary>
        /// Missing or non-positive ids return OBJ_REQUIRED before anything is queued. The filled
        /// template is split back into segments because SaveAction takes them separately, joining
        /// them for apa and taking the last one for ana.
        /// </summary>
        public InstantStatus Send_GSEListingItemView(InstantCore.Search.InstantListing listing) {

            if (listing == null || listing.Oid <= 0 || listing.CompanyOid <= 0 || listing.ShowcaseOid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = GSE_listingItem.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                .Replace("{Oid}", listing.Oid.ToString());

            return SaveAction(siteId, ActionType.CONTENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// The new-item template has no placeholders, so no checks are needed; the segments are
        /// gse, item and new.
        /// </summary>
        public InstantStatus Send_GSEListingItemNew() {

            return SaveAction(siteId, ActionType.CONTENT, GSE_listingItemNew.Split('/').ToList(), 0);
        }

        public InstantStatus Send_GSEListingItemNewSaved() {

            return SaveAction(siteId, ActionType.CONTENT, GSE_listingItemNewSaved.Split('/').ToList(), 0);
        }

        /// <summary>
        /// Same checks as the item view; the path is the item path plus "/edit", with ana "edit".
        /// </summary>
        public InstantStatus Send_GSEListingItemEdit(InstantCore.Search.InstantListing listing) {

            if (listing == null || listing.Oid <= 0 || listing.CompanyOid <= 0 || listing.ShowcaseOid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = GSE_listingItemEdit.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                .Replace("{Oid}", listing.Oid.ToString());

            return SaveAction(siteId, ActionType.CONTENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// The path is the item path plus "/edit/saved", so ana is "saved".
        /// </summary>
        public InstantStatus Send_GSEListingItemEditSaved(InstantCore.Search.InstantListing listing) {

            if (listing == null || listing.Oid <= 0 || listing.CompanyOid <= 0 || listing.ShowcaseOid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = GSE_listingItemEditSaved.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                .Replace("{Oid}", listing.Oid.ToString());

            return SaveAction(siteId, ActionType.CONTENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// mediaOid must also be positive; company 3, showcase 4, listing 12 and media 5 give
        /// "gse/shop/3/4/item/12/media/5" with ana 5.
        /// </summary>
        public InstantStatus Send_GSEListingItemMedia(InstantCore.Search.InstantListing listing, int mediaOid) {

            if (listing == null || listing.Oid <= 0 || listing.CompanyOid <= 0 || listing.ShowcaseOid <= 0 || mediaOid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = GSE_listingItemMediaView.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                .Replace("{Oid}", listing.Oid.ToString())
                .Replace("{MediaOid}", mediaOid.ToString());

            return SaveAction(siteId, ActionType.CONTENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// No placeholders; the path gse/search is sent with ana "search".
        /// </summary>
        public InstantStatus Send_GSEListingSearch() {
            return SaveAction(siteId, ActionType.CONTENT, GSE_listingSearch.Split('/').ToList(), 0);
        }

        /// <summary>
        /// Only the two ids used by the shop template are checked; 3 and 4 give "gse/shop/3/4".
        /// </summary>
        public InstantStatus Send_GSEListingShop(int companyOid, int showcaseOid) {

            if (companyOid <= 0 || showcaseOid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = GSE_listingShop.Replace("{CompanyOid}", companyOid.ToString())
                .Replace("{ShowcaseOid}", showcaseOid.ToString());

            return SaveAction(siteId, ActionType.CONTENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// Dradarix actions go out as EVENT, aty 1, while the GSE actions go out as CONTENT; Oid 2
        /// gives "dradarix/2/open".
        /// </summary>
        public InstantStatus Send_DradarixOpen(DradarixObj dradarix) {

            if (dradarix == null || dradarix.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = Dradarix_open.Replace("{Oid}", dradarix.Oid.ToString());

            return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// Same as opening except the last segment, and so ana, is "close".
        /// </summary>
        public InstantStatus Send_DradarixClose(DradarixObj dradarix) {

            if (dradarix == null || dradarix.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            var action = Dradarix_close.Replace("{Oid}", dradarix.Oid.ToString());

            return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
        }

        /// <summary>
        /// ERROR comes from exceptions raised while building the path, such as a null entry in
        /// path; with a null path the section alone follows "section/".
        /// </summary>
        public InstantStatus Send_DradarixSectionView(DradarixObj dradarix, InstantSection section, List<InstantSection> path = null) {

            if (dradarix == null || dradarix.Oid <= 0 || section == null || section.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            try {

                List<string> sectionsContainer = new List<string>();

                // Ancestor sections come first and the viewed section is added last. For example,
                // path 4,5 and section 9 give "dradarix/2/section/4/5/9".
                if (path != null)
                    sectionsContainer.AddRange(path.Select(prop => prop.Oid.ToString()));

                sectionsContainer.Add(section.Oid.ToString());

                var action = Dradarix_sectionView.Replace("{Oid}", dradarix.Oid.ToString()).Replace("{SectionOid}", string.Join("/", sectionsContainer));

                return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
            }
            catch { return InstantStatus.ERROR; }
        }

        /// <summary>
        /// Unlike the section view, no section is appended after path, so path must already end
        /// with the section holding the item; path 4,5 and item 8 give
        /// "dradarix/2/section/4/5/item/8".
        /// </summary>
        public InstantStatus Send_DradarixSectionItemView(DradarixObj dradarix, InstantItem item, List<InstantSection> path = null) {

            if (dradarix == null || dradarix.Oid <= 0 || item == null || item.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            try {

                List<string> sectionsContainer = new List<string>();

                if (path != null)
                    sectionsContainer.AddRange(path.Select(prop => prop.Oid.ToString()));

                // With a null or empty path, SectionOid becomes empty and the action gets an empty
                // segment, as in "dradarix/2/section//item/8".
                var action = Dradarix_sectionItemView.Replace("{Oid}", dradarix.Oid.ToString()).Replace("{SectionOid}", string.Join("/", sectionsContainer)).Replace("{ItemOid}", item.Oid.ToString());

                return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
            }
            catch { return InstantStatus.ERROR; }
        }

        /// <summary>
        /// Dradarix 2, path 4 and item 8 give "dradarix/2/section/4/item/8/slideshow", so ana is
        /// "slideshow".
        /// </summary>
        public InstantStatus Send_DradarixSectionItemSlideshowView(int dradarixId, InstantItem item, List<int> path = null) {

            if (dradarixId <= 0 || item == null || item.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            try {

                List<int> sectionsContainer = new List<int>();

                if (path != null)
                    sectionsContainer.AddRange(path);

                // This takes plain integer ids for the dradarix and the sections instead of
                // objects. Otherwise the layout matches the item view with a trailing
                // "/slideshow".
                var action = Dradarix_sectionItemSlideshowView.Replace("{Oid}", dradarixId.ToString()).Replace("{SectionOid}", string.Join("/", sectionsContainer)).Replace("{ItemOid}", item.Oid.ToString());

                return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
            }
            catch { return InstantStatus.ERROR; }
        }

        /// <summary>
        /// Dradarix 2, path 4, item 8 and media 5 give "dradarix/2/section/4/item/8/media/5" with
        /// ana 5; the placeholders are filled in two statements, section ids first.
        /// </summary>
        public InstantStatus Send_DradarixSectionItemMediaView(int dradarixId, InstantItem item, InstantMedia media, List<int> path = null) {

            if (dradarixId <= 0 || item == null || item.Oid <= 0)
                return InstantStatus.OBJ_REQUIRED;

            try {

                List<int> sectionsContainer = new List<int>();

                if (path != null)
                    sectionsContainer.AddRange(path);

                var action = Dradarix_sectionItemMediaView.Replace("{Oid}", dradarixId.ToString()).Replace("{SectionOid}", string.Join("/", sectionsContainer));
                action = action.Replace("{ItemOid}", item.Oid.ToString()).Replace("{MediaOid}", media.Oid.ToString());

                return SaveAction(siteId, ActionType.EVENT, action.Split('/').ToList(), 0);
            }
            catch { return InstantStatus.ERROR; }
        }
        #endregion SendStats

        #region GetStats
        /// <summary>
        /// The out values are reset first, so callers get an empty list and zeros on every failure
        /// path, and a null listings returns OBJ_REQUIRED without contacting the server. Two checks
        /// follow the call: SendRequest's status covers the post itself, while result.Status
        /// carries the status inside the result.
        /// </summary>
        public InstantStatus GSE_GetListingsRating(List<InstantCore.Search.InstantListing> listings, DateTime? dateStart, DateTime? dateEnd, out List<InstantCore.Analytics.InstantVisit> actions, out int total, out int totalRating, out int maxRating) {

            actions = new List<InstantCore.Analytics.InstantVisit> { };
            total = 0;
            maxRating = 0;
            totalRating = 0;

            if (listings == null)
                return InstantStatus.OBJ_REQUIRED;

            // Builds one item path per listing and a JSON string body, which selects the string
            // overload of SendRequest.
            AnalyticsAPICalls.GetListingsRating(listings, dateStart, dateEnd, out string url, out string @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;

            actions = result.Result.Actions.ToObject<List<InstantCore.Analytics.InstantVisit>>();
            total = result.Result.Total;
            totalRating = result.Result.TotalRating;
            maxRating = result.Result.MaxRating;

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Goes to the VisitorsRating endpoint with the listing's item path; when the company or
        /// item id is below 1, GetListingVisits leaves the body null and the post is made with that
        /// null body.
        /// </summary>
        public InstantStatus GSE_GetListingVisits(InstantCore.Search.InstantListing listing, DateTime? startDate, DateTime? endDate, out List<InstantCore.Analytics.InstantVisitor> visitors, out int total, out int totalRating, out int maxRating) {

            visitors = new List<InstantCore.Analytics.InstantVisitor> { };

            total = 0;
            maxRating = 0;
            totalRating = 0;

            if (listing == null)
                return InstantStatus.OBJ_REQUIRED;

            AnalyticsAPICalls.GetListingVisits(listing, startDate, endDate, out string url, out var @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;

            // Visitors
            visitors = result.Result.Visitors.ToObject<List<InstantCore.Analytics.InstantVisitor>>();
            total = result.Result.Total;
            totalRating = result.Result.TotalRating;

            maxRating = result.Result.MaxRating;

            // Visitors rated 0 are removed before sorting, so the list holds only visitors with a
            // rating, highest first; total, totalRating and maxRating keep the values returned
            // before this filtering.
            visitors.RemoveAll(prop=>prop.Rating == 0);

            // Visitor (removal of listings with zero votes and reordering)
            visitors = visitors.OrderByDescending(prop => prop.Rating).ToList();

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// visitor stays null on every failure path; on success it is given the current provider
        /// through SetProvider. A null listing leaves the body null, and the post is still made.
        /// </summary>
        public InstantStatus GSE_GetVisitorDetail(string deviceIdentifier, InstantCore.Search.InstantListing listing, DateTime? dateFrom, DateTime? dateTo, out InstantCore.Analytics.InstantVisitor visitor, out int totalVisits, out List<InstantCore.Analytics.InstantVisit> visits) {

            totalVisits = 0;
            visits = new List<InstantCore.Analytics.InstantVisit> { };

            visitor = null;

            if (string.IsNullOrWhiteSpace(deviceIdentifier))
                return InstantStatus.OBJ_REQUIRED;

            AnalyticsAPICalls.GetVisitorDetail(deviceIdentifier, listing, dateFrom, dateTo, out string url, out var @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;

            visitor = result.Result.Visitor.ToObject<InstantCore.Analytics.InstantVisitor>();
            visitor.SetProvider(provider);

            visits = result.Result.Visits.ToObject<List<InstantCore.Analytics.InstantVisit>>();
            totalVisits = result.Result.TotalVisits;

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Unlike GSE_GetVisitorDetail, which targets one item path, this filters every path under
        /// the listing's shop, such as "gse/shop/3/4/", so visits cover all items in that shop for
        /// the given device.
        /// </summary>
        public InstantStatus GSE_GetSummaryVisitorRating(string deviceIdentifier, InstantCore.Search.InstantListing listing, DateTime? startDate, DateTime? endDate, out InstantCore.Analytics.InstantVisitor visitor, out int totalVisits, out int totalRating, out int maxRating, out List<InstantCore.Analytics.InstantVisit> visits) {

            totalVisits = 0;
            visits = new List<InstantCore.Analytics.InstantVisit> { };

            visitor = null;

            totalRating = 0;
            maxRating = 0;

            if (string.IsNullOrWhiteSpace(deviceIdentifier))
                return InstantStatus.OBJ_REQUIRED;

            AnalyticsAPICalls.GetSummaryVisitorRating(deviceIdentifier, listing, startDate, endDate, out string url, out var @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;

            visitor = result.Result.Visitor.ToObject<InstantCore.Analytics.InstantVisitor>();
            visitor.SetProvider(provider);


            visits = result.Result.Visits.ToObject<List<InstantCore.Analytics.InstantVisit>>();
            totalVisits = result.Result.TotalVisits;

            totalRating = result.Result.TotalRating;  // Total votes of the user
            maxRating = result.Result.MaxRating;      // is the same maxRating of the listing

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// listing is not checked here; GetListingInfo gives a null body for a null listing or ids
        /// below 1, and the post is still made. All five numbers are read from ActionInfo in the
        /// result.
        /// </summary>
        public InstantStatus GSE_GetListingInfo(InstantCore.Search.InstantListing listing, out int visits, out int rating, out int maxRating, out int minRating, out double averageRating) {

            rating = maxRating = minRating = 0;
            visits = 0;
            averageRating = 0;

            AnalyticsAPICalls.GetListingInfo(listing, out string url, out var @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;

            rating = result.Result.ActionInfo.Rating;
            maxRating = result.Result.ActionInfo.MaxRating;
            minRating = result.Result.ActionInfo.MinRating;

            visits = result.Result.ActionInfo.VisitsCount;
            averageRating = result.Result.ActionInfo.AverageRating;

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// The result is a new DradarixObj built from cDradarix, with NumberOfAccesses set to the
        /// count of visit records returned under the "dradarix/{Oid}/" prefix in the date range.
        /// </summary>
        public InstantStatus GetDradarixAnalytics(DradarixObj cDradarix, DateTime? cDateFrom, DateTime? cDateTo, out DradarixObj cAnalytics) {

            cAnalytics = null;

            if (cDradarix == null)
                return InstantStatus.OBJ_REQUIRED;

            AnalyticsAPICalls.GetDradarixAnalytics(cDradarix, cDateFrom, cDateTo, out string url, out var @params);

            var status = SendRequest(url, @params, out RestResult result, 30000);
            if (status != InstantStatus.SUCCESS)
                return status;
            if (result.Status != InstantStatus.SUCCESS)
                return result.Status;


            // The menu's visits in the range give its number of accesses.
            List<InstantCore.Analytics.InstantVisit> visits = result.Result.Visits.ToObject<List<InstantCore.Analytics.InstantVisit>>();
            cAnalytics = new DradarixObj(cDradarix) { NumberOfAccesses = visits.Count };

            return InstantStatus.SUCCESS;
        }


        public class AnalyticsAPICalls {

            /// <summary>
            /// Relative to the REST base; the names do not match their users: LISTING_VISITS is
            /// used by GetListingInfo and VISITORS_RATING by GetListingVisits.
            /// </summary>
            public const string VISITORS_RATING = "Stats/VisitorsRating";
            public const string VISITOR_DETAIL = "Stats/VisitorDetail";
            public const string LISTINGS_RATING = "Stats/ActionsRating";
            public const string VISITOR_SUMMARY_RATING = "Stats/SummaryVisitorRating";
            public const string LISTING_VISITS = "Stats/ActionInfo";
            public const string DRADARIX_ANALYTICS = "Stats/GetVisits";

            /// <summary>
            /// Produces a JSON string instead of a dictionary, which routes the call through the
            /// PostJSON overload of SendRequest.
            /// </summary>
            public static void GetListingsRating(List<InstantCore.Search.InstantListing> listings, DateTime? dateFrom, DateTime? dateTo, out string url, out string @params) {

                url = LISTINGS_RATING;
                @params = null;

                if (listings == null)
                    return;

                List<string> actionPaths = new List<string>();

                foreach (var prop in listings)
                {
                    var actionPath = GSE_listingItem.Replace("{CompanyOid}", prop.CompanyOid.ToString())
                        .Replace("{ShowcaseOid}", prop.ShowcaseOid.ToString())
                        .Replace("{Oid}", prop.Oid.ToString());

                    actionPaths.Add(actionPath);
                }

                // Null dates are serialized as JSON null.
                var body = new Dictionary<string, object>() {
            {"DateFrom", dateFrom },
            {"DateTo", dateTo },
            {"ActionsPath", actionPaths }
        };

                @params = JsonConvert.SerializeObject(body);
            }

            public static void GetListingVisits(InstantCore.Search.InstantListing listing, DateTime? startDate, DateTime? endDate, out string url, out Dictionary<string, object> @params) {

                url = VISITORS_RATING;
                @params = null;

                if (listing == null)
                    return;

                // Only the company and item ids are checked; ShowcaseOid goes into the path
                // unchecked.
                if (listing.CompanyOid < 1 || listing.Oid < 1)
                    return;

                var actionPath = GSE_listingItem.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                        .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                        .Replace("{Oid}", listing.Oid.ToString());

                @params = new Dictionary<string, object>() {
            {"DateFrom", startDate },
            {"DateTo", endDate },
            {"ActionPath", actionPath }
        };
            }

            public static void GetSummaryVisitorRating(string deviceIdentifier, InstantCore.Search.InstantListing listing, DateTime? startDate, DateTime? endDate, out string url, out Dictionary<string, object> @params) {

                url = VISITOR_SUMMARY_RATING;
                @params = null;

                if (string.IsNullOrWhiteSpace(deviceIdentifier))
                    return;

                if (listing == null)
                    return;

                if (listing.CompanyOid < 1 || listing.Oid < 1)
                    return;

                // Ends with '/' so shop 3/4 does not also match shop 3/40; company 3 and showcase
                // 4 give "gse/shop/3/4/".
                var actionPathPrefix = GSE_listingShop.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                        .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString()) + "/";
  
                @params = new Dictionary<string, object>() {
            {"DateFrom", startDate },
            {"DateTo", endDate },
            {"ActionPathContains", actionPathPrefix },
            {"DeviceIdentifier", deviceIdentifier }
        };
            }

            /// <summary>
            /// Keys here are lower camel case, unlike the other bodies, and the listing's ids are
            /// not range-checked, only the listing itself for null.
            /// </summary>
            public static void GetVisitorDetail(string deviceIdentifier, InstantCore.Search.InstantListing listing, DateTime? dateFrom, DateTime? dateTo, out string url, out Dictionary<string, object> @params) {

                url = VISITOR_DETAIL;
                @params = null;

                if (string.IsNullOrWhiteSpace(deviceIdentifier))
                    return;

                if (listing == null)
                    return;

                var actionPath = GSE_listingItem.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                                .Replace("{Oid}", listing.Oid.ToString());

                @params = new Dictionary<string, object>() {
            {"deviceId", deviceIdentifier },
            {"actionPath", actionPath },
            {"dateFrom", dateFrom },
            {"dateTo", dateTo }
        };
            }

            /// <summary>
            /// Sends only the item path with no date range.
            /// </summary>
            public static void GetListingInfo(InstantCore.Search.InstantListing listing, out string url, out Dictionary<string, object> @params) {

                url = LISTING_VISITS;
                @params = null;

                if (listing == null)
                    return;

                if (listing.CompanyOid < 1 || listing.Oid < 1)
                    return;

                var actionPath = GSE_listingItem.Replace("{CompanyOid}", listing.CompanyOid.ToString())
                                .Replace("{ShowcaseOid}", listing.ShowcaseOid.ToString())
                                .Replace("{Oid}", listing.Oid.ToString());

                @params = new Dictionary<string, object>() {
            {"ActionPath", actionPath }
        };
            }

            /// <summary>
            /// Reads only Oid from the object.
            /// </summary>
            public static void GetDradarixAnalytics(InstantObject cDradarix, DateTime? startDate, DateTime? endDate, out string url, out Dictionary<string, object> @params) {

                // Filters by path prefix instead of one exact path.
                url = DRADARIX_ANALYTICS;
                @params = null;

                if (cDradarix == null)
                    return;

                // With no trailing slash, the prefix "dradarix/1" would also match dradarix
                // 10, 11 and so on.
                var actionPathPrefix = Dradarix.Replace("{Oid}", cDradarix.Oid.ToString()) + "/";

                @params = new Dictionary<string, object>() {
            {"DateFrom", startDate },
            {"DateTo", endDate },
            {"ActionPathContains", actionPathPrefix }
        };
            }
        }

        #endregion GetStats

        #region  SendRequest
        /// <summary>
        /// Any exception from Post becomes ERROR, and any other non-SUCCESS status is returned as
        /// it came. result may be null or incomplete when the status is not SUCCESS, so callers
        /// check the status before reading it. Every statistics method overrides the 500 ms default
        /// with 30000.
        /// </summary>
        public InstantStatus SendRequest(string url, Dictionary<string, object> @params, out RestResult result, int timeout = 500) {

            result = null;

            try {

                var status = restManager.Post(url, @params, ResultType.JSON, out result, timeout);
                if (status != InstantStatus.SUCCESS)
                    return status;
            }
            catch {
                return InstantStatus.ERROR;
            }

            return InstantStatus.SUCCESS;
        }

        public InstantStatus SendRequest(string url, string @params, out RestResult result, int timeout = 500) {

            result = null;

            try {
                var status = restManager.PostJSON(url, @params, ResultType.JSON, out result, timeout);
                if (status != InstantStatus.SUCCESS)
                    return status;
            }
            catch {
                return InstantStatus.ERROR;
            }

            return InstantStatus.SUCCESS;
        }
        #endregion SendRequest



    }
}
