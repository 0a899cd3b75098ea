/*
 * Start sends the app id and signature as the request's user name and password to the sources
 * endpoint under CLOUD_APP_URL, and OnRegistered keeps the source_id from the reply. Callers of
 * GetSourceId that arrive while that post is in flight wait in m_Waiting, and the one reply
 * answers all of them, so no second registration is sent in the meantime. SetupSingleton gives
 * every caller the instance made with the first rest provider it was passed, and ignores any later
 * one.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Cloud
{
    /// <summary>
    /// Registers the app with the service, which answers with the source id that every later
    /// request carries. A failed registration is tried again on the next GetSourceId.
    /// </summary>
    internal class CloudRegistration : ICloudRegistration
    {
        /// <summary>
        /// The service's base address, from the environment variable CLOUD_APP_URL.
        /// </summary>
        internal static readonly string s_AppUrl = Environment.GetEnvironmentVariable("CLOUD_APP_URL");

        private static CloudRegistration s_Instance;

        private readonly IRestProvider m_RestProvider;
        private readonly ILog m_Log = new Log();
        private readonly List<Action<string>> m_Waiting = new List<Action<string>>();
        private bool m_Started;
        /// <summary>
        /// True from the post until its reply, so GetSourceId queues its caller instead of posting
        /// again.
        /// </summary>
        private bool m_Registering;
        private string m_SourceId;

        internal CloudRegistration(IRestProvider restProvider)
        {
            m_RestProvider = restProvider;
        }

        public static bool started { get; private set; }

        public string appId { get; private set; }

        public string appSignature { get; private set; }

        public static CloudRegistration SetupSingleton(IRestProvider restProvider)
        {
            if (s_Instance == null)
            {
                s_Instance = new CloudRegistration(restProvider);
            }
            return s_Instance;
        }

        public void Start(string appId, string appSignature)
        {
            if (m_Started)
            {
                // A second Start on the same instance throws even when the first registration
                // failed; retries go through GetSourceId instead.
                throw new InvalidOperationException("CloudRegistration.Start() was already called");
            }
            m_Started = true;
            started = true;
            this.appId = appId;
            this.appSignature = appSignature;
            Register();
        }

        /// <summary>
        /// Answers at once when the id is known, else once the registration in flight ends: null
        /// when it failed.
        /// </summary>
        public void GetSourceId(Action<string> resultCallback)
        {
            if (m_SourceId != null)
            {
                resultCallback(m_SourceId);
                return;
            }
            m_Waiting.Add(resultCallback);
            if (!m_Registering)
            {
                Register();
            }
        }

        private void Register()
        {
            m_Registering = true;
            m_RestProvider.Provide().Execute(new RestParams
            {
                url = s_AppUrl + "/service/sources",
                verb = RestVerb.Post,
                acceptType = "application/json",
                username = appId,
                password = appSignature,
                resultCallback = OnRegistered
            });
        }

        private void OnRegistered(RestResponse response)
        {
            m_Registering = false;
            // A reply holding source_id counts as success whatever its status; without it, a 401
            // means the id or signature was refused, and any other status, including 0 when
            // nothing answered, is logged as it is.
            if (response.body != null && response.body.ContainsKey("source_id"))
            {
                m_SourceId = response.body.ToString("source_id");
            }
            else if (response.statusCode == 401)
            {
                m_Log.LogError("Unable to register: unknown App ID or signature");
            }
            else
            {
                m_Log.LogError("Unable to register: status " + response.statusCode);
            }
            // The list is copied and cleared before any callback runs, so a callback that calls
            // GetSourceId again after a failure joins a fresh list and starts a new post, instead
            // of changing the list being walked.
            var waiting = new List<Action<string>>(m_Waiting);
            m_Waiting.Clear();
            foreach (Action<string> resultCallback in waiting)
            {
                resultCallback(m_SourceId);
            }
        }
    }
}
