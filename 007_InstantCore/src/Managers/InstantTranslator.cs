/*
 * Wraps the Google Cloud Translation client for language detection and for text or HTML
 * translation. Each is offered as a status-returning call with out parameters or as an async call
 * returning a result object. One TranslateService and one client live in static fields, built on
 * first use and shared by all calls; setting ServiceUrl replaces both. Single-text translations
 * look in a static history first, call the service only on a miss and store non-empty answers
 * back, while TranslateMultipleAsync splits its input into cached and missing texts. Client
 * exceptions are caught and turned into FAILED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using TranslationsResource = Google.Apis.Translate.v2.TranslationsResource;

namespace InstantCore.Managers
{
    public class InstantTranslator
    {
        //Class
        #region Class
        public class TranslateRequest
        {
            /// <summary>
            /// TranslateRequest pairs a source text with a target language code. It keeps Equals
            /// and GetHashCode from object, so two requests with equal text are still different
            /// dictionary keys.
            /// </summary>
            public string OriginalText;
            public string TargetLanguageCode;

            public TranslateRequest(string csOriginalText, string csTargetLanguageCode)
            {
                OriginalText = csOriginalText;
                TargetLanguageCode = csTargetLanguageCode;
            }
        }

        /// <summary>
        /// Wraps one service answer with a status and any caught exception. Status stays SUCCESS,
        /// the enum's zero value, unless it is set, even after the parameterless constructor.
        /// </summary>
        public class TranslateResult
        {
            public TranslationResult Translation;
            public InstantStatus Status;
            public Exception Error;

            public TranslateResult() { }

            /// <summary>
            /// Passing no status leaves Status at its default of SUCCESS, which is how history
            /// entries are built.
            /// </summary>
            public TranslateResult(TranslationResult cTranslation, InstantStatus? eStatus = null)
            {
                if (eStatus != null)
                    Status = eStatus.Value;
                Translation = cTranslation;
            }

            /// <summary>
            /// Matches when the texts are equal ignoring case (ToLower uses the current culture)
            /// and the language codes are exactly equal. A stored "hello" into "de" matches a
            /// request for "Hello" into "de", but not one into "DE". Translation and both texts
            /// must be non-null.
            /// </summary>
            public bool TranslationOf(TranslateRequest cRequest)
            {
                return (Translation.OriginalText.ToLower().Equals(cRequest.OriginalText.ToLower()) && (Translation.TargetLanguage == cRequest.TargetLanguageCode));
            }

        }

        /// <summary>
        /// A list of per-text results that also carries one Status and one Error for the whole
        /// batch.
        /// </summary>
        public class TranslateMultipleResult : List<TranslateResult>
        {
            public InstantStatus Status;
            public Exception Error;

            public TranslateMultipleResult() { }

            /// <summary>
            /// Copies the given results into the list in their original order.
            /// </summary>
            public TranslateMultipleResult(InstantStatus eStatus, List<TranslateResult> cResults, Exception cError = null)
            {
                Status = eStatus;
                Error = cError;
                AddRange(cResults);
            }

        }

        /// <summary>
        /// DetectedLanguage is filled only on success, and Error only when an exception was caught.
        /// </summary>
        public class DetectResult
        {
            public InstantStatus Status;
            public string DetectedLanguage;
            public Exception Error;

            public DetectResult() { }

            public DetectResult(InstantStatus eStatus, string csDetectedLanguage)
            {
                Status = eStatus;
                DetectedLanguage = csDetectedLanguage;
            }
        }

        /// <summary>
        /// Applied to every TranslateService built here, so each HTTP request to the service times
        /// out after five seconds.
        /// </summary>
        private class TranslationHttpClientInitializer : IConfigurableHttpClientInitializer
        {

            void IConfigurableHttpClientInitializer.Initialize(ConfigurableHttpClient httpClient)
            {
                httpClient.Timeout = TimeSpan.FromSeconds(5);
            }

        }
        #endregion Class

        //Config
        #region Config
        private const string API_KEY = "YOUR_GOOGLE_API_KEY";
        #endregion Config

        //Static
        #region Static
        private static TranslateService _cService = new TranslateService(new BaseClientService.Initializer
        {
            HttpClientInitializer = new TranslationHttpClientInitializer(),
            ApiKey = API_KEY
        });
        /// <summary>
        /// One client is built when the class is first used and then shared by all calls (a new one
        /// when ServiceUrl is set).
        /// </summary>
        private static TranslationClientImpl _cClient = new TranslationClientImpl(_cService, TranslationModel.ServiceDefault);

        /// <summary>
        /// Keyed by reference, because TranslateRequest has no equality of its own. Lookups never
        /// use the key; they scan every entry's value with TranslationOf, so cost grows with the
        /// number of entries stored. An entry leaves only when it is replaced, and every access
        /// takes a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<TranslateRequest, TranslateResult> _cTranslationHistory = new Dictionary<TranslateRequest, TranslateResult>();

        /// <summary>
        /// This is the starting value of the detected code, and a detection answer equal to it is
        /// treated as FAILED.
        /// </summary>
        public const string UNKNOWN_LANG = "und";

        /// <summary>
        /// The translation service's base address (the service's own until set; null sets it back).
        /// </summary>
        public static string ServiceUrl
        {
            get { return _cService.BaseUri; }
            set
            {
                // The new service keeps the five-second timeout and the same key, with BaseUri set
                // to the value given.
                _cService = new TranslateService(new BaseClientService.Initializer { HttpClientInitializer = new TranslationHttpClientInitializer(), ApiKey = API_KEY, BaseUri = value });
                // The client must be rebuilt as well, because the old one still holds the old
                // service.
                _cClient = new TranslationClientImpl(_cService, TranslationModel.ServiceDefault);
            }
        }
        #endregion Static

        //Method
        #region Method
        #region Detect

        public static InstantStatus DetectLanguage(string csRequest, out string csLanguageCode)
        {
            // Presetting the out value means early failures report "und". After a reply, the out
            // value holds whatever code came back, even when an empty code makes the call fail.
            csLanguageCode = UNKNOWN_LANG;
            // Null or empty text fails without a service call, but whitespace-only text is still
            // sent.
            if (string.IsNullOrEmpty(csRequest))
                return InstantStatus.FAILED;
            try
            {
                Detection cDetection = _cClient.DetectLanguage(csRequest);
                if (cDetection == null)
                    return InstantStatus.FAILED;
                csLanguageCode = cDetection.Language;
                if (string.IsNullOrEmpty(csLanguageCode))
                    return InstantStatus.FAILED;
                if (csLanguageCode == UNKNOWN_LANG)
                    return InstantStatus.FAILED;
                return InstantStatus.SUCCESS;
            }
            catch
            {
                // Any exception gives FAILED and the exception is dropped; the async variant keeps
                // it in Error instead.
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Runs the same checks as DetectLanguage but reports through a DetectResult instead of an
        /// out value.
        /// </summary>
        public static async Task<DetectResult> DetectLanguageAsync(string csRequest)
        {
            DetectResult cResult = new DetectResult();
            string csLanguageCode = UNKNOWN_LANG;
            if (string.IsNullOrEmpty(csRequest))
            {
                cResult.Status = InstantStatus.FAILED;
                return cResult;
            }
            try
            {
                Detection cDetection = await _cClient.DetectLanguageAsync(csRequest);
                if (cDetection == null)
                {
                    cResult.Status = InstantStatus.FAILED;
                    return cResult;
                }
                csLanguageCode = cDetection.Language;
                if (string.IsNullOrEmpty(csLanguageCode))
                {
                    cResult.Status = InstantStatus.FAILED;
                    return cResult;
                }
                if (csLanguageCode == UNKNOWN_LANG)
                {
                    cResult.Status = InstantStatus.FAILED;
                    return cResult;
                }
                cResult.Status = InstantStatus.SUCCESS;
                cResult.DetectedLanguage = csLanguageCode;
                return cResult;
            }
            catch (Exception cException)
            {
                // Here the exception is kept in Error for the caller.
                cResult.Status = InstantStatus.FAILED;
                cResult.Error = cException;
                return cResult;
            }
            
        }

        #endregion Detect

        #region Translate

        public static InstantStatus TranslateText(string csRequest, string csTargetLanguageCode, out string csTranslatedText)
        {
            csTranslatedText = string.Empty;
            if (string.IsNullOrEmpty(csRequest))
                return InstantStatus.FAILED;

            // The history match ignores case, so a cached "Hello" into "de" answers a request for
            // "hello" into "de" with the stored translation, without a service call.
            InstantStatus eResult = getTranslationFromHistory(csRequest, csTargetLanguageCode, out TranslateResult cTranslation);
            if (eResult == InstantStatus.SUCCESS)
            {
                csTranslatedText = cTranslation.Translation.TranslatedText;
                return eResult;
            }

            try
            {
                TranslationResult cResult = _cClient.TranslateText(csRequest, csTargetLanguageCode);
                if (cResult == null)
                    return InstantStatus.FAILED;
                csTranslatedText = cResult.TranslatedText;
                // An empty translation fails and is not stored, so the next call tries the service
                // again.
                if (string.IsNullOrEmpty(csTranslatedText))
                    return InstantStatus.FAILED;
                // Stored with the default Status of SUCCESS, and any earlier entry for the same
                // text and language is replaced.
                addTranslationToHistory(new TranslateRequest(csRequest, csTargetLanguageCode), new TranslateResult(cResult));
                return InstantStatus.SUCCESS;
            }
            catch (Exception cEx)
            {
                // Exceptions from the client give FAILED, with the out text still empty.
                return InstantStatus.FAILED;
            }
        }

        public static InstantStatus TranslateHTML(string csRequest, string csTargetLanguageCode, out string csTranslatedText)
        {
            csTranslatedText = string.Empty;
            if (string.IsNullOrEmpty(csRequest))
                return InstantStatus.FAILED;

            // The history is shared with TranslateText, so an entry stored by either method can
            // answer the other for the same text and language.
            InstantStatus eResult = getTranslationFromHistory(csRequest, csTargetLanguageCode, out TranslateResult cTranslation);
            if (eResult == InstantStatus.SUCCESS)
            {
                csTranslatedText = cTranslation.Translation.TranslatedText;
                return eResult;
            }

            try
            {
                TranslationResult cResult = _cClient.TranslateHtml(csRequest, csTargetLanguageCode);
                if (cResult == null)
                    return InstantStatus.FAILED;
                csTranslatedText = cResult.TranslatedText;
                if (string.IsNullOrEmpty(csTranslatedText))
                    return InstantStatus.FAILED;
                addTranslationToHistory(new TranslateRequest(csRequest, csTargetLanguageCode), new TranslateResult(cResult));
                return InstantStatus.SUCCESS;
            }
            catch (Exception cEx)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Makes one service call for all texts. The history is neither read nor written, and the
        /// returned strings follow the order of the service's results.
        /// </summary>
        public static InstantStatus TranslateMultiple(string csTargetLanguageCode, out List<string> cTranslatedStrings, params string[] cRequests)
        {
            cTranslatedStrings = new List<string>();
            // An empty params array fails and leaves the out list empty.
            if (cRequests.Length < 1)
                return InstantStatus.FAILED;
            try
            {
                var cResults = _cClient.TranslateText(cRequests, csTargetLanguageCode);
                // Translated texts are taken as returned, with no check for empty values.
                cTranslatedStrings = cResults.Select(prop => prop.TranslatedText).ToList();
                return InstantStatus.SUCCESS;
            }
            catch (Exception cEx)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Cached matches are added first, then only the other requests are sent to the service.
        /// </summary>
        public static async Task<TranslateMultipleResult> TranslateMultipleAsync(string csTargetLanguageCode, params string[] cRequests)
        {
            // Status starts as SUCCESS and changes only on failure.
            TranslateMultipleResult cResult = new TranslateMultipleResult();
            // When no texts are given, and also when the service returns nothing, the caller gets
            // null rather than a result object.
            if (cRequests.Length < 1)
            {
                cResult.Status = InstantStatus.FAILED;
                return null;
            }

            // Cached texts are added to the result at once, and the rest are collected for one
            // service call. With requests A, B and C and only B cached, the list ends up as B,
            // then the answers for A and C.
            List<string> cMissing = new List<string>();
            foreach (string cRequest in cRequests)
            {
                InstantStatus eStatus = getTranslationFromHistory(cRequest, csTargetLanguageCode, out TranslateResult cTranslation);
                if (eStatus == InstantStatus.SUCCESS)
                    cResult.Add(cTranslation);
                else
                    cMissing.Add(cRequest);
            }
            // If every text is found in the history, no service call is made.
            if (cMissing.Count == 0)
                return cResult;

            try
            {
                var cResults = await _cClient.TranslateTextAsync(cMissing, csTargetLanguageCode);
                if (cResults == null)
                {
                    cResult.Status = InstantStatus.FAILED;
                    return null;
                }
                // Each answer goes into both the result and the history as the same
                // TranslateResult object, so a change made through one shows in the other. It is
                // stored under the text the service reports as the original.
                foreach (TranslationResult cTranslation in cResults)
                {
                    TranslateResult cShell = new TranslateResult(cTranslation);
                    cResult.Add(cShell);
                    addTranslationToHistory(new TranslateRequest(cTranslation.OriginalText, csTargetLanguageCode), cShell);
                }
                return cResult;
            }
            catch(Exception cEx)
            {
                // The list keeps any cached hits already added, alongside the FAILED status and
                // the exception.
                cResult.Status = InstantStatus.FAILED;
                cResult.Error = cEx;
                return cResult;
            }
        }

        /// <summary>
        /// HTML counterpart of TranslateMultiple, which also bypasses the history.
        /// </summary>
        public static InstantStatus TranslateMultipleHTML(string csTargetLanguageCode, out List<string> cTranslatedStrings, params string[] cRequests)
        {
            cTranslatedStrings = new List<string>();
            if (cRequests.Length < 1)
                return InstantStatus.FAILED;
            try
            {
                var cResults = _cClient.TranslateHtml(cRequests, csTargetLanguageCode);
                cTranslatedStrings = cResults.Select(prop => prop.TranslatedText).ToList();
                return InstantStatus.SUCCESS;
            }
            catch (Exception cEx)
            {
                return InstantStatus.FAILED;
            }
        }

        public static async Task<TranslateResult> TranslateTextAsync(string csRequest, string csTargetLanguageCode)
        {
            TranslateResult cResult = new TranslateResult();
            if (string.IsNullOrEmpty(csRequest))
            {
                cResult.Status = InstantStatus.FAILED;
                return cResult;
            }

            // On a hit, the cached TranslateResult itself is returned rather than a copy, and its
            // Status is set to SUCCESS.
            InstantStatus eStatus = getTranslationFromHistory(csRequest, csTargetLanguageCode, out TranslateResult cTranslation);
            if (eStatus == InstantStatus.SUCCESS)
            {
                cResult = cTranslation;
                cResult.Status = InstantStatus.SUCCESS;
                return cResult;
            }

            try
            {
                TranslationResult cCloudResult = await _cClient.TranslateTextAsync(csRequest, csTargetLanguageCode);
                if (cCloudResult == null)
                {
                    cResult.Status = InstantStatus.FAILED;
                    return cResult;
                }
                cResult.Translation = cCloudResult;
                cResult.Status = InstantStatus.SUCCESS;
                // The object given to the caller and the stored entry are two different
                // TranslateResult objects wrapping the same service answer.
                addTranslationToHistory(new TranslateRequest(csRequest, csTargetLanguageCode), new TranslateResult(cCloudResult));
                return cResult;
            }
            catch (Exception cEx)
            {
                // The exception is kept in Error, and Translation stays null.
                cResult.Status = InstantStatus.FAILED;
                cResult.Error = cEx;
                return cResult;
            }
        }

        /// <summary>
        /// Builds a probe request and scans the history under the lock. When nothing matches,
        /// FirstOrDefault yields a default pair whose Value is null, which becomes FAILED.
        /// </summary>
        private static InstantStatus getTranslationFromHistory(string csRequest, string csTargetLanguageCode, out TranslateResult cTranslation)
        {
            cTranslation = null;
            TranslateRequest cRequest = new TranslateRequest(csRequest, csTargetLanguageCode);
            KeyValuePair<TranslateRequest, TranslateResult> cResult;
            lock (_cTranslationHistory)
                cResult = _cTranslationHistory.FirstOrDefault(prop => prop.Value.TranslationOf(cRequest));
            if (cResult.Value == null)
                return InstantStatus.FAILED;
            cTranslation = cResult.Value;
            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Removing the earlier match before adding keeps at most one entry per text and language.
        /// Add never meets an existing key, because every caller passes a newly built request.
        /// </summary>
        private static void addTranslationToHistory(TranslateRequest cRequest, TranslateResult cTranslation)
        {
            lock (_cTranslationHistory)
            {
                var cResult = _cTranslationHistory.FirstOrDefault(prop => prop.Value.TranslationOf(cRequest));
                if(cResult.Value != null)
                    _cTranslationHistory.Remove(cResult.Key);
                _cTranslationHistory.Add(cRequest, cTranslation);
            }
        }

        #endregion Translate

        #endregion Method
    }
}
