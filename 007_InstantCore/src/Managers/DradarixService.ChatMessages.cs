/*
 * Wraps the chat-message, section and delete calls of the Dradarix REST API as methods that report
 * through InstantResult instead of throwing. Each method runs the same sequence: checkAccess, a
 * connectivity check, building the relative URL (and sometimes form parameters) through APICalls,
 * and one request through the shared _restManager. It then checks the transport status returned by
 * the call and the Status inside the RestResult before reading the response's Result. Any
 * exception raised along the way is caught in the same method and returned with status FAILED.
 * GetSectionByTag and DeleteDradarix also pass the shared _accessToken to APICalls.
 */
using InstantCore.Social;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// Saves a persistent chat message which doesn't depend on the RTFeed Services
        /// </summary>
        /// <param name="chatMessage"></param>
        public InstantResult SaveChatMessage(ref InstantMessage chatMessage)
        {
            InstantResult ir = new InstantResult();
            try
            {
                // The access check runs before the connectivity test, so an access failure is
                // reported as FAILED even when offline. When offline, the NoConnection result is
                // returned directly rather than through the catch.
                checkAccess();
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                var messageVM = chatMessage.GetModel();
                // The endpoint depends on whether media is attached, so messages with and without
                // media go to different URLs with the same JSON model body.
                string relativeUrl = APICalls.SaveChatMessage(chatMessage.Media != null);
                var jsonObject = JsonConvert.SerializeObject(messageVM);
                RestResult restResult;
                var restStatus = _restManager.PostJSON(relativeUrl, jsonObject, ResultType.JSON, out restResult, 20000); // this is 20 sec because we may need to upload a file

                if (restStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);



                // The server-assigned Oid is written back onto the caller's message object.
                chatMessage.Oid = restResult.Result.Message.Oid;         //get messageOid from response

                // Media is refreshed only when the caller sent media and the response returned
                // some. Otherwise the caller's original media object is left unchanged.
                if (chatMessage.Media != null)
                    if (restResult.Result.Message.Media != null)
                    {   //the result might be empty
                        // A new InstantMedia is built from the response instead of updating the
                        // existing one, so the message no longer holds the media object the caller
                        // passed in.
                        chatMessage.Media = new InstantMedia();
                        chatMessage.Media.Create(restResult.Result.Message.Media);
                    }

                ir.Status = InstantStatus.SUCCESS;

                return ir;
            }
            catch (Exception CallException)
            {
                ir.Error = CallException;
                ir.Status = InstantStatus.FAILED;

                return ir;

            }
        }



        /// <summary>
        /// Update chat message state
        /// </summary>
        /// <param name="chatMessage"></param>
        /// <returns></returns>
        public InstantResult UpdateMessageState(ref InstantMessage chatMessage)
        {
            InstantResult ir = new InstantResult();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // The Oid and the target State are encoded in the URL, so this is a GET with no
                // body, and the message is only read.
                string relativeUrl = APICalls.ChangeMessageState(chatMessage.Oid, chatMessage.State);
                RestResult restResult;
                var restStatus = _restManager.Get(relativeUrl, ResultType.JSON, out restResult);

                if (restStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                ir.Status = InstantStatus.SUCCESS;
                return ir;
            }
            catch (Exception ex)
            {
                ir.Error = ex;
                ir.Status = InstantStatus.FAILED;
                return ir;
            }

        } // UpdateMessageState

        /// <summary>
        /// Changes the states for a batch of messages
        /// </summary>
        /// <param name="chatMessages"></param>
        /// <param name="state"></param>
        /// <param name="failedMessagesOids">list of messages oids that failed to change state</param>
        /// <returns></returns>
        public InstantResult UpdateMessagesState(List<InstantMessage> chatMessages, InstantMessage.Status state, out List<int> failedMessagesOids)
        {
            InstantResult ir = new InstantResult();
            // This is assigned before the try, so the out list is empty, never null, on early
            // returns and on failures.
            failedMessagesOids = new List<int>();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                var postData = new
                {
                    MessageOids = chatMessages.Select(prop => prop.Oid).ToList(),
                    State = state
                };


                Dictionary<string, object> postParams;
                APICalls.ChangeMessagesState(chatMessages.Select(prop => prop.Oid).ToList(), state, out postParams);
                string relativeUrl = "MPChatWeb/Message/ChangeMessagesState";

                RestResult restResult;
                var restStatus = _restManager.PostJSON(relativeUrl, JsonConvert.SerializeObject(postData), ResultType.JSON, out restResult);


                if (restStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // A FAILED status from the server counts as partial success: the failing oids
                    // go back to the caller and the method still reports SUCCESS. Any other
                    // non-success status becomes an OPERATION_ERROR.
                    if (restResult.Status == InstantStatus.FAILED)
                    {
                        failedMessagesOids = restResult.Result.FailedMessagesOids;
                    }
                    else
                    {
                        InstantError.Throw("OPERATION_ERROR", restResult.Error);
                    }

                }
                // This line is reached on full success and on partial failure. For example,
                // sending oids 4, 5 and 6 with a FAILED reply listing 5 returns SUCCESS with
                // failedMessagesOids holding 5, so callers must inspect that list.
                ir.Status = InstantStatus.SUCCESS;
                return ir;
            }
            catch (Exception ex)
            {
                ir.Error = ex;
                ir.Status = InstantStatus.FAILED;
                return ir;
            }
        }


        public InstantResult GetMessagesStates(List<InstantMessage> chatMessages, out List<InstantMessage.MessageState> messagesStates)
        {
            InstantResult ir = new InstantResult();
            messagesStates = new List<InstantMessage.MessageState>();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet())
                    return NoConnection();


                var postData = new
                {
                    MessageOids = chatMessages.Select(prop => prop.Oid).ToList()
                };


                Dictionary<string, object> postParams;
                string relativeUrl = APICalls.GetMessagesStates(chatMessages.Select(prop => prop.Oid).ToList(), out postParams);

                RestResult restResult;
                var restStatus = _restManager.PostJSON(relativeUrl, JsonConvert.SerializeObject(postData), ResultType.JSON, out restResult);

                if (restStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);


                // ToObject needs ChatMessagesStates to be shaped like a list of MessageState. If
                // it is not, the exception is reported as FAILED and messagesStates stays empty.
                messagesStates = restResult.Result.ChatMessagesStates.ToObject<List<InstantMessage.MessageState>>();

                ir.Status = InstantStatus.SUCCESS;
                return ir;
            }
            catch (Exception ex)
            {
                ir.Error = ex;
                ir.Status = InstantStatus.FAILED;
                return ir;
            }
        }



        /// <summary>
        /// Get the full Dradarix's Section by the Section's tag as stored in DB
        /// </summary>
        /// <param name="dradarixId"></param>
        /// <param name="sectionTag"> The Section's tag as in DB</param>
        /// <returns></returns>
        public InstantResult GetSectionByTag(int dradarixId, string sectionTag, out InstantSection section)
        {
            // Setting section to null first keeps the out value null on the not-found, offline and
            // failure paths.
            section = null;

            InstantResult ir = new InstantResult();

            try
            {
                checkAccess();
              

                // Unlike the chat-message methods, which return NoConnection(), this raises
                // NETWORK_ERROR, so offline comes back as a FAILED result carrying that error.
                if (!RESTManager.CheckForInternet())
                {
                    InstantError.Throw("NETWORK_ERROR");
                }

                string relativeUrl;
                Dictionary<string, object> postParams;
                APICalls.
                    GetSectionByTag(_accessToken, dradarixId, sectionTag, out relativeUrl, out postParams);


                RestResult getSectionByTagResult;
                var status = _restManager.Post(relativeUrl, postParams, ResultType.JSON, out getSectionByTagResult, -1);

                if (status != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", getSectionByTagResult.Error);
                // NO_ITEM_FIND is allowed through as an expected outcome and handled next. Every
                // other non-success status is an operation error.
                if (getSectionByTagResult.Status != InstantStatus.SUCCESS && getSectionByTagResult.Status != InstantStatus.NO_ITEM_FIND)
                    InstantError.Throw("OPERATION_ERROR", getSectionByTagResult.Error);
                //if the section is not found return NO_ITEM_FIND
                if (getSectionByTagResult.Status == InstantStatus.NO_ITEM_FIND)
                {
                    // Not-found is returned as its own status rather than as a failure, and
                    // section is still null.
                    ir.Status = InstantStatus.NO_ITEM_FIND;

                    return ir;
                }


                // The section is allocated before the payload is checked. If the response has no
                // Section, the caller gets an empty InstantSection and the result exactly as
                // constructed above.
                section = new InstantSection();
                if (getSectionByTagResult.Result.Section != null)
                {
                    // The status from Create becomes the method's result. A non-success status is
                    // raised again and ends as FAILED, with the section object still in the out
                    // parameter.
                    ir = section.Create(getSectionByTagResult.Result.Section);
                    if (ir.Status != InstantStatus.SUCCESS)
                        InstantError.Throw("ERROR_CREATING_DRADARIX_FROM_DYNAMIC", ir.Error);
                }

                return ir;
            }
            catch (Exception CallException)
            {
                ir.Error = CallException;
                ir.Status = InstantStatus.FAILED;
                return ir;
            }
        }


        public InstantResult DeleteDradarix(int[] dradarixOids)
        {
            // The result starts as SUCCESS so the normal path can return it unchanged; only the
            // catch overwrites it.
            InstantResult ir = new InstantResult(InstantStatus.SUCCESS, null);
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                    InstantError.Throw("NETWORK_ERROR");

                RestResult restResult;
                var jsonObject = JsonConvert.SerializeObject(dradarixOids);
                Convert.ToBase64String(
                    Encoding.Unicode.GetBytes(jsonObject));


                string relativeUrl;
                Dictionary<string, object> postParams;
                // APICalls builds both the relative URL and the form parameters from the token and
                // the oids, and these are what get posted below.
                APICalls.DeleteDradarix(_accessToken, dradarixOids, out relativeUrl, out postParams);
            

                var status = _restManager.Post(relativeUrl, postParams, ResultType.JSON, out restResult, -1);

                if (status != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);

                // A successful result carries no data; it only confirms the server accepted the
                // delete.
                return ir;
            }
            catch (Exception CallException)
            {
                
                    ir.Error = CallException;
                    ir.Status = InstantStatus.FAILED;
                
                return ir;
                
            }

            

        }

        
    }

    






}
