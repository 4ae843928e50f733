/*
 * Holds one account row: login name, BCrypt password hash, optional personal details and whether
 * the account has admin rights.
 */
namespace FilmBibliothek.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; } = null!;
        public string PasswordHash { get; set; } = null!;
        public string? Geschlecht { get; set; }
        public string? Vorname { get; set; }
        public string? Nachname { get; set; }
        public string? Email { get; set; }
        public bool IsAdmin { get; set; }
    }
}
