/*
 * Fetches and saves company records through a REST backend as part of DradarixService. Each public
 * method checks connectivity first and returns NoConnection() when offline. It then makes a JSON
 * call through _restManager and turns transport or server failures into exceptions with
 * InstantError.Throw. A catch block in each method turns any exception into an InstantResult with
 * Status FAILED and the exception in Error, so callers check the status rather than catching.
 * Results come back through out or ref parameters.
 */
using System;
using System.Collections.Generic;
using InstantCore.Support;
using Newtonsoft.Json;
using InstantCore.Search.Models;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        #region Public Functions
        public InstantResult GetCompanies(CompanyModelSearchCriteria searchModel, out List<InstantCompany> companies, out int total)
        {
            InstantResult result = new InstantResult();
            companies = new List<InstantCompany>();
            total = 0;
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                RestResult res;
                // The criteria are wrapped in an anonymous object so the JSON body has a top-level
                // searchModel property. A non-SUCCESS return from PostJSON means the request
                // itself failed, while res.Status below carries the server's own status.
                if (_restManager.PostJSON("MPCompanyWeb/Company/Get", JsonConvert.SerializeObject(new { searchModel = searchModel }), ResultType.JSON, out res) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", res.Error);
                }
                if (res.Status != (InstantStatus.SUCCESS))
                {
                    // NO_ITEM_FIND counts as an empty result rather than a failure: its status is
                    // passed back with companies empty and total 0.
                    if (res.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = res.Status;
                        return result;
                    }
                    else
                        InstantError.Throw("OPERATION_ERROR", res.Error);
                }
                if (res.Result.Companies != null)
                {
                    companies = new List<InstantCompany>();
                    // result is overwritten by each cast, and items whose cast does not succeed
                    // are left out of the list. The status is set to SUCCESS afterwards, so a
                    // failed cast on the last item does not change the overall result.
                    foreach (var c in res.Result.Companies)
                    {
                        result = castToCompany(c);
                        if (result.Status == InstantStatus.SUCCESS)
                        {
                            companies.Add(result.Result as InstantCompany);
                        }
                    }
                }
                // When the response has no Total, total stays 0 even if companies were returned.
                if (res.Result.Total != null)
                {
                    total = (int)res.Result.Total;
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception err)
            {
                result.Error = err;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        public InstantResult GetCompany(int oid, out InstantCompany company)
        {
            InstantResult result = new InstantResult();
            company = null;
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                string url = APICalls.GetCompany(oid);

                RestResult res;
                // The 8000 passed here is a timeout argument for this GET only.
                if (_restManager.Get(url, ResultType.JSON, out res, 8000) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", res.Error);
                }

                if (res.Status != (InstantStatus.SUCCESS))
                {
                    InstantError.Throw("OPERATION_ERROR", res.Error);
                }

                if (res.Result.Company != null)
                {
                    result = castToCompany(res.Result.Company);
                    // A failed cast is reported as INVALID_CAST, with company left null.
                    if (result.Status != InstantStatus.SUCCESS)
                    {
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }
                    company = result.Result as InstantCompany;
                }
                else
                {
                    // A response with no Company is an error here, unlike NO_ITEM_FIND in
                    // GetCompanies, and the catch reports it as FAILED.
                    InstantError.Throw("NO_COMPANY");
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception err)
            {
                result.Error = err;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        public InstantResult SaveCompany(ref InstantCompany company)
        {
            InstantResult result = new InstantResult();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // company is dereferenced here, so a null company ends in the catch as FAILED.
                var model = company.BuildModel();


                RestResult res;
                if (_restManager.PostJSON("MPListingWeb/Listing/SaveCompany", JsonConvert.SerializeObject(model), ResultType.JSON, out res, 10000) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", res.Error);
                }
                if (res.Status != (InstantStatus.SUCCESS))
                    InstantError.Throw("OPERATION_ERROR", res.Error);

                // The caller's object is replaced by the server's copy. On any earlier failure the
                // ref still holds the object that was passed in.
                company = res.Result.Company.ToObject<InstantCompany>();
                result.Status = InstantStatus.SUCCESS;

                return result;
            }
            catch (Exception err)
            {
                result.Error = err;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        #endregion
    }
}
