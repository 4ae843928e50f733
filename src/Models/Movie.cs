/*
 * Shared catalogue record for one film or series, keyed by its TMDB id. Each user's library
 * entries point to it through MovieItems, so one Movie row can back the entries of many users.
 */
using System.Collections.Generic;

namespace FilmBibliothek.Models
{
    public class Movie
    {
        public int Id { get; set; }
        /// <summary>
        /// Held as text, the same form that MovieApiService.GetDetailsAsync takes for its id.
        /// </summary>
        public string TmdbId { get; set; } = null!;
        public string Title { get; set; } = null!;
        public string OriginalTitle { get; set; } = null!;
        public int? ReleaseYear { get; set; }
        public int? RuntimeInMinutes { get; set; }
        public string? Description { get; set; }
        public string? Genres { get; set; }
        public string? Director { get; set; }
        public string? Cast { get; set; }
        public double? Rating { get; set; }
        public string? CoverUrl { get; set; }
        public string? BackdropUrl { get; set; }

        public bool IsSeries { get; set; }
        /// <summary>
        /// Nullable season count that goes with IsSeries for series records.
        /// </summary>
        public int? TotalSeasons { get; set; }

        public ICollection<MovieItem> MovieItems { get; set; } = new List<MovieItem>();
    }
}
