namespace FilmBibliothek.Models
{
    public class UserCategory
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;

        /// <summary>
        /// Required, so deleting the user deletes the user's categories as well.
        /// </summary>
        public int UserId { get; set; }
        public User User { get; set; } = null!;
    }
}
