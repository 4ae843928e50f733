/*
 * Holds the MySQL connection fields, defaulting to a local server, and builds connection strings
 * from them. SettingsManager stores it as JSON.
 */
namespace FilmBibliothek.Services
{
    internal class DatabaseSettings
    {
        public string Server { get; set; } = "localhost";
        public string Database { get; set; } = "filmbibliothek";
        public string Username { get; set; } = "root";
        public string Password { get; set; } = "";

        public string GetConnectionString()
        {
            return $"Server={Server};Database={Database};User={Username};Password={Password};SslMode=Required;";
        }
        //connection string to create the Database if is not created
        public string GetServerOnlyConnectionString()
        {
            // Omits the database name and the SslMode option, so it can reach a server whose
            // database does not exist yet.
            return $"Server={Server};User={Username};Password={Password};";
        }
    }
}
