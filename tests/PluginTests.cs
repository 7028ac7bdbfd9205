// The plug-in's provider calls and the rules they rest on, through the plug-in as the host
// joins it, against the replacement server from stubs/TvdbApi started on a free loopback port.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.MovingPictures;
using MediaPortal.Plugins.MovingPictures.Database;
using MediaPortal.Plugins.MovingPictures.DataProviders;
using MediaPortal.Plugins.MovingPictures.SignatureBuilders;
using Xunit;

/// <summary>
/// Each test goes through the one plug-in instance that Start registered, against the replacement
/// server and its movies.json; Use sets the language and culture the mapping reads, so all tests
/// but the first call it before anything else.
/// </summary>
public class PluginTests
{
    private static readonly string Server = StartServerAndPlugin();
    private readonly TVDBMoviePlugin.TVDBMoviePlugin provider = DataProviderManager.GetInstance().MovieSources.OfType<TVDBMoviePlugin.TVDBMoviePlugin>().Single();

    private static string StartServerAndPlugin()
    {
        // Binding port 0 lets the system pick a free loopback port, which is released at once so
        // HttpListener can take it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        HttpListener listener = TvdbApi.Program.Listen(port);
        // Serve never returns, so it runs on a background thread that does not keep the test
        // process alive.
        new Thread(() => TvdbApi.Program.Serve(listener)) { IsBackground = true }.Start();
        // Set before Start, and APIv4 reads it on every call, so the plug-in talks to this server
        // rather than thetvdb.com.
        Environment.SetEnvironmentVariable("TVDB_API_URL", "http://127.0.0.1:" + port + "/v4");
        ((IPlugin)new TVDBMoviePlugin.TVDBMoviePlugin()).Start();
        return "http://127.0.0.1:" + port;
    }

    private static void Use(string language, string culture)
    {
        MovingPicturesCore.Settings.DataProviderLanguageCode = language;
        // The culture's region takes part in the mapping: with de-DE the tests expect the German
        // certification and release date, with fr-FR the US ones.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        CultureInfo.CurrentCulture.ClearCachedData();
    }

    private DBMovieInfo[] Get(string title, int year = 0, string imdbId = null)
    {
        return provider.Get(new MovieSignature { Title = title, Year = year, ImdbId = imdbId }).ToArray();
    }

    [Fact]
    public void StartRegistersThePluginAsAMovieSource()
    {
        Assert.IsType<TVDBMoviePlugin.TVDBMoviePlugin>(Assert.Single(DataProviderManager.GetInstance().MovieSources));
    }

    [Fact]
    public void GetFindsAMovieByTitleAndYear()
    {
        Use("en", "en-US");
        // The lower-case title still matches because the server compares ignoring case.
        DBMovieInfo movie = Assert.Single(Get("harbor", 2010));
        // The thetvdb.com id is kept under the plug-in's own source record.
        Assert.Equal("101", movie.GetSourceMovieInfo(provider.SourceInfo).Identifier);
        Assert.Equal("The Silent Harbor", movie.Title);
        Assert.Equal(new[] { "Anna Berg", "Tom Reed" }, movie.Actors);
        Assert.Equal(118, movie.Runtime);
        // The details page points at thetvdb.com even though the data came from the local server.
        Assert.Equal("https://thetvdb.com/movie/the-silent-harbor", movie.DetailsURL);
    }

    [Fact]
    public void GetSearchesByImdbIdElseByTitle()
    {
        Use("en", "en-US");
        // An IMDb id the database has wins over the title and year given with it.
        Assert.Equal("Glass Mountain", Assert.Single(Get("Harbor", 2010, "tt9100103")).Title);
        // A title alone returns every match, in the server's order.
        Assert.Equal(new[] { "The Silent Harbor", "Harbor Lights" }, Get("Harbor").Select(m => m.Title));
        Assert.Empty(Get("Nothing like it"));
        // An IMDb id the database lacks falls back to the title, and a year with no match to the title alone.
        Assert.Equal("The Silent Harbor", Assert.Single(Get("Harbor", 2010, "tt0000001")).Title);
        Assert.Equal(2, Get("Harbor", 2011).Length);
    }

    [Fact]
    public void MappingPrefersTheUsersLanguageAndRegion()
    {
        Use("de", "de-DE");
        DBMovieInfo movie = Get("Harbor", 2010)[0];
        Assert.Equal("Der stille Hafen", movie.Title);
        // The English name moves into the alternate titles when a German one takes its place.
        Assert.Equal(new[] { "Stiller Hafen", "The Silent Harbor" }, movie.AlternateTitles);
        Assert.Equal("Every tide brings a secret.", movie.Tagline);
        Assert.StartsWith("Ein Hafenmeister", movie.Summary);
        Assert.Equal("12", movie.Certification);
        Assert.Equal(new DateTime(2010, 4, 22), movie.ReleaseDate);
        Assert.Equal(new[] { "Harbor Collection" }, movie.Collections);
        Assert.Equal("tt9100101", movie.ImdbID);
        // Spoken languages are joined with a bar.
        Assert.Equal("eng|deu", movie.Language);
        Assert.Equal(new[] { "North Pier Pictures", "Tidewater Films" }, movie.Studios);
    }

    [Fact]
    public void MappingFallsBackToEnglishAndUsa()
    {
        Use("fr", "fr-FR");
        DBMovieInfo movie = Get("Harbor", 2010)[0];
        Assert.Equal("The Silent Harbor", movie.Title);
        // With no French data the English name and summary and the US rating and date apply.
        Assert.Equal(new[] { "Silent Harbour" }, movie.AlternateTitles);
        Assert.StartsWith("A harbor master", movie.Summary);
        Assert.Equal("PG-13", movie.Certification);
        Assert.Equal(new DateTime(2010, 3, 5), movie.ReleaseDate);
        // A record without spoken languages still maps.
        Assert.Null(Get("Glass Mountain")[0].Language);
    }

    [Fact]
    public void UpdateRefreshesAMovieFoundByGet()
    {
        Use("en", "en-US");
        DBMovieInfo movie = Get("Harbor", 2015)[0];
        // The title is spoiled first so the assertion below proves that Update rewrote it.
        movie.Title = "Old title";
        Assert.Equal(UpdateResults.SUCCESS, provider.Update(movie));
        Assert.Equal("Harbor Lights", movie.Title);
    }

    [Fact]
    public void UpdateFindsTheIdByStoredIdentifierElseImdbId()
    {
        Use("en", "en-US");
        DBMovieInfo stored = new DBMovieInfo { ImdbID = "tt9100101" };
        // Identifier 102 wins over the IMDb id, which belongs to movie 101 as the mapping test
        // shows.
        stored.GetSourceMovieInfo(provider.SourceInfo).Identifier = "102";
        Assert.Equal(UpdateResults.SUCCESS, provider.Update(stored));
        Assert.Equal("Harbor Lights", stored.Title);

        // Spaces around the IMDb id are ignored, and the id found is stored as the identifier.
        DBMovieInfo byImdb = new DBMovieInfo { ImdbID = " tt9100103 " };
        Assert.Equal(UpdateResults.SUCCESS, provider.Update(byImdb));
        Assert.Equal("Glass Mountain", byImdb.Title);
        Assert.Equal("103", byImdb.GetSourceMovieInfo(provider.SourceInfo).Identifier);

        // A movie with neither identifier nor IMDb id, and a null movie, give the two failure
        // results.
        Assert.Equal(UpdateResults.MOVIE_MISSING_IDENTIFIER, provider.Update(new DBMovieInfo()));
        Assert.Equal(UpdateResults.FATAL_ERROR, provider.Update(null));
    }

    [Fact]
    public void GetArtworkStoresTheCover()
    {
        Use("en", "en-US");
        DBMovieInfo movie = Get("Glass Mountain")[0];
        Assert.True(provider.GetArtwork(movie));
        // The stored file keeps the last part of the image URL as its name.
        Assert.EndsWith("poster-103.png", movie.CoverFullPath);
        Assert.True(File.Exists(movie.CoverFullPath));
    }

    [Fact]
    public void GetBackdropStoresTheOneInTheUsersLanguage()
    {
        Use("de", "de-DE");
        DBMovieInfo movie = Get("Harbor", 2010)[0];
        Assert.True(provider.GetBackdrop(movie));
        Assert.EndsWith("backdrop-101-deu.png", movie.BackdropFullPath);
        Assert.True(File.Exists(movie.BackdropFullPath));
    }

    [Fact]
    public void GetBackdropTakesTheFirstElseKeepsAnExistingOne()
    {
        Use("fr", "fr-FR");
        DBMovieInfo movie = Get("Harbor", 2010)[0];
        Assert.True(provider.GetBackdrop(movie));
        // With no French backdrop the first one listed is stored.
        Assert.EndsWith("backdrop-101-eng.png", movie.BackdropFullPath);

        DBMovieInfo withBackdrop = new DBMovieInfo();
        withBackdrop.AddBackdropFromURL(Server + "/banners/backdrop-102-eng.png");
        // This movie has no identifier, yet an existing backdrop counts as success.
        Assert.True(provider.GetBackdrop(withBackdrop));

        // Null movies and movies with nothing stored give false.
        Assert.False(provider.GetArtwork(null));
        Assert.False(provider.GetBackdrop(null));
        Assert.False(provider.GetArtwork(new DBMovieInfo()));
        Assert.False(provider.GetBackdrop(new DBMovieInfo()));
    }
}
