/*
 * Outcome of one description fetch: a parsed description, or null with canRetry telling
 * InterstitialProvider whether to try again.
 */
namespace UnityEngine.Advertisements
{
    internal class InterstitialDescriptionDownloadResult
    {
        public InterstitialDescription interstitialDescription { get; set; }

        public bool canRetry { get; set; }
    }
}
