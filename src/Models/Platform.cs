/*
 * Lookup entity for a platform name, linked to the library entries that reference it.
 */
using System.Collections.Generic;

namespace FilmBibliothek.Models
{
    public class Platform
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;

        public ICollection<MovieItem> MovieItems { get; set; } = new List<MovieItem>();
    }
}
