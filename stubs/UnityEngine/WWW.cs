// Stands in for the engine's WWW: a real HTTP request, made on a worker thread while the frames run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private volatile bool m_Done;

        /// <summary>
        /// A GET, or a POST when postData is set.
        /// </summary>
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
            }
            foreach (DictionaryEntry header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value) && request.Content != null)
                {
                    request.Content.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value);
                }
            }
            ThreadPool.QueueUserWorkItem(delegate { Send(request); });
        }

        public bool isDone
        {
            get { return m_Done; }
        }

        public byte[] bytes { get; private set; }

        /// <summary>
        /// "code reason" for an HTTP error, the failure's message when nothing answered, else null.
        /// </summary>
        public string error { get; private set; }

        /// <summary>
        /// The status line stands under "STATUS".
        /// </summary>
        public Dictionary<string, string> responseHeaders { get; private set; }

        public void Dispose()
        {
        }

        private void Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = s_Client.Send(request))
                {
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                    var headers = new Dictionary<string, string>();
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    string status = (int)response.StatusCode + " " + response.ReasonPhrase;
                    headers["STATUS"] = "HTTP/" + response.Version + " " + status;
                    responseHeaders = headers;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = status;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            m_Done = true;
        }
    }
}
