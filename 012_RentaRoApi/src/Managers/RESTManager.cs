/*
 * Wraps a RestSharp client for one base URL taken from ApiClientSettings and runs GET, JSON POST
 * and multipart upload requests against it, turning each response into a RestResult subclass with
 * a status, an optional error, parsed content and, in debug mode, the elapsed milliseconds. The
 * client is built lazily by InitRestClient on the first request, from the settings and the shared
 * Cookies container. AddCookie, ClearCookies and every successful request read or extend that
 * container. Ping and DownloadFileAsync are static and use their own clients, so they see none of
 * the settings, cookies or JWT token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using static Utility.Status;
using Result = Utility.Status.Result;

namespace RentaRo.Api.Managers
{
    /// <summary>
    /// Manages REST API
    /// Used to execute rest requests
    /// </summary>
    public class RESTManager
    {
        #region Properties



        #region Cookies

        /// <summary>
        /// Backing field for Cookies; it stays null until cookies are enabled, a cookie is added or
        /// a response brings cookies back.
        /// </summary>
        private CookieContainer m_cCookies = null;

        /// <summary>
        /// Gets the cookies
        /// </summary>
        public CookieContainer Cookies
        {
            set { m_cCookies = value; }
            get { return m_cCookies; }
        }


        /// <summary>
        /// Gets rest URL cookie collection
        /// </summary>
        public CookieCollection CookieCollection
        {
            // Returns only the cookies that match the RestUrl address, and null when there is no
            // container or no RestUrl, so callers must check for null before enumerating.
            get
            {                
                if (Cookies != null)
                {
                    if (!string.IsNullOrEmpty(Settings?.RestUrl))
                    {
                        return Cookies.GetCookies(new Uri(Settings.RestUrl));
                    }
                }

                return null;
            }
        }

        #endregion


        /// <summary>
        /// The rest client used to execute requests
        /// </summary>
        private RestClient RestCl;


        /// <summary>
        /// Gets or sets the client settings
        /// </summary>
        public ApiClientSettings Settings
        {
            // Set only by the constructor; every request method reads it, so it must be non-null
            // and hold an absolute RestUrl before the first request.
            private set;
            get;
        }

        #endregion Properties



        #region Constructor

        /// <summary>
        /// Initialize RestManager
        /// </summary>
        /// <param name="cSettings">
        /// Rest client settings
        /// </param>
        public RESTManager(ApiClientSettings cSettings)
        {
            // Stores the settings only; the RestClient itself is not built until the first
            // GetAsync, PostJSONAsync or UploadFileAsync call.
            Settings = cSettings;            
        }
        #endregion Constructor



        #region Rest api methods - private



        /// <summary>
        /// Reads the settings and the Cookies reference once, when the client is built; later edits
        /// to JwtToken, UserAgent or EnableCookies do not reach a client that already exists,
        /// because nothing here rebuilds it.
        /// </summary>
        private void InitRestClient()
        {
            //Create rest client
            var cOptions = new RestClientOptions(new Uri(Settings.RestUrl))
            {
                //Set the rest api url
                //  CookieContainer for saving cookies between server calls
                CookieContainer = Cookies
            };

            //Allow cookies
            if (Settings.EnableCookies)
            {
                // With cookies enabled a container is always created, so the client and this
                // manager share one instance and cookies from responses or AddCookie are sent on
                // later requests.
                if (Cookies == null)
                    Cookies = new CookieContainer();

                // When cookies are disabled the initializer above still passes any container made
                // earlier by AddCookie, so such cookies are still sent.
                cOptions.CookieContainer = Cookies;
            }


            //Use JWT token
            if (!string.IsNullOrEmpty(Settings.JwtToken))
            {
                // The token is attached as an authenticator on the client, so each request from
                // this client carries it without per-request code.
                cOptions.Authenticator = new JwtAuthenticator(Settings.JwtToken);
            }

            if (!string.IsNullOrEmpty(Settings.UserAgent))
            {
                cOptions.UserAgent = Settings.UserAgent;
            }

            if (Settings.DebugMode)
            {
                Settings.Logger?.Info("InitRestClient for " + Settings.RestUrl);
            }

            // After this RestCl is no longer null, so the null checks in the request methods skip
            // initialization from then on.
            RestCl = new RestClient(cOptions);
        }



        #endregion Rest api methods - private



        #region Rest api methods


        


        /// <summary>
        /// Add cookie to the existing cookies that will be set in http requests
        /// </summary>
        public Result AddCookie(string csName, string csValue, DateTime? cExpires = null)
        {
            // A container created here after the client was built is a different object from the
            // one the client holds, so add cookies before the first request if they must be sent.
            if (Cookies == null)
            {
                Cookies = new CookieContainer();
            }

            if(cExpires == null)
            {
                // With no expiry given the cookie lives one year from now in local time, so a call
                // at noon today expires at noon on the same date next year.
                cExpires = DateTime.Now.AddYears(1);
            }

            Uri cUri = new Uri(Settings.RestUrl);
            
            // The cookie is scoped to path "/" on the host of RestUrl, so it matches every path of
            // that host; new Uri throws here, uncaught, if RestUrl is null or not absolute.
            Cookie cCookie = new Cookie(csName, csValue, "/", cUri.Host)
            {
                Expires = (DateTime)cExpires
            };

            Cookies.Add(cCookie);

            return new Result();
        }


        /// <summary>
        /// Clears cookies by older current time
        /// If the property { Cookies } is not null find the current rest url and
        /// remove this cookies
        /// </summary>
        public void ClearCookies()
        {            
            // Returns at once when there is nothing to clear, including the case where RestUrl is
            // empty and CookieCollection is null.
            if (Cookies == null || CookieCollection == null)
                return;

            foreach (Cookie cCookie in CookieCollection)
            {
                // Cookies named "NID" are kept as they are; every other cookie for the RestUrl
                // host is marked as expired.
                if(cCookie.Name != "NID")
                {
                    //Remove by set old date
                    cCookie.Expires = DateTime.Now.Subtract(TimeSpan.FromDays(1));
                    // Both the past expiry date and the Expired flag are set, so the cookie is
                    // treated as expired whichever of the two is checked.
                    cCookie.Expired = true;
                }
            }
        }


        /// <summary>
        /// Ping host url
        /// </summary>
        /// <param name="csHost">
        /// Host url to check
        /// Format: http://...
        /// </param>
        /// <param name="nTimeout">
        /// Request timeout
        /// </param>
        public static Result Ping(string csHost, int nTimeout = -1)
        {
            // Static and independent of any manager instance, so no cookies, JWT token or user
            // agent from the settings are used.
            try
            {
                var cCl = new RestClient();
                var cRequest = new RestRequest(csHost, Method.Get)
                {
                    Timeout = TimeSpan.FromMilliseconds(nTimeout)
                };

                // Blocks the calling thread until the request finishes; exceptions thrown while
                // waiting fall through to the catch below.
                var cResponse = cCl.GetAsync(cRequest).Result;

                //Request succeeded
                if (cResponse.StatusCode == HttpStatusCode.OK)
                {
                    return new Result();
                }

                // Only status 200 counts as reachable, so a host answering 204 or a redirect
                // status is reported as failed with that status in the message.
                return new Result(eStatus.FAILED, $"Ping Host {csHost} failed. Http Status {cResponse.StatusCode}");
            }
            catch (Exception cException)
            {
                // Any exception, from a bad address to a network error, is returned inside the
                // Result instead of being thrown.
                return new Result(cException);
            }
        }

        /// <summary>
        /// Executes get async request
        /// </summary>
        /// <param name="csRequestPath">
        /// Adress begins with / slash
        /// Sample: /api/call1/b2/3
        /// Also full address is supported
        /// </param>
        /// <param name="eResultType">
        /// The type of the result
        /// </param>
        /// <param name="nTimeout">
        /// Timeout in milliseconds
        /// </param>
        public async Task<T> GetAsync<T>(string csRequestPath, ResultType eResultType, int nTimeout = -1) where T : RestResult, new()
        {
            // T is created first so the catch block always has a result object to fill and return;
            // a request never throws to the caller.
            T cResult = new T();

            Stopwatch cStopWatch = null;

            try
            {
                // The stopwatch exists only in debug mode, and the later Stop call runs under the
                // same check, so it is never used while null.
                if (Settings.DebugMode)
                {
                    cStopWatch = Stopwatch.StartNew();
                }

                // Lazy construction; the first request of any kind builds the shared client used
                // by all later calls.
                if(RestCl == null)
                {
                    InitRestClient();
                }

                var cRequest = new RestRequest(csRequestPath, Method.Get);
                // Zero or negative values leave the client default timeout in place, so the
                // default of -1 means no per-request timeout.
                if (nTimeout > 0)
                {
                    cRequest.Timeout = TimeSpan.FromMilliseconds(nTimeout);
                }

                if (Settings.DebugMode)
                {
                    Settings.Logger?.Info($"Execute get request to {RestCl.Options?.BaseUrl} {csRequestPath}");
                }

                RestResponse cResponse = await RestCl.ExecuteAsync(cRequest);


                if (Settings.DebugMode)
                {
                    cStopWatch.Stop();

                    cResult.ExecutionTime = cStopWatch.ElapsedMilliseconds;

                    Settings.Logger?.Info("Response: " + JsonConvert.SerializeObject(cResponse));
                }


                //Request not succeded
                if (cResponse.StatusCode != HttpStatusCode.OK)
                {
                    // Only HTTP 200 passes; for example, a 201 or 204 reply becomes FAILED here
                    // and the message includes the body, unlike the POST and upload methods, whose
                    // messages omit it.
                    var csError = $"Request {csRequestPath} failed. Status {cResponse.StatusCode}. {cResponse.StatusDescription}. Response: {cResponse.Content}";

                    if (Settings.DebugMode)
                    {
                        Settings.Logger?.Error(csError);
                    }

                    cResult.Status = eStatus.FAILED;
                    cResult.Error = new Exception(csError);

                    return cResult;
                }

                // Cookies are merged only after a 200 response and only when EnableCookies is set;
                // the container is created here if nothing made it earlier.
                if (Settings.EnableCookies && cResponse.Cookies != null && cResponse.Cookies.Count > 0)
                {
                    if (Cookies == null)
                        Cookies = new CookieContainer();

                    Cookies.Add(cResponse.Cookies);
                }


                // Selects how the body is turned into Result; a ResultType other than JSON or
                // String leaves Status as constructed and Result unset.
                switch (eResultType)
                {
                    case ResultType.JSON:
                        //Parse json
                        {
                            try
                            {
                                // The body must be a JSON object; an array, plain text or empty
                                // body throws and is handled by the catch below.
                                JObject cRes = JObject.Parse(cResponse.Content);

                                if (cRes == null)
                                {
                                    cResult.Error = new Exception("Rest response empty");
                                    cResult.Status = eStatus.FAILED;
                                    return cResult;
                                }

                                // A top-level "Status" field in the reply overrides the result
                                // status; without it Status keeps whatever value the new T started
                                // with.
                                if (cRes["Status"] != null)
                                {
                                    cResult.Status = cRes["Status"].ToObject<eStatus>();
                                }

                                // The whole parsed object is kept, so callers read their data
                                // fields from Result beside Status.
                                cResult.Result = cRes;
                            }
                            catch (Exception cParseException)
                            {
                                // The raw body goes into the message and the parse error becomes
                                // the inner exception, so both are available when the server
                                // answers with HTML or text.
                                cResult.Error = new Exception("Server reply: " + cResponse.Content, cParseException);
                                cResult.Status = eStatus.FAILED;
                            }

                            break;
                        }

                    case ResultType.String:
                        //Set content
                        cResult.Status = eStatus.OK;
                        // The raw body is wrapped as an object with a single Content property, so
                        // String results are read as Result["Content"].
                        cResult.Result = JObject.FromObject(new { Content = cResponse.Content });
                        break;

                    default:
                        break;
                }

                return cResult;
            }
            catch (Exception cException)
            {
                cResult.Error = cException;
                // GET failures caused by exceptions report GENERAL_EXCEPTION, whereas
                // PostJSONAsync and UploadFileAsync report FAILED in the same case.
                cResult.Status = eStatus.GENERAL_EXCEPTION;
                return cResult;
            }
        }


        /// <summary>
        /// Executes post adync call
        /// </summary>
        /// <param name="csRequestPath">
        /// Adress begins with / slash
        /// Sample: /api/call1/b2/3
        /// Also full address is supported
        /// </param>
        /// <param name="params">
        /// Http params
        /// </param>
        /// <param name="eResultType">
        /// The type of result
        /// </param>
        /// <param name="nTimeout">
        /// Timeout in milliseconds
        /// </param>
        public async Task<T> PostAsync<T>(string csRequestPath, Dictionary<string, object> @params,
                                          ResultType eResultType, int nTimeout = -1)  where T: RestResult, new()
        {
            // A null dictionary sends an empty body instead of the text null.
            string csParams = string.Empty;

            if (@params != null)
            {
                // Each key becomes a JSON property and each value is serialized with Json.NET, so
                // nested objects become nested JSON.
                csParams = JsonConvert.SerializeObject(@params, Formatting.Indented);
            }

            // All request handling, logging, cookie merging and parsing happen in PostJSONAsync;
            // this method only builds the body.
            return await PostJSONAsync<T>(csRequestPath, csParams, eResultType, nTimeout);
        }

        /// <summary>
        /// Executes post http request
        /// Posts [ csParams ] as json content
        /// Mime text = application/json        
        /// </summary>
        /// <param name="csRequestPath">
        /// Adress begins with / slash
        /// Sample: /api/call1/b2/3
        /// Also full address is supported
        /// </param>
        /// <param name="csParams">
        /// Json text
        /// </param>
        /// <param name="eResultType">
        /// The type of the result
        /// </param>
        /// <param name="nTimeout">
        /// Timeout in milliseconds
        /// </param>
        public async Task<T> PostJSONAsync<T>(string csRequestPath, string csParams,
                                              ResultType eResultType = ResultType.JSON, int nTimeout = -1) where T : RestResult, new()
        {
            // csParams is sent as given; it is not parsed or checked here, so invalid JSON reaches
            // the server unchanged.
            Stopwatch cStopWatch = null;

            T cResult = new T();

            try
            {
                if (Settings.DebugMode)
                {
                    cStopWatch = Stopwatch.StartNew();
                }

                if (RestCl == null)
                {
                    InitRestClient();
                }

                if (Settings.DebugMode)
                {
                    Settings.Logger?.Info($"Execute JSON post request {RestCl.Options?.BaseUrl} {csRequestPath}");
                }

                RestRequest cRequest = new RestRequest(csRequestPath, Method.Post);
                if (nTimeout > 0)
                {
                    cRequest.Timeout = TimeSpan.FromMilliseconds(nTimeout);
                }
                // The content type is set both as a header and through AddStringBody, so the body
                // is sent as JSON.
                cRequest.AddHeader("Content-Type", "application/json");

                //Add string body
                //   Content type when the { body is a string }
                cRequest.AddStringBody(csParams, ContentType.Json);                        //Application.Json


                RestResponse cResponse = await RestCl.ExecuteAsync(cRequest);

                if (Settings.DebugMode)
                {
                    cStopWatch.Stop();

                    cResult.ExecutionTime = cStopWatch.ElapsedMilliseconds;

                    // Parameters named "Authorization" are left out of the log, so the JWT header
                    // added by the authenticator is not written to it.
                    Settings.Logger?.Info("Request: " + JsonConvert.SerializeObject(cRequest.Parameters.Where(cParam => cParam.Name != "Authorization")));
                    Settings.Logger?.Info("Response: " + JsonConvert.SerializeObject(cResponse));
                }


                //Request not succeded
                if (cResponse.StatusCode != HttpStatusCode.OK)
                {
                    // Same 200-only rule as GetAsync, but the error message does not include the
                    // response body.
                    cResult.Status = eStatus.FAILED;
                    cResult.Error = new Exception($"Request {csRequestPath} failed. Status {cResponse.StatusCode}. {cResponse.StatusDescription}");
                    return cResult;
                }

                // Cookie handling matches GetAsync: merged only after a 200 response with cookies
                // enabled.
                if (Settings.EnableCookies && cResponse.Cookies != null && cResponse.Cookies.Count > 0)
                {
                    if (Cookies == null)
                        Cookies = new CookieContainer();

                    Cookies.Add(cResponse.Cookies);
                }

                // Parsing follows the same rules as GetAsync: a "Status" field in the JSON sets
                // the status, and String mode wraps the body under Content.
                switch (eResultType)
                {
                    case ResultType.JSON:
                        //Parse json
                        {
                            try
                            {
                                JObject cRes = JObject.Parse(cResponse.Content);

                                if (cRes == null)
                                {
                                    cResult.Error = new Exception("Rest response empty");
                                    cResult.Status = eStatus.FAILED;
                                    return cResult;
                                }

                                if (cRes["Status"] != null)
                                {
                                    cResult.Status = cRes["Status"].ToObject<eStatus>();
                                }

                                cResult.Result = cRes;
                            }
                            catch (Exception cParseException)
                            {
                                cResult.Error = new Exception("Server reply: " + cResponse.Content, cParseException);
                                cResult.Status = eStatus.FAILED;
                            }

                            break;
                        }

                    case ResultType.String:
                        //Set content
                        cResult.Status = eStatus.OK;
                        cResult.Result = JObject.FromObject(new { Content = cResponse.Content });
                        break;

                    default:
                        break;
                }

                return cResult;
            }
            catch (Exception cException)
            {
                // Exceptions are reported with FAILED and returned in the result instead of being
                // thrown.
                cResult.Error = cException;
                cResult.Status = eStatus.FAILED;
                return cResult;
            }
        }


        /// <summary>
        /// Executes post async method which will execute [ upload file ] method
        /// Uploads a file on the server
        /// </summary>
        /// <param name="csRequestPath">
        /// Adress begins with / slash
        /// Sample: /api/call1/b2/3
        /// Also full address is supported
        /// </param>
        /// <param name="fileData">
        /// File data bytes
        /// </param>
        /// <param name="paramName">
        /// File param name
        /// </param>
        /// <param name="cParams">
        /// Http parameters key=val
        /// </param>
        /// <param name="eResultType">
        /// The type of result
        /// </param>
        /// <param name="nTimeout">
        /// Timeout in milliseconds
        /// </param>
        public async Task<T> UploadFileAsync<T>(string csRequestPath, byte[] fileData,
                                                string fileName, string paramName,
                                                Dictionary<string, string> cParams = null,
                                                ResultType eResultType = ResultType.JSON,
                                                int nTimeout = -1) where T : RestResult, new()
        {
            // Same result flow as PostJSONAsync, but the body is multipart form data holding one
            // file plus optional text fields.
            Stopwatch cStopWatch = null;

            T cResult = new T();

            try
            {
                if (Settings.DebugMode)
                {
                    cStopWatch = Stopwatch.StartNew();
                }

                if (RestCl == null)
                {
                    InitRestClient();
                }

                if (Settings.DebugMode)
                {
                    Settings.Logger?.Info($"Execute Upload file request {RestCl.Options?.BaseUrl} {csRequestPath}");
                }

                //multipart/form-data
                RestRequest cRequest = new RestRequest(csRequestPath, Method.Post);

                // The file is added under the form field named paramName, with fileName as the
                // file name the server receives.
                cRequest.AddHeader("Content-Type", "multipart/form-data");

                //Add file content                                
                cRequest.AddFile(paramName, fileData, fileName);


                //Add form parameters
                if (cParams != null)
                {
                    foreach (var cParam in cParams)
                    {
                        // Entries whose value is null are skipped, so they do not appear in the
                        // form at all.
                        if (cParam.Value != null)
                            cRequest.AddParameter(cParam.Key, cParam.Value);
                    }
                }


                // The timeout is set after the body is built, with the same rule as the other
                // methods: only positive values apply.
                if (nTimeout > 0)
                {
                    cRequest.Timeout = TimeSpan.FromMilliseconds(nTimeout);
                }

                RestResponse cResponse = await RestCl.ExecuteAsync(cRequest);

                if (Settings.DebugMode)
                {
                    cStopWatch.Stop();

                    cResult.ExecutionTime = cStopWatch.ElapsedMilliseconds;

                    // Reference loops in the response object are ignored while serializing, so
                    // debug logging of the response does not throw on them.
                    Settings.Logger?.Info("Response: " + JsonConvert.SerializeObject(cResponse, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                }


                //Request not succeded
                if (cResponse.StatusCode != HttpStatusCode.OK)
                {
                    // Non-200 replies give FAILED with the status in the message and no body text.
                    cResult.Status = eStatus.FAILED;
                    cResult.Error = new Exception($"Request {csRequestPath} failed. Status {cResponse.StatusCode}. {cResponse.StatusDescription}");
                    return cResult;
                }

                // Cookies from a successful upload are merged into the shared container, as in the
                // other request methods.
                if (Settings.EnableCookies && cResponse.Cookies != null && cResponse.Cookies.Count > 0)
                {
                    if (Cookies == null)
                        Cookies = new CookieContainer();

                    Cookies.Add(cResponse.Cookies);
                }

                // Same JSON and String handling as GetAsync and PostJSONAsync.
                switch (eResultType)
                {
                    case ResultType.JSON:
                        //Parse json
                        {
                            try
                            {
                                JObject cRes = JObject.Parse(cResponse.Content);

                                if (cRes == null)
                                {
                                    cResult.Error = new Exception("Rest response empty");
                                    cResult.Status = eStatus.FAILED;
                                    return cResult;
                                }

                                if (cRes["Status"] != null)
                                {
                                    cResult.Status = cRes["Status"].ToObject<eStatus>();
                                }

                                cResult.Result = cRes;
                            }
                            catch (Exception cParseException)
                            {
                                cResult.Error = new Exception("Server reply: " + cResponse.Content, cParseException);
                                cResult.Status = eStatus.FAILED;
                            }

                            break;
                        }

                    case ResultType.String:
                        //Set content
                        cResult.Status = eStatus.OK;
                        cResult.Result = JObject.FromObject(new { Content = cResponse.Content });
                        break;

                    default:
                        break;
                }

                return cResult;
            }
            catch (Exception cException)
            {
                // As with PostJSONAsync, a thrown exception yields FAILED instead of
                // GENERAL_EXCEPTION.
                cResult.Error = cException;
                cResult.Status = eStatus.FAILED;
                return cResult;
            }
        } 


        /// <summary>
        /// Downloads a file
        /// </summary>
        /// <param name="csRemoteFilePath">
        /// Remote file path to download
        /// </param>
        /// <param name="csLocalFilePath">
        /// Local file path to save
        /// Sample: H:\projects\logo3.png
        /// </param>
        public static async Task<Result> DownloadFileAsync(string csRemoteFilePath, string csLocalFilePath)
        {
            // Static and separate from RestCl, so the base URL, cookies, JWT token and user agent
            // from the settings are not applied to the download.
            try
            {
                // csRemoteFilePath must be an absolute address; a relative path throws here and is
                // returned as FAILED.
                var cUri = new System.Uri(csRemoteFilePath);

                // A new HttpClient is created and disposed for each download.
                using var cHttpClient = new HttpClient();
                using var cRes = await cHttpClient.GetAsync(cUri);
                // The status check runs before the local file is opened, so a failed download
                // leaves no new or truncated file behind.
                if (!cRes.IsSuccessStatusCode)
                {
                    return new Result(eStatus.FAILED, $"Download {csRemoteFilePath} failed. Http Status {cRes.StatusCode}");
                }
                // FileMode.Create overwrites an existing file at csLocalFilePath and creates the
                // file if it does not exist.
                using var cStr = new FileStream(csLocalFilePath, FileMode.Create);

                // Only a successful HTTP status reaches this point, so the body is saved as the
                // file.
                await cRes.Content.CopyToAsync(cStr);

                return new Result();
            }
            catch(Exception cException)
            {
                // Errors from the network, the address or the file system are all returned as
                // FAILED with the exception attached.
                return new Result(eStatus.FAILED, cException);
            }
        }
                
        #endregion Rest api methods
    }
}
