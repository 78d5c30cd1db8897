/*
 * Fetches comments for a target from a remote REST service, and deletes a single comment by its
 * id. Both methods check connectivity first, make one request through _restManager, and turn the
 * server's reply into an InstantResult. Failures are raised with InstantError.Throw and caught by
 * the same method's catch block. There they become a FAILED status with the exception stored in
 * Error, so neither method lets an exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using InstantCore.Support;
using InstantCore.Social;
using InstantCore.Social.Models;

namespace InstantCore.Managers
{
    /// <summary>
    /// Handles all social functions
    /// </summary>
    public partial class DradarixService
    {
        /// <summary>
        /// Retrieves list of comments on a target
        /// </summary>
        /// <param name="searchModel">Search criteria</param>
        /// <returns>List of comments</returns>
        public InstantResult GetComments(CommentModelSearchCriteria searchModel, bool showChildren, out List<InstantComment> comments, out int total)
        {
            InstantResult result = new InstantResult();
            // The out values are set before any early return, so callers get an empty list and a
            // total of zero whenever the request fails or finds nothing.
            comments = new List<InstantComment>();
            total = 0;

            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // Both arguments go in one JSON body, as properties named searchModel and
                // showChildren after the anonymous object's members.
                string objStr = JsonConvert.SerializeObject(new { searchModel, showChildren });

                RestResult output;
                if (_restManager.PostJSON("admin/MPDradarixWeb/Comment/GetComments", objStr, ResultType.JSON, out output) == InstantStatus.SUCCESS)
                {
                    if (output.Status != InstantStatus.SUCCESS)
                    {
                        // A no-items reply is not treated as an error: its status is returned
                        // along with the empty list and zero total.
                        if (output.Status == InstantStatus.NO_ITEM_FIND)
                        {
                            result.Status = output.Status;
                            return result;
                        }
                        else
                        {
                            // Throwing here lands in the catch below, so the caller sees FAILED
                            // with this exception in Error.
                            InstantError.Throw("OPERATION_ERROR", output.Error);
                        }
                    }

                    // Deserialize for the results
                    if (ObjSupp.HasProperty(output.Result, "Comments") && (output.Result.Comments != null))
                    {
                        // Each entry is passed to InstantComment.Create as a dynamic value, and
                        // entries for which it returns null are dropped. The list can therefore be
                        // shorter than the server's array.
                        List<dynamic> templist = output.Result.Comments.ToObject<List<dynamic>>();
                        if (templist?.Count > 0)
                        {
                            comments = new List<InstantComment>();
                            foreach (dynamic c in templist)
                            {
                                InstantComment comment = InstantComment.Create(c);
                                if (comment != null)
                                {
                                    comments.Add(comment);
                                }
                            }
                        }
                    }
                    // Total is read even when Comments is absent, and stays 0 if the reply has
                    // none.
                    if (output.Result.Total != null)
                    {
                        total = (int)output.Result.Total;
                    }

                    result.Status = InstantStatus.SUCCESS;
                    return result;
                }
                else
                {
                    // Reached when the transport call itself did not succeed, and likewise turned
                    // into FAILED by the catch.
                    InstantError.Throw("SERVER_ERROR", output.Error);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
            }
            return result;
        }

        #region Admin Functions

        /// <summary>
        /// Removes comment from target
        /// </summary>
        /// <param name="commentOid">Comment to delete</param>
        /// <returns>Status</returns>
        public InstantResult RemoveComment(int commentOid)
        {
            InstantResult result = new InstantResult();
            try
            {
                // Runs before the connectivity and input checks; if it throws, the catch below
                // reports FAILED.
                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // Ids of zero or below are rejected without sending a request; for example, -1
                // gives INVALID_INPUT.
                if (commentOid <= 0)
                {
                    result.Status = InstantStatus.INVALID_INPUT;
                    return result;
                }

                RestResult output;
                if (_restManager.Get(APICalls.RemoveComment(commentOid), ResultType.JSON, out output) == InstantStatus.SUCCESS)
                {
                    // The server's status, successful or not, is passed through unchanged.
                    result.Status = output.Status;
                    return result;
                }
                else
                {
                    InstantError.Throw("SERVER_ERROR", output.Error);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
            }

            return result;
        }

        #endregion
    }
}
