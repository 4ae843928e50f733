/*
 * Entity Framework Core context over MySQL that exposes the library tables. The connection string
 * is passed per instance, so each window builds its own context from the current settings.
 */
using FilmBibliothek.Models;
using Microsoft.EntityFrameworkCore;


namespace FilmBibliothek.Services
{
    public class FilmDbContext : DbContext
    {
        private readonly string _connectionString;

        // Erlaubt das Übergeben einer variablen Verbindungszeichenkette
        public FilmDbContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Movie> Movies { get; set; }
        public DbSet<MovieItem> MovieItems { get; set; }
        public DbSet<MediaType> MediaTypes { get; set; }
        public DbSet<Platform> Platforms { get; set; }
        public DbSet<UserCategory> UserCategories { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // AutoDetect contacts the server to read its version, so connection errors can surface
            // on the first use of the context rather than at construction.
            if (!optionsBuilder.IsConfigured)
            {
                // Jetzt wird die dynamische Variable verwendet
                optionsBuilder.UseMySql(_connectionString, ServerVersion.AutoDetect(_connectionString));
            }
        }
    }
}
