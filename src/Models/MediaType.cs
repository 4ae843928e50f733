/*
 * Lookup entity for a storage medium name, linked to the library entries that use it.
 */
using System.Collections.Generic;

namespace FilmBibliothek.Models
{
    public class MediaType
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;

        public ICollection<MovieItem> MovieItems { get; set; } = new List<MovieItem>();
    }
}
