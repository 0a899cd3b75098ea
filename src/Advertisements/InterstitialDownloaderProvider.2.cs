using System;

namespace UnityEngine.Advertisements
{
    internal interface IInterstitialDownloader
    {
        void Download(Action<InterstitialDescriptionDownloadResult> resultCallback);
    }

    internal interface IInterstitialDownloaderProvider
    {
        /// <summary>
        /// A new downloader is provided for each attempt, and the attempt count is passed to it.
        /// </summary>
        IInterstitialDownloader Provide(int attemptCount);
    }

}
