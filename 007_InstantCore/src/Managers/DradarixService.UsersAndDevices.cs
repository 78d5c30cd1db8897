/*
 * Registers users and devices with a remote REST service and signs visitors in by device
 * identifier, returning an InstantResult from every public method instead of letting exceptions
 * escape. Each method first checks for an internet connection and returns the NoConnection()
 * result when offline. It then builds the request through APICalls, sends it through the shared
 * _restManager, and checks two layers: the transport status returned by the Get or PostJSON call,
 * then the status carried inside the RestResult. Any exception raised in the try block is caught
 * and reported as FAILED, with the exception stored in Error. Visitor and user payloads are turned
 * into InstantUser objects by castVisitorToUser.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Principal;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// Links deviceIdentifier to the current visitor on the server and returns that visitor
        /// through user. On every early return, user stays null. A null from castVisitorToUser
        /// yields INVALID_CAST rather than FAILED, so callers can tell an unusable payload apart
        /// from a request failure.
        /// </summary>
        public InstantResult SetDeviceToCurrentVisitor(string deviceIdentifier, out InstantUser user)
        {
            InstantResult result = new InstantResult();
            user = null;
            try
            {
                // checkAccess runs before the connectivity check, so an exception it raises ends
                // in the catch block and returns FAILED, even when the device is offline.
                checkAccess();
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                RestResult _result;
                // A non-SUCCESS return from Get is raised as SERVER_ERROR. A request that
                // completes but carries a failure status in its body is raised as OPERATION_ERROR
                // on the next check.
                if (_restManager.Get(APICalls.SetVisitorDevice(deviceIdentifier), ResultType.JSON, out _result) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.SERVER_ERROR, _result.Error);
                }
                if (_result.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.OPERATION_ERROR, _result.Error);
                }
                if (_result.Result.Visitor != null)
                {
                    user = castVisitorToUser(_result.Result.Visitor);
                    if (user == null)
                    {
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }
                }
                else
                {
                    // A successful response that carries no Visitor still counts as failure:
                    // NO_USER is raised here and caught below as FAILED.
                    InstantError.Throw(InstantError.NO_USER);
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
        /// <summary>
        /// Posts the user as JSON and reads back only the status, never a user record. KEY_EXIST is
        /// passed straight through instead of becoming FAILED, so callers can handle an existing
        /// key separately from other errors.
        /// </summary>
        public InstantResult SaveUser(InstantUser user)
        {
            InstantResult result = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                string url, json;
                // APICalls fills both url and json from user; they are out parameters, so they are
                // only valid after this call.
                APICalls.SaveUser(user, out url, out json);
                RestResult _result;

                if (_restManager.PostJSON(url, json, ResultType.JSON, out _result, -1) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.NETWORK_ERROR);
                }
                if (_result.Status != InstantStatus.SUCCESS)
                {
                    if (_result.Status == InstantStatus.KEY_EXIST)
                    {
                        result.Status = InstantStatus.KEY_EXIST;
                        return result;
                    }
                    else
                        InstantError.Throw(InstantError.OPERATION_ERROR, _result.Error);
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
        /// <summary>
        /// Creates a light account and, on success, replaces the caller's user through ref with the
        /// record the server returns. Unlike SetDeviceToCurrentVisitor, the user is read from
        /// Result.User rather than Result.Visitor. KEY_EXIST is returned as its own status, as in
        /// SaveUser.
        /// </summary>
        public InstantResult SaveLightUser(string nickname, string username, string deviceId,string password, ref InstantUser user)
        {
            InstantResult result = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                string url, json;
                APICalls.SaveLightUser(nickname, username, deviceId, password, out url, out json);
                RestResult _result;

                // The last argument is 10000 here, while SaveDevice passes 3000 and SaveUser
                // passes -1.
                if (_restManager.PostJSON(url, json, ResultType.JSON, out _result, 10000) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.NETWORK_ERROR);
                }
                if (_result.Status != InstantStatus.SUCCESS)
                {
                    if (_result.Status == InstantStatus.KEY_EXIST)
                    {
                        result.Status = InstantStatus.KEY_EXIST;
                        return result;
                    }
                    else
                        InstantError.Throw(InstantError.OPERATION_ERROR, _result.Error);
                }
                if (_result.Result.User != null)
                {
                    user = castVisitorToUser(_result.Result.User);
                    if (user == null)
                    {
                        return result;
                    }
                }
                else
                {
                    InstantError.Throw(InstantError.NO_USER);
                }
                // Provider and Password are set only after a successful cast. The password comes
                // from the method argument, not from the server response.
                user.SetProvider(Provider);
                user.Password = password;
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
        /// <summary>
        /// Registers a device identifier and reads nothing back but the status. Every non-success
        /// response, including KEY_EXIST, is raised as OPERATION_ERROR and returned as FAILED.
        /// </summary>
        public InstantResult SaveDevice(string deviceId)
        {
            InstantResult result = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                string url, json;
                APICalls.SaveDevice(deviceId, out url, out json);
                RestResult _result;

                if (_restManager.PostJSON(url, json, ResultType.JSON, out _result, 3000) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.NETWORK_ERROR);
                }
                if (_result.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.OPERATION_ERROR, _result.Error);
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
        /// <summary>
        /// Signs in by device and returns the matching visitor as user. The visitor handling,
        /// including INVALID_CAST on a null cast and NO_USER on a missing Visitor, matches
        /// SetDeviceToCurrentVisitor.
        /// </summary>
        public InstantResult LoginByDevice(string deviceId,out InstantUser user)
        {
            InstantResult result = new InstantResult();
            user = null;
            try
            {
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }
                // ResetCookies is called before the login request is sent, so it runs only after
                // the connectivity check has passed.
                ResetCookies();
 
                RestResult _result;
                string path;
                // Here APICalls returns the request path through an out parameter, whereas
                // SetDeviceToCurrentVisitor passes the result of APICalls.SetVisitorDevice
                // straight to Get.
                APICalls.LoginByDevice(deviceId, out path);
                if (_restManager.Get(path, ResultType.JSON, out _result) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.SERVER_ERROR, _result.Error);
                }
                if (_result.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw(InstantError.OPERATION_ERROR, _result.Error);
                }
                if (_result.Result.Visitor != null)
                {
                    user = castVisitorToUser(_result.Result.Visitor);
                    if (user == null)
                    {
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }
                }
                else
                {
                    InstantError.Throw(InstantError.NO_USER);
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
