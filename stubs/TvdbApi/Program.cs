// Small working replacement of thetvdb.com's API v4 server, for runs and tests on this machine:
// it listens on 127.0.0.1 at the port given as its argument, answers from movies.json and serves
// the blank placeholder images in images/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace TvdbApi
{
    public class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string[] BaseFields = { "id", "name", "slug", "year", "runtime", "aliases", "status", "image" };
        private static readonly JavaScriptSerializer js = new JavaScriptSerializer();
        private static readonly HashSet<string> tokens = new HashSet<string>();
        private static List<Dictionary<string, object>> movies;

        public static void Main(string[] args)
        {
            HttpListener listener = Listen(int.Parse(args[0]));
            Console.WriteLine("Listening on " + listener.Prefixes.First() + "v4");
            Serve(listener);
        }

        /// <summary>
        /// Loads movies.json, its "{server}" placeholders pointing at this server, and starts listening.
        /// </summary>
        public static HttpListener Listen(int port)
        {
            string server = "http://127.0.0.1:" + port;
            movies = List(js.DeserializeObject(File.ReadAllText(Path.Combine(Folder, "movies.json")).Replace("{server}", server))).ToList();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(server + "/");
            listener.Start();
            return listener;
        }

        public static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                object data;
                try
                {
                    data = Answer(context.Request, ref status);
                }
                catch (Exception e)
                {
                    status = 500;
                    data = e.Message;
                }
                byte[] body = data as byte[] ?? Encoding.UTF8.GetBytes(js.Serialize(status == 200 ? (object)new { status = "success", data } : new { status = "failure" }));
                context.Response.StatusCode = status;
                context.Response.ContentType = data is byte[] ? "image/png" : "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The data of the answer to one request (an image's bytes for /banners/), or null with
        /// status set to the error.
        /// </summary>
        private static object Answer(HttpListenerRequest request, ref int status)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            string file = Path.Combine(Folder, "images", parts.Last());
            if (parts.Length == 2 && parts[0] == "banners" && File.Exists(file))
                return File.ReadAllBytes(file);

            if (parts.Length == 2 && parts[0] == "v4" && parts[1] == "login" && request.HttpMethod == "POST")
            {
                var login = js.Deserialize<Dictionary<string, string>>(new StreamReader(request.InputStream).ReadToEnd());
                string apikey;
                // Any non-empty apikey gets a fresh token here, unlike thetvdb.com, which accepts
                // only a registered key.
                if (login == null || !login.TryGetValue("apikey", out apikey) || string.IsNullOrEmpty(apikey))
                {
                    status = 401;
                    return null;
                }
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return new { token };
            }

            string authorization = request.Headers["Authorization"] ?? "";
            if (parts[0] == "v4" && !(authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7))))
            {
                status = 401;
                return null;
            }

            if (parts.Length == 2 && parts[0] == "v4" && parts[1] == "search")
            {
                string query = request.QueryString["query"] ?? "", year = request.QueryString["year"];
                // Without type=movie this finds nothing, whereas thetvdb.com then searches all
                // record types; a hit here is any movie whose name or alias contains the query,
                // ignoring case.
                return movies.Where(m => request.QueryString["type"] == "movie" && (year == null || (string)m["year"] == year)
                        && List(m["aliases"]).Select(a => a["name"]).Concat(new[] { m["name"] })
                            .Any(n => ((string)n).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(m => new { tvdb_id = m["id"].ToString(), name = m["name"], year = m["year"], type = "movie" }).ToList();
            }

            if (parts.Length == 4 && parts[0] == "v4" && parts[1] == "search" && parts[2] == "remoteid")
            {
                return movies.Where(m => List(m["remoteIds"]).Any(r => (string)r["id"] == parts[3]))
                    .Select(m => new { movie = BaseRecord(m) }).ToList();
            }

            var movie = parts.Length >= 3 && parts[0] == "v4" && parts[1] == "movies" ? movies.FirstOrDefault(m => m["id"].ToString() == parts[2]) : null;
            if (movie != null && parts.Length == 3)
                return BaseRecord(movie);
            if (movie != null && parts.Length == 4 && parts[3] == "extended")
                return movie.Where(f => f.Key != "translations" || request.QueryString["meta"] == "translations").ToDictionary(f => f.Key, f => f.Value);

            status = 404;
            return null;
        }

        private static Dictionary<string, object> BaseRecord(Dictionary<string, object> movie)
        {
            return BaseFields.Where(movie.ContainsKey).ToDictionary(f => f, f => movie[f]);
        }

        private static IEnumerable<Dictionary<string, object>> List(object list)
        {
            return ((IEnumerable)list).Cast<Dictionary<string, object>>();
        }
    }
}
