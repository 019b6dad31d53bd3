// Stand-in written for this project: one small program that plays the outside servers the
// service talks to and that cannot be had here — a URL shortener, a GPS vehicle tracker, a
// reverse geocoder and a toll service (HTTP), plus a mail server (SMTP, see SmtpReceiver.cs).
// Every answer is computed from the request and the files in data/.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    public static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly ConcurrentDictionary<string, string> ShortUrls = new ConcurrentDictionary<string, string>();
        static int s_lastCode;
        static string s_baseUrl;
        static string s_dataDir;

        public static void Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8090;
            int smtpPort = args.Length > 1 ? int.Parse(args[1]) : 2525;
            string mailDir = args.Length > 2 ? args[2] : "/tmp/cbapi/mail";
            s_dataDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "data"));
            s_baseUrl = "http://127.0.0.1:" + httpPort + "/";

            new SmtpReceiver(smtpPort, mailDir).Start();
            var listener = new HttpListener();
            listener.Prefixes.Add(s_baseUrl);
            listener.Start();
            Console.WriteLine("HTTP on {0} (data {1}), SMTP on 127.0.0.1:{2} (mail to {3})", s_baseUrl, s_dataDir, smtpPort, mailDir);
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            int status = 200;
            string body, type = "application/json";
            try
            {
                if (path == "/shorten") { body = Shorten(q["url"], ref status); type = "text/plain"; }
                else if (path.StartsWith("/s/")) { body = Redirect(ctx.Response, path.Substring(3), ref status); type = "text/plain"; }
                else if (path.StartsWith("/tracker/")) body = Tracker(ctx.Request, Uri.UnescapeDataString(path.Substring(9)), ref status);
                else if (path == "/geocode") body = Geocode(q["at"], q["radius"], q["limit"], q["apiKey"], ref status);
                else if (path == "/toll") body = Toll(q["route"], q["vehicle"], q["apiKey"], ref status);
                else { status = 404; body = Error("no such route: " + path); }
            }
            catch (Exception ex) { status = 500; body = Error(ex.Message); }
            Console.WriteLine("{0} {1} -> {2}", ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, status);
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string Error(string message) => JsonConvert.SerializeObject(new { error = message });

        static JToken Data(string file)
        {
            using (var reader = new JsonTextReader(File.OpenText(Path.Combine(s_dataDir, file))) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        // --- URL shortener: GET /shorten?url=<long> -> short URL as text; GET /s/<code> -> 302 to it.
        static string Shorten(string url, ref int status)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out _)) { status = 400; return "url must be an absolute URL"; }
            string code = Convert.ToString(Interlocked.Increment(ref s_lastCode) + 1000, 16);
            ShortUrls[code] = url;
            return s_baseUrl + "s/" + code;
        }

        static string Redirect(HttpListenerResponse response, string code, ref int status)
        {
            if (!ShortUrls.TryGetValue(code, out var url)) { status = 404; return "unknown short code " + code; }
            status = 302;
            response.RedirectLocation = url;
            return url;
        }

        // --- Vehicle tracker: GET /tracker/<id> with Basic auth -> the last position held for the id.
        static string Tracker(HttpListenerRequest request, string trackerId, ref int status)
        {
            var data = Data("tracker.json");
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes((string)data["user"] + ":" + (string)data["password"]));
            if (request.Headers["Authorization"] != expected) { status = 401; return Error("Invalid credentials."); }
            var last = data["positions"].LastOrDefault(p => (string)p["tracker_id"] == trackerId);
            if (last == null) { status = 404; return Error("unknown tracker " + trackerId); }
            return new JObject { ["tracker_id"] = last["tracker_id"], ["lat"] = last["lat"], ["lng"] = last["lng"], ["local_time"] = last["local_time"] }.ToString(Formatting.None);
        }

        // --- Reverse geocoder: the known places nearest the point, within radius (or else the single nearest).
        static string Geocode(string at, string radiusText, string limitText, string apiKey, ref int status)
        {
            if (string.IsNullOrEmpty(apiKey)) { status = 401; return Error("Invalid API key."); }
            if (!TryParsePoint(at, out var lat, out var lng)) { status = 400; return Error("at must be <lat>,<lng>"); }
            double radius = double.TryParse(radiusText, NumberStyles.Float, Inv, out var r) ? r : 0;
            int limit = int.TryParse(limitText, out var l) && l > 0 ? l : 10;
            var byDistance = Data("places.json")
                .Select(p => new { p, d = Distance(lat, lng, (double)p["lat"], (double)p["lng"]) })
                .OrderBy(x => x.d).ToList();
            var chosen = byDistance.Where(x => x.d <= radius).Take(limit).ToList();
            if (chosen.Count == 0) chosen = byDistance.Take(1).ToList();
            return JsonConvert.SerializeObject(chosen.Select(x => new { Suburb = (string)x.p["Suburb"], State = (string)x.p["State"] }));
        }

        // --- Toll service: sum of the charges of the toll points within 500 m of one of the route's segments.
        static string Toll(string route, string vehicle, string apiKey, ref int status)
        {
            if (string.IsNullOrEmpty(apiKey)) { status = 401; return Error("Invalid API key."); }
            var points = (route ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => TryParsePoint(s, out var a, out var b) ? new[] { a, b } : null).ToList();
            if (points.Count < 2 || points.Any(p => p == null)) { status = 400; return Error("route must be at least two <lat>,<lng> points joined by ';'"); }
            decimal total = 0;
            foreach (var toll in Data("tolls.json"))
            {
                double tl = (double)toll["lat"], tg = (double)toll["lng"];
                bool passed = Enumerable.Range(0, points.Count - 1)
                    .Any(i => SegmentDistance(tl, tg, points[i], points[i + 1]) <= 500);
                if (passed) total += (decimal)(toll["charges"][vehicle ?? ""] ?? toll["charges"]["car"]);
            }
            return JsonConvert.SerializeObject(new { TotalCharge = total });
        }

        static bool TryParsePoint(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = (text ?? "").Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, Inv, out lat) && double.TryParse(parts[1], NumberStyles.Float, Inv, out lng)
                && Math.Abs(lat) <= 90 && Math.Abs(lng) <= 180;
        }

        const double EarthRadius = 6371000;
        static double Rad(double degrees) => degrees * Math.PI / 180;

        // Great-circle (haversine) distance in metres.
        static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double dLat = Rad(lat2 - lat1), dLng = Rad(lng2 - lng1);
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        // Distance in metres from a point to segment a-b, on a flat projection centred on the point.
        static double SegmentDistance(double lat, double lng, double[] a, double[] b)
        {
            double k = Math.Cos(Rad(lat));
            double ax = Rad(a[1] - lng) * k * EarthRadius, ay = Rad(a[0] - lat) * EarthRadius;
            double bx = Rad(b[1] - lng) * k * EarthRadius, by = Rad(b[0] - lat) * EarthRadius;
            double dx = bx - ax, dy = by - ay, len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / len2));
            return Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2));
        }
    }
}
