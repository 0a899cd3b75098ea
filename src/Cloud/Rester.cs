/*
 * Builds HTTP requests from RestParams and turns the replies into RestResponse objects.
 * RestProvider creates one Rester over a WWWCreator and returns that same instance from every
 * Provide call. Rester.Execute merges the custom headers, sets Accept and Basic Authorization,
 * adds a JSON body for Post, then hands it all to the WWW creator. When the request ends, the
 * callback logs any error and passes the converted response to the caller's callback, if one was
 * given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Cloud;

namespace UnityEngine.Cloud
{
    internal interface IRest {
        void Execute (RestParams restParams);
    }

    internal interface IRestProvider {
        IRest Provide();
    }

    internal enum RestVerb {
        Get,
        Post
    }

    /// <summary>
    /// Holds a single Rester, so every caller of Provide shares the same object and logger.
    /// </summary>
    internal class RestProvider : IRestProvider {
        private readonly IRest m_Rest;

        public RestProvider(ILog log) {
            m_Rest = new Rester(new WWWCreator(), log);
        }

        public IRest Provide() {
            return m_Rest;
        }
    }

    /// <summary>
    /// Sends each request through WWW with HTTP Basic credentials, and reads the answer's body as
    /// JSON.
    /// </summary>
    internal class Rester : IRest {
        private readonly IWWWCreator m_WWWCreator;
        private readonly ILog m_Log;

        public Rester(IWWWCreator wwwCreator, ILog log) {
            m_WWWCreator = wwwCreator;
            m_Log = log;
        }

        public void Execute (RestParams restParams) {
            var headers = new Dictionary<string, string>();
            if (restParams.customHeaders != null) {
                foreach (var header in restParams.customHeaders) {
                    // Custom headers are copied first, so the Accept, Authorization and
                    // Content-Type values set below overwrite any custom header with the same
                    // name.
                    headers[header.Key] = header.Value;
                }
            }
            headers["Accept"] = restParams.acceptType;
            // String concatenation turns a null username or password into an empty string; user
            // "a" with a null password encodes "a:".
            var credentials = Encoding.UTF8.GetBytes(restParams.username + ":" + restParams.password);
            headers["Authorization"] = "Basic " + Convert.ToBase64String(credentials);
            byte[] body = null;
            // Get requests send no body; a Post without a body object sends the empty JSON object
            // "{}".
            if (restParams.verb == RestVerb.Post) {
                headers["Content-Type"] = "application/json";
                body = Encoding.UTF8.GetBytes(restParams.body == null ? "{}" : restParams.body.serialized);
            }
            m_WWWCreator.Create(restParams.url, body, headers, wwwResponse => {
                // The error is only logged at debug level; the caller still receives a response,
                // whose status comes from the error text.
                if (wwwResponse.error != null) {
                    m_Log.LogDebug(restParams.url + ": " + wwwResponse.error);
                }
                if (restParams.resultCallback != null) {
                    restParams.resultCallback(ToRestResponse(wwwResponse));
                }
            });
        }

        /// <summary>
        /// The status code leads an error ("401 Unauthorized") and follows the protocol in the
        /// status line ("HTTP/1.1 200 OK"); it is 0 when nothing answered.
        /// </summary>
        private static RestResponse ToRestResponse(WWWResponse wwwResponse) {
            var response = new RestResponse();
            string status = wwwResponse.error;
            // Response headers are read only when no error was reported, so error text always
            // takes precedence over a STATUS header.
            if (status == null && wwwResponse.headers != null && wwwResponse.headers.ContainsKey("STATUS")) {
                status = wwwResponse.headers["STATUS"].Split(' ')[1];
            }
            int statusCode;
            // TryParse leaves 0 on failure, so an error whose text does not begin with a number
            // also yields status 0.
            int.TryParse((status ?? "").Split(' ')[0], out statusCode);
            response.statusCode = statusCode;
            // A missing or empty body leaves response.body unset instead of parsing an empty
            // string.
            if (wwwResponse.body != null && wwwResponse.body.Length > 0) {
                response.body = JSON.Parse(Encoding.UTF8.GetString(wwwResponse.body));
            }
            return response;
        }
    }
}
