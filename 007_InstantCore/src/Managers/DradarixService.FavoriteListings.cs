/*
 * Fetches a visitor's favorite listings, adds one, or removes one through REST calls, and reports
 * each outcome as an InstantResult. Each method runs the same steps: checkAccess, an internet
 * check that returns NoConnection, input validation, the REST call, then status mapping. Errors
 * raised by InstantError.Throw or by any step are caught and returned as FAILED with the exception
 * attached. Returned items are converted through castToFavoriteListing, and out parameters get
 * empty defaults first, so early returns still leave them set.
 */
using InstantCore.Search;
using InstantCore.Search.Models;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        #region Favorite Listing
        public InstantResult GetUserFavoriteListings(FavoriteListingModelSearchCriteria searchModel, out List<InstantFavoriteListing> favoriteListings, out int total)
        {
            InstantResult operationResult = new InstantResult();
            // Out parameters are assigned before the try so that every return path, including the
            // catch, leaves them assigned, as C# requires.
            favoriteListings = new List<InstantFavoriteListing>();
            total = 0;
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                RestResult restResult;
                // The PostJSON return value reports transport failure, while restResult.Status
                // below carries the server's own outcome; both are checked.
                if (_restManager.PostJSON("MPListingWeb/FavoriteListing/GetCurrentVisitorFavoriteListings", JsonConvert.SerializeObject(searchModel), ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // NO_ITEM_FIND is returned as a status rather than thrown, leaving
                    // favoriteListings empty and total at 0.
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        operationResult.Status = InstantStatus.NO_ITEM_FIND;
                        return operationResult;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                #region Cast Results
                if (restResult.Result.FavoriteListings != null)
                {
                    favoriteListings = new List<InstantFavoriteListing>();
                    foreach (var listing in restResult.Result.FavoriteListings)
                    {
                        // operationResult is reused for each cast, and items whose cast fails are
                        // skipped; the status is reset to SUCCESS afterwards, so with 3 listings
                        // where the second fails, the list holds 2 and the call still succeeds.
                        operationResult = castToFavoriteListing(listing);
                        if (operationResult.Status == InstantStatus.SUCCESS)
                            favoriteListings.Add(operationResult.Result as InstantFavoriteListing);
                    }
                }

                // Total is the server-reported count and stays 0 when absent; it can differ from
                // the number of items cast above.
                if (restResult.Result.Total != null)
                    total = (int)restResult.Result.Total;
                #endregion

                operationResult.Status = InstantStatus.SUCCESS;
                return operationResult;

            }
            catch (Exception ex)
            {
                // Any exception, including those raised by InstantError.Throw, ends here; the out
                // parameters keep whatever they held when it was thrown.
                operationResult.Error = ex;
                operationResult.Status = InstantStatus.FAILED;
                return operationResult;
            }
        }

        public InstantResult AddFavoriteListing(int listingOid, out InstantFavoriteListing favoriteListing)
        {
            InstantResult operationResult = new InstantResult();
            favoriteListing = new InstantFavoriteListing();
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // Validation runs after the connectivity check, so an oid of 0 while offline
                // yields NoConnection rather than INVALID_INPUT.
                if (listingOid <= 0)
                {
                    operationResult.Status = InstantStatus.INVALID_INPUT;
                    return operationResult;
                }

                // Only the listing Oid is filled in; the model is wrapped in a ListSubmitModel for
                // the Save endpoint.
                InstantFavoriteListing targetModel = new InstantFavoriteListing() { Listing = new InstantListing() { Oid = listingOid } };

                RestResult restResult;
                if (_restManager.PostJSON("MPListingWeb/FavoriteListing/Save", JsonConvert.SerializeObject(new ListSubmitModel<InstantFavoriteListing>(targetModel)), ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        operationResult.Status = InstantStatus.NO_ITEM_FIND;
                        return operationResult;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }
                if (restResult.Result.FavoriteListing != null)
                {
                    // The cast result replaces operationResult, and its status is overwritten with
                    // SUCCESS below regardless of the cast outcome.
                    operationResult = castToFavoriteListing(restResult.Result.FavoriteListing);
                    favoriteListing = operationResult.Result as InstantFavoriteListing;
                }
                operationResult.Status = InstantStatus.SUCCESS;
                return operationResult;
            }
            catch (Exception ex)
            {
                operationResult.Error = ex;
                operationResult.Status = InstantStatus.FAILED;
                return operationResult;
            }
        }


        public InstantResult RemoveFavoriteListing(int listingOid)
        {
            InstantResult operationResult = new InstantResult();
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                if (listingOid <= 0)
                {
                    operationResult.Status = InstantStatus.INVALID_INPUT;
                    return operationResult;
                }

                RestResult restResult;
                // Only transport failure is thrown here; any server status, including
                // NO_ITEM_FIND, is passed straight back on the next line.
                if (_restManager.Get(APICalls.RemoveFavoriteListing(listingOid), ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                operationResult.Status = restResult.Status;
                return operationResult;
            }
            catch (Exception ex)
            {
                operationResult.Error = ex;
                operationResult.Status = InstantStatus.FAILED;
                return operationResult;
            }
        }
        #endregion
    }
}
