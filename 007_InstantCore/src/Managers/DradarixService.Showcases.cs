/*
 * Performs showcase operations against a remote REST service: saving, fetching one showcase or a
 * company's list, linking or unlinking products and categories, and deleting. Each operation
 * returns an InstantResult rather than throwing. Every method follows the same path: validate
 * arguments and return a specific status, return NoConnection() when RESTManager.CheckForInternet
 * fails, build the request from APICalls or a fixed path, call the shared _restManager, then check
 * the call's returned status and the Status inside the RestResult, in that order. Each method's
 * catch turns any exception from its try block into FAILED with the exception kept in Error.
 * Fetched showcases are converted through castToShowcase and handed back through out or ref
 * parameters.
 */
using InstantCore.Search.Models;
using InstantCore.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    /// <summary>
    /// Service for handling operations related to EAT
    /// </summary>
    public partial class DradarixService
    {
        #region Methods

        /// <summary>
        /// Saves a showcase
        /// </summary>
        /// <param name="showcase">showcase to save</param>
        /// <param name="deleteOldRelations">True = delete all old relations of the showcase else false</param>
        public InstantResult SaveShowcase(ref InstantShowcase showcase, bool deleteOldRelations)
        {
            // The null check runs before checkAccess, so a null showcase gets OBJ_REQUIRED without
            // any access check. SaveShowcase is the only method in this file that calls
            // checkAccess.
            InstantResult result = new InstantResult();
            try
            {
                if (showcase == null)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // The showcase builds its own model, which is serialized to a JSON string and sent
                // as the body with PostJSON. The association and delete methods instead post a
                // dictionary through Post.
                dynamic jModel = showcase.BuildModel();
                string jData = JsonConvert.SerializeObject(jModel);

                RestResult rResult;

                // Two checks are kept apart. A non-SUCCESS return from PostJSON is reported as
                // SERVER_ERROR, while a non-SUCCESS Status carried inside rResult is reported as
                // OPERATION_ERROR, and both pass along rResult.Error.
                if (_restManager.PostJSON("MPListingWeb/Showcase/Save", jData, ResultType.JSON, out rResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
                }

                // The caller's reference is replaced with the showcase the server sends back.
                // After success the caller holds the server's copy rather than the object passed
                // in; if any earlier step fails, the ref variable is left untouched.
                showcase = rResult.Result.Showcase.ToObject<InstantShowcase>();

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch(Exception e)
            {
                // Any exception from the try block ends here, including those from checkAccess,
                // serialization or the response conversion, so callers check Status instead of
                // catching.
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Gets a showcase
        /// </summary>
        /// <param name="oid">object id of showcase</param>
        public InstantResult GetShowcase(int oid, out InstantShowcase showcase)
        {
            InstantResult result = new InstantResult();
            // The out value is cleared first, so every early return, including INVALID_ID and
            // NoConnection, leaves the caller with null.
            showcase = null;

            try
            {
                // Ids below 1 are rejected before any network check; for example, oid 0 returns
                // INVALID_ID and sends no request.
                if (oid < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string apiCall = APICalls.GetShowcase(oid);


                RestResult restResult;

                if (_restManager.Get(apiCall, ResultType.JSON, out restResult, 8000, false) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);                    
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);                    
                }

                if (restResult.Result.Showcase != null)
                {
                    // result is replaced by the InstantResult from castToShowcase, so that object
                    // is what the caller receives. On a failed cast its status is overwritten with
                    // INVALID_CAST, and showcase stays null.
                    result = castToShowcase(restResult.Result.Showcase);
                    if (result.Status != InstantStatus.SUCCESS)
                    {
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }

                    // On success, the converted object is taken from the cast result's Result,
                    // which also stays set on the returned result.
                    showcase = result.Result as InstantShowcase;
                }
                else
                {
                    // A response whose status checks passed but that carries no Showcase payload
                    // is raised as a NO_COMPANY error rather than returned as a null showcase.
                    InstantError.Throw("NO_COMPANY");
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                // If the exception comes after the cast, Error and FAILED are set on the cast's
                // result object, because result was reassigned above.
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Gets showcases of a company
        /// </summary>
        public InstantResult GetShowcasesByCompany(int companyId, bool light, eState? state, out List<InstantShowcase> instantShowcases)
        {
            InstantResult result = new InstantResult();
            // Cleared up front, so early returns yield null rather than an empty list.
            instantShowcases = null;

            try
            {
                // A companyId below 1 gives OBJ_REQUIRED here, not the INVALID_ID used by the
                // showcase-id methods.
                if (companyId < 1)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // light and the nullable state are forwarded unchanged to APICalls, which builds
                // the request path from them.
                string apiCall = APICalls.GetShowcasesByCompany(companyId, light, state);


                RestResult restResult;

                if (_restManager.Get(apiCall, ResultType.JSON, out restResult, 8000, false) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);                    
                }

                if (restResult.Result.Showcase != null)
                {
                    // The list is created only when the payload exists; an empty payload therefore
                    // gives an empty list together with SUCCESS.
                    instantShowcases = new List<InstantShowcase>();
                    foreach (var item in restResult.Result.Showcase)
                    {
                        // Conversion stops at the first item that fails. The method returns
                        // INVALID_CAST while instantShowcases still holds the items converted
                        // before it. For example, with three items where the second fails, the
                        // caller gets a list of one and INVALID_CAST.
                        result = castToShowcase(item);
                        if (result.Status != InstantStatus.SUCCESS)
                        {
                            result.Status = InstantStatus.INVALID_CAST;
                            return result;
                        }

                        instantShowcases.Add(result.Result as InstantShowcase);
                    }
                }                
                else
                {
                    InstantError.Throw("NO_SHOWCASE");                    
                }

                // After the loop, result is the last item's cast result, or the fresh one if the
                // payload was empty, and only its Status is set here.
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

        /// <summary>
        /// Associates products to a showcase
        /// </summary>        
        /// <param name="showcaseId">showcase id</param>
        /// <param name="products">list of product ids to associate to the showcase</param>
        public InstantResult AssociateProducts(int showcaseId, List<int> products, bool deleteOldItems)
        {
            InstantResult result = new InstantResult();

            try
            {
                // The null list is checked before the id, so a call with a null list and id 0
                // returns OBJ_REQUIRED. An empty list passes validation and is sent.
                if (products == null)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }


                string apiCall;
                Dictionary<string, object> data;

                // APICalls returns the endpoint and fills data from showcaseId, products and
                // deleteOldItems. data is then posted as a dictionary rather than as a JSON
                // string.
                apiCall = APICalls.AssociateProducts(showcaseId, products, deleteOldItems, out data);
                                
                RestResult rResult;

                if (_restManager.Post(apiCall, data, ResultType.JSON, out rResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
                }

                // No payload is read from the response; success only means both status checks
                // passed.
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

        /// <summary>
        /// Associates categories to a showcase
        /// </summary>        
        /// <param name="showcaseId">showcase id</param>
        /// <param name="categories">list of category ids to associate to the showcase</param>
        public InstantResult AssociateCategories(int showcaseId, List<int> categories, bool deleteOldItems)
        {
            InstantResult result = new InstantResult();

            try
            {
                // Same validation order as AssociateProducts: a null categories list takes
                // precedence over a bad id.
                if (categories == null)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }


                string apiCall;
                Dictionary<string, object> data;

                // Like the products variant, the endpoint and the posted dictionary both come from
                // APICalls, with deleteOldItems passed through.
                apiCall = APICalls.AssociateCategories(showcaseId, categories, deleteOldItems, out data);
                                
                RestResult rResult;

                if (_restManager.Post(apiCall, data, ResultType.JSON, out rResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
                }

                // As with the products variant, nothing is read from the response body.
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

        /// <summary>
        /// Deletes a showcase 
        /// </summary>        
        /// <param name="showcaseId">showcase id</param>        
        public InstantResult DeleteShowcase(int showcaseId)
        {
            InstantResult result = new InstantResult();

            try
            {
                // Only the id is validated; there is no list to check.
                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }


                string apiCall = APICalls.DeleteShowcase(showcaseId);

                RestResult rResult;

                // The delete is issued through the same Get call used for fetching, but with -1 in
                // place of the 8000 the fetch methods pass.
                if (_restManager.Get(apiCall, ResultType.JSON, out rResult, -1, false) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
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

        /// <summary>
        /// Deletes categories from a showcase
        /// </summary>        
        /// <param name="showcaseId">showcase id</param>
        /// <param name="categories">list of category ids</param>
        public InstantResult DeleteShowcaseCategories(int showcaseId, List<int> categories)
        {
            InstantResult result = new InstantResult();

            try
            {
                // Here the id is checked before the list, the reverse of the Associate methods, so
                // id 0 with a null list returns INVALID_ID.
                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (categories == null)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                
                string apiCall;
                Dictionary<string, object> data;

                // Only the given category ids go into the request. An empty list is not rejected
                // before the request is sent.
                apiCall = APICalls.DeleteShowcaseCategories(showcaseId, categories, out data);

                RestResult rResult;

                if (_restManager.Post(apiCall, data, ResultType.JSON, out rResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                // Failures are reported through the returned result rather than thrown, matching
                // every other method here.
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Deletes products from a showcase
        /// </summary>        
        /// <param name="showcaseId">showcase id</param>
        /// <param name="products">list of product ids</param>
        public InstantResult DeleteShowcaseProducts(int showcaseId, List<int> products)
        {
            InstantResult result = new InstantResult();

            try
            {
                // As in DeleteShowcaseCategories, the id check comes before the null-list check.
                if (showcaseId < 1)
                {
                    result.Status = InstantStatus.INVALID_ID;
                    return result;
                }

                if (products == null)
                {
                    result.Status = InstantStatus.OBJ_REQUIRED;
                    return result;
                }

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string apiCall;
                Dictionary<string, object> data;

                // APICalls builds both the endpoint and the posted dictionary from the showcase id
                // and product ids.
                apiCall = APICalls.DeleteShowcaseProducts(showcaseId, products, out data);

                RestResult rResult;

                if (_restManager.Post(apiCall, data, ResultType.JSON, out rResult) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", rResult.Error);
                }

                if (rResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", rResult.Error);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                // Any exception from validation onward ends as FAILED with the exception kept in
                // Error.
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        #endregion
    }
}
