/*
 * Factory that returns a new FileDownloader on each call, all sharing one WWW creator, so
 * InterstitialDownloader can run one downloader per URL and track each separately.
 */
namespace UnityEngine.Advertisements
{
    using UnityEngine.Cloud;

    internal interface IFileDownloaderProvider
    {
        IFileDownloader Provide();
    }

    internal class FileDownloaderProvider : IFileDownloaderProvider
    {
        private readonly IWWWCreator m_WwwCreator;

        public FileDownloaderProvider(IWWWCreator wwwCreator)
        {
            m_WwwCreator = wwwCreator;
        }

        public IFileDownloader Provide()
        {
            return new FileDownloader(m_WwwCreator);
        }
    }
}
