/*
 * Process-wide static store of database data for the logged-in user, filled in one pass by
 * InitializeCache. It first normalises and seeds the lookup tables. It then loads all movies,
 * platforms and media types, plus the current user's items and categories, into the static lists.
 * CurrentUser must be set before the call, since both user queries filter on its Id.
 */
using FilmBibliothek.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace FilmBibliothek.Services
{
    public static class AppDataCache
    {
        public static User CurrentUser { get; set; }

        public static List<Movie> Movies { get; set; } = new List<Movie>();
        public static List<MovieItem> UserMovieItems { get; set; } = new List<MovieItem>();
        public static List<Platform> Platforms { get; set; } = new List<Platform>();
        public static List<MediaType> MediaTypes { get; set; } = new List<MediaType>();
        public static List<UserCategory> UserCategories { get; set; } = new List<UserCategory>();

        // Methode zum initialen Laden nach dem Login
        public static void InitializeCache(FilmDbContext context)
        {
            // Stammdaten in der Datenbank auf die neue generische Bezeichnung überarbeiten
            var physicalMedia = context.MediaTypes.FirstOrDefault(m => m.Name == "DVD");
            // Renames an entry named exactly "DVD". Because this runs before seeding, a freshly
            // seeded "DVD" entry keeps that name until the next call.
            if (physicalMedia != null)
            {
                physicalMedia.Name = "DVD / Blu-Ray";
                context.SaveChanges();
            }

            // Stammdaten bei fehlenden Einträgen automatisch anlegen
            if (!context.MediaTypes.Any())
            {
                // Seeding happens only when the table is empty, so a table that already has some
                // entries is not topped up.
                context.MediaTypes.AddRange(new[]
                {
                    new MediaType { Name = "DVD" },
                    new MediaType { Name = "Festplatte" },
                    new MediaType { Name = "Stream" }
                });
                context.SaveChanges();
            }

            if (!context.Platforms.Any())
            {
                context.Platforms.AddRange(new[]
                {
                    new Platform { Name = "Google / YouTube" },
                    new Platform { Name = "Amazon" },
                    new Platform { Name = "Anderer Anbieter" }
                });
                context.SaveChanges();
            }

            Movies = context.Movies.ToList();
            Platforms = context.Platforms.ToList();
            MediaTypes = context.MediaTypes.ToList();

            // Platform and MediaType are included so that MovieItem.MediumIcon can read their
            // names.
            UserMovieItems = context.MovieItems
                .Where(item => item.UserId == CurrentUser.Id)
                .Include(item => item.Movie)
                .Include(item => item.Platform)
                .Include(item => item.MediaType)
                .ToList();

            UserCategories = context.UserCategories
                .Where(c => c.UserId == CurrentUser.Id)
                .ToList();
        }
    }
}
