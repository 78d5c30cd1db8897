/*
 * Wraps a remote service client and a local data store for one provider, and keeps the session
 * state of the signed-in user. That state is CurrentUser, UserLogged and a cached FavoriteListings
 * list. GetUserAccess or Access followed by StoreUserAccess fills it, and RemoveUserAccess or
 * Logout clears it. Most other methods forward straight to the service and return its result. The
 * rest build and parse encrypted share strings, send push notifications on background tasks
 * (queuing failed sends as pending operations in the data store), and read and save listing
 * comments under the table name "LST_tblListing".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InstantCore.Support;
using InstantCore.Features;
using InstantCore.Search.Models;
using InstantCore.Search;
using InstantCore.Helpers;

namespace InstantCore.Managers
{
    public class InstantSearchManager
    {

        /// <summary>
        /// Builds InstantCommand objects that SendNotification and SendNotificationToVisitor
        /// serialize into the "Commands" array of the notification payload.
        /// </summary>
        public class NotificationCommands
        {
            public const String SHOW_LISTING_ANALITICS = "SHOW_LISTING_ANALITICS";
            public const String OPEN_LISTING = "OPEN_LISTING";

            /// <summary>
            /// Arguments are packed by position as [listing Oid, provider, deviceId], so any code
            /// reading the command must use the same order.
            /// </summary>
            public static InstantCommand ShowListingAnaliticsCommand(InstantListing listing, InstantProvider provider, String deviceId)
            {
                return new InstantCommand(SHOW_LISTING_ANALITICS, new List<object>() { listing.Oid, provider, deviceId });
            }


            /// <summary>
            /// Same layout as ShowListingAnaliticsCommand without the device id: [listing Oid,
            /// provider].
            /// </summary>
            public static InstantCommand OpenListingCommand(InstantListing listing, InstantProvider provider)
            {
                return new InstantCommand(OPEN_LISTING, new List<object>() { listing.Oid, provider });
            }
        }
        
        /// <summary>
        /// Created once in the constructor. Every remote call goes through it, and Logout calls
        /// Close on it without creating a new one.
        /// </summary>
        private DradarixService service;
        /// <summary>
        /// Local persistence for the stored user, preferences and pending notification operations.
        /// </summary>
        private InstantAppDataManager dataManager;

        /// <summary>
        /// Passed as an out argument to dataManager.GetUser and service.AccessWithCredentials, so
        /// each of those calls replaces it, whether or not it succeeds.
        /// </summary>
        public InstantUser CurrentUser;
        public InstantCompany Company;
        public InstantProvider Provider;
        /// <summary>
        /// Set by a successful GetUserAccess and by StoreUserAccess, and cleared by
        /// RemoveUserAccess. While it is true, GetUserAccess skips the remote login.
        /// </summary>
        public bool UserLogged;
        /// <summary>
        /// Overwritten by GetCategories through its out argument.
        /// </summary>
        public List<Support.InstantCategory> Categories = new List<Support.InstantCategory>();
        public InstantCompanySearchHistoryEntry CurrentCompaniesSearch;
        public InstantListingSearchHistoryEntry CurrentListingsSearch;
        /// <summary>
        /// Null until a login loads the favorites, and null again after RemoveUserAccess.
        /// IsFavoriteListing and RemoveFavoriteListing both treat null as an empty list.
        /// </summary>
        public List<InstantFavoriteListing> FavoriteListings;
        public SearchLayout SearchLayout;

        /// <summary>
        /// Loads the stored user for the provider into CurrentUser but discards the returned
        /// status. GetUserAccess repeats the lookup and checks it.
        /// </summary>
        public InstantSearchManager(InstantProvider provider, InstantAppDataManager dataManager)
        {
            this.dataManager = dataManager;
            Provider = provider;
            dataManager.GetUser(provider, out CurrentUser);
            service = new DradarixService(Provider, null);
        }

        /// <summary>
        /// Returns the GetUser status when no stored user is found. If the user is already logged
        /// in, it returns SUCCESS with no remote call. Otherwise it logs in with the stored
        /// credentials, marks the session logged in, and loads the favorites. On that path the
        /// returned value is the favorites status, so a failed favorites load reports failure even
        /// though UserLogged is already true.
        /// </summary>
        public InstantStatus GetUserAccess(InstantProvider provider)
        {
            InstantStatus result = InstantStatus.NO_ITEM_FIND;
            result = dataManager.GetUser(provider, out CurrentUser);
            if (result == InstantStatus.SUCCESS)
            {
                if (!UserLogged)
                {
                    // Access returns PERMISSION_DENIED for an unconfirmed user, so an unconfirmed
                    // account never reaches the UserLogged assignment.
                    var accessResult = Access(CurrentUser.Username, CurrentUser.Password);
                    if (accessResult.Status == InstantStatus.SUCCESS)
                    {
                        if (!CurrentUser.Confirmed)
                        {
                            return InstantStatus.PERMISSION_DENIED;
                        }
                        UserLogged = true;
                        List<InstantFavoriteListing> favoriteListings;
                        int total;
                        // Both paging fields are -1, the same criteria StoreUserAccess uses to
                        // load the favorites.
                        accessResult = service.GetUserFavoriteListings(new FavoriteListingModelSearchCriteria()
                        {
                            Take = -1,
                            From = -1
                        }, out favoriteListings, out total);
                        if (accessResult.Status == InstantStatus.SUCCESS)
                        {
                            // GetRange(0, Count) makes a new list with the same elements.
                            // RemoveFavoriteListing later edits this copy, not the list returned
                            // by the service.
                            FavoriteListings = favoriteListings.GetRange(0, favoriteListings.Count);
                        }
                    }
                    return accessResult.Status;

                }
            }
            return result;
        }

        /// <summary>
        /// Throws if no user or provider is set, so Access (or the constructor lookup) must have
        /// filled CurrentUser first. The provider is attached before AddAccess so the persisted
        /// record carries it. A failed favorites load is not reported and leaves FavoriteListings
        /// unchanged.
        /// </summary>
        public void StoreUserAccess()
        {

            if (CurrentUser == null || Provider == null)
            {
                throw new Exception("Not initialized");
            }
            if (CurrentUser.Provider == null)
            {
                CurrentUser.SetProvider(Provider);
            }

            UserLogged = true;
            dataManager.AddAccess(CurrentUser);
            List<InstantFavoriteListing> favoriteListings;
            int total;
            var favoriteListingResult = service.GetUserFavoriteListings(new FavoriteListingModelSearchCriteria()
            {
                Take = -1,
                From = -1
            }, out favoriteListings, out total);
            if (favoriteListingResult.Status == InstantStatus.SUCCESS)
            {
                FavoriteListings = favoriteListings.GetRange(0, favoriteListings.Count);
            }

        }

        /// <summary>
        /// Clears only local state and the stored login; it makes no service call. CurrentUser
        /// keeps its last value.
        /// </summary>
        public void RemoveUserAccess()
        {
            UserLogged = false;
            FavoriteListings = null;
            dataManager.UserLogout(Provider);
        }

        public InstantResult GetCurrentUser(out InstantUser user)
        {
            return service.GetCurrentUser(out user);
        }

        public InstantResult SaveUser(InstantUser user)
        {
            return service.SaveUser(user);
        }

        public InstantResult PasswordRecovery(string login)
        {
            return service.PasswordRecovery(login);
        }

        public InstantResult PasswordChange(string currentPassword, string newPassword)
        {
            return service.PasswordChange(currentPassword, newPassword);
        }

        /// <summary>
        /// A profile counts as complete once the user has a positive CompanyOid. For example,
        /// CompanyOid 0 gives false, and SaveCompany succeeding with Oid 12 makes it true.
        /// </summary>
        public bool UserProfileCompleted()
        {
            if (CurrentUser == null)
                return false;
            if (CurrentUser.CompanyOid <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// The service writes straight into the Categories field. With the default, group is true.
        /// </summary>
        public InstantResult GetCategories(bool group = true)
        {

            return service.GetCategories(out Categories, group);

        }

        public InstantResult GetCategory(int categoryOid, out Support.InstantCategory category)
        {
            return service.GetCategory(categoryOid, out category); ;
        }

        public InstantResult GetCities(String criteria, string nationCode, out List<Support.InstantCity> cCities)
        {
            return service.GetCities(criteria, nationCode, out cCities);
        }

        /// <summary>
        /// Replaces CurrentUser with the service's out value but does not set UserLogged or persist
        /// anything; StoreUserAccess does that. A successful login of an unconfirmed user becomes
        /// PERMISSION_DENIED with a null second argument, yet CurrentUser still holds that user.
        /// </summary>
        public InstantResult Access(string login, string password)
        {
            InstantResult response = service.AccessWithCredentials(login, password, out CurrentUser);
            if (response.Status == InstantStatus.SUCCESS)
            {
                if (!CurrentUser.Confirmed)
                {
                    return new InstantResult(InstantStatus.PERMISSION_DENIED, null);
                }
            }
            return response;
        }

        /// <summary>
        /// Logs out remotely first, then clears local state, then closes the service, and returns
        /// SUCCESS without checking any of these steps.
        /// </summary>
        public InstantStatus Logout()
        {
            service.Logout();
            RemoveUserAccess();
            service.Close();
            return InstantStatus.SUCCESS;
        }
        /// <summary>
        /// Casting the stored int to the enum does not validate it, so any stored number becomes a
        /// SearchLayout value.
        /// </summary>
        public SearchLayout GetPreferredSearchLayout()
        {
            return (SearchLayout)dataManager.GetInt("pref_search_layout");
        }

        public void SetPreferredSearchLayout(SearchLayout prefLayout)
        {
            // Save follows Set so the preference is written out rather than only held in memory.
            dataManager.Set("pref_search_layout", (int)prefLayout);
            dataManager.Save();
        }

        /// <summary>
        /// Encrypts the listing's JSON for the given provider. DecryptShareString reverses this and
        /// reads the fields LId, OId, Url and PId from the decrypted JSON.
        /// </summary>
        public static String EncryptShareString(InstantProvider provider, InstantListing listing)
        {
            return CryptSupp.Encrypt(listing.GetJsonData(provider));
        }

        /// <summary>
        /// Empty input or an empty decryption result gives INVALID_PARAMETER. Any exception while
        /// unescaping, decrypting, parsing or reading fields gives FAILED. Both outs are nulled
        /// first, so they stay null on every failure.
        /// </summary>
        public static InstantStatus DecryptShareString(String dataString, out InstantListing listing, out InstantProvider provider)
        {
            listing = null;
            provider = null;
            try
            {
                if (String.IsNullOrEmpty(dataString))
                {
                    return InstantStatus.INVALID_PARAMETER;
                }
                // Percent-encoded sequences are unescaped before decryption, so a string taken
                // from a URL can be passed in as it is.
                dataString = Uri.UnescapeDataString(dataString);
                String jsonData = CryptSupp.Decrypt(dataString);
                if (String.IsNullOrEmpty(jsonData))
                {
                    return InstantStatus.INVALID_PARAMETER;
                }
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonData);
                // The values are parsed from their string form, so numbers and numeric strings
                // both work. A missing or non-numeric field throws and ends in the catch.
                int lstOid = int.Parse(data.LId.ToString());
                int ownerOid = int.Parse(data.OId.ToString());
                provider = new InstantProvider
                {
                    Url = data.Url.ToString(),
                    Identifier = data.PId
                };
                // Only Oid and OwnerId are set. Callers need GetListing to load the rest of the
                // listing.
                listing = new InstantListing
                {
                    Oid = lstOid,
                    OwnerId = ownerOid
                };
                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        public InstantResult GetListing(int listingOid, out InstantListing listing)
        {
            return service.GetListing(listingOid, out listing);
        }

        public InstantResult SaveListing(InstantListing listing)
        {
            return service.SaveListing(listing);
        }

        public InstantResult DeleteListing(InstantListing listing)
        {
            // A null listing is rejected here without a service call.
            if (listing == null)
            {
                return new InstantResult(InstantStatus.INVALID_INPUT, null);
            }
            return service.DeleteListing(listing.Oid);
        }

        public InstantResult GetUserListings(ListingModelSearchCriteria searchModel, out List<InstantListing> listings, out int total)
        {
            return service.GetUserListings(searchModel, out listings, out total);
        }

        public InstantResult GetListings(ListingModelSearchCriteria searchModel, out List<InstantListing> listings, out int total)
        {
            return service.GetListings(searchModel, out listings, out total);
        }
        public InstantResult GetCompanies(CompanyModelSearchCriteria searchModel, out List<InstantCompany> companies, out int total)
        {
            return service.GetCompanies(searchModel, out companies, out total);
        }



        public InstantResult GetListingsCount(ListingModelSearchCriteria searchModel, out int total)
        {
            return service.GetListingsCount(searchModel, out total);
        }

        public InstantResult GetUserFavoriteListings(FavoriteListingModelSearchCriteria searchModel, out List<InstantFavoriteListing> favoriteListings, out int total)
        {
            return service.GetUserFavoriteListings(searchModel, out favoriteListings, out total);
        }

        /// <summary>
        /// Checks only the local cache with a linear scan and makes no server call. Before login
        /// the cache is null, so every listing reads as not a favorite.
        /// </summary>
        public bool IsFavoriteListing(int listingOid)
        {

            if (FavoriteListings == null)
            {
                return false;
            }

            return FavoriteListings.Any(prop => prop.Listing.Oid == listingOid);
        }

        public InstantResult AddFavoriteListing(int listingOid, out InstantFavoriteListing favoriteListing)
        {
            return service.AddFavoriteListing(listingOid, out favoriteListing);
        }


        /// <summary>
        /// The cached entry is removed only after the server confirms, so the cache never drops a
        /// favorite that still exists remotely.
        /// </summary>
        public InstantResult RemoveFavoriteListing(int listingOid)
        {
            var removeFavoriteResult = service.RemoveFavoriteListing(listingOid);
            if (removeFavoriteResult.Status == InstantStatus.SUCCESS)
            {
                // FavoriteListings is null when no user is logged in, so there is nothing to
                // remove locally in that case.
                if (FavoriteListings != null)
                {
                    FavoriteListings.RemoveAll(prop => prop.Listing.Oid == listingOid);
                }
            }
            return removeFavoriteResult;
        }

        /// <summary>
        /// Asks for at most one listing (From 0, Take 1) matching the barcode, with companyId
        /// passed as given, including null. A failed search returns its result with listing left
        /// null.
        /// </summary>
        public InstantResult FindListingByCompanyAndBarcode(string listingBarcode, int? companyId, out InstantListing listing)
        {
            var result = new InstantResult();
            listing = null;
            var listingSearchCriteria= new ListingModelSearchCriteria() {
                CompanyOid=companyId,
                EAN = listingBarcode,
                Take = 1,
                From = 0
            };
            List<InstantListing> listings;
            int total;
            result = service.GetListings(listingSearchCriteria, out listings, out total);
            if (result.Status != InstantStatus.SUCCESS)
            {
                return result;
            }
            // A successful search with no match leaves listing null.
            listing = listings.FirstOrDefault();
            return result;
        }

        public InstantResult UploadMedia(ref InstantMedia media)
        {
            // The media is always uploaded under the table name "tblListing". It is passed by ref,
            // so the service can replace the caller's object.
            return service.UploadMedia(ref media, "tblListing");
        }

        public InstantResult GetExtraFields(int relatedId, string tableName, out List<InstantField> fields)
        {
            return service.GetExtraFields(relatedId, tableName, out fields);
        }


        public InstantResult GetCompany(int companyOid, out InstantCompany InstantCompany)
        {
            return service.GetCompany(companyOid, out InstantCompany);
        }

        /// <summary>
        /// On success the saved company's Oid is copied to CurrentUser.CompanyOid, which is what
        /// UserProfileCompleted checks. CurrentUser must be set before this is called.
        /// </summary>
        public InstantResult SaveCompany(ref InstantCompany company)
        {
            InstantResult response = service.SaveCompany(ref company);
            if (response.Status == InstantStatus.SUCCESS)
            {
                CurrentUser.CompanyOid = company.Oid;
            }
            return response;
        }


        /// <summary>
        /// Returns SUCCESS at once while the work runs on a background task, so send failures and
        /// exceptions never reach the caller. Only listings with a positive CompanyOid notify
        /// anyone, and each user of that company gets a message on their own topic.
        /// </summary>
        public InstantStatus SendNotification(InstantListing listing, String message, InstantCommand command, String title = null)
        {
            Task.Run(() =>
            {
                if (!String.IsNullOrEmpty(title))
                {
                    // The title is prefixed with the listing name. For example, Name "Chair" and
                    // title "Sale" give "Chair - Sale", and a null or empty title gives just
                    // "Chair".
                    title = listing.Name + " - " + title;
                }
                else
                {
                    title = listing.Name;
                }

                var commandsJson = String.Empty;
                if (command != null)
                {
                    // With no command, commandsJson stays empty and the payload becomes "{
                    // \"Commands\" : [] }".
                    commandsJson = Newtonsoft.Json.JsonConvert.SerializeObject(command);
                }

                List<InstantUser> users;
                if (listing.CompanyOid > 0)
                {
                    if (service.GetUsersByCompany(listing.CompanyOid, out users).Status == InstantStatus.SUCCESS)
                    {
                        foreach (InstantUser user in users)
                        {
                            String appTopic = user.GetMessagingTopic();

                            if (!FirebaseHelper.SendNotificationToTopic(appTopic, title, message, "{  \"Commands\" : [" + commandsJson + "] }", false))
                            {
                                // A failed send is queued for a later retry. The queued entry
                                // holds the topic, title and message but not the commands payload.
                                dataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.Notification, new String[] { appTopic, title, message }));
                            }
                        }
                    }
                }
            });

            return InstantStatus.SUCCESS;

        }

        /// <summary>
        /// Same sending path as SendNotification but to one visitor device. If listing is null, the
        /// title is passed on unchanged and may be null.
        /// </summary>
        public InstantStatus SendNotificationToVisitor(InstantListing listing, Analytics.InstantVisitor visitor, String message, InstantCommand command, String title = null)
        {

            Task.Run(() =>
            {
                if (listing != null)
                {
                    if (!String.IsNullOrEmpty(title))
                    {
                        title = listing.Name + " - " + title;
                    }
                    else
                    {
                        title = listing.Name;
                    }
                }

                var commandsJson = String.Empty;
                if (command != null)
                {
                    commandsJson = Newtonsoft.Json.JsonConvert.SerializeObject(command);
                }

                // Visitor topics are the device identifier with a "D_" prefix, for example "D_abc"
                // for device "abc".
                String appTopic = "D_" + visitor.DeviceIdentifier;

                if (!FirebaseHelper.SendNotificationToTopic(appTopic, title, message, "{  \"Commands\" : [" + commandsJson + "] }", false))
                {
                    dataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.Notification, new String[] { appTopic, title, message }));
                }
            });

            return InstantStatus.SUCCESS;

        }

        /// <summary>
        /// Overload with no listing: the title is sent exactly as given.
        /// </summary>
        public InstantStatus SendNotificationToVisitor(Analytics.InstantVisitor visitor, String message, InstantCommand command, String title = null)
        {

            Task.Run(() =>
            {

                var commandsJson = String.Empty;
                if (command != null)
                {
                    commandsJson = Newtonsoft.Json.JsonConvert.SerializeObject(command);
                }

                String appTopic = "D_" + visitor.DeviceIdentifier;

                if (!FirebaseHelper.SendNotificationToTopic(appTopic, title, message, "{  \"Commands\" : [" + commandsJson + "] }", false))
                {
                    dataManager.PutPendingOperation(new PendingOperation(PendingOperation.OperationType.Notification, new String[] { appTopic, title, message }));
                }
            });

            return InstantStatus.SUCCESS;

        }

        /// <summary>
        /// Loads the listing's comments through service.GetComments and, on success, stores them on
        /// cListing.Comments. Any exception, including a null cListing, returns FAILED.
        /// </summary>
        public InstantStatus GetListingComments(InstantListing cListing, out int nTotal)
        {
            nTotal = 0;
            try
            {
                List<Social.InstantComment> comments;
                var res = service.GetComments(new Social.Models.CommentModelSearchCriteria() { RelatedId = cListing.Oid, TableName = "LST_tblListing" }, true, out comments, out nTotal);
                if (res.Status == InstantStatus.SUCCESS)
                {
                    cListing.Comments = comments;

                }
                return res.Status;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Only a new comment (Oid &lt;= 0) gets its table, listing id and local timestamp filled
        /// in. An existing comment is saved as it is, so its link and entry time are not rewritten.
        /// </summary>
        public InstantStatus AddCommentToListing(InstantListing cListing, ref Social.InstantComment cComment)
        {
            try
            {
                if (cComment.Oid <= 0)
                {
                    cComment.TableName = "LST_tblListing";
                    cComment.RelatedId = cListing.Oid;
                    cComment.Entry = DateTime.Now;
                }

                InstantResult res = service.SaveComment(ref cComment);

                return res.Status;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Like AddCommentToListing, but a new comment is also given the replied-to comment's Oid
        /// as ParentOid.
        /// </summary>
        public InstantStatus AddReplyToListingComment(InstantListing cListing, Social.InstantComment cCommentToReply, ref Social.InstantComment cComment)
        {
            try
            {
                if (cComment.Oid <= 0)
                {
                    cComment.TableName = "LST_tblListing";
                    cComment.RelatedId = cListing.Oid;
                    cComment.ParentOid = cCommentToReply.Oid;
                    cComment.Entry = DateTime.Now;
                }

                InstantResult res = service.SaveComment(ref cComment);

                return res.Status;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Forwards deleteOldRelations to SaveShowcase. The showcase is passed by ref, so the
        /// service can replace the caller's object.
        /// </summary>
        public InstantResult Save(ref InstantShowcase showcase, bool deleteOldRelations)
        {
            return service.SaveShowcase(ref showcase, deleteOldRelations);
        }

        public InstantResult GetShowcase(int showcaseId, out InstantShowcase instantShowcase)
        {
            return service.GetShowcase(showcaseId, out instantShowcase);
        }
        public InstantResult GetShowcasesByCompany(int companyId, bool light, eState? state, out List<InstantShowcase> instantShowcases)
        {
            return service.GetShowcasesByCompany(companyId, light, state, out instantShowcases);
        }

        /// <summary>
        /// The product ids and the deleteOldItems flag are passed to the service unchanged.
        /// </summary>
        public InstantResult AssociateProducts(int showcaseId, List<int> products, bool deleteOldItems)
        {
            return service.AssociateProducts(showcaseId, products, deleteOldItems);
        }

        public InstantResult AssociateCategories(int showcaseId, List<int> categorie, bool deleteOldItems)
        {
            return service.AssociateCategories(showcaseId, categorie, deleteOldItems);
        }

        public InstantResult DeleteShowcase(int showcaseId)
        {
            return service.DeleteShowcase(showcaseId);
        }

        public InstantResult DeleteShowcaseCategories(int showcaseId, List<int> categories)
        {
            return service.DeleteShowcaseCategories(showcaseId, categories);
        }

        public InstantResult DeleteShowcaseProducts(int showcaseId, List<int> products)
        {
            return service.DeleteShowcaseProducts(showcaseId, products);
        }

        /// <summary>
        /// The state filter is nullable and is forwarded as given, null included.
        /// </summary>
        public InstantResult GetShowcaseProducts(String productName, int showcaseId, eState? state, out List<InstantListing> instantListings)
        {
            return service.GetShowcaseProducts(productName, showcaseId, state, out instantListings);
        }
        public InstantResult GetShowcaseCategories(String productName, int showcaseId, eState? state, out List<Support.InstantCategory> instantCategories)
        {
            return service.GetShowcaseCategories(productName, showcaseId, state, out instantCategories);
        }

    }
}
