/*
 * Wraps HTTP calls to one server, whose root is BaseUrl, behind methods that block until done and
 * report through an InstantStatus return value plus an out RestResult. The returned status only
 * says whether the exchange itself got through. When the body is JSON with a Status member, the
 * server-side status is copied into RestResult.Status. One CookieContainer is shared by the
 * HttpClient and HttpWebRequest calls that are handed it, so cookies set by one call go out with
 * later calls. Static helpers (Ping, GetFinalUrl, the async DownloadFile, CheckForInternet) work
 * without an instance or its cookies.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace InstantCore.Managers
{
	public class RESTManager
	{
		/// <summary>
		/// WebClient subclass that applies one Timeout value, in milliseconds, to both the
		/// connect/response timeout and the stream read/write timeout of each request it builds.
		/// </summary>
		private class WebClient : System.Net.WebClient
		{
			#region Public Properties		
			public int Timeout { get; set; }
			#endregion
			
			protected override WebRequest GetWebRequest(Uri uri)
			{
				WebRequest w = base.GetWebRequest(uri);
				w.Timeout = this.Timeout;
				((HttpWebRequest)w).ReadWriteTimeout = this.Timeout;
				return w;
			}
			
		}
		
		/// <summary>
		/// Shared by all instances. When null, CheckForInternet reports true.
		/// </summary>
		public static INetworkStateChecker NetworkChecker;
		public string BaseUrl { get; set; }
		public CookieContainer Cookies = new CookieContainer();
		public event EventHandler<bool> ConnectionStateChanged;
		/// <summary>
		/// Builds a new Uri from BaseUrl on each read, so it throws while BaseUrl is still null.
		/// </summary>
		public CookieCollection CookieCollection { get { return Cookies.GetCookies(new Uri(BaseUrl)); } }
		
		#region Constructors
		public RESTManager(string csBaseUrl)
		{
			this.BaseUrl = csBaseUrl;
			// Subscribes to the process-wide NetworkChange event so that ConnectionStateChanged
			// can pass availability changes on to listeners of this instance.
			NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
		}

		/// <summary>
		/// Leaves BaseUrl null, so it must be assigned before any instance request method or
		/// CookieCollection is used.
		/// </summary>
		public RESTManager()
		{
			NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
		}
		#endregion

		private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			if( ConnectionStateChanged != null )
				ConnectionStateChanged(this, e.IsAvailable);
		}

		#region Public methods
		#region Static methods
		/// <summary>
		/// The default timeout of Timeout.Infinite (-1 ms) becomes the infinite TimeSpan that
		/// HttpClient accepts. Only a 200 response returns SUCCESS; any other status throws, and
		/// transport failures surface from Wait as an AggregateException.
		/// </summary>
		public static InstantStatus Ping(string host, int timeout = Timeout.Infinite)
		{
			using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout) })
			{
				var result = client.GetAsync(host);
				result.Wait();
				if (result.Result.StatusCode == HttpStatusCode.OK)
				{
					return InstantStatus.SUCCESS;
				}
				else
				{
					throw new Exception("status: " + result.Result.StatusCode);
				}
			}
		}

		public static InstantStatus GetFinalUrl(string csStartUrl, out string csFinalUrl, int nTimeout = Timeout.Infinite)
		{
			// Assigned before the request so the out parameter holds the start URL on the FAILED
			// path.
			csFinalUrl = csStartUrl;
			try
			{
				using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(nTimeout) })
				{
					var task = client.GetAsync(csStartUrl);
					task.Wait();

					// Throws HttpRequestException for non-2xx codes, so only a successful final
					// response updates csFinalUrl.
					task.Result.EnsureSuccessStatusCode();
					// After the handler follows redirects automatically, the response's request
					// message carries the last URI requested. For example, a 301 from /a to /b
					// yields the URL ending in /b.
					csFinalUrl = task.Result.RequestMessage.RequestUri.ToString();

					return InstantStatus.SUCCESS;
				}
			}
			catch (WebException e)
			{
				return InstantStatus.FAILED;
			}
		}
		#endregion
		#region Http methods
		public InstantStatus Get(string csRequestPath, ResultType eResultType, out RestResult cResult, int nTimeout = Timeout.Infinite, bool bKeepAlive = false)
		{	
			cResult = new RestResult();
			try
			{
				using (var handler = new HttpClientHandler { CookieContainer = this.Cookies })
				using (var client = new HttpClient(handler))
				{
					client.BaseAddress = new Uri(BaseUrl);
					client.Timeout = TimeSpan.FromMilliseconds(nTimeout);
					var task = client.GetAsync(csRequestPath);
					task.Wait();
					// The body is read whatever the status code, so error pages still reach the
					// ResultType handling below.
					Task<string> readTask = task.Result.Content.ReadAsStringAsync();
					readTask.Wait();

					string csResult = readTask.Result;

					switch (eResultType)
					{
						case ResultType.JSON:
							dynamic myJson = JsonConvert.DeserializeObject(csResult);
							if (myJson == null)
							{
								InstantError.Throw("Error deserializing result string: " + csResult);
							}
							// The dynamic access yields null when the JSON object has no Status
							// member. In that case cResult.Status keeps the value set when the
							// RestResult was created.
							if (myJson.Status != null)
							{
								cResult.Status = (InstantStatus)myJson.Status;
							}

							cResult.Result = myJson;
							break;
						case ResultType.String:
							cResult.Status = InstantStatus.SUCCESS;
							cResult.Result = csResult;
							break;
					}
					return InstantStatus.SUCCESS;

				}
			}
			catch (Exception e)
			{
				// Every exception is caught here, including JSON parse errors and aggregated
				// transport errors, and is returned in cResult.Error.
				cResult.Error = e;
				return InstantStatus.FAILED;
			}	
		}
		public InstantStatus Post(string csRequestPath, string csParams, ResultType eResultType, out RestResult cResult, int nTimeout = Timeout.Infinite, bool bKeepAlive = false, string csAuthorization = null)
		{
			cResult = new RestResult();
			// The URL is built by plain concatenation, not Uri resolution, so BaseUrl and
			// csRequestPath must supply the separator between them.
			HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(this.BaseUrl + csRequestPath);
			httpWReq.ContentType = "application/x-www-form-urlencoded";
			httpWReq.Method = "POST";
			httpWReq.CookieContainer = Cookies;
			httpWReq.KeepAlive = bKeepAlive;
			httpWReq.Timeout = nTimeout;
			if (!String.IsNullOrEmpty(csAuthorization))
			{
				httpWReq.Headers.Add("Authorization: " + csAuthorization);
			}
	
			// ASCII encoding turns any non-ASCII character into '?', so csParams should already be
			// URL-encoded.
			byte[] byteArray = Encoding.ASCII.GetBytes(csParams);

			try
			{
				using (Stream dataStream = httpWReq.GetRequestStream())
				{
					dataStream.Write(byteArray, 0, byteArray.Length);
					// The request body is written before GetResponse sends the request. Non-2xx
					// responses make GetResponse throw a WebException, which the catch below turns
					// into FAILED.
					using (WebResponse webResponse = httpWReq.GetResponse())
					{
						using (StreamReader sreader = new StreamReader(webResponse.GetResponseStream()))
						{
							string csResult = sreader.ReadToEnd();
							// An empty body throws a plain Exception. Only WebException is caught
							// below, so this one propagates to the caller.
							if (String.IsNullOrEmpty(csResult)) throw new Exception("Response content is empty. Request:" + csRequestPath + ". Params:" + csParams);
							switch (eResultType)
							{
								case ResultType.JSON:
									dynamic myJson = JsonConvert.DeserializeObject(csResult);
									if (myJson == null)
									{
										InstantError.Throw("Error deserializing result string: " + csResult);

									}

									if (myJson.Status != null)
										cResult.Status = (InstantStatus)myJson.Status;
									
									cResult.Result = myJson;
									
									break;
								case ResultType.String:
									cResult.Status = InstantStatus.SUCCESS;
									cResult.Result = csResult;
									break;
							}
							return InstantStatus.SUCCESS;
						}
					}
				}
			}
			catch (WebException e)
			{
				cResult.Error = e;
				return InstantStatus.FAILED;
			}
		}
		public InstantStatus Post(string requestPath, Dictionary<string, object> @params, ResultType eResultType, out RestResult result, int nTimeout = Timeout.Infinite)
		{
			result = new RestResult();
			try
			{
				using (var handler = new HttpClientHandler { CookieContainer = this.Cookies })
				using (var client = new HttpClient(handler))
				{
					client.BaseAddress = new Uri(BaseUrl);
					client.Timeout = TimeSpan.FromMilliseconds(nTimeout);

					// Each key and value is URL-encoded and the pairs are joined with '&'. For
					// example, {a:"1 2", b:3} becomes "a=1+2&b=3". A null value throws on
					// ToString, and the catch below turns that into FAILED.
					string csRequest = string.Join("&",
						@params.Select(i => WebUtility.UrlEncode(i.Key) + "=" + WebUtility.UrlEncode(i.Value.ToString()))
					);

					var formContent = new StringContent(csRequest, null, "application/x-www-form-urlencoded");
					// The absolute string BaseUrl + requestPath is passed, so the BaseAddress set
					// above plays no part in this URL.
					var postTask = client.PostAsync(BaseUrl + requestPath, formContent);
					
					postTask.Wait();
					Task<string> readTask = postTask.Result.Content.ReadAsStringAsync();
					readTask.Wait();

					string csResult = readTask.Result;

					switch (eResultType)
					{
						case ResultType.JSON:
							dynamic myJson = JsonConvert.DeserializeObject(csResult);
							if (myJson == null)
							{
								InstantError.Throw("Error deserializing result string: " + csResult);

							}

							if (myJson.Status != null)
							{
								result.Status = (InstantStatus)myJson.Status;
							}

							result.Result = myJson;
							break;
						case ResultType.String:
							result.Status = InstantStatus.SUCCESS;
							result.Result = csResult;
							break;
					}
					return InstantStatus.SUCCESS;

				}
			}
			catch (Exception e)
			{
				result.Error = e;
				// Unlike Get, this overload also marks the RestResult itself as FAILED.
				result.Status = InstantStatus.FAILED;
				return InstantStatus.FAILED;
			}
		}

		public InstantStatus PostJSON(string csRequestPath, string csParams, ResultType eResultType, out RestResult cResult, int nTimeout = Timeout.Infinite, bool bKeepAlive = false, string csAuthorization = null)
		{	
			cResult = new RestResult();
			HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(this.BaseUrl + csRequestPath);
			httpWReq.ContentType = "application/json";
			httpWReq.Method = "POST";
			httpWReq.KeepAlive = bKeepAlive;
			httpWReq.CookieContainer = Cookies;
			httpWReq.Timeout = nTimeout;
			if (!String.IsNullOrEmpty(csAuthorization))
			{
				httpWReq.Headers.Add("Authorization: " + csAuthorization);
			}

			try
			{
				// Disposing the writer closes the request stream only after GetResponse has
				// completed. Flush is needed so the JSON text reaches the stream before the
				// request is sent.
				using (StreamWriter writer = new StreamWriter(httpWReq.GetRequestStream()))
				{
					
					writer.Write(csParams);
					writer.Flush();
					using (WebResponse webResponse = httpWReq.GetResponse())
					{
						using (StreamReader sreader = new StreamReader(webResponse.GetResponseStream()))
						{
							string csResult = sreader.ReadToEnd();
							switch (eResultType)
							{
								case ResultType.JSON:
									dynamic myJson = JsonConvert.DeserializeObject(csResult);
									if (myJson == null)
									{
										InstantError.Throw("Error deserializing result string: " + csResult);

									}

									if (myJson.Status != null)
										cResult.Status = (InstantStatus)myJson.Status;

									cResult.Result = myJson;
									break;
								case ResultType.String:
									cResult.Status = InstantStatus.SUCCESS;
									cResult.Result = csResult;
									break;
							}
							return InstantStatus.SUCCESS;
						}
					}
				}
			}
			catch (WebException e)
			{
				cResult.Error = e;
				return InstantStatus.FAILED;
			}
		}

		public InstantStatus UploadFile(string remotePath, byte[] fileData, string fileName, string paramName, out RestResult result, Dictionary<string, string> @params = null)
		{
			result = new RestResult();
			
			try
			{
				using (var handler = new HttpClientHandler { CookieContainer = this.Cookies })
				using (var client = new HttpClient(handler))
				{
					client.BaseAddress = new Uri(BaseUrl);

					ByteArrayContent fileContent = new ByteArrayContent(fileData); ;
					MultipartFormDataContent multiContent = new MultipartFormDataContent();
					// The file is one multipart part, named paramName with the given fileName. Any
					// extra fields go into a single URL-encoded part added after it.
					multiContent.Add(fileContent, paramName, fileName);

					if (@params != null)
					{
						multiContent.Add(new FormUrlEncodedContent(@params));
					}

					var postTask = client.PostAsync(BaseUrl + remotePath, multiContent);
					
					postTask.Wait();
					Task<string> readTask = postTask.Result.Content.ReadAsStringAsync();
					readTask.Wait();

					string csResult = readTask.Result;

					if (!string.IsNullOrEmpty(csResult))
					{
						result.Result = JsonConvert.DeserializeObject(csResult);
					}

					// Both an empty body and a body that parses to null leave Result null, and
					// either returns FAILED.
					if (result.Result == null)
						return InstantStatus.FAILED;

					if (result.Result.Status != null)
						result.Status = (InstantStatus)result.Result.Status;
					
					return InstantStatus.SUCCESS;

				}
			}
			catch (Exception e)
			{
				result.Error = e;
				result.Status = InstantStatus.FAILED;
				return InstantStatus.SUCCESS;
			}
		}

		public InstantStatus DownloadFile(string csRemoteFilePath, string csLocalFilePath, out RestResult cResult, int nTimeout = Timeout.Infinite)
		{
			cResult = new RestResult();
			try
			{
				// The remote path must be an absolute URI; a relative one makes the Uri
				// constructor throw and the method returns FAILED. This overload uses a fresh
				// HttpClient without the shared cookies.
				Uri myUri = new Uri(csRemoteFilePath);
				var client = new HttpClient();
				var result = client.GetAsync(myUri);
				result.Wait();
				// CreateNew throws if the local file already exists, so an existing file is never
				// overwritten and the call returns FAILED.
				using (var fs = new FileStream(csLocalFilePath, FileMode.CreateNew))
				{
					result.Result.Content.CopyToAsync(fs).Wait();
				}
				cResult.Status = InstantStatus.SUCCESS;
				return InstantStatus.SUCCESS;
			}
			catch (Exception e)
			{
				cResult.Error = e;
				cResult.Status = InstantStatus.FAILED;
				return InstantStatus.FAILED;
			}
			
		}

		public InstantStatus DownloadFileToMemory(string csRemoteFilePath, MemoryStream cMemoryStream, out RestResult cResult, int nTimeout = Timeout.Infinite)
		{
			cResult = new RestResult();
			try
			{
				Uri myUri = new Uri(csRemoteFilePath);
				using (var handler = new HttpClientHandler { CookieContainer = this.Cookies })
				using (var client = new HttpClient(handler))
				{
					var result = client.GetAsync(myUri);
					result.Wait();
					// With a null stream the request is still made, but nothing is copied and the
					// result is SUCCESS.
					if (cMemoryStream != null)
					{
						// The copy leaves the caller's stream positioned at its end. The caller
						// owns the stream and must rewind it before reading.
						result.Result.Content.CopyToAsync(cMemoryStream).Wait();
					}

				}
				cResult.Status = InstantStatus.SUCCESS;
				return InstantStatus.SUCCESS;
			}
			catch (Exception e)
			{
				cResult.Error = e;
				cResult.Status = InstantStatus.FAILED;
				return InstantStatus.FAILED;
			}
			
		}
		public InstantStatus DownloadFile(string csRemoteFilePath, out RestResult cResult, int nTimeout = Timeout.Infinite)
		{
			cResult = new RestResult();
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					Uri myUri = new Uri(csRemoteFilePath);
					var client = new HttpClient();
					var result = client.GetAsync(myUri);
					result.Wait();
					result.Result.Content.CopyToAsync(memoryStream).Wait();
					// The downloaded bytes are returned in cResult.Result as a byte array.
					cResult.Result = memoryStream.ToArray();
					cResult.Status = InstantStatus.SUCCESS;
				}
				return InstantStatus.SUCCESS;
			}
			catch (Exception e)
			{
				cResult.Error = e;
				cResult.Status = InstantStatus.FAILED;
				return InstantStatus.FAILED;
			}
		}
		public static async Task<InstantStatus> DownloadFile(string remoteFilePath, string localFilePath, int nTimeout = Timeout.Infinite)
		{
			try
			{
				Uri myUri = new Uri(remoteFilePath);
				using (var client = new HttpClient())
				{
					var response = await client.GetAsync(myUri);
					// FileMode.Create overwrites an existing file, unlike the synchronous
					// overload. Exceptions arrive unwrapped through await and all map to FAILED.
					using (var fs = new FileStream(localFilePath, FileMode.Create))
					{
						await response.Content.CopyToAsync(fs);
					}
				}
			}
			catch (Exception e)
			{
				return InstantStatus.FAILED;
			}
			return InstantStatus.SUCCESS;
		}
		#endregion
		#endregion
		#region Utility methods
		public bool IsBaseUrlAvailable()
		{
			HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(this.BaseUrl);
			httpWReq.KeepAlive = false;
			// The timeout is fixed at 1500 ms, so this check never waits long whatever the caller
			// uses elsewhere.
			httpWReq.Timeout = 1500;
			try
			{
				using (HttpWebResponse httpResponse = (HttpWebResponse)httpWReq.GetResponse())
				{
					// A response with a declared length of zero, or a 204, counts as unavailable.
					// An unknown length (-1) with any 2xx code counts as available, and non-2xx
					// codes throw and return false.
					if (httpResponse.ContentLength == 0 || httpResponse.StatusCode == HttpStatusCode.NoContent)
					{
						return false;
					}
					else return true;
				}
			}
			catch
			{
				return false;
			}
			
		}

		/// <summary>
		/// Check if local connection has connection to Internet
		/// </summary>
		/// <returns>If local host contains connection to Internet</returns>
		public static bool CheckForInternet()
		{
			try
			{
				// With no checker installed the connection is assumed to be present. Any exception
				// thrown by the checker maps to false.
				if (NetworkChecker == null)
					return true;
				else return NetworkChecker.CheckForInternet();
			}
			catch
			{
				return false;
			}
		} 
		#endregion
	}
}
