/*
 * Fetches one interstitial end to end: first the description from ApiClient, then every image file
 * its creatives need for this device's form factor, each stored in the file store under its URL.
 * The description is passed on only once its files have arrived, so what InterstitialProvider
 * queues can be displayed from the store. A null result or a missing description passes through
 * unchanged. A description with no usable images is dropped as non-retryable, and a failed file
 * download reports null.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    internal interface IInterstitialDownloader
    {
        void Download(Action<InterstitialDescriptionDownloadResult> resultCallback);
    }

    internal class InterstitialDownloader : IInterstitialDownloader
    {
        private readonly IApiClient m_ApiClient;
        /// <summary>
        /// 1 for the first try; forwarded to ApiClient as a request header.
        /// </summary>
        private readonly int m_AttemptCount;
        /// <summary>
        /// File downloads still outstanding; the description is reported once this list empties.
        /// </summary>
        private readonly List<IFileDownloader> m_Downloaders;
        private readonly IFileDownloaderProvider m_FileDownloaderProvider;
        private readonly ILog m_Log;
        private readonly PlaybackEnvironment m_PlaybackEnvironment;
        private readonly IFileStore m_Store;

        public InterstitialDownloader(
            IApiClient apiClient,
            IFileDownloaderProvider fileDownloaderProvider,
            PlaybackEnvironment playbackEnvironment,
            IFileStore store,
            int attemptCount,
            ILog log)
        {
            m_ApiClient = apiClient;
            m_FileDownloaderProvider = fileDownloaderProvider;
            m_PlaybackEnvironment = playbackEnvironment;
            m_Log = log;
            m_Store = store;
            m_AttemptCount = attemptCount;
            m_Downloaders = new List<IFileDownloader>();
        }

        public void Download(Action<InterstitialDescriptionDownloadResult> resultCallback)
        {
            m_ApiClient.DownloadInterstitialDescription(
                m_AttemptCount,
                (InterstitialDescriptionDownloadResult result) =>
                {
                    OnDescriptionDownload(resultCallback, result);
                });
        }

        private void OnDescriptionDownload(
            Action<InterstitialDescriptionDownloadResult> resultCallback,
            InterstitialDescriptionDownloadResult result)
        {
            
            // Null results and results without a description go back unchanged so the provider can
            // act on canRetry.
            if (result == null || result.interstitialDescription == null)
            {
                resultCallback(result);
                return;
            }

            var requiredUrls = result.interstitialDescription.AllRequiredUrlsForFormFactor(m_PlaybackEnvironment.formFactor);

            // Now override the actual click-through URL with something vaguely appropriate, if necessary.
            result.interstitialDescription.targetUrl = m_PlaybackEnvironment.AdaptTargetUrlToEnvironment(result.interstitialDescription.targetUrl);

            // With no image for this form factor the ad can never be shown here, so it is
            // discarded and retrying is turned off.
            if (requiredUrls.Count == 0)
            {
                m_Log.LogDebug("Ignoring interstitial description with no URLs: " + result.interstitialDescription.id);
                result.interstitialDescription = null;
                result.canRetry = false;
                resultCallback(result);
                return;
            }

            // Shared by every download callback below so resultCallback is called once, either on
            // the first failure or when the last file arrives.
            bool finished = false;

            foreach (String url in requiredUrls)
            {
                var downloader = m_FileDownloaderProvider.Provide();
                m_Downloaders.Add(downloader);
                // Copied into a local so each callback logs and stores its own URL.
                var localUrl = url;
                downloader.Start(localUrl, delegate(byte[] bytes)
                {
                    if (finished)
                    {
                        // we already completed this operation!
                        return;
                    }
                    // Each completed download removes its own entry, so duplicate URLs each count
                    // as a separate download.
                    m_Downloaders.Remove(downloader);
                    // One missing file fails the whole interstitial with a null result, which the
                    // provider counts as a failed attempt; downloads still running are ignored
                    // when they finish.
                    if (bytes == null)
                    {
                        finished = true;
                        m_Log.LogError("Failed downloading interstitial because we couldn't download: " + localUrl);
                        resultCallback(null);
                        return;
                    }
                    // Stored under the URL, the same key CreativeDisplayer later uses to read the
                    // bytes back.
                    m_Store.PutItem(localUrl, bytes);
                    if (m_Downloaders.Count != 0)
                    {
                        return;
                    }
                    finished = true;
                    resultCallback(result);
                });
            }
        }
    }
}
