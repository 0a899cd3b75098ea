// The start: plays the engine's part over its stand-in (stubs/UnityEngine) and the game's part
// through the public API. Arguments: app id, app signature, and "close" or "click". The ad
// service's address comes from CLOUD_APP_URL.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;

internal static class Program
{
    private static void Main(string[] args)
    {
        Host.SetScreen(1024, 768, 132);
        Advertisement.prefetchCount = 1;
        Advertisement.Initialize(args[0], args[1]);
        RunFramesUntil(() => Advertisement.availableCount > 0);
        Console.WriteLine("availableCount: " + Advertisement.availableCount);

        var options = new ShowOptions();
        options.resultCallback = result => Console.WriteLine("Result: " + result);
        Console.WriteLine("timeScale before: " + Time.timeScale);
        Advertisement.Show(options);
        if (Advertisement.showing)
        {
            // Faded in once the background is half black.
            RunFramesUntil(() => Host.draws.Count > 0 && Host.draws[0].color.a >= 0.5f);
            Console.WriteLine("timeScale during: " + Time.timeScale);
            // Drawn bottom first: background, frame, base, close.
            Rect rect = Host.draws[args[2] == "click" ? 2 : 3].screenRect;
            Host.Click(rect.x + rect.width / 2, rect.y + rect.height / 2);
            RunFramesUntil(() => Host.draws.Count == 0);
        }
        Console.WriteLine("timeScale after: " + Time.timeScale);
    }

    private static void RunFramesUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 5)
        {
            Host.RunFrame();
            Thread.Sleep(15);
        }
    }
}
