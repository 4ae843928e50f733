/*
 * These are deserialization targets for a TMDB multi search. The response wraps a results list,
 * and each hit carries film or series fields depending on media_type; the display helpers merge
 * the two.
 */
using System.Text.Json.Serialization;

namespace FilmBibliothek.Models
{
    public class TmdbSearchResponse
    {
        [JsonPropertyName("results")]
        public System.Collections.Generic.List<MovieSearchResult> Results { get; set; } = null!;
    }

    public class MovieSearchResult
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("media_type")]
        public string MediaType { get; set; } = null!;

        [JsonPropertyName("title")]
        public string? Title { get; set; } // Für Filme

        [JsonPropertyName("name")]
        public string? Name { get; set; }  // Für Serien

        [JsonPropertyName("release_date")]
        public string? ReleaseDate { get; set; } // Für Filme

        [JsonPropertyName("first_air_date")]
        public string? FirstAirDate { get; set; } // Für Serien

        // Hilfseigenschaften für WPF-Anzeige
        public string DisplayTitle => string.IsNullOrEmpty(Title) ? Name! : Title;
        public string? DisplayDate => string.IsNullOrEmpty(ReleaseDate) ? FirstAirDate : ReleaseDate;
        /// <summary>
        /// Follows the same rule as MovieDetails.Year: the first four date characters, or
        /// "Unbekannt" when the date is missing or too short.
        /// </summary>
        public string Year => string.IsNullOrEmpty(DisplayDate!) || DisplayDate!.Length < 4 ? "Unbekannt" : DisplayDate!.Substring(0, 4);
        public string IdString => Id.ToString();
        /// <summary>
        /// True only for media_type "tv"; any other value counts as a film.
        /// </summary>
        public bool IsSeries => MediaType == "tv";
    }
}
