/*
 * Fetches chat lists and chat messages from a remote REST service and saves chats. Each method
 * runs the same sequence: an access check, a connectivity check that returns the NoConnection
 * result early, and a JSON POST through the shared _restManager to a fixed relative path. The
 * response is then checked twice, first the status returned by PostJSON and then the status the
 * server put in the result. Search results are converted entry by entry into client objects, and
 * the server-reported total is passed out separately. Exceptions raised inside the try block are
 * caught and returned as a FAILED InstantResult that holds the exception, so callers inspect
 * Status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using InstantCore.Social;
using InstantCore.Social.Models;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {

        public InstantResult GetChats(ChatModelSearchCriteria searchModel, out List<InstantChat> chats, out int total)
        {

            InstantResult instantReturn = new InstantResult();
            // The out values are set before the try, so callers get an empty list and a total of 0
            // on every early or failed return.
            chats = new List<InstantChat>();
            total = 0;
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                RestResult restResult;

                // The criteria are wrapped as { model = searchModel }, so the body's top-level key
                // is "model" and not the criteria's own fields.
                if (_restManager.PostJSON("MPChatWeb/Chat/GetChats", JsonConvert.SerializeObject(new { model = searchModel }), ResultType.JSON, out restResult) !=
                    InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // "No items found" is passed back as its own status with no Error set, not as
                    // a failure; chats stays empty and total stays 0.
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        instantReturn.Status = restResult.Status;
                        return instantReturn;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                if (restResult.Result.Chats!= null )
               {
                    chats = new List<InstantChat>();
                    foreach (var chatEntry in restResult.Result.Chats)
                    {
                        InstantChat item;
                        // Entries that InstantChat.Create rejects are skipped. For example, if 5
                        // entries arrive and one is rejected, chats holds 4.
                        if (InstantChat.Create(chatEntry, out item) == InstantStatus.SUCCESS)
                        {
                            chats.Add(item);
                        }
                    }
                }

                // total comes from the server, not from chats.Count, so it can exceed the number
                // of chats returned. If the server sends no Total, total stays 0.
                if (restResult.Result.Total != null) {
                    total = ((int)restResult.Result.Total);
                }

                instantReturn.Status = InstantStatus.SUCCESS;

                return instantReturn;

            }
            catch (Exception ex)
            {
                instantReturn.Error = ex;
                instantReturn.Status = InstantStatus.FAILED;

                return instantReturn;

            }
        }

        public InstantResult SaveChat(InstantChat chat)
        {

            InstantResult instantReturn = new InstantResult();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // The chat is serialized directly, without the "model" wrapper the two search
                // calls use.
                var content = JsonConvert.SerializeObject(chat);
                RestResult restResult;

                // This call passes 10000 as the extra PostJSON argument, GetChatMessages passes
                // 5000, and GetChats uses the default.
                if (_restManager.PostJSON("MPChatWeb/Chat/SaveChat", content, ResultType.JSON, out restResult, 10000) !=
                       InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                // Unlike the search methods, there is no NO_ITEM_FIND case here: any non-success
                // server status is treated as an operation error.
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                instantReturn.Status = InstantStatus.SUCCESS;

                return instantReturn;

            }
            catch (Exception ex)
            {
                instantReturn.Error = ex;
                instantReturn.Status = InstantStatus.FAILED;

                return instantReturn;

            }
        }

        public InstantResult GetChatMessages(ChatMessageModelSearchCriteria searchModel, out List<InstantMessage> chatMessages, out int total)
        {

            InstantResult instantReturn = new InstantResult();
            chatMessages = new List<InstantMessage>();
            total = 0;
            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                RestResult restResult;

                if (_restManager.PostJSON("MPChatWeb/Message/GetMessages", JsonConvert.SerializeObject(new { model = searchModel}), ResultType.JSON, out restResult, 5000) !=
                    InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        instantReturn.Status = restResult.Status;
                        return instantReturn;
                    }
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                if (restResult.Result.ChatMessages != null)
                {
                    chatMessages = new List<InstantMessage>();
                    foreach (var messageEntry in restResult.Result.ChatMessages)
                    {
                        InstantMessage item = null;
                        // InstantMessage.Create signals a rejected entry by returning null rather
                        // than a status, and such entries are left out of the list.
                        item = InstantMessage.Create(messageEntry);
                        if (item != null)
                        {
                            chatMessages.Add(item);
                        }
                    }
                }

                if (restResult.Result.Total != null)
                {
                    // As in GetChats, total is the server's count, which can differ from
                    // chatMessages.Count.
                    total = ((int)restResult.Result.Total);
                }
                instantReturn.Status = InstantStatus.SUCCESS;

                return instantReturn;

            }
            catch (Exception ex)
            {
                instantReturn.Error = ex;
                instantReturn.Status = InstantStatus.FAILED;

                return instantReturn;

            }
        }

    }
}
