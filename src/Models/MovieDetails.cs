/*
 * These are the shapes of TMDB detail responses for System.Text.Json. MovieDetails holds both the
 * film fields (title, release_date, runtime) and the series fields (name, first_air_date,
 * episode_run_time), with the Credits, Genre and member types covering the appended credits block.
 * Its computed properties merge the two variants, preferring the film field and falling back to
 * the series one, so a view can show one title, year, runtime and people list either way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace FilmBibliothek.Models
{
    public class CastMember
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;
    }

    public class CrewMember
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        [JsonPropertyName("job")]
        public string Job { get; set; } = null!;
    }

    public class Credits
    {
        [JsonPropertyName("cast")]
        public List<CastMember> Cast { get; set; } = null!;

        [JsonPropertyName("crew")]
        public List<CrewMember> Crew { get; set; } = null!;
    }

    public class Genre
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;
    }

    public class MovieDetails
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        // Film
        [JsonPropertyName("title")]
        public string? Title { get; set; }
        [JsonPropertyName("release_date")]
        public string? ReleaseDate { get; set; }

        // Serien
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("first_air_date")]
        public string? FirstAirDate { get; set; }
        [JsonPropertyName("number_of_seasons")]
        public int? NumberOfSeasons { get; set; }

        // Beschreibung & Bild
        [JsonPropertyName("overview")]
        public string? Plot { get; set; }
        [JsonPropertyName("poster_path")]
        public string? PosterPath { get; set; }

        // Laufzeit & Genre
        [JsonPropertyName("runtime")]
        public int? Runtime { get; set; }
        [JsonPropertyName("episode_run_time")]
        public List<int>? EpisodeRunTime { get; set; }
        [JsonPropertyName("genres")]
        public List<Genre>? Genres { get; set; }

        [JsonPropertyName("credits")]
        public Credits? Credits { get; set; }

        /// <summary>
        /// Falls back to Name when Title is null or empty, because series responses carry only
        /// name.
        /// </summary>
        public string DisplayTitle => string.IsNullOrEmpty(Title) ? Name! : Title;
        public string? DisplayDate => string.IsNullOrEmpty(ReleaseDate) ? FirstAirDate : ReleaseDate;
        /// <summary>
        /// Takes the first four characters of the merged date, so "2010-07-16" gives "2010". A
        /// missing date, or one shorter than four characters, gives "Unbekannt".
        /// </summary>
        public string Year => string.IsNullOrEmpty(DisplayDate!) || DisplayDate!.Length < 4 ? "Unbekannt" : DisplayDate!.Substring(0, 4);

        /// <summary>
        /// Appends PosterPath to the w500 image base. With no path the result is an empty string,
        /// not null.
        /// </summary>
        public string PosterUrl => string.IsNullOrEmpty(PosterPath) ? "" : "https://image.tmdb.org/t/p/w500" + PosterPath;

        /// <summary>
        /// Uses the film runtime when present, otherwise the first episode length, so an
        /// EpisodeRunTime of [45, 50] gives 45. The result is null if neither exists.
        /// </summary>
        public int? FinalRuntime => Runtime ?? (EpisodeRunTime != null && EpisodeRunTime.Count > 0 ? EpisodeRunTime[0] : null);
        public string RuntimeString => FinalRuntime == null ? "N/A" : $"{FinalRuntime} min";

        public string GenreString => Genres == null ? "N/A" : string.Join(", ", Genres.ConvertAll(g => g.Name));
        /// <summary>
        /// Joins the names of at most the first five cast members, separated by commas.
        /// </summary>
        public string? CastString => Credits?.Cast != null ? string.Join(", ", Credits.Cast.Take(5).Select(c => c.Name)) : null;
        /// <summary>
        /// Picks the first crew member, in list order, whose job is Director or Executive Producer.
        /// </summary>
        public string? DirectorString => Credits?.Crew?.FirstOrDefault(c => c.Job == "Director" || c.Job == "Executive Producer")?.Name;
        /// <summary>
        /// Not filled from the response body; GetDetailsAsync sets it from the type it requested.
        /// </summary>
        public bool IsSeries { get; set; }
    }
}
