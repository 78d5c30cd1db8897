/*
 * Maps request paths onto route templates and derives a listing or a human-readable description
 * from the match. Each template's Action such as "gse/shop/{CompanyOid}/{ShowcaseOid}" is turned
 * into a regex, and GetMatch tests the incoming path against the templates held by the analytics
 * manager. From the matched Action, numeric ids are read out of path segments by their position
 * counted from the end. GetListing fetches a listing through the search manager, and
 * GetDescription fills the template's Description as a format string. Company, showcase and
 * listing lookups are cached on the instance that runs the methods, so repeated calls on one
 * object reuse earlier results.
 */
using InstantCore.Search;
using InstantCore.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace InstantCore.Managers {
    public class ActionPath{
        #region attributes
        /// <summary>
        /// Last company fetched successfully. A later failed fetch leaves it unchanged.
        /// </summary>
        private InstantCompany instantCompany;
        private InstantShowcase instantShowcase;

        public String Action {
            get;
            private set;
        }
        public String Description {
            get;
            private set;
        }
        public string RegularExpression {
            get;
            private set;
        }
        #endregion
        #region local attributes
        /// <summary>
        /// Cache from listing id to listing name. An empty string marks a failed lookup, which
        /// SetListing retries on the next call.
        /// </summary>
        private Dictionary<int, string> listings = new Dictionary<int, string>();

        #endregion

        #region constructor
        public ActionPath() { }
        /// <summary>
        /// The regex is computed once here. The parameterless constructor leaves RegularExpression
        /// null.
        /// </summary>
        public ActionPath(String action, String description) {
            this.Action = action;
            this.Description = description;
            RegularExpression = getRegularExpression(Action);
        }
        #endregion

        #region methods
        /// <summary>
        /// Each {…} placeholder becomes a digit run and the pattern is anchored only at the end.
        /// For example, "gse/shop/{CompanyOid}/{ShowcaseOid}" becomes "gse/shop/[0-9]+/[0-9]+$".
        /// The lazy ".*?" keeps two placeholders from merging into one. A blank action yields an
        /// empty pattern, which matches any path.
        /// </summary>
        private String getRegularExpression(String value) {
            if (String.IsNullOrWhiteSpace(value)) {
                return string.Empty;
            }
            return Regex.Replace(value, @"\{.*?\}", "[0-9]+") + "$";
        }
        /// <summary>
        /// Checks the analytics manager and the path, then hands the first matching template to the
        /// private overload. Returns SUCCESS with a null listing when no template matches. A null
        /// search manager is reported by the overload as OBJ_REQUIRED.
        /// </summary>
        public InstantResult GetListing(InstantSearchManager searchManager, InstantAnalyticsManager analyticsManager, String actionPathToParse, out InstantListing instantListing) {
            instantListing = null;
            InstantResult result = new InstantResult(InstantStatus.SUCCESS);
            if (analyticsManager == null) {
                result.Status = InstantStatus.OBJ_REQUIRED;
                result.Error = new Exception("Param analytics manager is required");
                return result;
            }
            if (String.IsNullOrWhiteSpace(actionPathToParse)) {
                result.Status = InstantStatus.OBJ_REQUIRED;
                result.Error = new Exception("Param action path is required");
                return result;
            }

            foreach (ActionPath _actionPath in analyticsManager.ActionsPath) {
                ActionPath matchActionPath = GetMatch(analyticsManager, actionPathToParse);
                if (matchActionPath != null) {
                    return GetListing(searchManager, matchActionPath, actionPathToParse, out instantListing);
                }
            }
            return result;
        }
       /// <summary>
       /// The result starts as NO_ITEM_FIND, which is what templates without a listing id end with.
       /// </summary>
       private InstantResult GetListing(InstantSearchManager searchManager, ActionPath matchActionPath, string actionPath, out InstantListing instantListing) {
            instantListing = null;
            InstantResult result = new InstantResult();
            result.Status = InstantStatus.NO_ITEM_FIND;
            result.Error = new Exception("Listing not found");
            if (searchManager == null || matchActionPath==null){
                result.Status = InstantStatus.OBJ_REQUIRED;
                result.Error = new Exception("Params search manager and action path are required");
                return result;
            }
            if (String.IsNullOrWhiteSpace(actionPath)){
                result.Status = InstantStatus.OBJ_REQUIRED;
                result.Error = new Exception("Param action path is required");
                return result;
            }
            // Ids are indexed from the end of the split path. For "gse/shop/3/7/item/42/edit" (7
            // elements) the edit case reads index 5, giving "42". A digit run too large for int
            // makes int.Parse throw OverflowException.
            string[] actionPathElements = actionPath.Split('/');
            int actionPathElementCount = actionPathElements.Count();
            int? matchCurrentListingId = null;
            
            switch (matchActionPath.Action) {
                case "gse":
                case "gse/search":
                case "gse/shop/{CompanyOid}/{ShowcaseOid}":
                case "gse/item/new/saved":
                case "gse/item/new":
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}":
                    matchCurrentListingId = int.Parse(actionPathElements[actionPathElementCount - 1]);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/edit":
                    matchCurrentListingId = int.Parse(actionPathElements[actionPathElementCount - 2]);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/edit/saved":
                    matchCurrentListingId = int.Parse(actionPathElements[actionPathElementCount - 3]);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/media/{MediaOid}":
                    matchCurrentListingId = int.Parse(actionPathElements[actionPathElementCount - 3]);
                    break;
                default:
                    break;
            }
            // Comparing a null int? with 0 yields false. Templates without an id and an id of 0
            // therefore both return NO_ITEM_FIND.
            if (matchCurrentListingId > 0) {
                return searchManager.GetListing(matchCurrentListingId.Value,out instantListing);
            } else {
                return result;
            }
        }
        /// <summary>
        /// Returns the first template, in ActionsPath order, whose regex matches. Because patterns
        /// are not anchored at the start, a path only has to end with the template's shape to
        /// match. A null manager or a blank path gives null.
        /// </summary>
        public ActionPath GetMatch(InstantAnalyticsManager analyticsManager, String actionPathToParse) {
            if (analyticsManager == null){
                return null;
            }
            else if (String.IsNullOrWhiteSpace(actionPathToParse)) {
                return null;
            }
            else {
               foreach (ActionPath _actionPath in analyticsManager.ActionsPath) {
                    if (Regex.Match(actionPathToParse, _actionPath.RegularExpression).Success) {
                        return _actionPath;
                    }
                }
                return null;
            }        
        }
        /// <summary>
        /// A missing analytics manager or no matching template gives an empty string, while a blank
        /// path gives null.
        /// </summary>
        public string GetDescription(InstantSearchManager searchManager,InstantAnalyticsManager analyticsManager,String actionPathToParse) {
            if (analyticsManager == null) {
                return string.Empty;
            }
            if (String.IsNullOrWhiteSpace(actionPathToParse)) {
                return null;
            }

            foreach (ActionPath _actionPath in analyticsManager.ActionsPath) {
                ActionPath matchActionPath = GetMatch(analyticsManager, actionPathToParse);
                if (matchActionPath != null) {
                    return GetDescription(searchManager, matchActionPath, actionPathToParse);
                }
            }
            return string.Empty;
        }
        private string GetDescription(InstantSearchManager searchManager, ActionPath matchActionPath, string actionPath) {
            if (searchManager == null || matchActionPath == null) {
                return string.Empty;
            }
            if (String.IsNullOrWhiteSpace(actionPath)) {
                return string.Empty;
            }
            string description = string.Empty;
            string[] actionPathElements = actionPath.Split('/');
            int actionPathElementCount = actionPathElements.Count();
            int companyId;
            int showcaseId;
            int currentListingId;
            int currentMediaId;
            // Description is used as a format string whose {0} receives a shop name, listing name
            // or media label. Plain templates return it unformatted.
            switch (matchActionPath.Action) {
                case "gse":
                case "gse/search":
                    description = matchActionPath.Description;
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}":
                    showcaseId = int.Parse(actionPathElements[actionPathElementCount - 1]);
                    SetCurrentShowcase(searchManager, showcaseId);
                    companyId = int.Parse(actionPathElements[actionPathElementCount - 2]);
                    SetCurrentCompany(searchManager, companyId);
                    // Denomination is preferred over Name when it is not blank. If no company was
                    // ever loaded, null is passed and string.Format renders it as empty.
                    string shopName = String.IsNullOrWhiteSpace(instantCompany?.Denomination) ? instantCompany?.Name : instantCompany?.Denomination;
                    description = string.Format(matchActionPath.Description, shopName);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}":
                    currentListingId = int.Parse(actionPathElements[actionPathElementCount - 1]);
                    SetListing(searchManager, currentListingId);
                    // SetListing always leaves a key for this id, so the indexer does not throw. A
                    // failed lookup shows as an empty name.
                    description = string.Format(matchActionPath.Description, this.listings[currentListingId]);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/edit":
                    currentListingId = int.Parse(actionPathElements[actionPathElementCount - 2]);
                    SetListing(searchManager, currentListingId);
                    description = string.Format(matchActionPath.Description, this.listings[currentListingId]);
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/edit/saved":
                    currentListingId = int.Parse(actionPathElements[actionPathElementCount - 3]);
                    SetListing(searchManager, currentListingId);
                    description = string.Format(matchActionPath.Description, this.listings[currentListingId]);
                    break;
                case "gse/item/new":
                    description = matchActionPath.Description;
                    break;
                case "gse/item/new/saved":
                    description = matchActionPath.Description;
                    break;
                case "gse/shop/{CompanyOid}/{ShowcaseOid}/item/{Oid}/media/{MediaOid}":
                    currentListingId = int.Parse(actionPathElements[actionPathElementCount - 3]);
                    currentMediaId = int.Parse(actionPathElements[actionPathElementCount - 1]);
                    SetListing(searchManager, currentListingId);
                    // Prefixes the media id in brackets. Media 9 on listing "Lamp" gives "[9]
                    // Lamp".
                    description = string.Format(matchActionPath.Description, "[" + currentMediaId.ToString() + "] " +  this.listings[currentListingId]);
                    break;
                default:
                    description = string.Empty;
                    break;
            }
            return description;
        }
        /// <summary>
        /// Fetches the name only when the id is absent or cached as blank. A successful non-blank
        /// name is never refetched.
        /// </summary>
        private void SetListing(InstantSearchManager searchManager, int curListingId) {
            bool setListing = false;
            if (!listings.ContainsKey(curListingId)) {
                setListing = true;
            } else if (String.IsNullOrWhiteSpace(listings[curListingId])){
                setListing = true ;
            }
            if (setListing) {
                InstantListing instantListing;
                if (searchManager.GetListing(curListingId,out instantListing).Status == InstantStatus.SUCCESS) {
                    listings[curListingId] = instantListing.Name;
                } else {
                    listings[curListingId] = string.Empty;
                }
            }
        }
        /// <summary>
        /// Refetches only when no company is cached or the id differs. If the fetch fails, the
        /// previously cached company stays, so its name can still appear for the new id.
        /// </summary>
        private void SetCurrentCompany(InstantSearchManager searchManager, int curCompanyId) {
            if (instantCompany == null || instantCompany.Oid != curCompanyId) {
                InstantCompany _instantCompany;
                if (searchManager.GetCompany(curCompanyId, out _instantCompany).Status == InstantStatus.SUCCESS) {
                    instantCompany = _instantCompany;
                }
            }
        }
        /// <summary>
        /// Same caching rule as the company, for the showcase.
        /// </summary>
        private void SetCurrentShowcase(InstantSearchManager searchManager, int curShowcaseId) {
            if (instantShowcase == null || instantShowcase.Oid != curShowcaseId) {
                InstantShowcase _instantShowcase;
                if (searchManager.GetShowcase(curShowcaseId, out _instantShowcase).Status == InstantStatus.SUCCESS) {
                    instantShowcase = _instantShowcase;
                }
            }
        }

        #endregion
    }
}
