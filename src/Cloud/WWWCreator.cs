/*
 * Runs each request as a coroutine over Unity's WWW class and reports the result through a
 * callback. WWWCreator only builds a WWWWrapper, whose constructor starts the coroutine at once,
 * so the request is in flight as soon as Create returns. The coroutine waits for the download,
 * copies either the bytes and response headers or the error, disposes the WWW, and only then calls
 * the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Cloud
{
    internal class WWWCreator : IWWWCreator
    {
        public IWWW Create(string url, byte[] body, Dictionary<string, string> headers, Action<WWWResponse> resultCallback)
        {
            return new WWWWrapper(url, body, headers, resultCallback);
        }
    }

	internal class WWWWrapper : IWWW
    {
        public WWWWrapper(string url, byte[] body, Dictionary<string, string> headers, Action<WWWResponse> resultCallback)
        {
            CoroutineManager.StartCoroutine (Do (url, body, headers, resultCallback));
        }

        IEnumerator Do(string url, byte[] body, Dictionary<string, string> headers, Action<WWWResponse> resultCallback)
        {
            WWWResponse response;
            using (var www = new WWW(url, body, DictToHash(headers)))
            {
                yield return www;

                // A null or empty error counts as success; a failed response carries only the
                // error, with no body or headers.
                response = string.IsNullOrEmpty (www.error) ? 
                    new WWWResponse{ 
                        body = www.bytes,
                        headers = www.responseHeaders,
                    } : new WWWResponse{ error = www.error };
            }

            resultCallback (response);
        }
        
        Hashtable DictToHash(Dictionary<string, string> headers)
        {
            var hashtable = new Hashtable ();
            foreach (var header in headers) {
                hashtable [header.Key] = header.Value;
            }
            return hashtable;
        }

    }
}
