using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The ad service stand-in that CLOUD_APP_URL points at for the whole run, and the one
/// Advertisement.Initialize that a process allows: two ads prefetched for a landscape tablet, in
/// the editor.
/// </summary>
public class Service
{
    public const string kAppId = "test-app";
    public const string kAppSignature = "test-signature";

    public Service()
    {
        server = new AdServer(FreePort(), kAppId, kAppSignature, -1);
        server.Start();
        Environment.SetEnvironmentVariable("CLOUD_APP_URL", server.url);
        Host.SetScreen(1024, 768, 132);
        Host.SetEditor(true);
        Advertisement.prefetchCount = 2;
        prefetchCountBeforeInitialize = Advertisement.prefetchCount;
        availableCountBeforeInitialize = Advertisement.availableCount;
        Advertisement.Initialize(kAppId, kAppSignature);
    }

    public AdServer server { get; private set; }

    public int prefetchCountBeforeInitialize { get; private set; }

    public int availableCountBeforeInitialize { get; private set; }

    /// <summary>
    /// A port on 127.0.0.1 that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void RunFramesUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 10)
        {
            Host.RunFrame();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Waits until Advertisement has its ads and no download in flight, so the service can be
    /// changed without touching them.
    /// </summary>
    public static void WaitForAdvertisementPrefetch()
    {
        RunFramesUntil(() => Advertisement.availableCount >= Advertisement.prefetchCount);
    }

    /// <summary>
    /// Once the ad shown has faded in, clicks the centre of one of its draws (bottom first:
    /// background, frame, base, close) in two frames, and runs until it has faded out.
    /// </summary>
    public static void ClickTwice(int drawIndex)
    {
        RunFramesUntil(() => Host.draws.Count > 0 && Host.draws[0].color.a >= 0.5f);
        Rect rect = Host.draws[drawIndex].screenRect;
        for (int i = 0; i < 2; i++)
        {
            Host.Click(rect.x + rect.width / 2, rect.y + rect.height / 2);
            Host.RunFrame();
        }
        RunFramesUntil(() => Host.draws.Count == 0);
    }
}

[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<Service>
{
}
