// Plain stand-in for Moving Pictures' movie database records: only the members that
// TVDBMoviePlugin and the example host call. Images are downloaded into a temporary folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MediaPortal.Plugins.MovingPictures.LocalMediaManagement;

namespace MediaPortal.Plugins.MovingPictures.Database
{
    public class DBSourceInfo
    {
    }

    public class DBSourceMovieInfo
    {
        public string Identifier;
    }

    public class DBMovieInfo
    {
        // The detail fields: CopyUpdatableValues copies every public field.
        public string Title, DetailsURL, Tagline, Summary, Certification, ImdbID, Language;
        public int Runtime, Year;
        public DateTime ReleaseDate;
        public List<string> AlternateTitles = new List<string>(), Actors = new List<string>(),
            Directors = new List<string>(), Writers = new List<string>(), Genres = new List<string>(),
            Collections = new List<string>(), Studios = new List<string>();

        public string CoverFullPath { get; private set; } = "";
        public string BackdropFullPath { get; private set; } = "";

        private readonly Dictionary<DBSourceInfo, DBSourceMovieInfo> sources = new Dictionary<DBSourceInfo, DBSourceMovieInfo>();

        public DBSourceMovieInfo GetSourceMovieInfo(DBSourceInfo source)
        {
            if (!sources.ContainsKey(source))
                sources[source] = new DBSourceMovieInfo();
            return sources[source];
        }

        public void CopyUpdatableValues(DBMovieInfo other)
        {
            foreach (var field in typeof(DBMovieInfo).GetFields())
                field.SetValue(this, field.GetValue(other));
        }

        public MovieResources.ImageLoadResults AddCoverFromURL(string url)
        {
            string path = Download(url);
            if (path == null)
                return MovieResources.ImageLoadResults.FAILED;
            CoverFullPath = path;
            return MovieResources.ImageLoadResults.SUCCESS;
        }

        public MovieResources.ImageLoadResults AddBackdropFromURL(string url)
        {
            string path = Download(url);
            if (path == null)
                return MovieResources.ImageLoadResults.FAILED;
            BackdropFullPath = path;
            return MovieResources.ImageLoadResults.SUCCESS;
        }

        private static string Download(string url)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), "MovingPictures");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
                using (WebClient web = new WebClient())
                    web.DownloadFile(url, path);
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
