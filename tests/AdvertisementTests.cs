using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

/// <summary>
/// The jobs, through Advertisement as Initialize joins it.
/// </summary>
[Collection("Service")]
public class AdvertisementTests
{
    private readonly Service m_Service;

    public AdvertisementTests(Service service)
    {
        m_Service = service;
    }

    [Fact]
    public void InitializeRegistersAndPrefetchesAndRunsOnce()
    {
        Service.WaitForAdvertisementPrefetch();
        // Only a lower bound is checked, because tests that ran before this one may have left more
        // ads fetched.
        Assert.True(Advertisement.availableCount >= 2);
        // These indexes hold because registration happens once for the shared server, and its
        // first ad request follows it.
        Assert.Equal("registered: source-1", m_Service.server.events[0]);
        Assert.Equal("interstitial for source-1, attempt 1", m_Service.server.events[1]);
        // Assert.Throws needs exactly Exception here, not a subclass of it.
        Assert.Throws<Exception>(() => Advertisement.Initialize(Service.kAppId, Service.kAppSignature));
    }

    [Fact]
    public void PrefetchKeepsPrefetchCountAdsAndTakingOneFetchesTheNext()
    {
        Assert.Equal(2, m_Service.prefetchCountBeforeInitialize);
        Assert.Equal(0, m_Service.availableCountBeforeInitialize);
        Advertisement.prefetchCount = 3;
        Service.WaitForAdvertisementPrefetch();
        Assert.Equal(3, Advertisement.availableCount);

        Advertisement.Show(new ShowOptions { pause = false });
        // Show takes its ad at once, so the count drops from 3 to 2 before the refill.
        Assert.Equal(2, Advertisement.availableCount);
        Service.ClickTwice(3);
        Service.WaitForAdvertisementPrefetch();
        Assert.Equal(3, Advertisement.availableCount);
        Advertisement.prefetchCount = 2;
    }

    [Fact]
    public void ShowDrawsTheAdPausedAndCloseEndsItOnce()
    {
        Service.WaitForAdvertisementPrefetch();
        Func<int> impressions = () => m_Service.server.events.Count(e => e.StartsWith("impression of "));
        int before = impressions();
        var results = new List<ShowResult>();
        // A scale that is neither 0 nor 1 shows that closing restores the game's own value rather
        // than setting 1.
        Time.timeScale = 0.5f;
        Advertisement.Show(new ShowOptions { resultCallback = results.Add });
        Assert.True(Advertisement.showing);
        Assert.Equal(0, Time.timeScale);

        Host.RunFrame();
        // Background, frame, base and close, the 300 by 200 frame doubled and centred on the screen.
        Assert.Equal(4, Host.draws.Count);
        Rect frame = Host.draws[1].screenRect;
        Assert.Equal(600, frame.width);
        Assert.Equal(512, frame.x + frame.width / 2);
        // On the first frame the background is still fading in, so its alpha is under half.
        Assert.True(Host.draws[0].color.a < 0.5f);
        Service.ClickTwice(3);

        Assert.Equal(new[] { ShowResult.Closed }, results);
        Assert.False(Advertisement.showing);
        Assert.Equal(0.5f, Time.timeScale);
        Time.timeScale = 1;
        // The impression reaches the server later, so frames run until it is recorded, and the
        // next assert checks that exactly one was sent.
        Service.RunFramesUntil(() => impressions() > before);
        Assert.Equal(before + 1, impressions());
    }

    [Fact]
    public void ClickOnTheAdSendsAClickOpensTheTargetAndEndsOnce()
    {
        Service.WaitForAdvertisementPrefetch();
        Func<int> clicks = () => m_Service.server.events.Count(e => e.StartsWith("click of "));
        int before = clicks();
        var results = new List<ShowResult>();
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured to find the OpenURL line that the stubbed Application prints.
        Console.SetOut(output);
        Advertisement.Show(new ShowOptions { resultCallback = results.Add });
        Service.ClickTwice(2);
        Service.RunFramesUntil(() => clicks() > before);
        Console.SetOut(console);

        Assert.Equal(new[] { ShowResult.Clicked }, results);
        Assert.Equal(before + 1, clicks());
        string opened = "OpenURL: https://play.google.com/store/apps/details?id=com.example.game";
        Assert.Single(output.ToString().Split('\n'), line => line.Trim() == opened);
        // pause defaults to true, yet after the click timeScale is back to 1, just as after a
        // close.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ShowThatFailsReportsFailedOnceAndLeavesTheGameRunning()
    {
        Service.WaitForAdvertisementPrefetch();
        var results = new List<ShowResult>();
        var options = new ShowOptions { resultCallback = results.Add };
        PlaybackEnvironment tablet = Advertisement.playbackEnvironment;
        // The phone's images are not fetched on a tablet, so each ad's images are missing.
        Advertisement.playbackEnvironment = new PlaybackEnvironment { formFactor = FormFactor.Phone, orientation = tablet.orientation };
        int shows = 0;
        // Each failed Show still uses up its ad, so availableCount falls to 0 and the loop ends.
        while (Advertisement.availableCount > 0)
        {
            Advertisement.Show(options);
            shows++;
        }
        Advertisement.Show(options);
        // Show() with default options reports into a callback that discards the result, so only
        // the call above adds the extra Failed.
        Advertisement.Show();
        Advertisement.playbackEnvironment = tablet;

        Assert.Equal(Enumerable.Repeat(ShowResult.Failed, shows + 1), results);
        Assert.False(Advertisement.showing);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void PlaybackEnvironmentFollowsTheScreenAndIsSetInTheEditorOnly()
    {
        PlaybackEnvironment tablet = Advertisement.playbackEnvironment;
        Assert.Equal(ScreenOrientation.Landscape, tablet.orientation);
        Assert.Equal(FormFactor.Tablet, tablet.formFactor);
        Host.SetEditor(false);
        Advertisement.playbackEnvironment = new PlaybackEnvironment();
        Host.SetEditor(true);
        // Outside the editor the setter ignores the new value, so the same instance is still
        // returned.
        Assert.Same(tablet, Advertisement.playbackEnvironment);

        Service.WaitForAdvertisementPrefetch();
        Advertisement.playbackEnvironment = new PlaybackEnvironment { formFactor = FormFactor.Tablet, orientation = ScreenOrientation.Portrait };
        Advertisement.Show(new ShowOptions { pause = false });
        Host.RunFrame();
        Advertisement.playbackEnvironment = tablet;
        // The portrait creative's frame is 200 by 300.
        Assert.Equal(300, Host.draws[1].texture.height);
        // Closes the ad, so the next test starts with none showing.
        Service.ClickTwice(3);
    }
}
