/*
 * Fetches a URL's raw bytes through the WWW abstraction and hands them to a callback, passing null
 * when no response came back, which InterstitialDownloader treats as a failed file.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    internal interface IFileDownloader
    {
        void Start(string url, Action<byte[]> resultCallback);
    }

    internal class FileDownloader : IFileDownloader
    {
        private readonly IWWWCreator m_WwwCreator;

        public FileDownloader(IWWWCreator wwwCreator)
        {
            m_WwwCreator = wwwCreator;
        }

        public void Start(string url, Action<byte[]> resultCallback)
        {
            // No extra headers are sent.
            m_WwwCreator.Create(url, null, new Dictionary<string, string>(), (WWWResponse wwwResult) =>
            {
                resultCallback(wwwResult == null ? null : wwwResult.body);
            });
        }
    }
}
