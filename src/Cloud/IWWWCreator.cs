using System.Collections.Generic;

namespace UnityEngine.Cloud
{
    internal interface IWWWCreator
    {
        /// <summary>
        /// The callback receives either the body and headers or an error.
        /// </summary>
        IWWW Create(string url, byte[] body, Dictionary<string, string> headers, System.Action<WWWResponse> resultCalback);
    }
}
