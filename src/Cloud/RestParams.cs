using System;
using System.Collections.Generic;

namespace UnityEngine.Cloud
{
    /// <summary>
    /// One request for IRest.Execute. resultCallback may be null when the answer is not used.
    /// </summary>
    internal class RestParams
    {
        public string url { get; set; }

        public RestVerb verb { get; set; }

        public string acceptType { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public Dictionary<string, string> customHeaders { get; set; }

        public JSON body { get; set; }

        public Action<RestResponse> resultCallback { get; set; }
    }

    /// <summary>
    /// statusCode is 0 when nothing answered; body is null when the answer had none.
    /// </summary>
    internal class RestResponse
    {
        public int statusCode { get; set; }

        public JSON body { get; set; }
    }
}
