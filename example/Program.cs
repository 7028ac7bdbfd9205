// The example host: does the host's part (MediaPortal starts the plug-in, Moving Pictures asks it
// for a movie) and prints what the plug-in answers.
// Usage: Example.exe [--lang CODE] TITLE [YEAR] [IMDB-ID]
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.MovingPictures;
using MediaPortal.Plugins.MovingPictures.Database;
using MediaPortal.Plugins.MovingPictures.DataProviders;
using MediaPortal.Plugins.MovingPictures.SignatureBuilders;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Reads the signature from the arguments, starts the plug-in as MediaPortal would, runs
        /// one search through the registered provider and prints every field of each match; the
        /// first match then also goes through Update, cover art and backdrop.
        /// </summary>
        public static void Main(string[] args)
        {
            List<string> words = args.ToList();
            // The language option counts only as the first two words: "--lang de Heat 1995" sets
            // "de" and leaves "Heat 1995".
            if (words.Count > 1 && words[0] == "--lang")
            {
                MovingPicturesCore.Settings.DataProviderLanguageCode = words[1];
                words.RemoveRange(0, 2);
            }
            // With no words left the title is null, so the provider gets an empty signature.
            MovieSignature signature = new MovieSignature { Title = words.FirstOrDefault() };
            foreach (string word in words.Skip(1))
            {
                // After the title, a word starting with tt becomes the IMDb id and any other word
                // the year; int.Parse throws on a word that is neither, and a later word of either
                // kind replaces an earlier one.
                if (word.StartsWith("tt"))
                    signature.ImdbId = word;
                else
                    signature.Year = int.Parse(word);
            }

            IPlugin plugin = new TVDBMoviePlugin.TVDBMoviePlugin();
            plugin.Start();
            // Start adds the plug-in to the manager's sources; Single throws unless it is the only
            // one.
            IMovieProvider provider = DataProviderManager.GetInstance().MovieSources.Single();
            // The plug-in's source record is the key under which each movie keeps its thetvdb.com
            // identifier, read below through GetSourceMovieInfo.
            DBSourceInfo source = ((InternalProvider)provider).SourceInfo;

            List<DBMovieInfo> movies = provider.Get(signature);
            if (movies.Count == 0)
                Console.WriteLine("No match for \"{0}\"", signature.Title ?? signature.ImdbId);
            foreach (DBMovieInfo movie in movies)
            {
                Console.WriteLine("Identifier:       " + movie.GetSourceMovieInfo(source).Identifier);
                Console.WriteLine("Title:            " + movie.Title);
                Console.WriteLine("Alternate titles: " + string.Join(", ", movie.AlternateTitles));
                Console.WriteLine("Year:             " + movie.Year);
                Console.WriteLine("Runtime:          " + movie.Runtime);
                Console.WriteLine("Tagline:          " + movie.Tagline);
                Console.WriteLine("Summary:          " + movie.Summary);
                Console.WriteLine("Actors:           " + string.Join(", ", movie.Actors));
                Console.WriteLine("Directors:        " + string.Join(", ", movie.Directors));
                Console.WriteLine("Writers:          " + string.Join(", ", movie.Writers));
                Console.WriteLine("Certification:    " + movie.Certification);
                Console.WriteLine("Release date:     " + movie.ReleaseDate.ToString("yyyy-MM-dd"));
                Console.WriteLine("Genres:           " + string.Join(", ", movie.Genres));
                Console.WriteLine("Collections:      " + string.Join(", ", movie.Collections));
                Console.WriteLine("IMDb id:          " + movie.ImdbID);
                Console.WriteLine("Language:         " + movie.Language);
                Console.WriteLine("Studios:          " + string.Join(", ", movie.Studios));
                Console.WriteLine("Details URL:      " + movie.DetailsURL);
                Console.WriteLine();
            }

            if (movies.Count > 0)
            {
                DBMovieInfo first = movies[0];
                // Update refreshes the first match from its stored identifier; the image calls
                // print true or false, then the saved file's path, which stays empty when no image
                // was stored.
                Console.WriteLine("Update:           " + provider.Update(first));
                Console.WriteLine("Cover art:        " + provider.GetArtwork(first) + " " + first.CoverFullPath);
                Console.WriteLine("Backdrop:         " + provider.GetBackdrop(first) + " " + first.BackdropFullPath);
            }
            plugin.Stop();
        }
    }
}
