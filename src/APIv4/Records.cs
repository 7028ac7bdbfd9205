/*
 * Plain shapes that JavaScriptSerializer fills from the data member of each answer: search hits
 * give only an id as text, remote-id hits wrap a base record, and the extended record nests
 * translations, people, ratings, releases, lists, ids and companies. Members missing from an
 * answer keep their defaults, so absent lists are null rather than empty.
 */
using System.Collections.Generic;

// The records of thetvdb.com's API v4 that the plug-in reads, with only the members it reads.
// JavaScriptSerializer matches their names to the API's field names ignoring case.
namespace APIv4
{
    /// <summary>
    /// The member's name is the literal meta query value, since APIv4 writes it with ToString.
    /// </summary>
    public enum Meta { translations }

    public class SearchResult
    {
        /// <summary>
        /// Text, not a number: the search answer gives the id as a string.
        /// </summary>
        public string Tvdb_id;
    }

    public class SearchByRemoteIdResult
    {
        public MovieBaseRecord Movie;
    }

    public class MovieBaseRecord
    {
        public int Id;
        /// <summary>
        /// Year stays text as the API sends it; Runtime is null when the answer has none.
        /// </summary>
        public string Name, Slug, Year;
        public int? Runtime;
        public List<Alias> Aliases;
        public Status Status;
    }

    public class Alias
    {
        public string Language, Name;
    }

    public class Status
    {
        public string RecordType;
    }

    public class MovieExtendedRecord
    {
        public string Image;
        public List<ArtworkBaseRecord> Artworks;
        public TranslationExtended Translations;
        public List<Character> Characters;
        public List<ContentRating> ContentRatings;
        /// <summary>
        /// The underscores match the API's snake_case field names, first_release and
        /// spoken_languages.
        /// </summary>
        public Release First_release;
        public List<Release> Releases;
        public List<GenreBaseRecord> Genres;
        public List<ListBaseRecord> Lists;
        public List<RemoteID> RemoteIds;
        public List<string> Spoken_languages;
        public List<StudioBaseRecord> Studios;
        public Companies Companies;
    }

    public class ArtworkBaseRecord
    {
        public int Type;
        public string Language, Image;
    }

    public class TranslationExtended
    {
        public List<Translation> NameTranslations, OverviewTranslations;
    }

    public class Translation
    {
        public string Language, Name, Overview, Tagline;
    }

    public class Character
    {
        public string PeopleType, PersonName;
    }

    public class ContentRating
    {
        public string Country, Name;
    }

    public class Release
    {
        public string Country, Date;
    }

    public class GenreBaseRecord
    {
        public string Name;
    }

    public class ListBaseRecord
    {
        public bool IsOfficial;
        public string Name;
    }

    public class RemoteID
    {
        public string Id;
        public int Type;
    }

    public class StudioBaseRecord
    {
        public string Name;
    }

    public class Companies
    {
        public List<Company> Production, Studio;
    }

    public class Company
    {
        public string Name;
    }
}
