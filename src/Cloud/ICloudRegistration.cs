/*
 * Registration contract: Start takes an app id and signature, the getters expose them, and
 * GetSourceId answers through a callback.
 */
using System;
using UnityEngine.Cloud;

namespace UnityEngine.Cloud
{
    internal interface ICloudRegistration {
        string appId { get; }
        string appSignature { get; }

        void GetSourceId (Action<string> resultCallback);
        void Start (string appId, string appSignature);
    }
}
