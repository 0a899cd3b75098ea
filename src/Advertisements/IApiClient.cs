/*
 * Contract for fetching an interstitial description with an attempt count, and for reporting
 * interstitial events by id.
 */
using System;

namespace UnityEngine.Advertisements
{
    internal interface IApiClient
    {
        void DownloadInterstitialDescription (int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback);
        void SendImpression(InterstitialEventType interstitialEvent, string interstitialId);
    }
}
