using UnityEngine;
using UnityEngine.Cloud;

namespace UnityEngine.Cloud
{
    internal interface IRest {
        /// <summary>
        /// All the request details are passed in as a single parameter object.
        /// </summary>
        void Execute (RestParams restParams);
    }

    internal interface IRestProvider {
        IRest Provide();
    }

    internal enum RestVerb {
        Get,
        Post
    }
}
