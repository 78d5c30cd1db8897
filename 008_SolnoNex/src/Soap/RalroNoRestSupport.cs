/*
 * Wraps a REST web service reached through an HttpClient: a caller first connects with a service
 * URL, then logs in, creates or deletes projects and uploads files as resources. ConnectRealBim
 * cuts the URL down to its scheme and authority, checks reachability through RealBimHelper, and
 * stores a RalroNoRestConnection in CurrentClient. Every other method posts to a relative
 * "realbim/rest/..." route through CurrentClient.Client, so connecting must come first. Each call
 * blocks on .Result, parses the JSON reply dynamically and treats any state.id other than "0" as
 * failure, throwing state.value as the message.
 */
namespace SolnoNex.Soap
{
    using SolnoNex.Helpers;
    using SolnoNex.WebApi;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;

    /// <summary>
    /// Classe di supporto per la gestione delle chiamate rest api dei servizi web RealBIM
    /// </summary>
    public class RalroNoRestSupport
    {
        /// <summary>
        /// Recupero del servizio richiesto ignorare eventuale path del servizio
        /// </summary>
        /// <param name="csServiceUrl">url da cui recuperare il servizio (path + servizio)</param>
        /// <returns>Restituisce il servizio senza il path</returns>
        public string GetServicePath(string csServiceUrl)
        {
            if (csServiceUrl == null)
                throw new Exception("Custom Error: No service defined!");

            Uri cUri = new Uri(csServiceUrl);
            return cUri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Stays null until ConnectRealBim succeeds; the other methods use it without a null check,
        /// so calling them earlier throws a NullReferenceException. Each new connection replaces
        /// the stored instance.
        /// </summary>
        public RalroNoRestConnection CurrentClient { get; private set; } = null;

        /// <summary>
        /// Connect to Real Bim. Check connection and create RalroNoRestConnection object
        /// </summary>
        /// <param name="csServiceUrl">url del servizio da chiamare</param>
        public void ConnectRealBim(string csServiceUrl)
        {
            //mi ricavo il path senza il servizio

            string csService = GetServicePath(csServiceUrl);

            // Checks the reduced base address rather than the URL that was passed in.
            if (string.IsNullOrWhiteSpace(csService))
                throw new Exception("Url is required");

            string resultMessage = string.Empty;
            // CheckConnection returns failure text through the out parameter, and that text is
            // added to the exception message.
            if (!RealBimHelper.CheckConnection(csService, out resultMessage))
                throw new Exception("Service " + csService + " non disponibile per questa utenza. Messaggio: " + resultMessage);

            CurrentClient = new RalroNoRestConnection();
            // Only the base address is meaningful here; the other arguments are false and empty
            // strings. The relative routes used below resolve only against a base address held by
            // the client.
            CurrentClient.Connect(csService, false, string.Empty, string.Empty, string.Empty);
        }


        /// <summary>
        /// Recupero l'id dell'utente
        /// </summary>
        /// <param name="csLogin">username</param>
        /// <param name="csCryptedPassword">password in MD5</param>
        /// <returns>Restituisce id utente</returns>
        public int LoginRealBim(string csLogin, string csCryptedPassword)
        {
            // The password is sent exactly as given in the passwordMD5 field; no hashing happens
            // in this method.
            List<KeyValuePair<string, string>> formCollection = new List<KeyValuePair<string, string>>();
            formCollection.Add(new KeyValuePair<string, string>("username", csLogin));
            formCollection.Add(new KeyValuePair<string, string>("passwordMD5", csCryptedPassword));


            int nResult = 0;
            using (HttpContent formPostContent = new FormUrlEncodedContent(formCollection))
            {
                // .Result blocks the calling thread until the reply arrives; a transport failure
                // surfaces wrapped in an AggregateException.
                using (HttpResponseMessage response = CurrentClient.Client.PostAsync("realbim/rest/users/Login", formPostContent).Result)
                {
                    response.EnsureSuccessStatusCode();
                    // EnsureSuccessStatusCode already rejects non-2xx codes; this extra check also
                    // rejects other 2xx codes such as 204.
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Error. Status: " + response.StatusCode.ToString());

                    dynamic resultObj = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                    // The status is compared as text, so a numeric 0 and the string "0" both pass.
                    // If the reply has no state object, the dynamic member access throws instead.
                    if (resultObj.state.id.ToString() != "0")
                        throw new Exception(resultObj.state.value.ToString());

                    //devo riutilizzarlo
                    nResult = resultObj.user.userid;
                    // The value comes from user.userid through a dynamic conversion to int; zero
                    // or a negative id is rejected even when state reported success.
                    if (nResult <= 0)
                        throw new Exception("Id user is not valid");
                }
            }
            return nResult;
        }


        public int CreateProject(string csProjectName)
        {
            List<KeyValuePair<string, string>> formCollection = new List<KeyValuePair<string, string>>();
            formCollection.Add(new KeyValuePair<string, string>("projectTitle", csProjectName));
            // Every project is created with the fixed dateType "free"; only the title comes from
            // the caller.
            formCollection.Add(new KeyValuePair<string, string>("dateType", "free"));

            int nResult = 0;
            using (HttpContent formPostContent = new FormUrlEncodedContent(formCollection))
            {
                using (HttpResponseMessage response = CurrentClient.Client.PostAsync("realbim/rest/projects/ProjectNew", formPostContent).Result)
                {
                    response.EnsureSuccessStatusCode();
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Error. Status: " + response.StatusCode.ToString());

                    dynamic resultObj = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                    if (resultObj.state.id.ToString() != "0")
                        throw new Exception(resultObj.state.value.ToString());

                    //devo riutilizzarlo
                    nResult = resultObj.project.Oid;
                    // The new id comes from project.Oid and must be positive.
                    if (nResult <= 0)
                        throw new Exception("Id project is not valid");
                }
            }
            return nResult;
        }

        public void DeleteProject(int nProjectId)
        {
            // A non-positive id is rejected before any request is sent.
            if (nProjectId <= 0)
                throw new Exception("Custom error: Invalid id");

            List<KeyValuePair<string, string>> formCollection = new List<KeyValuePair<string, string>>();
            formCollection.Add(new KeyValuePair<string, string>("projectId", nProjectId.ToString()));


            using (HttpContent formPostContent = new FormUrlEncodedContent(formCollection))
            {
                using (HttpResponseMessage response = CurrentClient.Client.PostAsync("realbim/rest/projects/ProjectDelete", formPostContent).Result)
                {
                    response.EnsureSuccessStatusCode();
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Error. Status: " + response.StatusCode.ToString());

                    dynamic resultObj = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                    // The method returns nothing; success means only that state.id was "0".
                    if (resultObj.state.id.ToString() != "0")
                        throw new Exception(resultObj.state.value.ToString());
                }
            }
        }

        public int UploadFile(int nProjectId, string csFilenameNoExt, string csFileNameExt, Stream cFileContent, DateTime cDate)
        {
            if (nProjectId <= 0)
                throw new Exception("Custom error: Invalid project id");

            int nResult = 0;

            using (var multiForm = new MultipartFormDataContent())
            {
                var projectIdContent = new List<KeyValuePair<string, string>>();
                projectIdContent.Add(new KeyValuePair<string, string>("projectId", nProjectId.ToString()));
                // The date text and the type value are produced by RealBimHelper from cDate and
                // the extension, and each is sent as a separate string part.
                projectIdContent.Add(new KeyValuePair<string, string>("date", RealBimHelper.GetDateFormat(cDate)));
                projectIdContent.Add(new KeyValuePair<string, string>("type", RealBimHelper.GetTypeFileToUpload(csFileNameExt)));
                foreach (var c in projectIdContent)
                    multiForm.Add(new StringContent(c.Value), c.Key);


                // StreamContent reads cFileContent from its current position, and disposing it at
                // the end of this block also disposes the caller's stream.
                using (StreamContent streamContent = new StreamContent(cFileContent))
                {
                    streamContent.Headers.ContentDisposition =
                            new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                            {
                                Name = "file",
                                FileName = csFilenameNoExt + csFileNameExt,
                            };
                    // The sent file name is the two arguments joined with nothing between them, so
                    // the extension must include its dot: "plan" + ".pdf" gives "plan.pdf".
                    multiForm.Add(streamContent, "file", csFilenameNoExt + csFileNameExt);

                    using (HttpResponseMessage response = CurrentClient.Client.PostAsync("realbim/rest/resources/ResourceUpload", multiForm).Result)
                    {
                        response.EnsureSuccessStatusCode();
                        if (response.StatusCode != HttpStatusCode.OK)
                            throw new Exception("Error. Status: " + response.StatusCode.ToString());

                        dynamic resultObj = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                        if (resultObj.state.id.ToString() != "0")
                            throw new Exception(resultObj.state.value.ToString());

                        //devo riutilizzarlo
                        nResult = resultObj.resource.Oid;
                        // The resource id comes from resource.Oid and is returned only when it is
                        // positive.
                        if (nResult <= 0)
                            throw new Exception("Id resource is not valid");
                    }
                }
            }
            return nResult;
        }
    }
}
