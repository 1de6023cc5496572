/*
 * Stores one user's numeric rating and text for a film, stamped with local creation time.
 */
namespace CineBook
{
    internal class Review
    {
        public string Login { get; set; } = "";
        public string Movie { get; set; } = "";
        public int Rating { get; set; }
        public string Text { get; set; } = "";
        public System.DateTime Created { get; set; } = System.DateTime.Now;
    }
}
