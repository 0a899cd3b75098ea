using System;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// How an ad is shown. By default the game pauses and the result goes nowhere.
    /// </summary>
    public class ShowOptions
    {
        public ShowOptions()
        {
            pause = true;
            resultCallback = delegate { };
        }

        public bool pause { get; set; }

        public Action<ShowResult> resultCallback { get; set; }
    }
}
