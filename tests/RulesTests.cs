/*
 * Runs xunit tests against the shared Service fixture, wiring real RestProvider,
 * CloudRegistration, ApiClient and InterstitialProvider objects to the local AdServer. Each test
 * starts work that answers through callbacks, then pumps frames with Service.RunFramesUntil until
 * the callback has fired. It then checks the results or the event strings the server records. Some
 * tests change fields on the shared server and set them back afterwards, so later tests and
 * Advertisement see the fixture's settings. The Prefetch helper returns only the events logged
 * after its own registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

/// <summary>
/// The rules and error paths that the jobs rest on, through the real classes.
/// </summary>
[Collection("Service")]
public class RulesTests
{
    /// <summary>
    /// Every class in the "Service" collection receives this same fixture instance, so its server
    /// and its events list are shared across tests.
    /// </summary>
    private readonly Service m_Service;

    public RulesTests(Service service)
    {
        m_Service = service;
    }

    [Fact]
    public void JsonReadsAndWritesNestedObjectsArraysAndNumbers()
    {
        // The text has no spaces, so the round-trip check at the end expects serialization to keep
        // key order and number text (3, 1.5, -2) exactly.
        string text = "{\"id\":\"a\",\"count\":3,\"scale\":1.5,\"offset\":{\"x\":-2},\"items\":[{\"n\":1},{\"n\":2}]}";
        JSON json = JSON.Parse(text);
        Assert.Equal("a", json.ToString("id"));
        Assert.Equal(3, json.ToInt("count"));
        Assert.Equal(1.5f, json.ToFloat("scale"));
        Assert.Equal(-2, json.ToJSON("offset").ToInt("x"));
        Assert.Equal(2, json.ToArray<JSON>("items")[1].ToInt("n"));
        Assert.Equal(text, json.ToString());

        var description = new InterstitialDescription { id = "i", targetUrl = "t" };
        // The serialized names differ from the field names, and a description with no creatives
        // added still writes an empty creatives array.
        Assert.Equal("{\"interstitial_id\":\"i\",\"target_url\":\"t\",\"creatives\":[]}", description.ToJSON());
    }

    [Fact]
    public void ApiClientFetchesADescriptionAndSendsEventsUnderTheSourceId()
    {
        var log = new Log();
        var restProvider = new RestProvider(log);
        var registration = new CloudRegistration(restProvider);
        registration.Start(Service.kAppId, Service.kAppSignature);
        var client = new ApiClient(restProvider, registration, log);
        InterstitialDescriptionDownloadResult result = null;
        // The description arrives on a later frame. RunFramesUntil gives up after ten seconds,
        // which would leave result null and make the next line throw.
        client.DownloadInterstitialDescription(1, r => result = r);
        Service.RunFramesUntil(() => result != null);

        InterstitialDescription description = result.interstitialDescription;
        Assert.Equal(4, description.creatives.Count);
        CreativeDescription creative = description.creatives[0];
        Assert.Equal(FormFactor.Tablet, creative.formFactor);
        Assert.Equal(ScreenOrientation.Landscape, creative.orientation);
        // The expected url is built from the server's url, so the check holds whatever port
        // FreePort picked.
        Assert.Equal(m_Service.server.url + "/images/tablet/base-landscape.png", creative.baseImage.url);
        Assert.Equal(140, creative.closeImage.offsetX);

        string sourceId = null;
        // The source id comes from the same registration the client uses, so the expected event
        // strings name the source the client sends under.
        registration.GetSourceId(id => sourceId = id);
        client.SendImpression(InterstitialEventType.Displayed, description.id);
        client.SendImpression(InterstitialEventType.Clicked, description.id);
        string click = "click of " + description.id + " from " + sourceId;
        // The wait ends on the click event. Both events were sent before it, and each is then
        // checked with Contains.
        Service.RunFramesUntil(() => m_Service.server.events.Contains(click));
        Assert.Contains("impression of " + description.id + " from " + sourceId, m_Service.server.events);
        Assert.Contains(click, m_Service.server.events);
    }

    [Fact]
    public void NothingAnsweringGivesStatusZeroAndNoBody()
    {
        RestResponse response = null;
        // FreePort gives a port whose listener has just stopped, so nothing answers. The provider
        // still calls back, with status 0 and a null body.
        new RestProvider(new Log()).Provide().Execute(new RestParams { url = "http://127.0.0.1:" + Service.FreePort(), resultCallback = r => response = r });
        Service.RunFramesUntil(() => response != null);
        Assert.Equal(0, response.statusCode);
        Assert.Null(response.body);
    }

    [Fact]
    public void FailedRegistrationAnswersNullAndRegistersAgainOnTheNextCall()
    {
        // The server's events cover the whole run, so rejections are counted relative to the
        // baseline taken here.
        Func<int> rejected = () => m_Service.server.events.Count(e => e == "unauthorized: POST /service/sources");
        int before = rejected();
        var registration = new CloudRegistration(new RestProvider(new Log()));
        registration.Start(Service.kAppId, "wrong");
        var answers = new List<string>();
        // Both calls are made before any frame runs. The server sees one rejected registration,
        // and each callback gets null.
        registration.GetSourceId(answers.Add);
        registration.GetSourceId(answers.Add);
        Service.RunFramesUntil(() => answers.Count == 2);
        Assert.Equal(before + 1, rejected());

        // After a failure, the next call registers again, which gives a second rejection.
        registration.GetSourceId(answers.Add);
        Service.RunFramesUntil(() => answers.Count == 3);
        Assert.Equal(new string[] { null, null, null }, answers);
        Assert.Equal(before + 2, rejected());
        // Start throws once it has been called, even if registration failed.
        Assert.Throws<InvalidOperationException>(() => registration.Start(Service.kAppId, Service.kAppSignature));
    }

    [Fact]
    public void PrefetchStopsOnFinalFailuresAndRetriesOthersUpToTheLimit()
    {
        AdServer server = m_Service.server;
        // An image that does not download is retried, with the attempt number, retryLimit + 1 times.
        string[] events = Prefetch(() => server.missingImage = true);
        // -1 is the value the fixture builds the server with.
        server.missingImage = false;
        // The text after the last space is the attempt number, so three attempts numbered from 1
        // are expected.
        Assert.Equal(new[] { "1", "2", "3" }, events.Select(e => e.Substring(e.LastIndexOf(' ') + 1)));

        // With no ads left, the description request fails without retry, leaving exactly one
        // event.
        events = Prefetch(() => server.adsLeft = 0);
        server.adsLeft = -1;
        Assert.StartsWith("interstitial for ", Assert.Single(events));

        events = Prefetch(() => server.appSignature = "changed");
        server.appSignature = Service.kAppSignature;
        // A changed signature on the server makes the ad request unauthorized, and it is not
        // retried.
        Assert.StartsWith("unauthorized: GET ", Assert.Single(events));

        var noImages = new NoImagesApiClient();
        var provider = new InterstitialProvider(new InterstitialDownloaderProvider(noImages, null, PlaybackEnvironment.CreateDefault(), new MemoryStore(), new Log()));
        provider.prefetchCount = 1;
        // No frames run here, so the request is made while prefetchCount is being set. Although
        // canRetry is true, a description with no creatives is requested only once and never
        // becomes available.
        Assert.Equal(1, noImages.requests);
        Assert.Equal(0, provider.availableCount);
    }

    /// <summary>
    /// Registers a new source, changes the service, prefetches one ad for a second and answers
    /// the service's events after the registration.
    /// </summary>
    private string[] Prefetch(Action changeService)
    {
        Service.WaitForAdvertisementPrefetch();
        var log = new Log();
        var restProvider = new RestProvider(log);
        var registration = new CloudRegistration(restProvider);
        registration.Start(Service.kAppId, Service.kAppSignature);
        string sourceId = null;
        registration.GetSourceId(id => sourceId = id);
        // Registration finishes before the service changes, so the change reaches only the ad
        // requests.
        Service.RunFramesUntil(() => sourceId != null);
        // The event count is taken as the starting index, so Skip returns just the events caused
        // by the prefetch.
        int before = m_Service.server.events.Length;
        changeService();

        var client = new ApiClient(restProvider, registration, log);
        var downloaderProvider = new InterstitialDownloaderProvider(client, new FileDownloaderProvider(new WWWCreator()), PlaybackEnvironment.CreateDefault(), new MemoryStore(), log);
        var provider = new InterstitialProvider(downloaderProvider);
        provider.prefetchCount = 1;
        DateTime end = DateTime.Now.AddSeconds(1);
        // Frames run for the full second whatever happens, giving retries time to occur before the
        // events are read.
        Service.RunFramesUntil(() => DateTime.Now > end);
        Assert.Equal(0, provider.availableCount);
        return m_Service.server.events.Skip(before).ToArray();
    }

    /// <summary>
    /// Answers within the call with a retryable description that has an empty target url and no
    /// creatives, counting each request.
    /// </summary>
    private class NoImagesApiClient : IApiClient
    {
        public int requests;

        public void DownloadInterstitialDescription(int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback)
        {
            requests++;
            var description = new InterstitialDescription { id = "no-images", targetUrl = "" };
            resultCallback(new InterstitialDescriptionDownloadResult { interstitialDescription = description, canRetry = true });
        }

        public void SendImpression(InterstitialEventType interstitialEvent, string interstitialId)
        {
        }
    }

    [Fact]
    public void PlaybackEnvironmentReadsTheScreenAndAdaptsStoreLinksInTheEditor()
    {
        // Each row holds the three values passed to Host.SetScreen, and expected gives the result
        // for the same index. The square 700 by 700 screen is expected to read as landscape.
        var screens = new[] { new[] { 640, 1136, 326 }, new[] { 420, 560, 100 }, new[] { 700, 700, 200 }, new[] { 1024, 768, 0 } };
        var expected = new[] { "Portrait Phone", "Portrait Tablet", "Landscape Phone", "Landscape Tablet" };
        for (int i = 0; i < screens.Length; i++)
        {
            Host.SetScreen(screens[i][0], screens[i][1], screens[i][2]);
            PlaybackEnvironment environment = PlaybackEnvironment.CreateDefault();
            Assert.Equal(expected[i], environment.orientation + " " + environment.formFactor);
        }
        // Restores the fixture's screen so later tests see a landscape tablet.
        Host.SetScreen(1024, 768, 132);

        var adapter = new PlaybackEnvironment();
        // In the editor, store-scheme links are rewritten to https web links, and plain http links
        // pass through unchanged.
        Assert.Equal("https://play.google.com/store/apps/details?id=a", adapter.AdaptTargetUrlToEnvironment("market://details?id=a"));
        Assert.Equal("https://apps.example.com/app/a", adapter.AdaptTargetUrlToEnvironment("itms-apps://apps.example.com/app/a"));
        Assert.Equal("http://example.com/", adapter.AdaptTargetUrlToEnvironment("http://example.com/"));
        Host.SetEditor(false);
        // Outside the editor, the store link is returned as given. The next line restores the
        // fixture's editor state.
        Assert.Equal("market://details?id=a", adapter.AdaptTargetUrlToEnvironment("market://details?id=a"));
        Host.SetEditor(true);
    }

    [Fact]
    public void ImagesThatAreNotImagesFailTheDisplayOnce()
    {
        var store = new MemoryStore();
        var creative = new CreativeDescription();
        creative.baseImage.url = "base";
        creative.frameImage.url = "frame";
        creative.closeImage.url = "close";
        // Every url the creative requires is stored with bytes that are not image data.
        foreach (string url in creative.requiredUrls)
        {
            store.PutItem(url, Encoding.UTF8.GetBytes("not an image"));
        }
        var results = new List<ShowResult>();
        new CreativeDisplayer(creative, store, new TextureCreator(new Log()), results.Add).Start();
        // Exactly one Failed result is expected, reported before Start returns even though every
        // image is bad.
        Assert.Equal(new[] { ShowResult.Failed }, results);
    }
}
