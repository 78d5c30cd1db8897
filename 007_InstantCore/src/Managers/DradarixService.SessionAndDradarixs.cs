/*
 * Session and menu operations for the Dradarix service: logging in and out, clearing the local
 * session, assigning a user, listing menus, fetching a QR code, opening a menu page in the
 * browser, and creating or saving a menu. Logging in through AccessWithCredentialsPswdCrypt fills
 * the shared fields HasAccess, _user and _accessToken, and Close clears them; the menu methods
 * call checkAccess first and several send _accessToken to APICalls. Nearly every network method
 * checks connectivity, builds its request through APICalls or a fixed path, and sends it with
 * _restManager. It then checks the transport status (requestState) apart from the server's own
 * status (restResult.Status), and any exception raised in the try block comes back as a FAILED
 * result instead of propagating.
 */
using InstantCore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// Logs in with a login and password; loggedUser stays null unless every check passes, and
        /// the session fields are written only at the very end, so a failed attempt leaves any
        /// earlier session state as it was.
        /// </summary>
        public InstantResult AccessWithCredentialsPswdCrypt(string login, string password, out InstantUser loggedUser)
        {
            loggedUser = null;
            InstantResult result = new InstantResult();

            try
            {
                // Without a connection this returns the NoConnection result before any request is
                // sent and before any session field is touched.
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                //Create url and params
                string url;
                Dictionary<string, object> param;
                APICalls.CredentialsAccessPswdCrypt(login, password, out url, out param);
                //Request data
                RestResult restResult;
                // The final argument 2000 is the one extra value this call passes to Post; the
                // other Post calls in this file omit it.
                InstantStatus requestState = _restManager.Post(
                    url,
                    param,
                    ResultType.JSON,
                    out restResult,
                    2000);

                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR");
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    // Only two server statuses are returned as plain results: NO_ITEM_FIND is
                    // reported as PERMISSION_DENIED and ACCESS_DENIED is passed on unchanged, both
                    // with no Error attached. Any other non-success status goes to ACCESS_FAILED
                    // with the server's error.
                    if (restResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = InstantStatus.PERMISSION_DENIED;

                        return result;
                    }
                    else if (restResult.Status == InstantStatus.ACCESS_DENIED)
                    {
                        result.Status = InstantStatus.ACCESS_DENIED;

                        return result;
                    }
                    else
                    {
                        InstantError.Throw("ACCESS_FAILED", restResult.Error);
                    }
                }

                // A successful status without a Visitor payload is still treated as a failed
                // login.
                if (restResult.Result.Visitor == null)
                {
                    InstantError.Throw("ACCESS_FAILED");
                }

                // The user comes from the server's Visitor data, but the password is taken from
                // the method argument and stored on the object.
                InstantUser user = restResult.Result.Visitor.ToObject<InstantUser>();
                user.Password = password;

                string token = restResult.Result.Token;

                // A null or empty token stops the login here, before HasAccess or _accessToken are
                // set.
                if (string.IsNullOrEmpty(token))
                {
                    InstantError.Throw("MISSING_TOKEN");
                }

                user.Token = token;

                // These four writes make up the session that later calls rely on: checkAccess runs
                // at the start of the menu methods, and several of them send _accessToken.
                HasAccess = true;
                loggedUser = user;
                _user = user;
                _accessToken = token;
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                // Any exception from the steps above becomes a FAILED result that carries the
                // exception.
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Calls the server's logout endpoint but leaves HasAccess, _user, _accessToken and cookies
        /// untouched; Close is what resets those locally.
        /// </summary>
        public InstantResult Logout()
        {
            InstantResult result = new InstantResult();

            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                RestResult restResult;
                InstantStatus requestState = _restManager.Get(
                    "admin/Login/Logout?eResponse=1",
                    ResultType.JSON,
                    out restResult,
                    -1,
                    false);

                // Only the transport status is checked here; restResult.Status is not examined, so
                // any completed request counts as a successful logout.
                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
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

        //! Close session
        /*!
       * Close session
       */
        public void Close()
        {
            // Replacing the cookie container drops every cookie the REST manager held. Together
            // with the three resets below this clears the local session without any network call.
            _restManager.Cookies = new CookieContainer();
            _accessToken = null;
            HasAccess = false;
            _user = null;
        }

        /// <summary>
        /// Assigns a user to a menu with a role, which defaults to eRole.User, and an optional
        /// unlock code; unlike the menu methods it does not call checkAccess.
        /// </summary>
        public InstantResult AssignUserToDradarix(
            int userOid,
            int dradarixOid,
            eRole role = eRole.User,
            string unlockCode = "")
        {
            InstantResult result = new InstantResult();

            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string url, jsonParams;
                APICalls.AssignUserToDradaRix(userOid, dradarixOid, role, unlockCode, out url, out jsonParams);
                InstantStatus requestState = _restManager.PostJSON(
                    url,
                    jsonParams,
                    ResultType.JSON,
                    out RestResult restResult);

                // KEY_EXIST from the transport is accepted the same way as SUCCESS; any other
                // status is raised as SERVER_ERROR.
                switch (requestState)
                {
                    case InstantStatus.SUCCESS:
                        break;
                    case InstantStatus.KEY_EXIST:
                        break;
                    default:
                        InstantError.Throw("SERVER_ERROR", restResult.Error);
                        break;
                }

                // When requestState is KEY_EXIST the payload status is ignored. For example,
                // requestState KEY_EXIST with restResult.Status FAILED gives (true && false), so
                // the method still reports SUCCESS.
                if (restResult.Status != InstantStatus.SUCCESS && requestState != InstantStatus.KEY_EXIST)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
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
        /// Loads one page of menus; take and from are passed straight to APICalls.GetDradarixs,
        /// with 20 and 0 as defaults.
        /// </summary>
        public InstantResult LoadDradarixs(out List<DradarixObj> dradarixs, int take = 20, int from = 0)
        {
            InstantResult result = new InstantResult();
            dradarixs = null;

            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                string url;
                Dictionary<string, object> param;
                APICalls.GetDradarixs(_accessToken, take, from, out url, out param);
                InstantStatus requestState = _restManager.Post(
                    url,
                    param,
                    ResultType.JSON,
                    out RestResult restResult);

                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // The list is created only after both status checks pass, so on any failure
                // dradarixs stays null.
                dradarixs = new List<DradarixObj>();

                foreach (var item in restResult.Result.Items)
                {
                    DradarixObj inst = new DradarixObj();

                    // Items whose Create does not return SUCCESS are skipped without an error, so
                    // the list can be shorter than the number of items the server returned.
                    var res = inst.Create(Provider, item);

                    if (res.Status == InstantStatus.SUCCESS)
                    {
                        dradarixs.Add(inst);
                    }
                }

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
        /// Fetches a menu's QR code as a Base64 string; QRBase64 is empty at the start and stays
        /// empty on every early failure.
        /// </summary>
        public InstantResult GetDradarixQRCode(int dradarixId, out string QRBase64)
        {
            QRBase64 = string.Empty;
            InstantResult result = new InstantResult();

            try
            {
                checkAccess();

                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // Unlike the other calls, this one builds the full URL itself by prefixing BaseUrl
                // to the path from APICalls.
                string url = _restManager.BaseUrl + APICalls.GetDradarixQR(dradarixId);

                InstantStatus requestState = _restManager.Get(url, ResultType.JSON, out RestResult restResult, bKeepAlive: false);

                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR");
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("ERROR_GETTING_QR_CODE");
                }

                // A null code and an empty code end in the same EMPTY_QR_CODE error; the second
                // check catches the empty string that the null check lets through.
                if (restResult.Result.QrCode == null)
                {
                    InstantError.Throw("EMPTY_QR_CODE");
                }

                QRBase64 = restResult.Result.QrCode;

                if (string.IsNullOrEmpty(QRBase64))
                {
                    InstantError.Throw("EMPTY_QR_CODE");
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
        /// Opens a menu's web page; it checks access but skips the connectivity check that the
        /// other methods perform.
        /// </summary>
        public InstantResult OpenInBrowser(string dradarixId)
        {
            InstantResult result = new InstantResult();

            try
            {
                checkAccess();

                // The session token is passed to GetDradarixWebPage along with the menu id, and
                // the resulting value is started as a process.
                Process.Start(APICalls.GetDradarixWebPage(Provider.Url, dradarixId, _accessToken));

                // SUCCESS only means Process.Start returned without throwing; nothing here
                // confirms that the page loaded.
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
        /// Creates a menu on the server from the given object and returns a bare InstantStatus, so
        /// the caller never sees exception details.
        /// </summary>
        public InstantStatus InitDradarix(ref DradarixObj dradarix)
        {
            InstantStatus result = InstantStatus.FAILED;

            try
            {
                // Check access
                checkAccess();
                // The provenance check runs on the object before anything is built or sent.
                checkProvenance(dradarix);

                if (!RESTManager.CheckForInternet())
                {
                    // A missing connection is raised as an error here rather than returned through
                    // NoConnection, so it ends up as FAILED.
                    InstantError.Throw("NETWORK_ERROR");
                }

                result = MenuModel.Create(dradarix, out MenuModel menu);

                if (result != InstantStatus.SUCCESS)
                {
                    return result;
                }

                // The serialized menu is posted as raw JSON to this fixed save path, without the
                // token parameter that SaveDradarix sends.
                string url = "admin/MPDradarixWeb/Dradarix/Save?eResponse=1";

                string jsonParams = JsonConvert.SerializeObject(menu);

                InstantStatus requestState = _restManager.PostJSON(
                    url,
                    jsonParams,
                    ResultType.JSON,
                    out RestResult restResult);

                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // The caller's reference is replaced before Create runs, so if Create fails the
                // caller holds the new object rather than the original.
                dradarix = new DradarixObj();

                return dradarix.Create(Provider, restResult.Result.item).Status;
            }
            catch
            {
                // The catch throws the exception away and returns only FAILED.
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Uploads an edited menu; instead of raw JSON it sends the token and an encoded copy of
        /// the model through APICalls.BuildDradarix.
        /// </summary>
        public InstantResult SaveDradarix(ref DradarixObj dradarix)
        {
            InstantResult result = new InstantResult();

            try
            {
                // Check access
                checkAccess();
                checkProvenance(dradarix);

                if (!RESTManager.CheckForInternet())
                {
                    InstantError.Throw("NETWORK_ERROR");
                }

                // As in InitDradarix, a model that cannot be built stops the call before any
                // upload, and its status is returned.
                InstantStatus modelStatus = MenuModel.Create(dradarix, out MenuModel menu);

                if (modelStatus != InstantStatus.SUCCESS)
                {
                    result.Status = modelStatus;
                    return result;
                }

                //Convert object to json string
                string jsonParams = JsonConvert.SerializeObject(menu);
                // The JSON is encoded as UTF-16 bytes (Encoding.Unicode) before Base64. For
                // example, "{" becomes the bytes 7B 00 and then "ewA=", so the receiving side has
                // to decode it as UTF-16.
                string base64Params = Convert.ToBase64String(Encoding.Unicode.GetBytes(jsonParams));

                //Upload information to DradaRix webpage
                string url;
                Dictionary<string, object> param;
                APICalls.BuildDradarix(_accessToken, base64Params, out url, out param);

                InstantStatus requestState = _restManager.Post(
                    url,
                    param,
                    ResultType.JSON,
                    out RestResult restResult);

                if (requestState != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                }

                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", restResult.Error);
                }

                // As in InitDradarix, the caller's reference is replaced only after both status
                // checks pass.
                dradarix = new DradarixObj();

                // The new object is built from Result.Dradarix, whereas InitDradarix reads
                // Result.item, and Create's own result is returned as the method's result.
                return dradarix.Create(Provider, restResult.Result.Dradarix);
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
