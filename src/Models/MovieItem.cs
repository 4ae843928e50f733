/*
 * A per-user library entry that links a user to a shared Movie, either owned or on the wishlist,
 * together with the user's category, notes, owned seasons and an optional medium and platform.
 * MediumIcon derives a display symbol from these values and is not stored in the database.
 */
namespace FilmBibliothek.Models
{
    public class MovieItem
    {
        public int Id { get; set; }

        public int UserId { get; set; }
        public User User { get; set; } = null!;

        public int MovieId { get; set; }
        public Movie Movie { get; set; } = null!;

        public bool IsWishlist { get; set; } = false;

        public string? CustomCategory { get; set; }
        public string? Notes { get; set; }
        public string? OwnedSeasons { get; set; }

        public int? MediaTypeId { get; set; }
        public MediaType? MediaType { get; set; }

        public int? PlatformId { get; set; }
        public Platform? Platform { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string MediumIcon
        {
            get
            {
                // The checks run in priority order: wishlist, then platform, then media type, then
                // the default symbol. A platform therefore wins over a media type when both are
                // set.
                if (IsWishlist) return "✨";

                // Platform and MediaType are only non-null when they were loaded along with the
                // item; otherwise these checks are skipped.
                if (Platform != null)
                {
                    if (Platform.Name.Contains("Google", System.StringComparison.OrdinalIgnoreCase) || Platform.Name.Contains("YouTube", System.StringComparison.OrdinalIgnoreCase)) return "▶️";
                    if (Platform.Name.Contains("Amazon", System.StringComparison.OrdinalIgnoreCase)) return "🛒";
                    if (Platform.Name.Contains("Anderer", System.StringComparison.OrdinalIgnoreCase)) return "🌐";
                    // Any platform name not matched above, for example a newly added one, gets the
                    // cloud symbol.
                    return "☁️";
                }

                if (MediaType != null)
                {
                    // Matching on "Blu" as well keeps the renamed "DVD / Blu-Ray" entry on the
                    // disc symbol.
                    if (MediaType.Name.Contains("DVD", System.StringComparison.OrdinalIgnoreCase) || MediaType.Name.Contains("Blu", System.StringComparison.OrdinalIgnoreCase)) return "💿";
                    if (MediaType.Name.Contains("Festplatte", System.StringComparison.OrdinalIgnoreCase)) return "💾";
                    if (MediaType.Name.Contains("Stream", System.StringComparison.OrdinalIgnoreCase)) return "📡";
                }

                return "🎬";
            }
        }


    }
}
