// Replacement for the outside servers the app talks to: one HTTP server that is reached as an
// HTTP proxy, so requests arrive in absolute form and are routed by Request.Host and path.
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class ReplacementServer
    {
        static readonly List<string> requests = new List<string>();

        /// <summary>Absolute URLs answered so far, in order (a snapshot).</summary>
        public static IReadOnlyList<string> Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        public static void ClearRequests()
        {
            lock (requests) requests.Clear();
        }

        /// <summary>Builds, maps and starts the server on url (e.g. "http://127.0.0.1:0").</summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ReplacementServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            // Proxy-form requests carry the site's authority; let it win over any Host header.
            builder.WebHost.ConfigureKestrel(o => o.AllowHostHeaderOverride = true);

            var app = builder.Build();
            app.Run(Handle);
            app.StartAsync().Wait();
            return app;
        }

        /// <summary>The bound address, e.g. "http://127.0.0.1:40123".</summary>
        public static string Address(WebApplication app)
        {
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            return addresses.First().TrimEnd('/');
        }

        static async Task Handle(HttpContext ctx)
        {
            var req = ctx.Request;
            string raw = ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? "";
            string absolute = raw.StartsWith("/") || raw == "" ? req.Scheme + "://" + req.Host + req.Path + req.QueryString : raw;
            lock (requests) requests.Add(absolute);

            string host = req.Host.Host.ToLowerInvariant();
            string path = req.Path.Value ?? "/";
            var segs = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string last = segs.Length > 0 ? segs[^1] : "";
            var q = req.Query;

            if (host == "app-site.example" && last.EndsWith(".html"))
            {
                await Text(ctx, 200, "text/html; charset=utf-8", "<html><body>ok</body></html>");
                return;
            }

            switch (path)
            {
                case "/shopcom_keysrch.php":
                    await Xml(ctx, Shopping.Search(q["searchterm"].ToString()), "text/xml");
                    return;
                case "/shopcom_pidoffer.php":
                    await Xml(ctx, Shopping.Offers(q["pid"].ToString()), "text/xml");
                    return;
                case "/shopcom_reviews.php":
                    await Xml(ctx, Shopping.Reviews(q["pid"].ToString()), "text/xml");
                    return;
            }

            if (host.Contains(".craigslist.") && segs.Length >= 2 && segs.Length <= 3)
            {
                bool three = segs.Length == 3;
                if (segs[0] == "search")
                {
                    var f = new Listings.Filter
                    {
                        Query = q["query"].ToString(),
                        TitleOnly = q["srchType"].ToString() == "T",
                        MinAsk = Int(q["minAsk"].ToString()),
                        MaxAsk = Int(q["maxAsk"].ToString()),
                        HasPic = q["hasPic"].ToString() == "1",
                        Bedrooms = Int(q["bedrooms"].ToString()) ?? 0,
                        Tags = new[] { "addOne", "addTwo", "addThree", "addFour", "addFive" }
                            .Select(k => q[k].ToString()).Where(v => v != "" && v != "none").ToArray(),
                    };
                    await Xml(ctx, Listings.Feed(host, three ? segs[2] : null, segs[1], f), "application/rss+xml");
                    return;
                }
                if (last == "index.rss")
                {
                    await Xml(ctx, Listings.Feed(host, three ? segs[0] : null, segs[^2], new Listings.Filter()), "application/rss+xml");
                    return;
                }
                if (last.EndsWith(".html"))
                {
                    string page = Listings.Posting(host, three ? segs[0] : null, segs[^2], last[..^5]);
                    if (page != null)
                    {
                        await Text(ctx, 200, "text/html; charset=utf-8", page);
                        return;
                    }
                }
            }

            await Text(ctx, 404, "text/plain; charset=utf-8", "not found");
        }

        static int? Int(string s)
        {
            return int.TryParse(s, out int v) ? v : (int?)null;
        }

        static Task Text(HttpContext ctx, int status, string type, string body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            return ctx.Response.WriteAsync(body, new UTF8Encoding(false));
        }

        static async Task Xml(HttpContext ctx, XDocument doc, string type)
        {
            var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                doc.Save(w);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength = ms.Length;
            await ctx.Response.Body.WriteAsync(ms.ToArray());
        }

        /// <summary>Reads an embedded data file: comma separated, "..." quoting, lines starting with # skipped.</summary>
        internal static List<string[]> ReadCsv(string name)
        {
            using var stream = typeof(ReplacementServer).Assembly.GetManifestResourceStream("Server.Data." + name);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var rows = new List<string[]>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                var fields = new List<string>();
                var sb = new StringBuilder();
                bool quoted = false;
                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];
                    if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (c == '"') quoted = !quoted;
                    else if (c == ',' && !quoted) { fields.Add(sb.ToString()); sb.Clear(); }
                    else sb.Append(c);
                }
                fields.Add(sb.ToString());
                rows.Add(fields.ToArray());
            }
            return rows;
        }
    }
}
