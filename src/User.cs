/*
 * Holds an account with login, email, salt, hash, admin flag and creation time. It also keeps
 * favourite and watch-later film titles, which Passport looks up by film title.
 */
using System.Collections.Generic;

namespace CineBook
{
    internal class User
    {
        public string Login { get; set; } = "";
        public string Email { get; set; } = "";
        public string Salt { get; set; } = "";
        public string Hash { get; set; } = "";
        public bool IsAdmin { get; set; }
        public System.DateTime Created { get; set; } = System.DateTime.Now;
        public List<string> Favorites { get; set; } = new List<string>();
        public List<string> WatchLater { get; set; } = new List<string>();
    }
}
