using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace FilmBibliothek.Services
{
    // Factory any time the EF variable cannot connected to the Database(Is needed to fix a problem with variable connection String)
    public class FilmDbContextFactory : IDesignTimeDbContextFactory<FilmDbContext>
    {
        /// <summary>
        /// Used by the EF design-time tools, which cannot read the settings file the running
        /// application uses.
        /// </summary>
        public FilmDbContext CreateDbContext(string[] args)
        {

            string connectionString = "Server=localhost;Database=filmbibliothek;User=root;Password=YOUR_DB_PASSWORD;";

            var optionsBuilder = new DbContextOptionsBuilder<FilmDbContext>();
            optionsBuilder.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString));

            // The prepared options builder is not passed on; the context configures itself from
            // the string.
            return new FilmDbContext(connectionString);
        }
    }
}
