/*
 * Integration tests that repeat, step by step, what the named windows do with settings and the
 * database against a running MariaDB. Every database test gets a randomly named database from
 * NewDatabase and creates the schema with EnsureCreated, so no test sees another's rows. The
 * settings tests write the one settings file, and the cache test sets AppDataCache.CurrentUser;
 * both are process-wide, which is why parallel runs are disabled.
 */
using System;
using System.IO;
using System.Linq;
using FilmBibliothek.Models;
using FilmBibliothek.Services;
using Microsoft.EntityFrameworkCore;
using Xunit;

// AppDataCache and the settings file are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilmBibliothek.Tests
{
    /// <summary>
    /// Runs against the MariaDB that tests/run.sh starts; each test uses a database of its own.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The name is the prefix plus the first 12 of the 32 hex digits of a dashless GUID, so
        /// each call names a database that does not exist yet.
        /// </summary>
        private static DatabaseSettings NewDatabase() => new DatabaseSettings
        {
            Server = "127.0.0.1",
            Database = "filmbib_test_" + Guid.NewGuid().ToString("N").Substring(0, 12),
            Username = "filmbib",
            Password = "filmbib"
        };

        /// <summary>
        /// PasswordHash must not be null, but these tests never check it, so any text will do.
        /// </summary>
        private static User NewUser(string name) => new User { Username = name, PasswordHash = "-" };

        [Fact]
        public void SavedSettingsAreLoadedBackAndNoFileGivesNull()
        {
            // Deleting the settings file under local application data makes LoadSettings find
            // none, and it must then return null rather than throw.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FilmBibliothek", "settings.json");
            if (File.Exists(file)) File.Delete(file);
            Assert.Null(SettingsManager.LoadSettings());

            SettingsManager.SaveSettings(new DatabaseSettings { Server = "db.example", Database = "filme", Username = "anna", Password = "geheim" });

            // Fixes the exact connection string format: this key order, "User" for the user name,
            // and SslMode=Required always appended.
            Assert.Equal("Server=db.example;Database=filme;User=anna;Password=geheim;SslMode=Required;",
                SettingsManager.LoadSettings().GetConnectionString());
        }

        [Fact]
        public void FirstStartCreatesTheSchemaOverTlsAndTheRegisteredUserLogsIn()
        {
            // SettingsWindow.BtnSave_Click, then RegisterWindow in first-administrator mode
            SettingsManager.SaveSettings(NewDatabase());
            using (var context = new FilmDbContext(SettingsManager.LoadSettings().GetConnectionString()))
            {
                // EnsureCreated returns true only when it had to create the schema, which shows
                // the newly named database started empty.
                Assert.True(context.Database.EnsureCreated());
                // Ssl_cipher is empty on an unencrypted session, so a non-empty value shows the
                // connection really uses TLS.
                Assert.NotEmpty(context.Database.SqlQueryRaw<string>(
                    "SELECT VARIABLE_VALUE AS Value FROM information_schema.SESSION_STATUS WHERE VARIABLE_NAME = 'Ssl_cipher'").Single());
                Assert.False(context.Users.Any());

                // Only a BCrypt hash of the password is stored, as in first-administrator
                // registration.
                context.Users.Add(new User { Username = "admin", PasswordHash = BCrypt.Net.BCrypt.HashPassword("geheim"), IsAdmin = true });
                context.SaveChanges();
            }

            // LoginWindow.btnLogin_Click
            using (var context = new FilmDbContext(SettingsManager.LoadSettings().GetConnectionString()))
            {
                var user = context.Users.FirstOrDefault(u => u.Username == "admin");
                Assert.NotNull(user);
                Assert.True(user.IsAdmin);
                // The stored hash must accept the right password and reject a wrong one.
                Assert.True(BCrypt.Net.BCrypt.Verify("geheim", user.PasswordHash));
                Assert.False(BCrypt.Net.BCrypt.Verify("falsch", user.PasswordHash));
            }
        }

        [Fact]
        public void InitializeCacheSeedsOnceLoadsOnlyTheCurrentUsersItemsAndRenamesDvdNextTime()
        {
            string connectionString = NewDatabase().GetConnectionString();
            User anna = NewUser("anna"), ben = NewUser("ben");
            using (var context = new FilmDbContext(connectionString))
            {
                context.Database.EnsureCreated();
                context.Users.AddRange(anna, ben);
                context.SaveChanges();
                // Set before the call because the cache keeps only this user's items and
                // categories.
                AppDataCache.CurrentUser = anna;
                AppDataCache.InitializeCache(context);
            }
            // The first call on an empty database seeds the default media types, among them one
            // named DVD.
            Assert.Contains(AppDataCache.MediaTypes, m => m.Name == "DVD");

            using (var context = new FilmDbContext(connectionString))
            {
                // One Movie row is shared by both items; ben's is a wishlist entry with no media
                // type or platform.
                var movie = new Movie { TmdbId = "104", Title = "Lola rennt", OriginalTitle = "Lola rennt" };
                context.MovieItems.AddRange(
                    new MovieItem { UserId = anna.Id, Movie = movie, MediaType = context.MediaTypes.Single(m => m.Name == "Stream"), Platform = context.Platforms.Single(p => p.Name == "Amazon") },
                    new MovieItem { UserId = ben.Id, Movie = movie, IsWishlist = true });
                context.UserCategories.AddRange(new UserCategory { Name = "Krimi", UserId = anna.Id }, new UserCategory { Name = "Doku", UserId = ben.Id });
                context.SaveChanges();
            }
            using (var context = new FilmDbContext(connectionString))
            {
                // A second call on the now seeded database: the asserts expect DVD renamed to "DVD
                // / Blu-Ray" and no doubled seed rows, with exactly three types and three
                // platforms.
                AppDataCache.InitializeCache(context);
            }

            Assert.Equal(new[] { "DVD / Blu-Ray", "Festplatte", "Stream" }, AppDataCache.MediaTypes.Select(m => m.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Amazon", "Anderer Anbieter", "Google / YouTube" }, AppDataCache.Platforms.Select(p => p.Name).OrderBy(n => n));
            // Only anna's item comes back, with Movie, MediaType and Platform loaded; ben's item
            // and category are filtered out.
            var item = Assert.Single(AppDataCache.UserMovieItems);
            Assert.Equal("Lola rennt", item.Movie.Title);
            Assert.Equal("Stream", item.MediaType?.Name);
            Assert.Equal("Amazon", item.Platform?.Name);
            Assert.Equal("Krimi", Assert.Single(AppDataCache.UserCategories).Name);
        }

        [Fact]
        public void DeletingAUserRemovesTheirLibraryAndKeepsOthers()
        {
            string connectionString = NewDatabase().GetConnectionString();
            User anna = NewUser("anna"), ben = NewUser("ben");
            using (var context = new FilmDbContext(connectionString))
            {
                context.Database.EnsureCreated();
                var movie = new Movie { TmdbId = "387", Title = "Das Boot", OriginalTitle = "Das Boot" };
                // The users are inserted through the navigation properties, and both items point
                // at the same Movie.
                context.MovieItems.AddRange(new MovieItem { User = anna, Movie = movie }, new MovieItem { User = ben, Movie = movie });
                context.UserCategories.AddRange(new UserCategory { Name = "Krieg", User = anna }, new UserCategory { Name = "Krieg", User = ben });
                context.SaveChanges();
            }

            // AdminUsersWindow.btnDeleteUser_Click
            using (var context = new FilmDbContext(connectionString))
            {
                // Only the user row is removed; the asserts expect the database to delete that
                // user's items and categories while ben's rows and the shared movie stay.
                context.Users.Remove(context.Users.First(u => u.Id == anna.Id));
                context.SaveChanges();
            }

            using (var context = new FilmDbContext(connectionString))
            {
                Assert.Equal(ben.Id, Assert.Single(context.MovieItems).UserId);
                Assert.Equal(ben.Id, Assert.Single(context.UserCategories).UserId);
                Assert.Single(context.Movies);
            }
        }

        [Fact]
        public void MediaTypesAndPlatformsInUseAreNotDeleted()
        {
            string connectionString = NewDatabase().GetConnectionString();
            using (var context = new FilmDbContext(connectionString))
            {
                context.Database.EnsureCreated();
                var movie = new Movie { TmdbId = "70523", Title = "Dark", OriginalTitle = "Dark", IsSeries = true };
                // One Add inserts user, movie, media type and platform together; "Festplatte" is
                // added with no item using it.
                context.MovieItems.Add(new MovieItem { User = NewUser("anna"), Movie = movie, MediaType = new MediaType { Name = "Stream" }, Platform = new Platform { Name = "Amazon" } });
                context.MediaTypes.Add(new MediaType { Name = "Festplatte" });
                context.SaveChanges();
            }

            // AdminMediaWindow.btnDelete_Click
            using (var context = new FilmDbContext(connectionString))
            {
                context.MediaTypes.Remove(context.MediaTypes.First(m => m.Name == "Stream"));
                // The item's reference blocks the delete, and EF Core reports the database error
                // as DbUpdateException; this context is then discarded.
                Assert.Throws<DbUpdateException>(() => context.SaveChanges());
            }
            using (var context = new FilmDbContext(connectionString))
            {
                context.Platforms.Remove(context.Platforms.First(p => p.Name == "Amazon"));
                Assert.Throws<DbUpdateException>(() => context.SaveChanges());
            }
            using (var context = new FilmDbContext(connectionString))
            {
                // A media type that no item uses is deleted normally.
                context.MediaTypes.Remove(context.MediaTypes.First(m => m.Name == "Festplatte"));
                context.SaveChanges();
            }

            using (var context = new FilmDbContext(connectionString))
            {
                Assert.Equal("Stream", Assert.Single(context.MediaTypes).Name);
                // Include loads Platform in the same query, showing that the platform survived the
                // failed delete.
                var item = context.MovieItems.Include(i => i.Platform).Single();
                Assert.Equal("Amazon", item.Platform?.Name);
            }
        }
    }
}
