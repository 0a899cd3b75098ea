/*
 * Keeps a queue of fully downloaded interstitials topped up to the prefetch count. At most one
 * download runs at a time. A completed download either enqueues a description and resets the
 * failure count, or counts a failure and starts the next attempt while the count stays within
 * retryLimit. Both Provide and a positive prefetchCount assignment trigger a refill check.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using System.Collections.Generic;

    internal class InterstitialProvider : IInterstitialProvider
    {
        private readonly Queue<InterstitialDescription> m_Available;
        private readonly IInterstitialDownloaderProvider m_DownloaderProvider;
        private readonly List<IInterstitialDownloader> m_Downloaders;
        /// <summary>
        /// Consecutive failed attempts, reset to 0 by a success. With retryLimit 2, attempts 1, 2
        /// and 3 can all fail, leaving a count of 3, which exceeds the limit, so no further
        /// downloads are started.
        /// </summary>
        private int m_FailureCount;
        private int m_PrefetchCount;

        public InterstitialProvider(IInterstitialDownloaderProvider downloaderProvider)
        {
            retryLimit = 2;
            m_Available = new Queue<InterstitialDescription>();
            m_Downloaders = new List<IInterstitialDownloader>();
            m_DownloaderProvider = downloaderProvider;
        }

        public int retryLimit { get; set; }

        public int prefetchCount
        {
            get
            {
                return m_PrefetchCount;
            }
            set
            {
                m_PrefetchCount = value;
                // Lowering the count does not discard interstitials already queued.
                if (m_PrefetchCount > 0)
                {
                    InitiateDownloadIfNeeded();
                }
            }
        }

        public int availableCount
        {
            get { return m_Available.Count; }
        }

        public InterstitialDescription Provide()
        {
            // Queue.Dequeue throws InvalidOperationException when empty, so callers check
            // availableCount first, as Advertisement.Show does; a refill is then started for the
            // freed slot.
            var availableInterstitial = m_Available.Dequeue();
            InitiateDownloadIfNeeded();
            return availableInterstitial;
        }

        private void InitiateDownloadIfNeeded()
        {
            if (m_Downloaders.Count != 0)
            {
                // already a download happening, we'll try again next time
                return;
            }
            if (m_FailureCount > retryLimit)
            {
                // no more automatic retries
                return;
            }
            // For example, prefetch 2 with an empty queue starts one download; after it succeeds
            // the queue holds 1, so another starts, and once 2 are queued nothing more is fetched.
            if (m_Available.Count + m_Downloaders.Count < m_PrefetchCount)
            {
                // downloads aren't at the limit yet
                InitiateDownload();
            }
        }

        private void InitiateDownload()
        {
            IInterstitialDownloader downloader = m_DownloaderProvider.Provide(m_FailureCount + 1);
            m_Downloaders.Add(downloader);
            downloader.Download(delegate(InterstitialDescriptionDownloadResult result)
            {
                m_Downloaders.Remove(downloader);
                // Null counts as a failure, for example when there is no source id or an image
                // file is missing.
                if (result == null)
                {
                    m_FailureCount++;
                }
                else if (result.interstitialDescription != null)
                {
                    m_FailureCount = 0;
                    m_Available.Enqueue(result.interstitialDescription);
                }
                else
                {
                    // A result with no description that cannot be retried stops the chain without
                    // touching the failure count; a later Provide or prefetch assignment checks
                    // again.
                    if (!result.canRetry)
                    {
                        return;
                    }
                    m_FailureCount++;
                }
                InitiateDownloadIfNeeded();
            });
        }
    }
}
