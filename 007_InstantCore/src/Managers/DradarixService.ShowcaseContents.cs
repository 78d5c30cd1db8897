/*
 * Fetches a showcase's products or categories from the server and converts them into typed lists
 * for the caller. Each method follows the same path: reject a showcase id below 1, stop early when
 * there is no internet, build the URL with APICalls, then GET it as JSON through _restManager. Any
 * failure after that point is thrown through InstantError and caught by the method's own handler,
 * which returns a FAILED result carrying the exception.
 */
using InstantCore.Search;
using InstantCore.Search.Models;
using InstantCore.Support;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        public InstantResult GetShowcaseProducts(string productName, int showcaseId, eState? state, out List<InstantListing> instantListings)
        {
            InstantResult result = new InstantResult();

            // The out list is cleared first, so the early returns for an invalid id or no
            // connection always hand back null.
            instantListings = null;

            try
            {
                // VALIDATIONS
                if (showcaseId < 1)
                {
                    // An id of 0 or below returns INVALID_ID without any network call.
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                // WITHOUT INTERNET
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string url = APICalls.GetShowcaseProducts(productName, showcaseId, state);

                // SERVER CALL
                RestResult restResult;
                if (_restManager.Get(url, ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                {
                    // Failures are thrown rather than returned so that the single catch block
                    // turns every failure into the same FAILED shape.
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                // CHECKS FOR UNEXECPTED RESPONSE
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // CHECK IF THERE'S LISTING
                if (restResult.Result.Products != null)
                {
                    instantListings = new List<InstantListing>();
                    foreach (dynamic listing in restResult.Result.Products)
                    {
                        result = castToListing(listing);

                        // A listing that fails conversion is skipped instead of failing the call.
                        // With three products where one fails, the list has two entries and the
                        // call still succeeds.
                        if (result.Status == InstantStatus.SUCCESS)
                        {
                            instantListings.Add(result.Result as InstantListing);
                        }
                    }
                }
                else
                {
                    // A missing Products field is a failure, but an empty array gives an empty
                    // list and SUCCESS.
                    InstantError.Throw("NO_LISTING");
                }

                result.Status = InstantStatus.SUCCESS;

                return result;
            }
            catch (Exception e)
            {
                // In GetShowcaseProducts, this may be a result already returned by castToListing,
                // so it can carry fields left over from a conversion.
                result.Error = e;
                result.Status = InstantStatus.FAILED;

                return result;
            }
        }

        public InstantResult GetShowcaseCategories(string productName, int showcaseId, eState? state, out List<InstantCategory> instantCategories)
        {
            InstantResult result = new InstantResult();

            instantCategories = null;

            try
            {
                // VALIDATIONS
                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                // WITHOUT INTERNET
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string url = APICalls.GetShowcaseCategories(productName, showcaseId, state);

                // SERVER CALL
                RestResult restResult;
                if (_restManager.Get(url, ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                // CHECKS FOR UNEXECPTED RESPONSE
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // CHECK IF THERE'S CATEGORIES
                if (restResult.Result.Categories != null)
                {
                    instantCategories = new List<InstantCategory>();
                    foreach (object category in restResult.Result.Categories)
                    {
                        // Each element is cast to a Newtonsoft JToken before deserializing. An
                        // element that is not a JToken throws InvalidCastException, which makes
                        // the whole call FAILED.
                        instantCategories.Add(((Newtonsoft.Json.Linq.JToken)category).ToObject<InstantCategory>());
                    }
                }
                else
                {
                    // As with products, only a missing Categories field fails; an empty array
                    // succeeds with an empty list.
                    InstantError.Throw("NO_CATEGORIES");
                }

                result.Status = InstantStatus.SUCCESS;
                
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;

                return result;
            }
        }
    }
}
