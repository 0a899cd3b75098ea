/*
 * Makes the two HTTP calls the ad system needs against the cloud app URL: fetching an interstitial
 * description for this app's source, and posting click or impression events. Both first wait for
 * the registration's source id and stop early without one. Requests start from a common template
 * carrying the versioned JSON accept type and the app id and signature as username and password. A
 * download is turned into an InterstitialDescriptionDownloadResult whose canRetry flag tells the
 * provider whether another attempt makes sense.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    internal class ApiClient : IApiClient
    {
        internal const string kApiV1MimeType = "application/json, application/vnd.unity3d-ads.v1";

        private readonly ICloudRegistration m_CloudRegistration;
        private readonly ILog m_Log;
        private readonly IRestProvider m_RestProvider;

        public ApiClient(IRestProvider restProvider, ICloudRegistration cloudRegistration, ILog log)
        {
            m_RestProvider = restProvider;
            m_CloudRegistration = cloudRegistration;
            m_Log = log;
        }

        public void DownloadInterstitialDescription(int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback)
        {
            // The source id arrives through a callback; a null or empty id yields a null result,
            // which InterstitialProvider counts as a failed attempt.
            m_CloudRegistration.GetSourceId(id =>
            {
                if (String.IsNullOrEmpty(id))
                {
                    resultCallback(null);
                    return;
                }

                var url = Cloud.CloudRegistration.s_AppUrl + "/service/sources/" + id + "/interstitial";

                Action<RestResponse> fetchFinished = restResponse =>
                {
                    // canRetry starts true, so responses that fail to parse or have no body still
                    // allow another attempt; only 401 and 203 turn it off.
                    var result = new InterstitialDescriptionDownloadResult()
                    {
                        canRetry = true
                    };
                    try
                    {
                        // 401 means the credentials were rejected, so retrying cannot help.
                        if (restResponse.statusCode == 401)
                        {
                            m_Log.LogError("Unable to get interstitial description: unknown App ID or signature");
                            result.canRetry = false;
                        }
                        else if (restResponse.statusCode == 203)
                        {
                            // The body of a 203 response is logged as the error text, and further
                            // attempts are stopped.
                            m_Log.LogError(restResponse.body.serialized);
                            result.canRetry = false;
                        }
                        else if (restResponse.body != null)
                        {
                            // If the constructor throws, the catch below runs and
                            // interstitialDescription stays null.
                            result.interstitialDescription = new InterstitialDescription(restResponse.body);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (restResponse != null && restResponse.body != null)
                        {
                            m_Log.LogError("Unable to parse interstitial description: " + restResponse.body.serialized);
                        }
                        else
                        {
                            m_Log.LogError("An interstitial description not provided");
                        }

                        m_Log.LogDebug(ex.ToString());
                    }

                    // Reached after both the success path and the exception path.
                    resultCallback(result);
                };
                // Sends the attempt number from InterstitialProvider: 1 on the first try, counting
                // up across consecutive failures.
                var headers = new Dictionary<string, string>
                {
                    { "X-Unity-Ads-AttemptCount", attemptCount.ToString() }
                };
                var p = TemplateRestParams();
                p.url = url;
                p.resultCallback = fetchFinished;
                p.verb = RestVerb.Get;
                p.customHeaders = headers;
                m_RestProvider.Provide().Execute(p);
            });
        }

        /// <summary>
        /// Defaults to POST, and DownloadInterstitialDescription overrides it to GET. Credentials
        /// are read from the registration each time a request is built.
        /// </summary>
        private RestParams TemplateRestParams()
        {
            return new RestParams
            {
                verb = RestVerb.Post,
                acceptType = kApiV1MimeType,      
                username = m_CloudRegistration.appId,
                password = m_CloudRegistration.appSignature
            };
        }
        
        /*
         * Posts a "click" or "impression" event for the interstitial. The response is not used --
         * we fire-and-forget the impression.
         */
        public void SendImpression(InterstitialEventType interstitialEvent, string interstitialId)
        {
            // Without a source id the event is dropped silently.
            m_CloudRegistration.GetSourceId(sourceId =>
            {
                if (String.IsNullOrEmpty(sourceId))
                {
                    return;
                }
                // Any event type other than Clicked is posted as an impression.
                string eventName = interstitialEvent == InterstitialEventType.Clicked ? "click" : "impression";

                // For example, id abc with a click gives /service/interstitials/abc/click under
                // the app URL.
                var url = Cloud.CloudRegistration.s_AppUrl + "/service/interstitials/" + interstitialId + "/" + eventName;
                var body = new JSON();
                body["source_id"] = sourceId;
                var p = TemplateRestParams();
                p.url = url;
                p.verb = RestVerb.Post;
                p.body = body;
                m_RestProvider.Provide().Execute(p);
            });
        }
    }
}
