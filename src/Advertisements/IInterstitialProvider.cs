/*
 * Hands out interstitial descriptions one at a time, with settable retry and prefetch limits and a
 * count of those available.
 */
namespace UnityEngine.Advertisements
{
    internal interface IInterstitialProvider
    {
        int retryLimit { get; set; }

        int prefetchCount { get; set; }

        int availableCount { get; }

        InterstitialDescription Provide();
    }
}
