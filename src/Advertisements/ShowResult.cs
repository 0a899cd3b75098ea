/*
 * Public set of outcomes a show can report: failed, closed or clicked.
 */
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Closed,
        Clicked
    }
}
