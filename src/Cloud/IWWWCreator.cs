using System.Collections.Generic;

namespace UnityEngine.Cloud
{
    internal interface IWWWCreator
    {
        /// <summary>
        /// The callback receives either the body and headers or an error.
        /// </summary>
        IWWW Create(string url, byte[] body, Dictionary<string, string> headers, System.Action<WWWResponse> resultCallback);
    }

    /// <summary>
    /// A request in flight; the answer comes through the creator's callback.
    /// </summary>
    internal interface IWWW
    {
    }

    /// <summary>
    /// Either the body and headers, or an error.
    /// </summary>
    internal class WWWResponse
    {
        public byte[] body { get; set; }

        public Dictionary<string, string> headers { get; set; }

        public string error { get; set; }
    }
}
