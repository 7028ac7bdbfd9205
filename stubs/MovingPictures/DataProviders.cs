// Plain stand-in for Moving Pictures' data provider registry and provider types: only the
// members that TVDBMoviePlugin and the example host call.
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.Plugins.MovingPictures.Database;
using MediaPortal.Plugins.MovingPictures.SignatureBuilders;

namespace MediaPortal.Plugins.MovingPictures.DataProviders
{
    public enum UpdateResults { SUCCESS, FATAL_ERROR, MOVIE_MISSING_IDENTIFIER }

    public interface IMovieProvider
    {
        string Name { get; }
        string Author { get; }
        string Description { get; }
        string Version { get; }
        string Language { get; }
        string LanguageCode { get; }
        bool ProvidesMoviesDetails { get; }
        bool ProvidesCoverArt { get; }
        bool ProvidesBackdrops { get; }
        List<DBMovieInfo> Get(MovieSignature movieSignature);
        UpdateResults Update(DBMovieInfo movie);
        bool GetArtwork(DBMovieInfo movie);
        bool GetBackdrop(DBMovieInfo movie);
    }

    public abstract class InternalProvider
    {
        public abstract string Author { get; }
        public abstract string Version { get; }
        public DBSourceInfo SourceInfo { get; } = new DBSourceInfo();
    }

    public class DataProviderManager
    {
        private static readonly DataProviderManager instance = new DataProviderManager();

        public static DataProviderManager GetInstance()
        {
            return instance;
        }

        // The movie sources registered so far, one for each type.
        public List<IMovieProvider> MovieSources { get; } = new List<IMovieProvider>();

        public void AddSource(Type providerType)
        {
            if (!MovieSources.Any(p => p.GetType() == providerType))
                MovieSources.Add((IMovieProvider)Activator.CreateInstance(providerType));
        }
    }
}
