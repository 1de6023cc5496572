/*
 * Records a purchase: code, buyer, film title, show time, hall, seats, session date, total and
 * purchase time. Status starts as "Оплачен", and Passport ignores tickets marked "Возвращён".
 */
using System.Collections.Generic;

namespace CineBook
{
    internal class Ticket
    {
        public string Code { get; set; } = "";
        public string Login { get; set; } = "";
        public string Movie { get; set; } = "";
        public string Time { get; set; } = "";
        public string Hall { get; set; } = "Зал 1";
        public List<string> Seats { get; set; } = new List<string>();
        public System.DateTime Date { get; set; }
        public decimal Total { get; set; }
        public string Status { get; set; } = "Оплачен";
        public System.DateTime Purchased { get; set; }
    }
}
