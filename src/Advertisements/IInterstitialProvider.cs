namespace UnityEngine.Advertisements
{
    internal interface IInterstitialProvider
    {
        /// <summary>
        /// This reports how many descriptions are ready to be provided.
        /// </summary>
        int availableCount { get; }

        InterstitialDescription Provide();
    }
}
