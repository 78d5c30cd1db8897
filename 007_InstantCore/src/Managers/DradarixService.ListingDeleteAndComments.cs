/*
 * Maps a dynamic listing's location fields onto an InstantListing, converts a favorite into an
 * InstantFavoriteListing, and sends delete-listing and save-comment requests through the REST
 * manager. Both public methods follow the same path: checkAccess, an internet check that returns
 * NoConnection early, the REST call, and a catch that turns any exception into a FAILED result
 * with the exception attached as Error.
 */
using System;
using System.Runtime.CompilerServices;
using InstantCore.Search;
using InstantCore.Social;
using InstantCore.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// Replaces Location with a fresh InstantCity filled from the dynamic listing, mapping
        /// Province to County and City to Name; if any member lookup or conversion throws, it
        /// returns false and Location may be left partly filled.
        /// </summary>
        private bool checkForLocation(InstantListing instantListing, dynamic listing)
        {
            try
            {
                instantListing.Location = new InstantCity();
                instantListing.Location.Oid = listing.CityOid;
                instantListing.Location.Nation = listing.Nation;
                instantListing.Location.Region = listing.Region;
                instantListing.Location.RegionCode = listing.RegionCode;
                instantListing.Location.County = listing.Province;
                instantListing.Location.CountyCode = listing.ProvinceCode;
                instantListing.Location.Name = listing.City;
                instantListing.Location.ZIPCode = listing.ZipCode;
                instantListing.Location.Address = listing.Address;
                instantListing.Location.Latitude = listing.Latitude;
                instantListing.Location.Longitude = listing.Longitude;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private InstantResult castToFavoriteListing(object favoriteListing)
        {
            InstantResult res = new InstantResult();
            InstantFavoriteListing castedListing = null;
            
            // The call is bound at runtime, so favoriteListing must expose ToObject; there is no
            // try here, so a binder exception propagates to the caller.
            castedListing = ((dynamic)favoriteListing).ToObject<InstantFavoriteListing>();

            // A null conversion result is reported as INVALID_CAST rather than thrown.
            if (castedListing == null)
            {
                res.Status = InstantStatus.INVALID_CAST;
                return res;
            }

            res.Status = InstantStatus.SUCCESS;
            res.Result = castedListing;
            return res;
        }

        public InstantResult DeleteListing(int listingOid)
        {
            InstantResult res = new InstantResult();
            
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // Ids of zero or below are rejected before any network request is made.
                if (listingOid <= 0)
                {
                    InstantError.Throw("OPERATION_ERROR");
                }

                RestResult restResult;
                // Only InstantStatus.SUCCESS counts as success here; any other transport status becomes a
                // failure with the REST error attached.
                if (_restManager.Get(APICalls.DeleteListing(listingOid), ResultType.JSON, out restResult)
                    != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // The response body is never read; success depends only on the status returned by
                // Get.
                res.Status = InstantStatus.SUCCESS;
                return res;
            }
            catch (Exception x)
            {
                res.Error = x;
                res.Status = InstantStatus.FAILED;
                return res;
            }
        }


        /// <summary>
        /// Because comment is passed by ref, a successful save replaces the caller's object with
        /// the one built from the server's reply.
        /// </summary>
        public InstantResult SaveComment(ref InstantComment comment)
        {
            InstantResult res = new InstantResult();
            
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                var json = JsonConvert.SerializeObject(comment.BuildModel());

                RestResult restResult;
                if (_restManager.PostJSON("admin/MPDradarixWeb/Comment/SaveComment", json, ResultType.JSON, out restResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                // Two separate checks: the transport call must succeed (otherwise SERVER_ERROR),
                // and the status carried in the result must also be SUCCESS (otherwise
                // OPERATION_ERROR).
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // If Create returns null, the caller's comment becomes null and the status is
                // FAILED with no Error set.
                comment = InstantComment.Create(restResult.Result.Comment);

                if(comment != null)
                    res.Status = InstantStatus.SUCCESS;
                else
                    res.Status = InstantStatus.FAILED;

                return res;
            }
            catch (Exception x)
            {
                // An exception before the reassignment leaves the caller's comment unchanged.
                res.Error = x;
                res.Status = InstantStatus.FAILED;
                return res;
            }
        }
    }
}
