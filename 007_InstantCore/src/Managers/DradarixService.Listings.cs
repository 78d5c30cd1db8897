/*
 * Fetches marketplace listings from a REST backend: a filtered page of listings with a total, a
 * count alone, or a single listing by id. Each method checks connectivity, calls _restManager, and
 * then maps the response status onto an InstantResult. Out parameters are set to empty defaults
 * before anything else, so callers always get defined values even on early returns. Any exception
 * inside a method is caught and returned as a FAILED result carrying the exception, not rethrown.
 */
using System;
using System.Collections.Generic;

using InstantCore.Helpers;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        public InstantResult GetListings(Search.Models.ListingModelSearchCriteria searchModel, out List<Search.InstantListing> listings, out int total)
        {
            var result = new InstantResult();
            listings = new List<Search.InstantListing>();
            total = 0;
            try
            {
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // The criteria are wrapped in an object with a searchModel property, so the posted
                // body is {"searchModel": {...}} rather than the criteria themselves.
                var jsonModel = Newtonsoft.Json.JsonConvert.SerializeObject(new { searchModel = searchModel });

                RestResult restResult;
                if (_restManager.PostJSON("MPListingWeb/Listing/Get", jsonModel, ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // NO_ITEM_FIND is passed through rather than treated as an error, so the
                    // caller gets that status with an empty list and a total of 0.
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = restResult.Status;
                        return result;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                if (restResult.Result.Listings != null)
                {
                    listings = new List<Search.InstantListing>();
                    foreach (var item in restResult.Result.Listings)
                    {
                        // result is overwritten on every item; items whose conversion does not
                        // report SUCCESS are skipped without failing the call, so the list can
                        // hold fewer entries than the response.
                        result = castToListing(item);
                        if (result.Status == InstantStatus.SUCCESS)
                            listings.Add(result.Result as Search.InstantListing);
                    }
                }

                if (restResult.Result.Total != null)
                    total = (int)restResult.Result.Total;

                // Reset explicitly because result may still hold the status of the last
                // castToListing call.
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

        public InstantResult GetListingsCount(Search.Models.ListingModelSearchCriteria searchModel, out int total)
        {
            var result = new InstantResult();
            total = 0;
            try
            {
                // Runs before the connectivity check, which GetListings and GetListing do not do.
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                RestResult restResult;
                // Unlike GetListings, the criteria are serialized directly, without a wrapping
                // property.
                if (_restManager.PostJSON("MPListingWeb/Listing/GetCount", Newtonsoft.Json.JsonConvert.SerializeObject(searchModel), ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);

                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                // If the response has no Total, total keeps its default of 0 and the call still
                // reports SUCCESS.
                if (restResult.Result.Total != null)
                    total = (int)restResult.Result.Total;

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

        public InstantResult GetListing(int listingOid, out Search.InstantListing listing)
        {
            var result = new InstantResult();
            listing = null;
            try
            {
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                RestResult restResult;
                if (_restManager.Get(APICalls.GetListing(listingOid), ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = InstantStatus.NO_ITEM_FIND;
                        return result;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // A SUCCESS response with no Listing yields SUCCESS with listing left null, so
                // callers must check for null.
                if (restResult.Result.Listing != null)
                {
                    result = castToListing(restResult.Result.Listing);
                    if (result.Status != InstantStatus.SUCCESS)
                    {
                        // A conversion failure is reported as INVALID_CAST in place of the status
                        // castToListing returned.
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }
                    listing = result.Result as Search.InstantListing;
                }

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
    }
}
