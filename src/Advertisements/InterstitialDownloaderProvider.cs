/*
 * Factory for InterstitialDownloader: each Provide call builds a fresh downloader that shares the
 * API client, file downloader provider, playback environment, store and log given here. Only the
 * attempt number differs between downloaders. InterstitialProvider asks for one per attempt,
 * passing its consecutive failure count plus one, so the first attempt is 1.
 */
namespace UnityEngine.Advertisements
{
    using UnityEngine.Cloud;

    internal interface IInterstitialDownloaderProvider
    {
        IInterstitialDownloader Provide(int attemptCount);
    }

    internal class InterstitialDownloaderProvider : IInterstitialDownloaderProvider
    {
        private readonly IApiClient m_ApiClient;
        private readonly IFileDownloaderProvider m_FileDownloaderProvider;
        private readonly ILog m_Log;
        private readonly PlaybackEnvironment m_PlaybackEnvironment;
        private readonly IFileStore m_Store;

        public InterstitialDownloaderProvider(
            IApiClient apiClient,
            IFileDownloaderProvider fileDownloaderProvider,
            PlaybackEnvironment playbackEnvironment,
            IFileStore store,
            ILog log)
        {
            m_ApiClient = apiClient;
            m_FileDownloaderProvider = fileDownloaderProvider;
            m_PlaybackEnvironment = playbackEnvironment;
            m_Store = store;
            m_Log = log;
        }

        public IInterstitialDownloader Provide(int attemptCount)
        {
            return new InterstitialDownloader(
                m_ApiClient,
                m_FileDownloaderProvider,
                m_PlaybackEnvironment,
                m_Store,
                attemptCount,
                m_Log);
        }
    }
}
