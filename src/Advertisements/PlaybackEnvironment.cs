using System;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// The device an ad plays on: its form factor chooses the images to fetch, and with the
    /// orientation the creative to show.
    /// </summary>
    internal class PlaybackEnvironment
    {
        private const string kMarketPrefix = "market://details?";
        private const string kAppStorePrefix = "itms-apps://";

        public FormFactor formFactor { get; set; }

        public ScreenOrientation orientation { get; set; }

        /// <summary>
        /// Reads the screen: landscape unless it is taller than wide, and a tablet from a diagonal
        /// of 7 inches or when the dpi is unknown (0).
        /// </summary>
        public static PlaybackEnvironment CreateDefault()
        {
            var environment = new PlaybackEnvironment();
            environment.orientation = Screen.width >= Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
            double diagonalInches = Math.Sqrt((double)Screen.width * Screen.width + (double)Screen.height * Screen.height) / Screen.dpi;
            environment.formFactor = Screen.dpi == 0 || diagonalInches >= 7 ? FormFactor.Tablet : FormFactor.Phone;
            return environment;
        }

        /// <summary>
        /// No store app opens a store link in the editor, so there such links become web pages.
        /// </summary>
        public string AdaptTargetUrlToEnvironment(string url)
        {
            if (!Application.isEditor)
            {
                return url;
            }
            if (url.StartsWith(kMarketPrefix))
            {
                return "https://play.google.com/store/apps/details?" + url.Substring(kMarketPrefix.Length);
            }
            if (url.StartsWith(kAppStorePrefix))
            {
                return "https://" + url.Substring(kAppStorePrefix.Length);
            }
            return url;
        }
    }
}
