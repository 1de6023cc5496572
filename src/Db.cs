/*
 * Holds the users, tickets, reviews, reservations and movies as plain settable lists, plus a
 * seeded-movies flag and a catalogue version number.
 */
using System.Collections.Generic;

namespace CineBook
{
    internal class Db
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Ticket> Tickets { get; set; } = new List<Ticket>();
        public List<Review> Reviews { get; set; } = new List<Review>();
        public List<Reservation> Reservations { get; set; } = new List<Reservation>();
        public List<Movie> Movies { get; set; } = new List<Movie>();
        public bool MoviesSeeded { get; set; }
        public int CatalogVersion { get; set; }
    }
}
