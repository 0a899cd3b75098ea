/*
 * Names the three interstitial events that can be reported: displayed, closed and clicked.
 */
using UnityEngine;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    internal enum InterstitialEventType
	{
		Displayed,
		Closed,
		Clicked
	}
}
