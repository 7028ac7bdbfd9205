/*
 * Supplies movie details, cover art and backdrops from TheTVDB to the MovingPictures plugin, and
 * registers itself as a data source when MediaPortal starts it. Get looks for matches in stages:
 * first by IMDb id, then by title and year, then by title alone, running each stage only if the
 * earlier ones found nothing. TVDBtoDBMovie turns each base record, plus one extended request,
 * into a DBMovieInfo. It picks values for the configured language and the local country, falling
 * back to English and "usa". GetTVDBId gives GetArtwork, GetBackdrop and Update the movie's TVDB
 * id, either the one stored for this source or one found through an IMDb search.
 */
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.MovingPictures;
using MediaPortal.Plugins.MovingPictures.Database;
using MediaPortal.Plugins.MovingPictures.DataProviders;
using MediaPortal.Plugins.MovingPictures.LocalMediaManagement;
using MediaPortal.Plugins.MovingPictures.MainUI;
using MediaPortal.Plugins.MovingPictures.Properties;
using MediaPortal.Plugins.MovingPictures.SignatureBuilders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using NLog;
using APIv4;

namespace TVDBMoviePlugin
{
    /// <summary>
    /// Works both as a MediaPortal plugin, through Start and Stop, and as the provider that Start
    /// registers. Every remote call goes through the shared APIv4.APIv4.Instance.
    /// </summary>
    public class TVDBMoviePlugin: InternalProvider, IMovieProvider, IPlugin
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public string Name
        {
            get { return "TVDB Movie Plugin"; }
        }

        public override string Author
        {
            get { return "Melsarix"; }
        }

        public string Description
        {
            get { return "Returns movie data from thetvdb.com"; }
        }

        /// <summary>
        /// Returns an empty string, as LanguageCode does. The language used for lookups is worked
        /// out on each call from the MovingPictures settings instead.
        /// </summary>
        public string Language
        {
            get { return string.Empty; }
        }

        public string LanguageCode
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// These three flags tell the host which services this provider fills: details through Get
        /// and Update, covers through GetArtwork, and backdrops through GetBackdrop.
        /// </summary>
        public bool ProvidesMoviesDetails
        {
            get { return true; }
        }

        public bool ProvidesCoverArt
        {
            get { return true; }
        }

        public bool ProvidesBackdrops
        {
            get { return true; }
        }

        public override string Version
        {
            get { return "0.0.0.1"; }
        }

        public void Start()
        {
            // Registers the provider type rather than this instance.
            DataProviderManager.GetInstance().AddSource(typeof(TVDBMoviePlugin));
        }

        public void Stop()
        {
        }

        private JavaScriptSerializer js = new JavaScriptSerializer();

        /// <summary>
        /// Returns null for a null base record; Update relies on this to report FATAL_ERROR. Every
        /// converted movie costs one further extended request, made with translations included.
        /// </summary>
        private DBMovieInfo TVDBtoDBMovie(MovieBaseRecord baseMovie, string tvdbLang, string tvdbCountry)
        {
            if (baseMovie == null)
            {
                return null;
            }

            DBMovieInfo movie = new DBMovieInfo();

            // GetTVDBId reads this stored identifier back later, so updates and artwork lookups
            // can skip the IMDb search.
            movie.GetSourceMovieInfo(this.SourceInfo).Identifier = baseMovie.Id.ToString();

            // Alternate titles come from aliases in the preferred language; English aliases are
            // used only when there are none. For example, with tvdbLang "fra" and only English
            // aliases, the English ones are added.
            if (baseMovie.Aliases != null && baseMovie.Aliases.Count(a => a.Language == tvdbLang) > 0)
                movie.AlternateTitles.AddRange(baseMovie.Aliases.Where(l => l.Language == tvdbLang).Select(a => a.Name));

            if (movie.AlternateTitles.Count == 0 && baseMovie.Aliases != null)
            {
                if (baseMovie.Aliases.Count(a => a.Language == "eng") > 0)
                    movie.AlternateTitles.AddRange(baseMovie.Aliases.Where(l => l.Language == "eng").Select(a => a.Name));
            }

            // The base name is the default title. When a translated name exists it replaces the
            // base name, which is then kept as an alternate title.
            movie.Title = baseMovie.Name;
            if (!string.IsNullOrEmpty(baseMovie.Slug) && baseMovie.Status != null && !string.IsNullOrEmpty(baseMovie.Status.RecordType))
            {
                // The details link is built only when both the slug and the status record type are
                // present, using them as two path segments.
                movie.DetailsURL = string.Format("https://thetvdb.com/{0}/{1}", baseMovie.Status.RecordType, baseMovie.Slug);
            }
            movie.Runtime = Convert.ToInt32(baseMovie.Runtime);

            movie.Year = Convert.ToInt32(baseMovie.Year);

            // All fields below are filled only when the extended request returns a record;
            // otherwise the movie keeps just the base data.
            MovieExtendedRecord movieExt = APIv4.APIv4.Instance.GetMovieExtended(baseMovie.Id, Meta.translations);

            if (movieExt != null)
            {
                if (movieExt.Translations != null && movieExt.Translations.NameTranslations != null && movieExt.Translations.NameTranslations.Count(t => t.Language == tvdbLang) > 0)
                {
                    movie.Title = movieExt.Translations.NameTranslations.FirstOrDefault(n => n.Language == tvdbLang).Name;
                    movie.AlternateTitles.Add(baseMovie.Name);
                }

                if (movieExt.Translations != null && movieExt.Translations.NameTranslations != null)
                {
                    // The English tagline is set first and replaced by the preferred-language
                    // tagline only if that one is non-empty, so an empty translation keeps the
                    // English text.
                    if (movieExt.Translations.NameTranslations.Count(t => t.Language == "eng") > 0)
                    {
                        movie.Tagline = movieExt.Translations.NameTranslations.FirstOrDefault(n => n.Language == "eng").Tagline;
                    }
                    if (movieExt.Translations.NameTranslations.Count(t => t.Language == tvdbLang) > 0 && !string.IsNullOrEmpty(movieExt.Translations.NameTranslations.FirstOrDefault(n => n.Language == tvdbLang).Tagline))
                    {
                        movie.Tagline = movieExt.Translations.NameTranslations.FirstOrDefault(n => n.Language == tvdbLang).Tagline;
                    }
                }

                if (movieExt.Translations != null && movieExt.Translations.OverviewTranslations != null)
                {
                    if (movieExt.Translations.OverviewTranslations.Count(t => t.Language == "eng") > 0)
                    {
                        movie.Summary = movieExt.Translations.OverviewTranslations.FirstOrDefault(n => n.Language == "eng").Overview;
                    }
                    // Unlike the tagline, a preferred-language overview replaces the English
                    // summary even when its text is empty.
                    if (movieExt.Translations.OverviewTranslations.Count(t => t.Language == tvdbLang) > 0)
                    {
                        movie.Summary = movieExt.Translations.OverviewTranslations.FirstOrDefault(n => n.Language == tvdbLang).Overview;
                    }
                }

                if (movieExt.Characters != null)
                {
                    // People are sorted by PeopleType, and only actors, directors and writers are
                    // kept.
                    if (movieExt.Characters.Count(t => t.PeopleType == "Actor") > 0)
                        movie.Actors.AddRange(movieExt.Characters.Where(t => t.PeopleType == "Actor").Select(y => y.PersonName));

                    if (movieExt.Characters.Count(t => t.PeopleType == "Director") > 0)
                        movie.Directors.AddRange(movieExt.Characters.Where(t => t.PeopleType == "Director").Select(y => y.PersonName));

                    if (movieExt.Characters.Count(t => t.PeopleType == "Writer") > 0)
                        movie.Writers.AddRange(movieExt.Characters.Where(t => t.PeopleType == "Writer").Select(y => y.PersonName));
                }

                if (movieExt.ContentRatings != null && movieExt.ContentRatings.Count > 0)
                {
                    // The rating comes from the local country, then from "usa". If ratings exist
                    // but neither country matches, Certification is set to an empty string. For
                    // example, a German region gives "deu", which is looked up first.
                    string certification = "";
                    if (movieExt.ContentRatings.Count(c => c.Country == tvdbCountry) > 0)
                    {
                        certification = movieExt.ContentRatings.FirstOrDefault(c => c.Country == tvdbCountry).Name;
                    }
                    else if (movieExt.ContentRatings.Count(c => c.Country == "usa") > 0)
                    {
                        certification = movieExt.ContentRatings.FirstOrDefault(c => c.Country == "usa").Name;
                    }
                    movie.Certification = certification;
                }

                // The first-release date is the default; a release listed for the local country
                // overrides it below.
                if (movieExt.First_release != null && movieExt.First_release.Date != null)
                {
                    movie.ReleaseDate = DateTime.Parse(movieExt.First_release.Date);
                }

                if (movieExt.Releases != null && movieExt.Releases.Count(r => r.Country == tvdbCountry) > 0)
                {
                    movie.ReleaseDate = DateTime.Parse(movieExt.Releases.FirstOrDefault(r => r.Country == tvdbCountry).Date);
                }

                if (movieExt.Genres != null && movieExt.Genres.Count > 0)
                {
                    movie.Genres.AddRange(movieExt.Genres.Select(g => g.Name).ToArray());
                }

                if (movieExt.Lists != null)
                {
                    if (movieExt.Lists.Count(l => l.IsOfficial) > 0)
                    {
                        movie.Collections.AddRange(movieExt.Lists.Where(l => l.IsOfficial).Select(c => c.Name));
                    }
                }

                if (movieExt.RemoteIds != null)
                {
                    // The first remote id of type 2 is stored as the movie's ImdbID.
                    if (movieExt.RemoteIds.Count(t => t.Type == 2) > 0)
                    {
                        movie.ImdbID = movieExt.RemoteIds.FirstOrDefault(t => t.Type == 2).Id;
                    }
                }

                // Languages are stored pipe-separated, for example "eng|fra".
                if (movieExt.Spoken_languages != null)
                    movie.Language = string.Join("|", movieExt.Spoken_languages.ToArray());

                // Studios are merged from three lists in order: studios, production companies,
                // then studio companies. Names already in movie.Studios are skipped.
                if (movieExt.Studios != null && movieExt.Studios.Count > 0 && movieExt.Studios.Count(c => !movie.Studios.Contains(c.Name)) > 0)
                {
                    movie.Studios.AddRange(movieExt.Studios.Where(c => !movie.Studios.Contains(c.Name)).Select(s => s.Name));
                }

                if (movieExt.Companies != null)
                {
                    if (movieExt.Companies.Production != null && movieExt.Companies.Production.Count > 0 && movieExt.Companies.Production.Count(c => !movie.Studios.Contains(c.Name)) > 0)
                    {
                        movie.Studios.AddRange(movieExt.Companies.Production.Where(c => !movie.Studios.Contains(c.Name)).Select(s => s.Name));
                    }

                    if (movieExt.Companies.Studio != null && movieExt.Companies.Studio.Count > 0 && movieExt.Companies.Studio.Count(c => !movie.Studios.Contains(c.Name)) > 0)
                    {
                        movie.Studios.AddRange(movieExt.Companies.Studio.Where(c => !movie.Studios.Contains(c.Name)).Select(s => s.Name));
                    }
                }
            }

            return movie;
        }

        /// <summary>
        /// Returns an empty list when no stage finds anything. Search results carry only an id, so
        /// each title hit costs a base request plus the extended request inside TVDBtoDBMovie.
        /// </summary>
        public List<DBMovieInfo> Get(MovieSignature movieSignature)
        {
            List<DBMovieInfo> matchedMovies = new List<DBMovieInfo>();
            // The provider language code is turned into its three-letter ISO name (for example,
            // "de" becomes "deu"). The region comes from the machine's settings and is
            // lower-cased, so "DEU" becomes "deu", to compare with TVDB country codes such as
            // "usa".
            string tvdbLang = CultureInfo.GetCultureInfo(MovingPicturesCore.Settings.DataProviderLanguageCode).ThreeLetterISOLanguageName;
            string tvdbCountry = RegionInfo.CurrentRegion.ThreeLetterISORegionName.ToLowerInvariant();

            if (movieSignature.ImdbId != null)
            {
                var results = APIv4.APIv4.Instance.GetSearchResultsByRemoteId(movieSignature.ImdbId);
                foreach (SearchByRemoteIdResult result in results)
                {
                    if (result != null && result.Movie != null)
                    {
                        matchedMovies.Add(TVDBtoDBMovie(result.Movie, tvdbLang, tvdbCountry));
                    }
                }
            }
            // The title-and-year search is skipped when the signature's year is 0, so the
            // title-only search runs next.
            if (matchedMovies.Count == 0 && movieSignature.Year != 0)
            {
                var resultsWithYear = APIv4.APIv4.Instance.GetSearchResults(movieSignature.Title, "movie", movieSignature.Year);
                foreach (SearchResult resultWithYear in resultsWithYear)
                {
                    MovieBaseRecord baseMovieWithYear = APIv4.APIv4.Instance.GetMovieBase(Convert.ToInt32(resultWithYear.Tvdb_id));
                    if (baseMovieWithYear != null)
                    {
                        matchedMovies.Add(TVDBtoDBMovie(baseMovieWithYear, tvdbLang, tvdbCountry));
                    }
                }
            }
            if (matchedMovies.Count == 0)
            {
                var resultsWithoutYear = APIv4.APIv4.Instance.GetSearchResults(movieSignature.Title, "movie");
                foreach (SearchResult resultWithoutYear in resultsWithoutYear)
                {
                    MovieBaseRecord baseMovieWithoutYear = APIv4.APIv4.Instance.GetMovieBase(Convert.ToInt32(resultWithoutYear.Tvdb_id));
                    if (baseMovieWithoutYear != null)
                    {
                        matchedMovies.Add(TVDBtoDBMovie(baseMovieWithoutYear, tvdbLang, tvdbCountry));
                    }
                }
            }

            return matchedMovies;
        }

        /// <summary>
        /// Returns null when there is neither a stored identifier nor an IMDb match; each caller
        /// treats null as failure.
        /// </summary>
        private string GetTVDBId(DBMovieInfo movie)
        {
            DBSourceMovieInfo sourceMovie = movie.GetSourceMovieInfo(this.SourceInfo);

			if (sourceMovie != null && sourceMovie.Identifier != null)
			{  
				return sourceMovie.Identifier;
			}

            // IMDb ids shorter than nine characters after trimming are not searched. Only the
            // first remote-id result is used.
            if (movie.ImdbID != null && movie.ImdbID.Trim().Length >= 9)
            {
                var results = APIv4.APIv4.Instance.GetSearchResultsByRemoteId(movie.ImdbID.Trim());

                if (results != null && results.Count > 0 && results.FirstOrDefault().Movie != null)
                {
                    return results.FirstOrDefault().Movie.Id.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the host reports SUCCESS for loading the cover from the extended
        /// record's Image URL.
        /// </summary>
        public bool GetArtwork(DBMovieInfo movie)
        {
            if (movie == null)
            {
                return false;
            }

            string tvdbID = GetTVDBId(movie);

            if (tvdbID == null)
            {
                return false;
            }
            
            // This extended request asks for no extra meta, since only artwork fields are read.
            MovieExtendedRecord movieExt = APIv4.APIv4.Instance.GetMovieExtended(Convert.ToInt32(tvdbID));

            if (movieExt != null && !string.IsNullOrEmpty(movieExt.Image))
            {
                if (movie.AddCoverFromURL(movieExt.Image) == MovieResources.ImageLoadResults.SUCCESS)
                    return true;
            }

            return false;
        }

        public bool GetBackdrop(DBMovieInfo movie)
        {
            if (movie == null)
            {
                return false;
            }
            // If a backdrop path is already set, the method returns true without any remote call.
            if (movie.BackdropFullPath.Trim().Length > 0)
            {
                return true;
            }

            string tvdbID = GetTVDBId(movie);

            if (tvdbID == null)
            {
                return false;
            }

            string tvdbLang = CultureInfo.GetCultureInfo(MovingPicturesCore.Settings.DataProviderLanguageCode).ThreeLetterISOLanguageName;
            string tempImage = "";

            MovieExtendedRecord movieExt = APIv4.APIv4.Instance.GetMovieExtended(Convert.ToInt32(tvdbID));
            if (movieExt != null && movieExt.Artworks != null)
            {
                // Artworks of type 15 are the backdrop candidates. The first one in the preferred
                // language wins; otherwise the first candidate of any language is used.
                if (movieExt.Artworks.Count(a => a.Type == 15) > 0)
                {
                    ICollection<ArtworkBaseRecord> backdrops = movieExt.Artworks.Where(a => a.Type == 15).ToArray();

                    if (backdrops.Count(a => a.Language == tvdbLang)>0)
                    {
                        tempImage = backdrops.FirstOrDefault(a => a.Language == tvdbLang).Image;
                    }
                    else
                    {
                        tempImage = backdrops.FirstOrDefault().Image;
                    }
                    if (movie.AddBackdropFromURL(tempImage) == MovieResources.ImageLoadResults.SUCCESS)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns MOVIE_MISSING_IDENTIFIER when no TVDB id can be found, and FATAL_ERROR for a
        /// null movie or a base record that cannot be converted.
        /// </summary>
        public UpdateResults Update(DBMovieInfo movie)
        {
            string tvdbLang = CultureInfo.GetCultureInfo(MovingPicturesCore.Settings.DataProviderLanguageCode).ThreeLetterISOLanguageName;
            string tvdbCountry = RegionInfo.CurrentRegion.ThreeLetterISORegionName.ToLowerInvariant();

            if (movie == null)
            {
                return UpdateResults.FATAL_ERROR;
            }

            string tvdbID = GetTVDBId(movie);

            if (tvdbID == null)
            {
                return UpdateResults.MOVIE_MISSING_IDENTIFIER;
            }
            
            MovieBaseRecord newTvdb = APIv4.APIv4.Instance.GetMovieBase(Convert.ToInt32(tvdbID));
            // A null base record makes TVDBtoDBMovie return null, which ends in FATAL_ERROR below.
            DBMovieInfo newMovie = TVDBtoDBMovie(newTvdb, tvdbLang, tvdbCountry);

            if (newMovie != null)
            {
                // The resolved id is stored on the movie, so later updates and artwork calls read
                // it directly. CopyUpdatableValues then merges the fresh data into the existing
                // record.
                movie.GetSourceMovieInfo(SourceInfo).Identifier = tvdbID;
                movie.CopyUpdatableValues(newMovie);
                return UpdateResults.SUCCESS;
            }

            return UpdateResults.FATAL_ERROR;
        }
    }
}
