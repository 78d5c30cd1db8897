/*
 * Runs three listing operations against a REST backend, and each one reports its outcome through
 * an InstantResult instead of throwing. Each method checks for an internet connection first
 * (SaveListing and GetUserListings call checkAccess before that), then sends a request through the
 * shared _restManager. A failed request is handled apart from a reply whose own status is not
 * SUCCESS. Any exception, including those raised by InstantError.Throw, reaches the method's
 * catch, which stores it and marks the result FAILED. Out parameters are set before the try, so
 * callers get empty values on every early return.
 */
using InstantCore.Search;
using InstantCore.Search.Models;
using InstantCore.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace InstantCore.Managers
{
  public partial class DradarixService
  {
    /// <summary>
    /// Gives back only the server's fields whose State is VISIBLE; if the reply has no Fields, the
    /// list is empty.
    /// </summary>
    public InstantResult GetExtraFields(int relatedId, string tableName, out List<InstantField> fields)
    {
      var result = new InstantResult();
      fields = new List<InstantField>();

      try
      {
        if (!RESTManager.CheckForInternet())
          return NoConnection();

        RestResult serverResult;

        // A failed request becomes FAILED, while an unsuccessful status from the server is passed
        // back to the caller unchanged.
        if (_restManager.Get(APICalls.GetExtraFields(relatedId, tableName), ResultType.JSON, out serverResult) != InstantStatus.SUCCESS)
        {
          result.Status = InstantStatus.FAILED;
          result.Error = serverResult.Error;
          return result;
        }
        else if (serverResult.Status != InstantStatus.SUCCESS)
        {
          result.Status = serverResult.Status;
          result.Error = serverResult.Error;
          return result;
        }

        fields = serverResult.Result.Fields?.ToObject<List<InstantField>>() ?? new List<InstantField>();
        // Filters in place, so fields returned under any other state are never exposed to the
        // caller.
        fields.RemoveAll(prop => prop.State != FieldStateNames.VISIBLE);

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

    public InstantResult SaveListing(InstantListing listing)
    {
      var result = new InstantResult();
      try
      {
        checkAccess();

        if (!RESTManager.CheckForInternet())
          return NoConnection();

        if (!string.IsNullOrEmpty(listing.Description) || !string.IsNullOrEmpty(listing.Name))
        {
          string languageCode;
          // The ?? falls back to Name only when Description is null, so an empty Description is
          // still the text sent for detection; if detection fails, LanguageCode keeps its current
          // value.
          if (InstantTranslator.DetectLanguage((listing.Description ?? listing.Name), out languageCode) == InstantStatus.SUCCESS)
            listing.LanguageCode = languageCode;
        }

        var model = listing.BuildModel();
        string json = JsonConvert.SerializeObject(model);
        RestResult serverResult;

        // Both failure checks throw, and the catch below turns the exception into a FAILED result.
        if (_restManager.PostJSON("MPListingWeb/Listing/Save", json, ResultType.JSON, out serverResult, 10000) != InstantStatus.SUCCESS)
          InstantError.Throw("SERVER_ERROR", serverResult.Error);

        if (serverResult.Status != InstantStatus.SUCCESS)
          InstantError.Throw("OPERATION_ERROR", serverResult.Error);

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

    public InstantResult GetUserListings(ListingModelSearchCriteria searchModel, out List<InstantListing> listings, out int total)
    {
      var result = new InstantResult();

      listings = new List<InstantListing>();
      total = 0;

      try
      {
        checkAccess();

        if (!RESTManager.CheckForInternet())
          return NoConnection();

        RestResult serverResult;

        if (_restManager.PostJSON("MPListingWeb/Listing/GetCurrentCompanyListings", JsonConvert.SerializeObject(searchModel), ResultType.JSON, out serverResult) != InstantStatus.SUCCESS)
          InstantError.Throw("SERVER_ERROR", serverResult.Error);

        if (serverResult.Status != InstantStatus.SUCCESS)
        {
          // An empty search result is not an error: it returns NO_ITEM_FIND with an empty list and
          // a total of 0.
          if (serverResult.Status == InstantStatus.NO_ITEM_FIND)
          {
            result.Status = InstantStatus.NO_ITEM_FIND;
            return result;
          }
          else
            InstantError.Throw("OPERATION_ERROR", serverResult.Error);
        }

        if (serverResult.Result.Listings != null)
        {
          listings = new List<InstantListing>();

          foreach (var item in serverResult.Result.Listings)
          {
            // result is overwritten for each item, and items whose conversion fails are skipped
            // without any error. The reset before the return then sets the final status to SUCCESS.
            result = castToListing(item);
            if (result.Status == InstantStatus.SUCCESS)
              listings.Add(result.Result as InstantListing);
          }
        }

        // If the server omits Total, total keeps the 0 set at the start.
        if (serverResult.Result.Total != null)
        {
          total = (int)serverResult.Result.Total;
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
