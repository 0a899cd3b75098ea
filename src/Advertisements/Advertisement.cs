/*
 * Sets up the ad pipeline and shows ads through static members. Initialize builds one chain of
 * collaborators: log, REST provider, cloud registration, ApiClient, InterstitialDownloaderProvider
 * and InterstitialProvider. They share one in-memory store and one playback environment, and
 * Initialize then applies the stored prefetch count, which starts background downloads. Show takes
 * a ready interstitial from the provider's queue, picks a creative that fits the current
 * environment, reports the impression, optionally freezes game time and hands rendering to a
 * CreativeDisplayer. The displayer's callback undoes the pause, clears showing, follows a click
 * and reports the result. Show relies on Initialize having run first.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using UnityEngine.Cloud;
    public static class Advertisement
    {
        private static ApiClient s_Client;
        /// <summary>
        /// Holds the prefetch count set before Initialize; it starts at 1, is what the getter
        /// reports until then, and is handed to the provider at the end of Initialize.
        /// </summary>
        private static int s_PreInitializePrefetchCount = 1;

        private static PlaybackEnvironment s_PlaybackEnvironment;

        private static IFileStore s_Store;
        private static InterstitialProvider s_InterstitialProvider;
        private static ILog s_Log;

        public static int prefetchCount
        {
            get
            {
                return s_InterstitialProvider == null
                    ? s_PreInitializePrefetchCount
                    : s_InterstitialProvider.prefetchCount;
            }
            set
            {
                // After Initialize the value goes straight to the provider, whose setter starts
                // downloading when it is above zero.
                if (s_InterstitialProvider != null)
                {
                    s_InterstitialProvider.prefetchCount = value;
                }
                else
                {
                    s_PreInitializePrefetchCount = value;
                }
            }
        }

        public static int availableCount
        {
            // Zero before Initialize; afterwards the number of fully downloaded interstitials
            // waiting in the provider's queue.
            get { return s_InterstitialProvider == null ? 0 : s_InterstitialProvider.availableCount; }
        }

        /// <summary>
        /// True from just before the displayer is created until its result callback runs.
        /// </summary>
        public static bool showing { get; private set; }

        internal static PlaybackEnvironment playbackEnvironment
        {
            get { return s_PlaybackEnvironment; }
            set
            {
                // The downloader provider keeps the environment object it received in Initialize,
                // so a value assigned here changes the creative check in Show but not the form
                // factor used to choose downloads; Initialize also overwrites any value set before
                // it.
                if (Application.isEditor)
                {
                    s_PlaybackEnvironment = value;
                }
                else
                {
                    s_Log.LogError("Ignoring request to set a playback environment when not running in the editor");
                }
            }
        }

        public static void Show()
        {
            Show(new ShowOptions());
        }

        public static void Show(ShowOptions options)
        {
            // Checked up front because Provide dequeues and would throw on an empty queue; the
            // caller still receives a Failed result.
            if (s_InterstitialProvider.availableCount == 0)
            {
                s_Log.LogError("Advertisement.Show() was called while .availableCount was 0");
                options.resultCallback(ShowResult.Failed);
                return;
            }
            InterstitialDescription description = s_InterstitialProvider.Provide();

            CreativeDescription creative = null;
            // Every creative is tested, so when several fit, the last compatible one in the list
            // is used.
            foreach (CreativeDescription thisCreative in description.creatives)
            {
                if (thisCreative.IsCurrentlyCompatibleWith(s_PlaybackEnvironment))
                {
                    creative = thisCreative;
                }
            }

            if (creative == null)
            {
                s_Log.LogError("No creative is compatible with the current playback environment");
                options.resultCallback(ShowResult.Failed);
                return;
            }

            // The impression is reported before anything is drawn, so it is sent even if the
            // displayer then fails to load its textures.
            s_Client.SendImpression(InterstitialEventType.Displayed, description.id);

            // Runs when display ends, whatever the result: restores the time scale if this call
            // paused it, clears showing, and on Clicked reports the click and opens the target URL
            // before passing the result on.
            Action<ShowResult> showFinished = (ShowResult showResult) =>
            {
                if (options.pause)
                {
                    ResumeGame();
                }

                showing = false;

                if (showResult == ShowResult.Clicked)
                {
                    s_Client.SendImpression(InterstitialEventType.Clicked, description.id);
                    Application.OpenURL(description.targetUrl);
                }

                options.resultCallback(showResult);
            };
            // Pausing and setting showing happen before the displayer is built, because its
            // constructor can report Failed at once and the callback above must find them in place
            // to undo them.
            if (options.pause)
            {
                PauseGame();
            }

            showing = true;
            new CreativeDisplayer(creative, s_Store, new TextureCreator(s_Log), showFinished).Start();
        }

        /// <summary>
        /// Attempts to register and initialize the app with the Advertising Network.
        /// </summary>
        /// <param name="appId">Your App's unique id, as generated by the Ad Network when setting up your game.</param>
        /// <param name="appSignature">Your App's signature, as generated by the Ad Network when setting up your game.</param>
        public static void Initialize(string appId, string appSignature)
        {
            if (Cloud.CloudRegistration.started)
            {
                throw new Exception("Cannot call Initialize() when you've already called CloudRegistration.Start()");
            }

            // Each Initialize call replaces every static collaborator, starting from a default
            // playback environment.
            s_PlaybackEnvironment = PlaybackEnvironment.CreateDefault();
            s_Log = new Log();
            var restProvider = new RestProvider(s_Log);
            var registration = Cloud.CloudRegistration.SetupSingleton(restProvider);
            // The same registration object goes to ApiClient, which reads the app id, signature
            // and source id from it for every request.
            registration.Start(appId, appSignature);

            s_Client = new ApiClient(restProvider, registration, s_Log);
            s_Store = new MemoryStore();
            var downloaderProvider = new InterstitialDownloaderProvider(s_Client, new FileDownloaderProvider(new WWWCreator()), s_PlaybackEnvironment, s_Store, s_Log);
            s_InterstitialProvider = new InterstitialProvider(downloaderProvider);
            // Applied last, since a positive count makes the provider start downloading at once
            // through the chain built above.
            s_InterstitialProvider.prefetchCount = s_PreInitializePrefetchCount;
        }
        
        /// <summary>
        /// Time scale in effect before PauseGame, put back by ResumeGame. Displayer timing uses
        /// realtimeSinceStartup, so its fades still run while the time scale is 0.
        /// </summary>
        private static float s_SavedTimeScale;

        private static void PauseGame()
        {
            s_SavedTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }

        private static void ResumeGame()
        {
            Time.timeScale = s_SavedTimeScale;
        }

    }
}
