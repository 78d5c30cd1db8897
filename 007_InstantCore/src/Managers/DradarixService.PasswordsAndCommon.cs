using InstantCore.Support;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Linq;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        #region Common methods

        /// <summary>
        /// Request a password recovery to the server
        /// </summary>
        /// <param name="login">User's email</param>
        /// <returns>InstantResult</returns>
        public InstantResult PasswordRecovery(string login)
        {
            InstantResult instantResult = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet()) return NoConnection();

                RestResult restResult;
                // The first check covers the transport call and the second covers the server's own
                // status. Either one throws, and the catch turns the throw into a FAILED result.
                if (!_restManager.Get(APICalls.PasswordRecovery(login), ResultType.JSON, out restResult).Check())
                    InstantError.Throw("NETWORK_ERROR", restResult.Error);
                if (!restResult.Status.Check())
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                instantResult.Status = InstantStatus.SUCCESS;
                return instantResult;
            }
            catch (Exception ex)
            {
                instantResult.Error = ex;
                instantResult.Status = InstantStatus.FAILED;
                return instantResult;
            }
        }

        /// <summary>
        /// Request a password change to the server
        /// </summary>
        /// <param name="currentPassword">Current password</param>
        /// <param name="newPassword">New password</param>
        /// <returns>InstantResult</returns>
        public InstantResult PasswordChange(string currentPassword, string newPassword)
        {
            InstantResult instantResult = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet()) return NoConnection();

                RestResult restResult;
                // Both passwords go in a POST form body, as the sign-in sends its password, and so
                // stay out of URLs that servers, proxies and histories log.
                APICalls.PasswordChange(currentPassword, newPassword, out string url, out Dictionary<string, object> parameters);
                if (!_restManager.Post(url, parameters, ResultType.JSON, out restResult).Check())
                    InstantError.Throw("NETWORK_ERROR", restResult.Error);
                if (!restResult.Status.Check())
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                instantResult.Status = InstantStatus.SUCCESS;
                return instantResult;
            }
            catch (Exception ex)
            {
                instantResult.Error = ex;
                instantResult.Status = InstantStatus.FAILED;
                return instantResult;
            }
        }

        /// <summary>
        /// Request a list of all users, enabled or disabled
        /// </summary>
        /// <param name="companyId">The company's OID</param>
        /// <param name="users">List of users</param>
        /// <returns>InstantResult</returns>
        public InstantResult GetUsersByCompany(int companyId, out List<InstantUser> users)
        {
            // Users stays null unless the whole call succeeds, and it can also be left null if the
            // conversion throws.
            users = null;
            InstantResult instantResult = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet()) return NoConnection();

                string url;
                APICalls.GetUsersByCompany(companyId, out url);

                RestResult restResult;
                if (!_restManager.Get(url, ResultType.JSON, out restResult).Check())
                    InstantError.Throw("NETWORK_ERROR", restResult.Error);
                if (!restResult.Status.Check())
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                // Each user gets the current Provider, so checkProvenance can later match it
                // against this service.
                users = restResult.Result.Users.ToObject<List<InstantUser>>();
                foreach (var f in users)
                    f.SetProvider(Provider);

                instantResult.Status = InstantStatus.SUCCESS;
                // The raw response is returned along with the typed list.
                instantResult.Result = restResult.Result;
                return instantResult;
            }
            catch (Exception ex)
            {
                instantResult.Error = ex;
                instantResult.Status = InstantStatus.FAILED;
                return instantResult;
            }
        }

        #endregion

        #region Common methods

        /// <summary>
        /// Removes all server cookies assigned to the session.
        /// Useful when trying to change the Authorization token
        /// </summary>
        public void ResetCookies()
        {
            // A new container drops every stored cookie, so the next request carries no session
            // cookie.
            _restManager.Cookies = new System.Net.CookieContainer();
        }

        /// <summary>
        /// Check if access has been given
        /// </summary>
        private void checkAccess()
        {
            InstantResult instantResult = new InstantResult();
            // The error is raised only when there is neither access nor a token. With a serial,
            // the service tries to obtain access automatically before giving up.
            if (!HasAccess && string.IsNullOrEmpty(_accessToken))
            {
                instantResult.Status = InstantStatus.FAILED;

                if (!string.IsNullOrEmpty(_serial))
                {
                    instantResult = AccessWithSerial(_serial);
                    // On a failed serial access the error is MISSING_TOKEN, not ACCESS_REQUIRED.
                    if (instantResult.Status != InstantStatus.SUCCESS) InstantError.Throw("MISSING_TOKEN");
                    return;
                }

                InstantError.Throw("ACCESS_REQUIRED - Access to the provider is required first. Use one of the access methods available (ex. AccessWithSerial)");
            }
        }

        /// <summary>
        /// Returns result with No Connection status
        /// </summary>
        /// <returns>InstanResult</returns>
        private InstantResult NoConnection()
        {
            // Unlike the other results, this one carries no Error, so callers must check for
            // NO_CONNECTION separately.
            return new InstantResult(InstantStatus.NO_CONNECTION, null);
        }

        /// <summary>
        /// Checks if the provided DradarixObj is from the current provider
        /// </summary>
        /// <param name="dradarix"></param>
        private void checkProvenance(DradarixObj dradarix)
        {
            // Objects with no provider, or with an empty identifier, are accepted as they are.
            // Only two non-empty identifiers that differ are rejected.
            if (dradarix.Provider == null)
                return;
            if (string.IsNullOrEmpty(dradarix.Provider.Identifier))
                return;

            if (Provider.Identifier != dradarix.Provider.Identifier)
                InstantError.Throw("UNMATCHED_PROVIDER");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get a list of cities from a name substring (from 2 characters onwards) and a nation code (ex. IT)
        /// </summary>
        /// <param name="name">Part of the name of the city to search</param>
        /// <param name="nationCode">The nation code</param>
        /// <param name="cities">Out list of cities</param>
        /// <returns>InstantResult</returns>
        public InstantResult GetCities(string name, string nationCode, out List<InstantCity> cities)
        {
            InstantResult instantResult = new InstantResult();
            // Cities stays null on failure, on no connection and when the response has no Cities
            // node.
            cities = null;

            try
            {
                if (!RESTManager.CheckForInternet()) return NoConnection();

                RestResult restResult;
                // A 5000 timeout is passed here and 1000 for categories. Transport failures report
                // SERVER_ERROR, while the account calls report NETWORK_ERROR.
                if (!_restManager.Get(APICalls.GetCities(name, nationCode), ResultType.JSON, out restResult, 5000).Check())
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (!restResult.Status.Check())
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                if (restResult.Result.Cities != null)
                   cities = restResult.Result.Cities.ToObject<List<InstantCity>>();

                instantResult.Status = InstantStatus.SUCCESS;
                return instantResult;
            }
            catch (Exception ex)
            {
                instantResult.Error = ex;
                instantResult.Status = InstantStatus.FAILED;
                return instantResult;
            }
        }

        /// <summary>
        /// Return a list of categories supported by Dradarix
        /// </summary>
        /// <param name="group">If true, subcategories will be assigned to the parent category, otherwise they will be in a flat list</param>
        /// <param name="categories">Out list of categories</param>
        /// <returns>InstantResult</returns>
        public InstantResult GetCategories(out List<InstantCategory> categories, bool group = true)
        {
            InstantResult instantResult = new InstantResult();
            // Categories starts as an empty list, so callers get a non-null list even on no
            // connection or failure.
            categories = new List<InstantCategory>();

            try
            {
                if (!RESTManager.CheckForInternet()) return NoConnection();

                string url, body;
                APICalls.GetGlobalCategories(out url, out body);

                RestResult restResult;
                if (!_restManager.PostJSON(url, body, ResultType.JSON, out restResult, 1000).Check())
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (!restResult.Status.Check())
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                // Retrieving
                List<InstantCategory> allCategories = new List<InstantCategory>();
                // A missing Categories node is treated as a failure, whereas GetCities treats
                // missing Cities as success with a null list.
                if (restResult.Result.Categories != null)
                    allCategories = restResult.Result.Categories.ToObject<List<InstantCategory>>();
                else
                    InstantError.Throw("NO_CATEGORIES");

                // Grouping
                foreach (InstantCategory cat in allCategories)
                {
                    // Grouping runs before subcategories are removed, so each category of any
                    // depth collects its direct children from the full list. A child gets no
                    // parent when none has a matching Oid.
                    List<InstantCategory> subCategories = allCategories.FindAll(prop => prop.ParentOid == cat.Oid);
                    if (subCategories != null) cat.SubCategories.AddRange(subCategories);
                }

                // Removing subcategories from flat list
                allCategories.RemoveAll(prop => prop.ParentOid > 0);

                // Flattening if not grouping
                if (group)
                    categories = allCategories;
                else
                    foreach (InstantCategory cat in allCategories)
                    {
                        categories.Add(cat);
                        categories.AddRange(cat.SubCategories);
                    }

                instantResult.Status = InstantStatus.SUCCESS;
                return instantResult;
            }
            catch (Exception ex)
            {
                instantResult.Error = ex;
                instantResult.Status = InstantStatus.FAILED;
                return instantResult;
            }
        }

        #endregion
    }
}
