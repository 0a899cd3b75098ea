// Stands in for the ad service: it registers sources, hands out ad descriptions whose images it
// serves as blank placeholders, and prints and keeps each event. It is not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class AdServer
{
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly List<string> m_Events = new List<string>();
    private int m_LastId;

    /// <summary>
    /// Listens on 127.0.0.1 at the port once started. It knows one app id and signature, and
    /// holds adCount ads (-1: no end).
    /// </summary>
    public AdServer(int port, string appId, string appSignature, int adCount)
    {
        url = "http://127.0.0.1:" + port;
        this.appId = appId;
        this.appSignature = appSignature;
        adsLeft = adCount;
    }

    public string url { get; private set; }

    public string appId { get; set; }

    public string appSignature { get; set; }

    public int adsLeft { get; set; }

    /// <summary>
    /// When set, the descriptions name a close image that this service does not hold.
    /// </summary>
    public bool missingImage { get; set; }

    /// <summary>
    /// Each registration, description request, impression and click, as printed.
    /// </summary>
    public string[] events
    {
        get
        {
            lock (m_Events)
            {
                return m_Events.ToArray();
            }
        }
    }

    /// <summary>
    /// Arguments: port, app id, app signature, and optionally how many ads it holds.
    /// </summary>
    public static void Main(string[] args)
    {
        var server = new AdServer(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : -1);
        server.Start();
        Console.WriteLine("Ad service stand-in listening on " + server.url);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        m_Listener.Prefixes.Add(url + "/");
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context = m_Listener.GetContext();
            Answer(context.Request, context.Response);
            context.Response.Close();
        }
    }

    private void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        if (path.StartsWith("/images/"))
        {
            Stream image = typeof(AdServer).Assembly.GetManifestResourceStream(Path.GetFileName(path));
            response.StatusCode = image == null ? 404 : 200;
            if (image != null)
            {
                image.CopyTo(response.OutputStream);
            }
            return;
        }
        string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(appId + ":" + appSignature));
        if (request.Headers["Authorization"] != "Basic " + credentials)
        {
            Record("unauthorized: " + request.HttpMethod + " " + path);
            response.StatusCode = 401;
            return;
        }
        string[] parts = path.Split('/');
        string id = parts.Length == 5 ? parts[3] : null;
        object answer;
        switch (request.HttpMethod + " " + Regex.Replace(path, "^(/service/[a-z]+/)[^/]+/", "$1{id}/"))
        {
            case "POST /service/sources":
                string sourceId = "source-" + Interlocked.Increment(ref m_LastId);
                Record("registered: " + sourceId);
                answer = new { source_id = sourceId };
                break;
            case "GET /service/sources/{id}/interstitial":
                Record("interstitial for " + id + ", attempt " + request.Headers["X-Unity-Ads-AttemptCount"]);
                if (adsLeft == 0)
                {
                    response.StatusCode = 203;
                    answer = new { message = "No ad is left" };
                    break;
                }
                if (adsLeft > 0)
                {
                    adsLeft--;
                }
                answer = Description("interstitial-" + Interlocked.Increment(ref m_LastId));
                break;
            case "POST /service/interstitials/{id}/impression":
            case "POST /service/interstitials/{id}/click":
                string body = new StreamReader(request.InputStream).ReadToEnd();
                Record(Path.GetFileName(path) + " of " + id + " from " + JObject.Parse(body)["source_id"]);
                answer = new { };
                break;
            default:
                response.StatusCode = 404;
                return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
        response.ContentType = "application/json";
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// A creative for each display class and orientation; the close image sits in the frame's top
    /// right corner.
    /// </summary>
    private object Description(string interstitialId)
    {
        var creatives = new List<object>();
        foreach (string displayClass in new[] { "tablet", "phone" })
        {
            foreach (string orientation in new[] { "landscape", "portrait" })
            {
                bool landscape = orientation == "landscape";
                creatives.Add(new
                {
                    orientation = orientation,
                    display_class = displayClass,
                    @base = Image(displayClass, "base-" + orientation, 0, 0),
                    frame = Image(displayClass, "frame-" + orientation, 0, 0),
                    close = Image(displayClass, missingImage ? "missing" : "close", landscape ? 140 : 90, landscape ? 90 : 140)
                });
            }
        }
        return new { interstitial_id = interstitialId, target_url = "market://details?id=com.example.game", creatives = creatives };
    }

    private object Image(string displayClass, string name, int x, int y)
    {
        return new { offset = new { x = x, y = y }, scale = 1, url = url + "/images/" + displayClass + "/" + name + ".png" };
    }

    private void Record(string message)
    {
        Console.WriteLine(message);
        lock (m_Events)
        {
            m_Events.Add(message);
        }
    }
}
