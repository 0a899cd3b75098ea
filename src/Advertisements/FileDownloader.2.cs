using System;
using UnityEngine;


namespace UnityEngine.Advertisements
{
    internal interface IFileDownloader
    {
        /// <summary>
        /// The downloaded bytes are passed to the callback when the download finishes.
        /// </summary>
        void Start(string url, Action<byte[]> resultCallback);
    }

    internal interface IFileDownloaderProvider
    {
        IFileDownloader Provide();
    }
}
