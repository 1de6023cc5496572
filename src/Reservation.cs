/*
 * Records a seat hold: login, film, show time, hall, seats and date. It gets a random 32-hex-digit
 * Id and expires 15 minutes after the object is created.
 */
using System;
using System.Collections.Generic;

namespace CineBook
{
    internal class Reservation
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Login { get; set; } = "";
        public string Movie { get; set; } = "";
        public string Time { get; set; } = "";
        public string Hall { get; set; } = "Зал 1";
        public List<string> Seats { get; set; } = new List<string>();
        public DateTime Date { get; set; }
        public DateTime Expires { get; set; } = DateTime.Now.AddMinutes(15);
    }
}
