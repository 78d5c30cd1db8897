/*
 * Connects a client to a provider's server and tracks whether access was granted, using one
 * RESTManager aimed at the current provider's URL. The constructor and SwitchProvider pick the
 * provider. The three Access methods each check for internet, make one request, map the server's
 * status to an InstantResult and, on success, store the returned token, set HasAccess and
 * sometimes record the user. Exceptions raised inside their try blocks come back as a FAILED
 * result with the exception attached, not as a throw.
 */
using InstantCore.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        public const string GUEST_TOKEN = "YOUR_GUEST_TOKEN";
        public const string MASTER_URL = "http://master.provider.example/";

        /// <summary>
        /// Set by the constructor, falling back to InstantProvider.Master when none is given, and
        /// replaced by SwitchProvider.
        /// </summary>
        public InstantProvider Provider;
        RESTManager _restManager;
        private string _accessToken;
        /// <summary>
        /// Becomes true only when an Access method succeeds and false only in SwitchProvider, so a
        /// failed Access call keeps any earlier value.
        /// </summary>
        public bool HasAccess;
        private string _serial;
        InstantUser _user;

        /// <summary>
        /// A token passed here is stored but HasAccess stays false. Only a non-null provider has
        /// its Url checked for null or empty.
        /// </summary>
        public DradarixService(InstantProvider provider = null, string token = null)
        {
            Provider = provider;
            if (provider == null)
            {
                //Carica master
                Provider = InstantProvider.Master;
            }
            else if (string.IsNullOrEmpty(provider.Url))
            {
                InstantError.Throw("PROVIDER_URL_MISSING");
            }


            _accessToken = token;
            // Built after the fallback above, so a null provider gives a manager aimed at the
            // master provider's Url.
            _restManager = new RESTManager(Provider.Url);
        }
        /// <summary>
        /// Clears the token and HasAccess so that an Access method must run again for the new
        /// provider. _user and _serial are kept.
        /// </summary>
        public void SwitchProvider(InstantProvider provider)
        {
            Provider = provider;
            HasAccess = false;
            _accessToken = "";
            // Retargets the existing RESTManager instead of creating a new one.
            _restManager.BaseUrl = provider.Url;
        }

        //Access with different params
        public InstantResult AccessWithSerial(string serial)
        {
            // This check sits outside the try block, so a null or empty serial reaches the caller
            // as an exception instead of a FAILED result.
            if (string.IsNullOrEmpty(serial))
            {
                throw new Exception("MISSING_SERIAL");
            }

            // Stored before the network check, so it stays set even when access then fails.
            _serial = serial;
            InstantResult result = new InstantResult();

            try
            {
                bool hasInternet = RESTManager.CheckForInternet();
                if (!hasInternet)
                {
                    return NoConnection();
                }

                RestResult r;
                // The return value reports whether the request itself succeeded. r.Status is the
                // server's own verdict, which is checked next.
                if (_restManager.Get(APICalls.SerialAccess(serial),ResultType.JSON,out r) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR");
                }
                // PERMISSION_DENIED and EXPIRED come back with their own status and a license
                // error. Any other non-success status is passed to InstantError.Throw with the
                // server's error.
                if (r.Status != InstantStatus.SUCCESS)
                {
                    //Errori
                    if (r.Status == InstantStatus.PERMISSION_DENIED)
                    {
                        result.Status = InstantStatus.PERMISSION_DENIED;
                        result.Error = new Exception("LICENSE_MISSING");
                        return result;
                    }
                    if(r.Status == InstantStatus.EXPIRED)
                    {
                        result.Status = InstantStatus.EXPIRED;
                        result.Error = new Exception("LICENSE_EXPIRED");
                        return result;
                    }
                    InstantError.Throw("OPERATION_ERROR",r.Error);
                }

                if (r.Result.Token == null)
                {
                    InstantError.Throw("MISSING_TOKEN");
                }

                this._accessToken = r.Result.Token;
                HasAccess = true;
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
        /// The token is not checked for empty before use, unlike the serial in AccessWithSerial.
        /// </summary>
        public InstantResult AccessWithToken(string token)
        {

            InstantResult result = new InstantResult();

            try
            {
                bool hasInternet = RESTManager.CheckForInternet();
                if (!hasInternet)
                {
                    return NoConnection();
                }

                RestResult r;
                // Passes 2000 as the extra limit argument, compared with the default used for
                // serials and 10000 for credentials.
                if (_restManager.Get(APICalls.TokenAccess(token),ResultType.JSON, out r,2000) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR");
                }
                if (r.Status != InstantStatus.SUCCESS)
                {
                    if (r.Status == InstantStatus.PERMISSION_DENIED)
                    {
                        result.Status = InstantStatus.PERMISSION_DENIED;
                        result.Error = new Exception("LICENSE_MISSING");
                        return result;
                    }
                    if (r.Status == InstantStatus.EXPIRED)
                    {
                        result.Status = InstantStatus.EXPIRED;
                        result.Error = new Exception("LICENSE_EXPIRED");
                        return result;
                    }
                    InstantError.Throw("OPERATION_ERROR", r.Error);
                }

                // The token is read from r.Result.Visitor, not from r.Result as in
                // AccessWithSerial.
                if (r.Result.Visitor.Token == null)
                {
                    InstantError.Throw("MISSING_TOKEN");
                }

                this._accessToken = r.Result.Visitor.Token;

                // _user is replaced only when the cast yields a user, so a null result leaves the
                // previous user in place.
                InstantUser user = castVisitorToUser(r.Result.Visitor);
                if (user != null)
                {
                    _user = user;
                }

                HasAccess = true;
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
        /// loggedUser stays null on every path except full success.
        /// </summary>
        public InstantResult AccessWithCredentials(string login, string password,out InstantUser loggedUser)
        {
            RestResult r;
            loggedUser = null;
            InstantResult result = new InstantResult();

            try
            {
                bool hasInternet = RESTManager.CheckForInternet();
                if (!hasInternet)
                {
                    return NoConnection();
                }

                string url;
                Dictionary<string, object> parameters;

                APICalls.CredentialsAccess(login,password,out url,out parameters);

                if (_restManager.Post(url, parameters, ResultType.JSON, out r, 10000 ) != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("SERVER_ERROR");
                }
                if (r.Status != InstantStatus.SUCCESS)
                {
                    // NO_ITEM_FIND is reported as PERMISSION_DENIED. This branch and the
                    // ACCESS_DENIED one below set no Error on the result.
                    if(r.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = InstantStatus.PERMISSION_DENIED;
                        return result;
                    }
                    if(r.Status == InstantStatus.ACCESS_DENIED)
                    {
                        result.Status = InstantStatus.ACCESS_DENIED;
                        return result;
                    }

                    InstantError.Throw("ACCESS_FAILED",r.Error);
                }

                var visitor = r.Result.Visitor;

                if(visitor == null)
                {
                    InstantError.Throw("ACCESS_FAILED");
                }
                
                // The user is built from the visitor JSON, then completed with the password given,
                // the top-level token and the current Provider.
                InstantUser u = visitor.ToObject<InstantUser>();
                u.Password = password;


                string token = r.Result.Token;
                

                if (string.IsNullOrEmpty(token))
                {
                    InstantError.Throw("MISSING_TOKEN");
                }

                u.Token = token;

                u.SetProvider(Provider);
                
                // No field is assigned until the token check has passed, so a failed login leaves
                // the earlier _user, _accessToken and HasAccess untouched.
                HasAccess = true;

                loggedUser = u;
                _user = u;
                _accessToken = token;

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
