/*
 * Turns each lookup the plug-in needs into a path under the API's base URL and sends it through
 * Call, which logs in when no token is held yet, fetches the path with that token and returns the
 * data member of the JSON envelope. Because the instance, serializer and token are shared, one
 * login serves every later call. Failures of any kind come back as null, which the list methods
 * turn into empty lists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using NLog;
using TVDBMoviePlugin.Properties;

namespace APIv4
{
    /// <summary>
    /// Client for thetvdb.com's API v4. It logs in with the Apikey resource before its first call
    /// and sends the token it gets on every call after. TVDB_API_URL overrides the base URL.
    /// </summary>
    public class APIv4
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static readonly APIv4 Instance = new APIv4();

        private JavaScriptSerializer js = new JavaScriptSerializer();
        /// <summary>
        /// Null until a login succeeds; a failed login leaves it null, so the next call tries
        /// again.
        /// </summary>
        private string token;

        private class Response<T>
        {
            public T Data { get; set; }
        }

        private static string BaseUrl
        {
            // Read on every call, so a change to the variable takes effect with the next request.
            get { return Environment.GetEnvironmentVariable("TVDB_API_URL") ?? "https://api4.thetvdb.com/v4"; }
        }

        /// <summary>
        /// Gets the data of one answer, or null when the call fails.
        /// </summary>
        private T Call<T>(string path) where T : class
        {
            try
            {
                if (token == null)
                {
                    using (WebClient login = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        login.Headers[HttpRequestHeader.ContentType] = "application/json";
                        string answer = login.UploadString(BaseUrl + "/login", js.Serialize(new { apikey = Resources.Apikey }));
                        token = js.Deserialize<Response<Dictionary<string, string>>>(answer).Data["token"];
                    }
                }
                using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    return js.Deserialize<Response<T>>(web.DownloadString(BaseUrl + path)).Data;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "thetvdb.com call {0} failed", path);
                return null;
            }
        }

        public List<SearchResult> GetSearchResults(string query, string type, int year = 0)
        {
            // Year 0 leaves the filter out; for example "Silent Harbor", "movie", 2010 gives
            // /search?query=Silent%20Harbor&type=movie&year=2010.
            string path = "/search?query=" + Uri.EscapeDataString(query) + "&type=" + type + (year != 0 ? "&year=" + year : "");
            return Call<List<SearchResult>>(path) ?? new List<SearchResult>();
        }

        public List<SearchByRemoteIdResult> GetSearchResultsByRemoteId(string remoteId)
        {
            return Call<List<SearchByRemoteIdResult>>("/search/remoteid/" + Uri.EscapeDataString(remoteId)) ?? new List<SearchByRemoteIdResult>();
        }

        public MovieBaseRecord GetMovieBase(int id)
        {
            return Call<MovieBaseRecord>("/movies/" + id);
        }

        public MovieExtendedRecord GetMovieExtended(int id, Meta? meta = null)
        {
            // Meta prints as its member name, so Meta.translations gives
            // /movies/101/extended?meta=translations for id 101.
            return Call<MovieExtendedRecord>("/movies/" + id + "/extended" + (meta != null ? "?meta=" + meta : ""));
        }
    }
}
