/*
 * Downloads, caches and indexes DradarixObj content and handles its sharing, notifications and
 * user access. LoadDradarix first tries the copy saved under DradarixsFolder and otherwise calls
 * updateDradarix, which logs in (AccessProvider), fetches the structure (getDradarix), the splash
 * screen (getSplashScreen) and every section's items (getSectionsItems), then saves the result.
 * Calls share one RESTManager whose BaseUrl each method may reassign, the ProviderAccessed login
 * flag, the static DradarixsFolder set by the constructor, and LastSectionDownloadProgress, which
 * lets an interrupted section download resume. Methods that delegate to DradarixService need
 * Provider to be assigned first, because that setter is where the service is created.
 */
using InstantCore.Analytics;
using InstantCore.Analytics.Support;
using InstantCore.Features;
using InstantCore.Helpers;
using InstantCore.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace InstantCore.Managers
{
    public partial class DradarixManager
    {
        #region CONSTANTS
        public const string WEB_SHARE_URL = "https://share.example/s?";
        /// <summary>
        /// The share server that SearchDradarixs asks.
        /// </summary>
        public static string ShareServerUrl { get; set; } = "http://master.share.example/";
        #endregion

        #region REQUEST_PATHS
        public partial class APICalls
        {
            public const string Login = "Admin/Login/Login";
            public const string SearchDradarixs = "admin/MPConfigWeb/Menu/Search";
            public const string GET_DRADARIX_USERS = "admin/MPConfigWeb/Menu/GetIeUsers?eResponse=1";
            public static string DradarixVersion(int dradarixId)
            {
                // Builds a relative path; for example DradarixVersion(42) gives
                // "admin/MPConfigWeb/Menu/MenuVersion?nMenuOid=42".
                return @"admin/MPConfigWeb/Menu/MenuVersion?nMenuOid="+dradarixId;
            }
            public static string GetDradarix(int dradarixId, bool firstDownload = false)
            {
                // The firstDownload parameter is appended only when true, so its value is always
                // "True" from bool.ToString(); GetDradarix(7, true) ends with
                // "...csIdValue=7&nPluginType=0&eResponse=1&firstDownload=True".
                string apiCall = @"admin/MPConfigWeb/Menu/Menu?csIdName=Oid&csIdValue=" + dradarixId.ToString() + "&nPluginType=0&eResponse=1";
                if(firstDownload)
                    apiCall += "&firstDownload=" + firstDownload.ToString();
                return apiCall;
            }
            public static string GetInstantSectionItems(int csInstantSectionId, int nFrom=0, int nTake=0)
            {
                // getSectionsItems uses the defaults (nFrom=0, nTake=0), while
                // GetInstantSectionNextItems passes the number of items the section already holds
                // as nFrom to page past them.
                return @"admin/MPConfigWeb/Menu/GetSectionContent?nSectionOid=" + csInstantSectionId + "&nFrom="+nFrom+"&nTake="+nTake;
            }
            public static string EventSign(string eventId, string accessToken, DateTime? time = null)
            {
                // The time is concatenated through DateTime?'s string conversion, so null gives an
                // empty "cDate=" and a value gives its culture-dependent ToString text; only the
                // token is escaped, eventId goes in as is.
                return "/site/MPCrmWeb/Event/RegisterAndSign?nEventOid=" + eventId + "&cDate=" + time + "&TOKEN=" + Uri.EscapeUriString(accessToken);
            }
            public static string GetDradarixAnalytics(int dradarixId, RangePeriod? period = null)
            {
                // The period is sent as its integer value, and the whole cPeriod parameter is
                // dropped when period is null.
                return @"admin/MPConfigWeb/Menu/GetStatistics?nMenuOid=" + dradarixId + (period == null ? "" : "&cPeriod=" + (int)period);
            }
            public static string GetDradarixUsers(int dradarixId)
            {
                // Same request as GET_DRADARIX_USERS with the dradarix id added as nMenuId.
                return @"admin/MPConfigWeb/Menu/GetIeUsers?eResponse=1&nMenuId=" + dradarixId;
            }
        }
        #endregion

        #region CONSTANTS
        /// <summary>
        /// Static, so one language code is shared by every instance; getDradarix and
        /// getSectionsItems pass it to InstantTranslator.
        /// </summary>
        public static string CurrentLanguageCode = "en";
        public bool HistoryNeedsUpdate = true;
        #endregion

        #region MEMBERS
        /// <summary>
        /// Created only in the Provider setter, so UploadItemMedia, SaveItemToSection,
        /// AssignUserToDradarix and the user/device methods need Provider assigned beforehand.
        /// </summary>
        DradarixService service;
        InstantProvider m_provider;
        public InstantProvider Provider {
            get
            {
                return m_provider;
            }
            set
            {
                m_provider = value;
                // Assigning null leaves the existing service object in place, bound to whichever
                // provider was set last.
                if(m_provider!=null)
                    service = new DradarixService(m_provider);
            }
        }
        /// <summary>
        /// Set to true by AccessProvider after a successful login; from then on AccessProvider
        /// returns SUCCESS at once for any dradarix, and no method in this class sets it back to
        /// false.
        /// </summary>
        public bool ProviderAccessed;
        /// <summary>
        /// Rebuilt from disk by GetStoredDradarixs and sorted with the least recently accessed
        /// descriptor first.
        /// </summary>
        public List<InstantDescriptor> DradarixDescriptors = new List<InstantDescriptor>();
        /// <summary>
        /// Index of the next section getSectionsItems will fetch; it survives an early return so a
        /// retry resumes there, and it goes back to 0 only after all sections are done.
        /// </summary>
        public int LastSectionDownloadProgress = 0;
        /// <summary>
        /// Static and assigned by every constructor call, so the last constructed manager decides
        /// the folder used by the static size and count methods.
        /// </summary>
        public static string DradarixsFolder;
        #endregion

        #region EVENT_DEFINITIONS
        /// <summary>
        /// Raised from inside the Task.Run in downloadSplashScreen, so handlers run on a
        /// thread-pool thread.
        /// </summary>
        public event EventHandler<InstantMediaDownloadedEventArgs> SplashScreenDownloaded;
        public event EventHandler<DradarixDownloadProgressEventArgs> DradarixDownloadProgressChanged;
        #endregion

        #region MANAGERS
        InstantMediaManager mediaManager;
        RESTManager restManager;
        InstantAppDataManager appDataManager;
        #endregion
        /// <summary>
        /// Subscribing here makes every successful media download reported by mediaManager land in
        /// this manager's folder tree through MediaDownloaded.
        /// </summary>
        public DradarixManager(string appFolder, InstantMediaManager mediaManager, InstantAppDataManager appDataManager)
        {
            DradarixsFolder = Path.Combine(appFolder, @"Ieats");
            this.mediaManager = mediaManager;
            mediaManager.MediaDownloaded += MediaDownloaded;
            this.appDataManager = appDataManager;
            restManager = new RESTManager();
        }
        #region EVENTS
        /// <summary>
        /// Builds &lt;dradarix folder&gt;/&lt;prefix&gt;&lt;object Oid&gt;/&lt;media
        /// Oid&gt;&lt;extension&gt;, with prefix "ITM_" for items, "SEC_" for sections and empty
        /// otherwise; e.g. item 12 with media 34 is saved in ITM_12 as 34 plus the extension for
        /// its type. Failed downloads are ignored.
        /// </summary>
        void MediaDownloaded(object sender, InstantMediaDownloadedEventArgs e)
        {
            if (e.Status == InstantStatus.SUCCESS)
            {
                // Without the owning dradarix or object there is no folder to build, so the media
                // is not saved.
                if (e.Dradarix == null || e.Object == null)
                    return;
                string nameFolder = e.Dradarix.GetColoredDirectory(DradarixsFolder);
                if (!Directory.Exists(nameFolder))
                    Directory.CreateDirectory(nameFolder);
                string prefix = string.Empty;
                if (e.Object is InstantItem)
                    prefix = "ITM_";
                else if (e.Object is InstantSection)
                    prefix = "SEC_";
                string itemFolder = Path.Combine(nameFolder, prefix + e.Object.Oid);
                if (!Directory.Exists(itemFolder))
                    Directory.CreateDirectory(itemFolder);

                string pathFile = Path.Combine(itemFolder, e.Media.Oid + InstantMedia.MediaTypeExtension(e.Media.Type));
                mediaManager.SaveMedia(e.Media, pathFile);
            }
        }
        #endregion
        #region CONTENT_MANAGEMENT
        /// <summary>
        /// Passes a fixed target table name to the service; media is a ref parameter, so the
        /// service may hand back a different instance.
        /// </summary>
        public InstantResult UploadItemMedia(ref InstantMedia media)
        {
            return service.UploadMedia(ref media, "BC_tblMenuSectionContent");
        }
        public InstantResult SaveItemToSection(ref InstantItem item, int sectionOid)
        {
            return service.SaveItemToSection(ref item, sectionOid);
        }
        /// <summary>
        /// Returns SUCCESS without any network call when a local copy loads, the version check is
        /// skipped or doesn't report OUTDATED, the stored Version is above 0 and update is false.
        /// Example: local Version 3, update false, no forced check → SUCCESS immediately; local
        /// Version 0 → firstDownload stays true and a download follows. Note that GetLocalDradarix
        /// replaces dradarix with the deserialized object.
        /// </summary>
        public InstantStatus LoadDradarix(ref DradarixObj dradarix, DradarixObj oldDradarix, out bool firstDownload, bool update = false, bool retrying = false, bool forceVersionCheck = false, InstantUser user = null)
        {
            firstDownload = true;
            InstantStatus status = InstantStatus.FAILED;
            try
            {
                // When retrying, the local copy is not read and firstDownload stays true.
                if (!retrying)
                {
                    status = GetLocalDradarix(ref dradarix);
                    if (status == InstantStatus.SUCCESS || status == InstantStatus.NO_ITEM_FIND)
                    {
                        if (status == InstantStatus.SUCCESS)
                        {
                            // GetDradarixVersion returns FAILED, not OUTDATED, when it cannot
                            // reach the server, so an offline forced check still accepts the local
                            // copy.
                            if(!forceVersionCheck || GetDradarixVersion(dradarix) != InstantStatus.OUTDATED)
                            {
                                firstDownload = false;
                                if (dradarix.Version <= 0)
                                    firstDownload = true;
                                if (!(update || firstDownload))
                                    return InstantStatus.SUCCESS;
                            }
                        }
                    }
                }
                status = updateDradarix(ref dradarix, oldDradarix, firstDownload, retrying, user);
                // EXPIRED is passed through to the caller, and every other non-success status is
                // reported as FAILED.
                if (status != InstantStatus.SUCCESS)
                    if (status == InstantStatus.EXPIRED)
                        return status;
                    else
                        return InstantStatus.FAILED;
                return InstantStatus.SUCCESS;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the structure; a transport failure is returned as a status, while a server-level
        /// failure or a failed Create throws. The dradarix name and section names are then
        /// translated to CurrentLanguageCode.
        /// </summary>
        private InstantStatus getDradarix(ref DradarixObj cDradarix, bool firstDownload=false)
        {
            RestResult restResult;
            InstantStatus getStatus = restManager.Get(APICalls.GetDradarix(cDradarix.Oid, firstDownload), ResultType.JSON, out restResult, 15000);
            if (getStatus != InstantStatus.SUCCESS)
                return getStatus;
            if (restResult.Status != InstantStatus.SUCCESS)
                throw restResult.Error;

            InstantResult cDradarixResult = cDradarix.Create(Provider, restResult.Result.Menu);
            if (cDradarixResult.Status != InstantStatus.SUCCESS)
                throw cDradarixResult.Error;
            // Translation is switched on for every downloaded dradarix, so getSectionsItems also
            // translates item labels.
            cDradarix.TranslationEnabled = true;
            if (cDradarix.TranslationEnabled)
            {
                getStatus = InstantTranslator.TranslateText(cDradarix.Name, CurrentLanguageCode, out string outString);
                if (getStatus == InstantStatus.SUCCESS)
                    cDradarix.Name = outString;
                var sectionStrings = cDradarix.Sections.Select(prop => prop.Name).ToArray();
                getStatus = InstantTranslator.TranslateMultiple(CurrentLanguageCode, out List<string> outStrings, sectionStrings);
                if (getStatus == InstantStatus.SUCCESS)
                {
                    // Translations are matched by position, so outStrings[i] belongs to
                    // Sections[i]; a null or empty translation leaves the original name.
                    for (int i = 0; i < sectionStrings.Length; i++)
                    {
                        var sectionName = outStrings[i];
                        if(!string.IsNullOrEmpty(sectionName))
                            cDradarix.Sections[i].Name = sectionName;
                    }
                }
            }
            // Cleared here so the zones that getSectionsItems adds afterwards do not pile onto
            // entries from an earlier load.
            cDradarix.ZoneStack.Clear();
            return InstantStatus.SUCCESS;
        }
        
        /// <summary>
        /// With no splash screen, the local splash file is deleted; with a splash screen but an
        /// empty HyperLink, nothing happens; otherwise the splash is downloaded in the background,
        /// but only on a first download or when it differs from the backup.
        /// </summary>
        private void getSplashScreen(ref DradarixObj dradarix, DradarixObj oldDradarix, bool firstDownload)
        {
            string localFile = dradarix.GetLocalSplashScreen(DradarixsFolder);
            if (dradarix.SplashScreen != null)
            {
                if (string.IsNullOrEmpty(dradarix.SplashScreen.HyperLink))
                    return;
                InstantMedia splashScreen = new InstantMedia
                {
                    LocalUrl = localFile,
                    HyperLink = dradarix.SplashScreen.HyperLink.Replace(" ", "%20"),
                    Type = dradarix.SplashScreen.Type
                };
                // The comparison uses the != operator of the splash screen type against the
                // backup's value.
                if (firstDownload || oldDradarix.SplashScreen != dradarix.SplashScreen)
                    downloadSplashScreen(splashScreen);
            }
            else
            {
                string fileToDelete = dradarix.GetLocalSplashScreen(DradarixsFolder);
                if (File.Exists(fileToDelete))
                    File.Delete(fileToDelete);
                // Progress restarts at 0 only in this branch; the download branch raises no
                // progress event.
                DradarixDownloadProgressChanged?.Invoke(this, new DradarixDownloadProgressEventArgs(0, dradarix.Sections.Count));
            }
        }
        /// <summary>
        /// The copy is what callers pass to LoadDradarix as oldDradarix, and it becomes the
        /// fallback restored by updateDradarix.
        /// </summary>
        public void BackupDradarix(DradarixObj dradarix, out DradarixObj oldDradarix)
        {
            oldDradarix = new DradarixObj(dradarix);
        }
        /// <summary>
        /// Walks the sections from LastSectionDownloadProgress and fetches each section's items.
        /// Link items are kept without a folder or media, and every other item gets a folder, its
        /// attachments and a thumbnail. Labels are translated next. After the loop, unlock state is
        /// copied over from the backup and the sections are sorted. A transport failure returns
        /// early and keeps the progress index, so the next call resumes at that section.
        /// </summary>
        private InstantStatus getSectionsItems(ref DradarixObj dradarix, DradarixObj oldDradarix)
        {
            InstantResult createResult;
            InstantStatus getStatus;
            string coloredDir = dradarix.GetColoredDirectory(DradarixsFolder);
            List<InstantItem> oldItems = new List<InstantItem>();

            // The first event reports the resume point, e.g. (2, 5) when two of five sections were
            // finished by an earlier interrupted run.
            DradarixDownloadProgressChanged?.Invoke(this, new DradarixDownloadProgressEventArgs(LastSectionDownloadProgress, dradarix.Sections.Count));
            for (int i = LastSectionDownloadProgress; i < dradarix.Sections.Count; i++)
            {
                InstantSection cSection = dradarix.Sections[i];

                if (cSection.Zones.Count > 0)
                {
                    foreach (InstantZone cZone in cSection.Zones)
                    {
                        // Section zones are tagged to navigate to the section itself and collected
                        // in the dradarix-wide ZoneStack.
                        cZone.Command = "GOTO_SECTION";
                        cZone.RelatedId = cSection.Oid;
                        cZone.RelatedName = cSection.Name;
                        dradarix.ZoneStack.Add(cZone);
                    }
                }
                List<InstantItem> sectionItems = new List<InstantItem>();
                RestResult restResult;
                getStatus = restManager.Get(APICalls.GetInstantSectionItems(cSection.Oid), ResultType.JSON, out restResult, 10000);
                // Progress is not advanced here, so a retry starts again at this section.
                if (getStatus != InstantStatus.SUCCESS)
                    return getStatus;
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // NO_ITEM_FIND is treated as an empty section: it gets an empty item list and
                    // progress moves on; any other server status throws.
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        cSection.Items = sectionItems;
                        LastSectionDownloadProgress++;
                        DradarixDownloadProgressChanged?.Invoke(this, new DradarixDownloadProgressEventArgs(LastSectionDownloadProgress, dradarix.Sections.Count));
                        continue;
                    }
                    else
                    {
                        throw restResult.Error;
                    }
                }
                // ItemsTotal stores the server's Total, kept apart from the number of items
                // actually placed in Items.
                cSection.ItemsTotal = restResult.Result.Total;
                foreach (var prop in restResult.Result.Contents.items)
                {
                    InstantItem item = new InstantItem();
                    createResult = item.Create(prop);
                    if (createResult.Status != InstantStatus.SUCCESS)
                        throw createResult.Error;
                    
                    InstantItem oldItem = oldItems.Find(old => old.Oid == item.Oid);
                    if (oldItem != null)
                        item.Features = oldItem.Features;

                    if (item.Zones.Count > 0)
                    {
                        foreach (InstantZone cZone in item.Zones)
                        {
                            cZone.Command = "GOTO_ITEM";
                            cZone.RelatedId = item.Oid;
                            cZone.RelatedName = item.Label;
                            dradarix.ZoneStack.Add(cZone);
                        }
                    }
                    InstantCommand command;
                    // Link items skip folder creation and media handling entirely; they are added
                    // to the list with only their basic data and zones.
                    if (!item.IsLink(out command))
                    {
                        createResult = item.CreateFolder(coloredDir);
                        if (createResult.Status != InstantStatus.SUCCESS)
                            throw createResult.Error;
                        item.GetColoredDirectory(coloredDir);
                    }
                    else
                    {
                        sectionItems.Add(item);
                        continue;
                    }
                    bool foundThumbnail = false;
                    if (prop.Attachments != null)
                    {
                        List<InstantMedia> medias = new List<InstantMedia>();
                        foreach (var cMedia in prop.Attachments)
                        {
                            MediaType cType = (MediaType)cMedia.MediaType;
                            InstantMedia instantMedia;
                            createResult = (instantMedia = new InstantMedia()).Create(cMedia);
                            if (createResult.Status != InstantStatus.SUCCESS)
                                throw createResult.Error;
                            medias.Add(instantMedia);
                            // The first image attachment becomes the thumbnail, as a new
                            // InstantMedia carrying only Oid, HyperLink and Type rather than the
                            // created media object.
                            if (cType == MediaType.Image && !foundThumbnail)
                            {
                                foundThumbnail = true;
                                item.Thumbnail = new InstantMedia
                                {
                                    Oid = cMedia.Oid,
                                    HyperLink = cMedia.HyperLink,
                                    Type = cType
                                };
                            }
                        }
                        // OrderBy on a bool puts false before true and is stable, so web pages
                        // move to the end while the rest keep attachment order: [WebPage, Image,
                        // Video] becomes [Image, Video, WebPage].
                        medias = medias.OrderBy(media => media.Type == MediaType.WebPage).ToList();
                        item.Medias = medias;
                    }
                    sectionItems.Add(item);
                }
                // Labels of every item, links included, are translated by position in the same way
                // as section names in getDradarix.
                if (dradarix.TranslationEnabled)
                {
                    var labelStrings = sectionItems.Select(prop => prop.Label).ToArray();
                    getStatus = InstantTranslator.TranslateMultiple(CurrentLanguageCode, out List<string> outStrings, labelStrings);
                    if (getStatus == InstantStatus.SUCCESS)
                    {
                        for (int i2 = 0; i2 < labelStrings.Length; i2++)
                        {
                            var outString = outStrings[i2];
                            if (!string.IsNullOrEmpty(outString))
                                sectionItems[i2].Label = outString;
                        }
                    }
                }
                cSection.Items = sectionItems;
                LastSectionDownloadProgress++;
                DradarixDownloadProgressChanged?.Invoke(this, new DradarixDownloadProgressEventArgs(LastSectionDownloadProgress, dradarix.Sections.Count));
            }
            // Reset only after all sections succeed, so the next full download starts at the first
            // section.
            LastSectionDownloadProgress = 0;
            //steps to carry over data
            foreach (var cOldSection in oldDradarix.Sections)
            {
                var element = dradarix.Sections.Find(prop => prop.Oid == cOldSection.Oid);
                // Unlock state carries over only when a section keeps both its Oid and its
                // UnlockCode; a section whose code changed keeps the state from the fresh
                // download, and old sections no longer present are ignored.
                if (element != null && cOldSection.UnlockCode == element.UnlockCode)
                {
                    element.IsUnlocked = cOldSection.IsUnlocked;
                }
            }
            dradarix.SortSections();
            return InstantStatus.SUCCESS;
        }
        /// <summary>
        /// Logs in with the given user and falls back to the guest account. It then downloads the
        /// structure, checks validity, creates the folder and fetches the splash screen and section
        /// items. The result is saved locally only when every step succeeds.
        /// </summary>
        InstantStatus updateDradarix(ref DradarixObj cDradarix, DradarixObj oldDradarix, bool firstDownload = false, bool retrying = false, InstantUser user = null)
        {
            try {
                if (!ProviderAccessed)
                {
                    var status = AccessProvider(cDradarix, user);
                    if(status != InstantStatus.SUCCESS)
                    {
                        //try to access as guest
                        status = AccessProvider(cDradarix, InstantUser.GUEST);
                        if (status != InstantStatus.SUCCESS)
                            return status;
                    }
                }
                bool getDradarix = true;
                // A retry skips re-downloading the structure only when sections are already
                // present, so it continues fetching items on the existing structure.
                if(retrying)
                    getDradarix = false;
                if (cDradarix.Sections.Count < 1)
                    getDradarix = true;
                if(getDradarix)
                {
                    var status = this.getDradarix(ref cDradarix, firstDownload);
                    if (status != InstantStatus.SUCCESS)
                    {
                        // On failure the ref parameter is pointed at the backup, so the caller's
                        // variable gets the previous content back.
                        cDradarix = oldDradarix;
                        return status;
                    }
                }
                // EXPIRED is the one status LoadDradarix passes on unchanged.
                if (!cDradarix.IsValid())
                    return InstantStatus.EXPIRED;
                InstantResult cDradarixResult = cDradarix.CreateFolder(DradarixsFolder);
                if (cDradarixResult.Status != InstantStatus.SUCCESS)
                    throw cDradarixResult.Error;

                this.getSplashScreen(ref cDradarix, oldDradarix, firstDownload);

                // Returning before SaveLocally keeps a partly filled dradarix off disk, and
                // LastSectionDownloadProgress still marks where to resume.
                var getSectionsDetailsStatus = this.getSectionsItems(ref cDradarix, oldDradarix);
                if (getSectionsDetailsStatus != InstantStatus.SUCCESS)
                    return getSectionsDetailsStatus;

                cDradarix.SaveLocally(DradarixsFolder);
                cDradarix.GetVisibleSections();
                return InstantStatus.SUCCESS;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Fire-and-forget: the task is not awaited, so its returned status and any exception
        /// inside it are never observed by the caller. On download failure no event is raised;
        /// after saving, the event reports SUCCESS whatever SaveMedia returned.
        /// </summary>
        void downloadSplashScreen(InstantMedia splashScreen)
        {            
            Task.Run(() =>
            {
                RestResult restResult;
                InstantStatus downloadDataStatus = restManager.DownloadFile(splashScreen.HyperLink, out restResult, -1);
                if (downloadDataStatus != InstantStatus.SUCCESS)
                    return InstantStatus.FAILED;
                splashScreen.Data = restResult.Result;
                var saveMediaStatus = mediaManager.SaveMedia(splashScreen, splashScreen.LocalUrl);
                SplashScreenDownloaded?.Invoke(this, new InstantMediaDownloadedEventArgs(InstantStatus.SUCCESS, splashScreen));
                return saveMediaStatus;
            });
        }

        /// <summary>
        /// Compares the server's version with the local one: server 4 and local 3 gives OUTDATED,
        /// while server 3 and local 3 gives UPDATED. Any login, transport or server failure ends as
        /// FAILED.
        /// </summary>
        public InstantStatus GetDradarixVersion(DradarixObj cDradarix)
        {
            try
            {
                InstantStatus accessStatus = AccessProvider(cDradarix);
                if (accessStatus != InstantStatus.SUCCESS)
                    return accessStatus;
                // Set after AccessProvider because AccessProvider leaves BaseUrl untouched once
                // ProviderAccessed is true.
                restManager.BaseUrl = cDradarix.Provider.Url;
                RestResult restResult;
                accessStatus = restManager.Get(APICalls.DradarixVersion(cDradarix.Oid),ResultType.JSON, out restResult, 5000);
                // Throwing here sends control to the catch, which turns it into FAILED.
                if (accessStatus != InstantStatus.SUCCESS)
                    throw restResult.Error;
                if (restResult.Status != InstantStatus.SUCCESS)
                    throw restResult.Error;
                return restResult.Result.Version <= cDradarix.Version ? InstantStatus.UPDATED : InstantStatus.OUTDATED;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Looks for the saved file in the current location and falls back to the legacy one. The
        /// legacy location is tried only when the current directory exists but its file does not.
        /// An empty file or a stored object with no name deletes the local copy and returns FAILED,
        /// and every exception also becomes FAILED.
        /// </summary>
        public InstantStatus GetLocalDradarix(ref DradarixObj cDradarix)
        {
            try {

                string coloredDir = cDradarix.GetColoredDirectory(DradarixsFolder);
                if (!Directory.Exists(coloredDir))
                    return InstantStatus.NO_ITEM_FIND;
                string dradarixFileName = cDradarix.GetColoredFileName(DradarixsFolder);
                if (!File.Exists(dradarixFileName))
                {
                    string legacyColoredDir = cDradarix.GetLegacyColoredDirectory(DradarixsFolder);
                    if (!Directory.Exists(legacyColoredDir))
                        return InstantStatus.NO_ITEM_FIND;
                    string legacyDradarixFileName = cDradarix.GetLegacyColoredFileName(legacyColoredDir);
                    if (!File.Exists(legacyDradarixFileName))
                        return InstantStatus.NO_ITEM_FIND;
                    dradarixFileName = legacyDradarixFileName;
                }

                string fileText = File.ReadAllText(dradarixFileName);
                if (string.IsNullOrEmpty(fileText))
                {
                    // Deletion here uses the caller's object, since nothing has been deserialized
                    // yet.
                    InstantResult deleteLocallyResult = cDradarix.DeleteLocally(DradarixsFolder);
                    if (deleteLocallyResult.Status != InstantStatus.SUCCESS)
                        throw deleteLocallyResult.Error;
                    return InstantStatus.FAILED;
                }
                //deserialize file
                cDradarix = JsonConvert.DeserializeObject<DradarixObj>(fileText);
                if (cDradarix == null)
                    throw new Exception("Dradarix deserialization failed");
                if (string.IsNullOrEmpty(cDradarix.Name))
                {
                    // Deletion here uses the paths of the deserialized object.
                    InstantResult deleteLocallyResult = cDradarix.DeleteLocally(DradarixsFolder);
                    if (deleteLocallyResult.Status != InstantStatus.SUCCESS)
                        throw deleteLocallyResult.Error;
                    return InstantStatus.FAILED;
                }
                cDradarix.GetVisibleSections();
                return InstantStatus.SUCCESS;
            } catch
            {
                return InstantStatus.FAILED;
            }
        }
        /// <summary>
        /// Static, so scans from all instances are serialized even though each fills its own list.
        /// </summary>
        static readonly object storedDradarixsLock = new object();
        /// <summary>
        /// Scans DradarixsFolder three levels deep (provider, user, dradarix folder). It reads
        /// descriptor.json where present and otherwise builds a descriptor from DradarixObj.ieat
        /// and saves it. Folders with an invalid descriptor, an invalid object or neither file are
        /// deleted recursively. Any exception ends the scan silently, leaving the list partly
        /// filled and unsorted.
        /// </summary>
        public void GetStoredDradarixs()
        {
            lock (storedDradarixsLock)
            {
                InstantResult storeResult = new InstantResult();
                try {
                    // Cleared first so each call reflects only what is on disk now.
                    DradarixDescriptors.Clear();
                    string[] itemFolders = Directory.GetDirectories(DradarixsFolder);
                    if (itemFolders.Length < 1)
                        return;
                    //scorre le cartelle nella jsonPath
                    foreach (string folder in itemFolders)
                    {
                        //scorre le cartelle per ogni provider
                        string[] userfolders = Directory.GetDirectories(folder);
                        if(userfolders.Length >= 1)
                        {
                            foreach (string userFolder in userfolders)
                            {
                                string[] menuFolders = Directory.GetDirectories(userFolder);
                                if (menuFolders.Length >= 1)
                                {
                                    foreach (string cIeFolder in menuFolders)
                                    {
                                        string descriptorFileName = Path.Combine(cIeFolder, "descriptor.json");
                                        if (File.Exists(descriptorFileName))
                                        {
                                            InstantDescriptor coloredDradarix;
                                            using (Stream fstream = new FileStream(descriptorFileName, FileMode.Open))
                                            {
                                                using (StreamReader sReader = new StreamReader(fstream))
                                                {
                                                    using (JsonReader jReader = new JsonTextReader(sReader))
                                                    {
                                                        JsonSerializer serializer = new JsonSerializer();
                                                        coloredDradarix = serializer.Deserialize<InstantDescriptor>(jReader);
                                                    }
                                                }
                                            }
                                            // An invalid descriptor removes the whole dradarix
                                            // folder, media included.
                                            if (!coloredDradarix.IsValid())
                                            {
                                                Directory.Delete(cIeFolder, true);
                                                continue;
                                            }
                                            DradarixDescriptors.Add(coloredDradarix);
                                        }
                                        else
                                        {
                                            //check if there exists dradarixObj.ieat file
                                            string dradarixFileName = Path.Combine(cIeFolder, "DradarixObj.ieat");
                                            if (!File.Exists(dradarixFileName))
                                            {
                                                Directory.Delete(cIeFolder, true);
                                                continue;
                                            }
                                            DradarixObj storedDradarix;
                                            //deserialize file
                                            using (Stream fstream = new FileStream(dradarixFileName, FileMode.Open))
                                            {
                                                using (StreamReader sReader = new StreamReader(fstream))
                                                {
                                                    using (JsonReader jReader = new JsonTextReader(sReader))
                                                    {
                                                        JsonSerializer serializer = new JsonSerializer();
                                                        storedDradarix = serializer.Deserialize<DradarixObj>(jReader);
                                                    }
                                                }
                                            }
                                            if (!storedDradarix.IsValid())
                                            {
                                                Directory.Delete(cIeFolder, true);
                                                continue;
                                            }
                                            InstantDescriptor descriptor = storedDradarix.GetDescriptor();
                                            //save
                                            storeResult = descriptor.Save(DradarixsFolder);
                                            // A descriptor whose Save fails is left out of the
                                            // list, but its folder is kept.
                                            if (storeResult.Status != InstantStatus.SUCCESS)
                                                continue;
                                            DradarixDescriptors.Add(descriptor);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // DateTime.Compare in this order sorts ascending, so the oldest LastAccessTime
                    // comes first.
                    DradarixDescriptors.Sort((x,y)=>DateTime.Compare(x.LastAccessTime, y.LastAccessTime));
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Adds the main file's length to the length of every file one level down in each subfolder
        /// (the item and section media folders), then divides by 1024 twice to report megabytes.
        /// Example: a 1,048,576-byte main file plus 2,097,152 bytes of media gives 3.0. A missing
        /// folder or main file gives 0.
        /// </summary>
        public static float GetStoredDradarixSize(DradarixObj cDradarix)
        {
            long storageLength = 0;
            string coloredDir = cDradarix.GetColoredDirectory(DradarixsFolder);
            if (!Directory.Exists(coloredDir))
                return storageLength;
            string mainFile = cDradarix.GetColoredFileName(DradarixsFolder);
            if (!File.Exists(mainFile))
                return storageLength;
            storageLength += new FileInfo(mainFile).Length;
            string[] mediaFolders = Directory.GetDirectories(coloredDir);
            if (mediaFolders.Length < 1)
                return storageLength;
            foreach (string folder in mediaFolders)
            {
                string[] mediaFiles = Directory.GetFiles(folder);
                foreach (string mediaFile in mediaFiles)
                    storageLength += new FileInfo(mediaFile).Length;
            }
            return storageLength / 1024f / 1024f;
        }
        /// <summary>
        /// Counts the directories one level below each top-level folder, without recursion;
        /// Directory.GetDirectories throws if DradarixsFolder does not exist.
        /// </summary>
        public static int GetStoredDradarixsCount()
        {
            string[] provsDir = Directory.GetDirectories(DradarixsFolder);
            if (provsDir.Length < 1)
                return 0;
            int coloreds = 0;
            foreach (string provDir in provsDir)
            {
                coloreds += Directory.GetDirectories(provDir).Length;
            }
            return coloreds;
        }

        public InstantResult AssignUserToDradarix(int userId, int dradarixId, eRole role = eRole.User, string unlockCode="")
        {
            return service.AssignUserToDradarix(userId, dradarixId, role, unlockCode);
        }
        #endregion

        #region APPLICATION
        
        /// <summary>
        /// Sets the typology from the URL path, and "sharelisting" wins when both markers appear
        /// because it is checked second. A URL without "data=" is resolved to its final address
        /// first. csData is the text after the first "data=" up to any second one, so
        /// "...?data=XYZ&amp;x=1" gives "XYZ&amp;x=1". A relative or malformed url makes new Uri
        /// throw, and nothing here catches it.
        /// </summary>
        public static InstantStatus ResolveDataFromLookup(string url, out string csData, out UrlCategory typology)
        {
            csData = "";
            typology = UrlCategory.dradarix;
            var uri = new Uri(url);
            var path = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
            if (path.Contains("sharedradarix"))
                typology = UrlCategory.dradarix;
            if (path.Contains("sharelisting"))
                typology = UrlCategory.Listing;
            if (!url.Contains("data="))
            {
                var status = RESTManager.GetFinalUrl(url, out string finalUrl, 10000);
                if (status != InstantStatus.SUCCESS)
                    return status;
                if (!finalUrl.Contains("data="))
                    return InstantStatus.INVALID_PARAMETER;
                url = finalUrl;
            }
            csData = url.Split(new string[] { "data=" }, StringSplitOptions.None)[1];
            return InstantStatus.SUCCESS;
        }
        #endregion
        
        #region USERS
        /// <summary>
        /// Switches the service to the given provider and logs in through it with the user's
        /// credentials (guest by default); ProviderAccessed is not touched, and an exception,
        /// including one from a missing service, gives FAILED.
        /// </summary>
        public InstantStatus ReaccessService(InstantProvider cProvider, InstantUser cUser = null)
        {
            if (cUser == null)
                cUser = InstantUser.GUEST;
            try
            {
                service.SwitchProvider(cProvider);
                InstantUser receivedUser;
                InstantResult serviceResult = service.AccessWithCredentials(cUser.Username, cUser.Password, out receivedUser);
                return serviceResult.Status;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }
        /// <summary>
        /// Returns SUCCESS at once after any earlier successful login, whatever the dradarix or
        /// user. Otherwise it points BaseUrl at the dradarix's provider, checks that the server is
        /// reachable and posts the credentials. ACCESS_DENIED maps to INVALID_LOGIN, other server
        /// failures to FAILED, and exceptions to FAILED.
        /// </summary>
        public InstantStatus AccessProvider(DradarixObj dradarix, InstantUser user = null)
        {
            if (user == null)
                user = InstantUser.GUEST;
            try
            {
                if (ProviderAccessed)
                    return InstantStatus.SUCCESS;
                restManager.BaseUrl = dradarix.Provider.Url;
                if (!restManager.IsBaseUrlAvailable())
                    return InstantStatus.FAILED;
                RestResult restResult;
                InstantStatus accessStatus = restManager.PostJSON(APICalls.Login, user.GetJsonCredentials(), ResultType.JSON, out restResult, 3000);
                if (accessStatus != InstantStatus.SUCCESS)
                    return accessStatus;
                if (restResult.Status == InstantStatus.ACCESS_DENIED)
                    return InstantStatus.INVALID_LOGIN;
                if (restResult.Status != InstantStatus.SUCCESS)
                    return InstantStatus.FAILED;
                ProviderAccessed = true;
                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }
        #endregion

        #region SEACRH
        /// <summary>
        /// Points the shared RESTManager at ShareServerUrl and leaves it there, so later methods
        /// that don't set BaseUrl themselves, such as getDradarix and GetDradarixUsers, use
        /// whatever was set last. Results failing Create or lacking a splash screen are dropped,
        /// the rest are ordered by DownloadCount descending, and exceptions give ERROR rather than
        /// FAILED.
        /// </summary>
        public InstantStatus SearchDradarixs(DradarixSearchCriteria criteria, out int total, out List<InstantDescriptor> dradarixs)
        {
            dradarixs = null;
            total = 0;
            try
            {
                restManager.BaseUrl = ShareServerUrl;
                //retrieve all dradarixs
                InstantStatus callStatus = restManager.PostJSON(APICalls.SearchDradarixs, JsonConvert.SerializeObject(criteria), ResultType.JSON, out RestResult restResult, 10000);
                if (callStatus != InstantStatus.SUCCESS)
                    return callStatus;
                total = restResult.Result.SearchTotal;
                dradarixs = new List<InstantDescriptor>();
                foreach (var cMenu in restResult.Result.SearchResult)
                {
                    InstantDescriptor desc = new InstantDescriptor();
                    InstantStatus createStatus = desc.Create(InstantProvider.Master, cMenu);
                    if (createStatus != InstantStatus.SUCCESS || desc.SplashScreen == null)
                        continue;
                    dradarixs.Add(desc);
                }
                dradarixs = dradarixs.OrderByDescending(prop => prop.DownloadCount).ToList();
                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.ERROR;
            }
        }
        #endregion

        #region CONTENTS
        /// <summary>
        /// Pages in more items by passing the current item count as the offset; a section holding
        /// 20 items asks for nFrom=20. Unlike getSectionsItems, the thumbnail is the same object
        /// stored in Medias, it gets a LocalUrl and is downloaded synchronously when missing, and
        /// media are not reordered. New items are appended and the dradarix is saved, while any
        /// error gives FAILED.
        /// </summary>
        public InstantStatus GetInstantSectionNextItems(ref DradarixObj cDradarix, ref InstantSection cSection)
        {
            try
            {
                InstantStatus accessStatus = AccessProvider(cDradarix);
                if (accessStatus != InstantStatus.SUCCESS)
                    return accessStatus;
                RestResult restResult;
                List<InstantItem> nextItems = new List<InstantItem>();
                restManager.BaseUrl = cDradarix.Provider.Url;
                accessStatus = restManager.Get(APICalls.GetInstantSectionItems(cSection.Oid, cSection.Items.Count), ResultType.JSON, out restResult, 2000);
                if (accessStatus != InstantStatus.SUCCESS)
                    return accessStatus;
                if(restResult.Status != InstantStatus.SUCCESS)
                    throw restResult.Error;
                string coloredDir = cDradarix.GetColoredDirectory(DradarixsFolder);
                if (!Directory.Exists(coloredDir))
                    throw new Exception("Dradarix folder does not exist anymore");
                foreach (var prop in restResult.Result.Contents.items)
                {
                    InstantItem item = new InstantItem();
                    InstantResult itemCreateResult = item.Create(prop);
                    if (itemCreateResult.Status != InstantStatus.SUCCESS)
                        throw itemCreateResult.Error;
                    string itemDir = item.GetColoredDirectory(coloredDir);
                    InstantCommand command;
                    // Because of short-circuit evaluation, IsLink runs only when the item folder
                    // is missing; a new folder marks the section as having new items.
                    if (!Directory.Exists(itemDir) && !item.IsLink(out command))
                    {
                        Directory.CreateDirectory(itemDir);
                        cSection.HasNewItems = true;
                    }
                    bool foundThumbnail = false;
                    if (prop.Attachments != null)
                    {
                        foreach (var cMedia in prop.Attachments)
                        {
                            MediaType cType = (MediaType)cMedia.MediaType;
                            InstantMedia instantMedia = new InstantMedia
                            {
                                Oid = cMedia.Oid,
                                HyperLink = cMedia.HyperLink,
                                Type = cType
                            };
                            item.Medias.Add(instantMedia);

                            if (cType == MediaType.Image && !foundThumbnail)
                            {
                                foundThumbnail = true;
                                item.Thumbnail = instantMedia;
                                string localFile = instantMedia.GetColoredFileName(itemDir);
                                item.Thumbnail.LocalUrl = localFile;
                                if (!File.Exists(localFile))
                                    mediaManager.DownloadMediaSync(instantMedia, prop);
                            }
                        }
                    }
                    nextItems.Add(item);
                }
                cSection.Items.AddRange(nextItems);
                cDradarix.SaveLocally(DradarixsFolder);
                return InstantStatus.SUCCESS;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }
        #endregion

        #region ANALYTICS
        /// <summary>
        /// Needs a successful login, otherwise it throws into the catch and returns FAILED. The
        /// Analytics part of the response is converted into a new DradarixObj rather than merged
        /// into cDradarix.
        /// </summary>
        public InstantStatus GetDradarixAnalytics(DradarixObj cDradarix, out DradarixObj analytics, RangePeriod? period = null)
        {
            analytics = null;
            try {
                if (AccessProvider(cDradarix) != InstantStatus.SUCCESS)
                    throw new Exception("ACCESS_REQUIRED - Access to the provider is required first. Use one of the access methods available (ex. AccessWithSerial)");
                restManager.BaseUrl = cDradarix.Provider.Url;
                RestResult restResult;
                InstantStatus accessStatus = restManager.Get(APICalls.GetDradarixAnalytics(cDradarix.Oid, period), ResultType.JSON, out restResult, -1);
                if (accessStatus != InstantStatus.SUCCESS)
                    return accessStatus;
                analytics = restResult.Result.Analytics.ToObject<DradarixObj>();
                return InstantStatus.SUCCESS;
            } catch
            {
                return InstantStatus.FAILED;
            }
        }
        #endregion

        #region FEATURES
        public InstantStatus GetDradarixFeatures(ref DradarixObj cDradarix)
        {
            try
            {
                InstantResult getResult = cDradarix.GetFeatures();
                // NO_ITEM_FIND counts as success, so a dradarix without features loads normally.
                if (getResult.Status != InstantStatus.SUCCESS && getResult.Status != InstantStatus.NO_ITEM_FIND)
                    throw getResult.Error;
                return InstantStatus.SUCCESS;
            } catch
            {
                return InstantStatus.FAILED;
            }
        }
        /// <summary>
        /// The title becomes "Name - title", or just the name when title is empty, e.g. "Cafe -
        /// Offer". A command object such as {"Cmd":"GOTO_ITEM", "Params" : ["9"] } is added only
        /// when both command and objectId are non-empty. Recipient ids go only into the queued
        /// operation, which is stored when the immediate topic send fails, and the method returns
        /// SUCCESS either way.
        /// </summary>
        public InstantStatus SendDradarixNotification(DradarixObj dradarix,string message, string command = null, string objectId = null, string title = null , List<InstantVisitor> visitors = null)
        {
            string pushTitle = title;
            if (!string.IsNullOrEmpty(title))
                pushTitle = dradarix.Name + " - " + title;
            else
                pushTitle = dradarix.Name;
            string commandToSend = string.Empty;
            if(!string.IsNullOrEmpty(command) && !string.IsNullOrEmpty(objectId))
                commandToSend = "{\"Cmd\":\"" + command + "\", \"Params\" : [\"" + objectId + "\"] }";
            string visitorIds = "";
            if (visitors?.Count > 0)
            {
                visitorIds = string.Empty;
                foreach (var prop in visitors)
                    visitorIds += "\"" + prop.VisitorId + "\",";
            }
            if (!FirebaseHelper.SendNotificationToTopic(dradarix.GetNotificationsTopic(), pushTitle, message, "{ \"ProviderOid\":\"" + dradarix.Provider.Identifier + "\", \"DradarixOid\":\"" + dradarix.Oid + "\", \"Commands\" : [" + commandToSend + "] }"))
                appDataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.Notification, dradarix.GetNotificationsTopic(), pushTitle, message, "{ \"ProviderOid\":\""+dradarix.Provider.Identifier+"\", \"DradarixOid\":\""+dradarix.Oid+"\", \"Commands\" : [" + commandToSend + "],\"Recipients\" : ["+visitorIds+"] "));
            return InstantStatus.SUCCESS;
        }
        /// <summary>
        /// Builds the same title and payload as SendDradarixNotification but for the admin topic,
        /// with an integer object id; the send result is ignored, nothing is queued and SUCCESS is
        /// always returned.
        /// </summary>
        public InstantStatus SendDradarixAdminNotification(DradarixObj dradarix, string message, string command = null, int? objectId = null, string title = null)
        {
            string pushTitle = title;
            if (!string.IsNullOrEmpty(title))
                pushTitle = dradarix.Name + " - " + title;
            else
                pushTitle = dradarix.Name;
            string commandToSend = string.Empty;
            if (!string.IsNullOrEmpty(command) && objectId!=null)
                commandToSend = "{\"Cmd\":\"" + command + "\", \"Params\" : [\"" + objectId.Value.ToString() + "\"] }";
            FirebaseHelper.SendNotificationToTopic(dradarix.GetAdminNotificationsTopic(), pushTitle, message, "{ \"ProviderOid\":\"" + dradarix.Provider.Identifier + "\", \"DradarixOid\":\"" + dradarix.Oid + "\", \"Commands\" : [" + commandToSend + "] }");
            return InstantStatus.SUCCESS;
             
        }
        /// <summary>
        /// Uses the stored token for providerUrl when none is given, and a missing token gives
        /// INVALID_PARAMETER. A private RESTManager leaves the shared BaseUrl alone. A failed
        /// request queues the sign operation stamped with DateTime.Now, not the time argument, and
        /// returns CANCELED. A reply message of "Sign IN" sets signedIn to false and any other
        /// message sets it to true.
        /// </summary>
        public InstantStatus EventSignInOut(string providerUrl, string eventId, out bool? signedIn, string accessToken = "", DateTime? time = null)
        {
            signedIn = null;
            if(string.IsNullOrEmpty(accessToken))
            {
                accessToken = appDataManager.GetAccessTokenForProvider(providerUrl);
                if (string.IsNullOrEmpty(accessToken))
                    return InstantStatus.INVALID_PARAMETER;
            }
            RESTManager rManager = new RESTManager(providerUrl);
            RestResult restResult;
            if (rManager.Get(APICalls.EventSign(eventId, accessToken, time), ResultType.JSON, out restResult, 5000) !=InstantStatus.SUCCESS)
            {
                //accodo
                appDataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.EventSign, providerUrl, eventId, accessToken,JsonConvert.SerializeObject(DateTime.Now)));
                return InstantStatus.CANCELED;
            }
            if( restResult.Result.Message == "Sign IN")
                signedIn = false;
            else
                signedIn = true;
            return InstantStatus.SUCCESS;
        }
        #endregion

        #region SHARING
        /// <summary>
        /// Unescapes, decrypts and parses the JSON. Commands is optional, while Url, PId, IId and
        /// OId are required. An empty input or an empty decryption gives INVALID_PARAMETER, and any
        /// missing field or unparsable id gives FAILED with dradarix still null. IId and OId go
        /// through ToString and Int32.Parse, so numeric strings and numbers are both accepted.
        /// </summary>
        public static InstantStatus DecryptShareString(string dataString, out InstantDescriptor dradarix, out List<InstantCommand> commands)
        {
            dradarix = null;
            InstantProvider provider = null;
            commands = new List<InstantCommand>();
            try
            {
                if (string.IsNullOrEmpty(dataString))
                    return InstantStatus.INVALID_PARAMETER;
                //Vai di encoding Url per maggiore sicurezza in quanto ci sono caratteri che vengono riconosciuti a priori. Perdendo "+"
                dataString = Uri.UnescapeDataString(dataString);
                string decryptedData = CryptSupp.Decrypt(dataString);
                if (string.IsNullOrEmpty(decryptedData))
                    return InstantStatus.INVALID_PARAMETER;
                dynamic instaneatObject = JsonConvert.DeserializeObject(decryptedData);
                if (instaneatObject.Commands != null)
                    commands = instaneatObject.Commands.ToObject<List<InstantCommand>>();
                provider = new InstantProvider
                {
                    Url = instaneatObject.Url.ToString(),
                    Identifier = instaneatObject.PId
                };
                dradarix = new InstantDescriptor
                {
                    Oid = Int32.Parse(instaneatObject.IId.ToString()),
                    Provider = provider,
                    OwnerId = Int32.Parse(instaneatObject.OId.ToString())
                };
            }
            catch
            {
                return InstantStatus.FAILED;
            }
            return InstantStatus.SUCCESS;
        }
        /// <summary>
        /// No URL escaping is applied to the encrypted text, while DecryptShareString runs
        /// Uri.UnescapeDataString on its input before calling CryptSupp.Decrypt.
        /// </summary>
        public static string EncryptShareString(DradarixObj dradarix)
        {
            return CryptSupp.Encrypt(dradarix.GetJsonData());
        }
        #endregion

        #region ACCESS_SECURITY
        public InstantResult SetDeviceToCurrentVisitor(string deviceIdentifier, out InstantUser user)
        {
            return service.SetDeviceToCurrentVisitor(deviceIdentifier, out user);
        }
        /// <summary>
        /// Only dradarixs that require permission go to the server; the ref parameter lets the
        /// service replace the object during the check.
        /// </summary>
        public InstantStatus CheckAccessIfNeeded(string deviceId, ref DradarixObj dradarix)
        {
            if (!dradarix.RequiresPermission())
                return InstantStatus.SUCCESS;
            InstantResult callResult = CheckUserAccess(deviceId, ref dradarix);
            return callResult.Status;
        }
        /// <summary>
        /// Returns NO_CONNECTION without a request when there is no internet. Transport failures,
        /// server failures and a missing MenuUsers list are thrown through InstantError and come
        /// back as FAILED with Error set. Users that fail conversion are skipped silently. The
        /// request goes to the shared RESTManager's current BaseUrl.
        /// </summary>
        public InstantResult GetDradarixUsers(int dradarixId, out List<InstantUser> users)
        {
            InstantResult result = new InstantResult();
            users = null;
            try { 
                //test se è presente internet
                if (!RESTManager.CheckForInternet())
                {
                    result.Status = InstantStatus.NO_CONNECTION;
                    return result;
                }
                RestResult restResult;
                InstantStatus restStatus = restManager.Get(APICalls.GetDradarixUsers(dradarixId), ResultType.JSON, out restResult, 5000);
                if (restStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                if (restResult.Result.MenuUsers != null)
                {
                    users = new List<InstantUser>();
                    foreach (var cUser in restResult.Result.MenuUsers)
                    {
                        InstantResult callResult = castMenuUserToUser(cUser);
                        if (callResult.Status == InstantStatus.SUCCESS)
                            users.Add(callResult.Result as InstantUser);
                    }
                }
                else
                    InstantError.Throw("NO_USER");
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Gives INVALID_CAST when the entry has no User or it converts to null; otherwise it
        /// copies Role from the entry and attaches the current Provider.
        /// </summary>
        InstantResult castMenuUserToUser(dynamic menuUser)
        {
            InstantResult  result = new InstantResult();
            InstantUser user = null;
            if (menuUser.User == null)
            {
                result.Status = InstantStatus.INVALID_CAST;
                return result;
            }
            user = menuUser.User.ToObject<InstantUser>();
            if (user == null)
            {
                result.Status = InstantStatus.INVALID_CAST;
                return result;
            }
            user.Role = menuUser.Role;
            user.SetProvider(Provider);
            result.Status = InstantStatus.SUCCESS;
            result.Result = user;
            return result;
        }
        public InstantResult LoginByDevice(string deviceId, out InstantUser user)
        {
            return service.LoginByDevice(deviceId, out user);
        }
        public InstantResult CheckUserAccess(string deviceId, ref DradarixObj dradarixObj)
        {
            return service.CheckUserAccess(deviceId, ref dradarixObj);
        }
        public InstantResult SaveUser(InstantUser user)
        {
            return service.SaveUser(user);
        }
        public InstantResult SaveLightUser(string nickname, string username , string deviceId,string password, ref InstantUser user)
        {
            return service.SaveLightUser(nickname, username, deviceId, password, ref user);
        }
        public InstantResult SaveDevice(string deviceId)
        {
            return service.SaveDevice(deviceId);
        }
        /// <summary>
        /// A failed device save returns its status and leaves user unchanged. Once the save
        /// succeeds, user is always replaced: either by the user the device logs in as (with
        /// DeviceId and Provider set) and SUCCESS, or by a placeholder with Oid 0 and CANCELED.
        /// </summary>
        public InstantStatus SetDeviceAccess(string deviceId, ref InstantUser user)
        {
            //salvare il dispositivo
            InstantResult saveResult = SaveDevice(deviceId);
            if (saveResult.Status != InstantStatus.SUCCESS)
                return saveResult.Status;
            //recuperare l'utente associato a quel dispositivo
            InstantResult loginResult = LoginByDevice(deviceId, out InstantUser loggedUser);
            if (loginResult.Status == InstantStatus.SUCCESS && loggedUser!=null)
            {
                user = loggedUser;
                user.DeviceId = deviceId;
                user.SetProvider(Provider);
            }
            else
            {
                user = new InstantUser
                {
                    DeviceId = deviceId,
                    Oid = 0
                };
                user.SetProvider(Provider);
                return InstantStatus.CANCELED;
            }
            return InstantStatus.SUCCESS;
        }
        #endregion
    }
}
