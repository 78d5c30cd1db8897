/*
 * Builds Matomo tracking requests for screen views and events and sends them through a
 * RESTManager. The constructor fixes the shared query prefix once: user agent, visitor id and
 * token. Each request then adds the screen size if one was given, the current location, the site
 * id taken from the DradarixObj's StatsId, and either event fields or a URL. Objects whose StatsId
 * is zero or less are never tracked. A failed send gets a timestamp and goes to the app data
 * manager as a pending GET, so it can be replayed later.
 */
using InstantCore.Interfaces;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace InstantCore.Managers
{
    public class InstantStatsManager
    {
        /// <summary>
        /// One tracked event: action and name go out as e_a and e_n, and the category enum's member
        /// name goes out as e_c.
        /// </summary>
        public class InstantEvent
        {
            public string action;
            public string name;
            public Category category;
        }

        public class DeviceSize
        {
            public int WidthPixels;
            public int HeightPixels;

            public DeviceSize(int width, int height)
            {
                WidthPixels = width;
                HeightPixels = height;
            }
        }

        public class DeviceLocation
        {
            public double Latitude;
            public double Longitude;

            public DeviceLocation(double latitude, double longitude)
            {
                Latitude = latitude;
                Longitude = longitude;
            }

        }

        private const string MATOMO_TOKEN = "YOUR_MATOMO_TOKEN";
        /// <summary>
        /// The Matomo server the hits go to (read when a manager is made).
        /// </summary>
        public static string StatsServerUrl { get; set; } = "http://stats.service.example/";
        private const string PACKAGE_NAME = "com.melbelixgroup.dradarix";

        private string userAgent;
        private string deviceId;
        private DeviceSize deviceSize;
        private DeviceLocation deviceLocation;
        /// <summary>
        /// Matomo's cid takes a 16-character visitor id, so shorter device ids are left-padded with
        /// zeros: "abc12" becomes "00000000000abc12", and longer ids pass through unchanged. The
        /// constructor reads this, so deviceId must not be null.
        /// </summary>
        private string visitorId { get => deviceId.PadLeft(16, '0'); }

        private string matomoPath;
        private ILanguageManager languageManager;
        private InstantAppDataManager appDataManager;
        private Events events;

        private RESTManager restManager;

        public InstantStatsManager(
            string userAgent,
            string deviceId,
            ILanguageManager langManager,
            DeviceSize deviceSize = null,
            DeviceLocation deviceLocation = null,
            InstantAppDataManager appDataManager = null
        )
        {
            this.userAgent = userAgent;
            this.deviceId = deviceId;
            this.deviceSize = deviceSize;
            this.deviceLocation = deviceLocation;

            // rec=1 asks Matomo to record the hit, and send_image=0 asks for an empty response
            // instead of a tracking image.
            matomoPath = "matomo.php?rec=1&ua=" + Uri.EscapeUriString(userAgent) + "&send_image=0&cid=" + visitorId + "&token_auth=" + MATOMO_TOKEN;
            this.appDataManager = appDataManager;
            this.languageManager = langManager;
            events = new Events(langManager);
            restManager = new RESTManager(StatsServerUrl);
        }

        /// <summary>
        /// Every request built after this call uses the new location, and passing null stops
        /// lat/long from being sent. Requests already queued keep the location they were built
        /// with.
        /// </summary>
        public void UpdateDeviceLocation(DeviceLocation location)
        {
            deviceLocation = location;
        }

        /// <summary>
        /// Returns the fixed prefix plus the per-call extras; a 1080 by 1920 screen adds
        /// "&amp;res=1080x1920".
        /// </summary>
        public string getMatomoPath()
        {
            var path = matomoPath;
            if (deviceSize != null)
                path += "&res=" + deviceSize.WidthPixels + "x" + deviceSize.HeightPixels;
            appendLocation(ref path);
            return path;
        }

        private string buildEvent(int idSite, InstantEvent @event)
        {
            return getMatomoPath() +
                "&idsite=" + idSite +
                "&e_n=" + Uri.EscapeUriString(@event.name) +
                "&e_a=" + Uri.EscapeUriString(@event.action) +
                "&e_c=" + Uri.EscapeUriString(@event.category.ToString());
        }
        /// <summary>
        /// Joins the sanitized segments into a fake URL whose host is the package name, so
        /// ["Home","News"] gives url ending "/Home/News" and action_name "Home/News".
        /// EscapeDataString turns each '/' into %2F so the values stay inside one parameter.
        /// </summary>
        private string buildPath(int idSite, params string[] path)
        {
            return getMatomoPath() +
                "&idsite=" + idSite +
                "&url=" + Uri.EscapeDataString("http://"+ PACKAGE_NAME +"/" + String.Join("/", path)) +
                "&action_name=" + Uri.EscapeDataString(String.Join("/", path));
        }
        /// <summary>
        /// Double.ToString follows the current culture and can write "45,46". Commas are swapped
        /// for dots so the server always gets "45.46".
        /// </summary>
        private void appendLocation(ref string request)
        {
            if(deviceLocation != null)
            {
                request += "&lat=" + deviceLocation.Latitude.ToString().Replace(",", ".") + "&long=" + deviceLocation.Longitude.ToString().Replace(",", ".");
            }
        }

        /// <summary>
        /// With async true the send runs on the thread pool and the caller never sees its outcome;
        /// with false it runs on the caller's thread and blocks until the GET finishes or fails.
        /// </summary>
        public void SaveEvent(DradarixObj dradarix, InstantEvent @event, bool @async = true, params string[] @params)
        {
            if (dradarix.StatsId <= 0)
                return;

            var actionRequest = buildEvent(dradarix.StatsId, @event);
            if (@async)
                Task.Run(() => sendRequest(actionRequest));
            else
                sendRequest(actionRequest);
        }

        public void SaveSectionEnteredAction(DradarixObj dradarix, InstantSection section, List<InstantSection> path = null)
        {
            // The whole body runs on the thread pool inside a catch-all, so any exception,
            // including a null section or name, is dropped silently.
            Task.Run(() =>
            {
                try
                {
                    if (dradarix.StatsId <= 0)
                        return;

                    var requestPath = new List<string>();
                    if (path != null)
                        requestPath.AddRange(path.Select(prop => Regex.Replace(prop.Name, @"[^A-Za-z0-9_\.~]+", "-")));
                    requestPath.Add(Regex.Replace(section.Name, @"[^A-Za-z0-9_\.~]+", "-"));

                    sendRequest(buildPath(dradarix.StatsId, requestPath.ToArray()));
                }
                catch { }
            });
        }

        public void SaveMediaOpenedAction(DradarixObj dradarix, InstantItem item, InstantMedia media, List<InstantSection> path = null)
        {
            Task.Run(() =>
            {
                try
                {
                    if (dradarix.StatsId <= 0)
                        return;

                    var requestPath = new List<string>();
                    if (path != null)
                        requestPath.AddRange(path.Select(prop => Regex.Replace(prop.Name, @"[^A-Za-z0-9_\.~]+", "-")));
                    requestPath.Add(Regex.Replace(item.Label, @"[^A-Za-z0-9_\.~]+", "-"));
                    // File and link segments are not sanitized; buildPath escapes them instead.
                    // Media types not listed add no segment, so the hit records just the item
                    // path.
                    switch (media.Type)
                    {
                        case MediaType.Description: requestPath.Add("Description"); break;
                        case MediaType.Image:
                        case MediaType.Video:
                        case MediaType.Audio:
                        case MediaType.PDF: requestPath.Add(media.Oid + " - " + media.FileName); break;
                        case MediaType.YouTube:
                        case MediaType.WebPage: requestPath.Add(media.Oid + " - " + media.HyperLink); break;
                    }

                    sendRequest(buildPath(dradarix.StatsId, requestPath.ToArray()));
                }
                catch { }
            });
        }

        public void SaveItemEnteredAction(DradarixObj dradarix, InstantItem item, List<InstantSection> path = null)
        {
            Task.Run(() =>
            {
                try
                {
                    if (dradarix.StatsId <= 0)
                        return;

                    var requestPath = new List<string>();
                    if (path != null)
                        requestPath.AddRange(path.Select(prop => Regex.Replace(prop.Name, @"[^A-Za-z0-9_\.~]+", "-")));
                    requestPath.Add(Regex.Replace(item.Label, @"[^A-Za-z0-9_\.~]+", "-"));

                    sendRequest(buildPath(dradarix.StatsId, requestPath.ToArray()));
                }
                catch { }
            });
        }

        /// <summary>
        /// The response body is ignored. Any status other than SUCCESS, such as a timeout or no
        /// network, sends the request to the pending queue.
        /// </summary>
        private void sendRequest(string request)
        {
            RestResult response;
            var result = restManager.Get(request, ResultType.String, out response, 1000, false);
            if(result != InstantStatus.SUCCESS)
                postponeRequest(request);
        }

        private void postponeRequest(string request)
        {
            // cdt carries the original moment in UTC in "yyyy-MM-dd HH:mm:ss" form, so a replayed
            // hit is dated when it happened, not when it was resent.
            request = request + "&cdt=" + Uri.EscapeUriString(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            // The whole query string is stored as the operation's only parameter. If there is no
            // app data manager, the failed hit is lost.
            appDataManager?.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.GetRequest, request));
        }

        public class Events
        {
            /// <summary>
            /// These statics are shared by all managers: each new InstantStatsManager builds an
            /// Events, which overwrites them with names from its own language manager.
            /// </summary>
            public static InstantEvent OpenDradarix;
            public static InstantEvent CloseDradarix;
            public static InstantEvent CloseApp;

            public Events(ILanguageManager langManager)
            {
                InitEvents(langManager);
            }

            public void InitEvents(ILanguageManager langManager)
            {
                OpenDradarix = new InstantEvent() { action = "open_dradarix", name = langManager.GetString("stats_open_dradarix", false), category = Category.dradarix };
                CloseDradarix = new InstantEvent() { action = "close_dradarix", name = langManager.GetString("stats_close_dradarix", false), category = Category.dradarix };
                CloseApp = new InstantEvent() { action = "close_app", name = langManager.GetString("stats_close_app", false), category = Category.dradarix };
            }
        }

        public enum Category
        {
            dradarix,
            section,
            item,
        }
    }
}
