/*
 * Describes a film and provides the six built-in films and the fixed show times. The two poster
 * colours are real properties only as ARGB ints; C1 and C2 are JsonIgnore views that convert to
 * and from them, so only the ints reach JSON. The parameterless constructor keeps every default,
 * and the full constructor fills all fields except TrailerUrl.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json.Serialization;

namespace CineBook
{
    // Фильм — в т.ч. свои, добавленные из панели «Я — администратор».
    // В JSON фильм хранится цветами постера в виде чисел ARGB.
    internal class Movie
    {
        public string Title { get; set; } = "";
        public string Genre { get; set; } = "";
        public string Description { get; set; } = "";
        public string TrailerUrl { get; set; } = "";
        public int Minutes { get; set; } = 100;
        public double Rating { get; set; } = 7.0;
        public decimal Price { get; set; } = 400m;
        /// <summary>
        /// The defaults match the first built-in film's colours. With alpha 255 in the high byte,
        /// ToArgb gives a negative int.
        /// </summary>
        public int Argb1 { get; set; } = Color.FromArgb(255, 60, 140).ToArgb();
        public int Argb2 { get; set; } = Color.FromArgb(50, 20, 150).ToArgb();

        [JsonIgnore]
        public Color C1 { get => Color.FromArgb(Argb1); set => Argb1 = value.ToArgb(); }
        [JsonIgnore]
        public Color C2 { get => Color.FromArgb(Argb2); set => Argb2 = value.ToArgb(); }

        /// <summary>
        /// Leaves every property at its default. The edit form's preview uses it through an object
        /// initializer.
        /// </summary>
        public Movie() { }

        /// <summary>
        /// TrailerUrl is not a parameter, so films built here keep an empty trailer link.
        /// </summary>
        public Movie(string title, string genre, int minutes, double rating, decimal price,
            Color c1, Color c2, string description)
        {
            Title = title;
            Genre = genre;
            Minutes = minutes;
            Rating = rating;
            Price = price;
            C1 = c1;
            C2 = c2;
            Description = description;
        }

        /// <summary>Весь каталог: встроенный + добавленные админом.</summary>
        public static IReadOnlyList<Movie> All => Storage.Movies;

        // Встроенный каталог (один раз добавляется в файл).
        public static List<Movie> Defaults() => new List<Movie>
        {
            new Movie("Неоновый рассвет", "Фантастика", 128, 8.4, 450,
                Color.FromArgb(255, 60, 140), Color.FromArgb(50, 20, 150),
                "Город будущего просыпается без солнца. Хакер-одиночка находит способ вернуть рассвет."),
            new Movie("Последний маяк", "Триллер", 112, 7.9, 400,
                Color.FromArgb(20, 170, 210), Color.FromArgb(10, 30, 80),
                "Смотритель маяка замечает свет там, где его быть не должно. Шторм отрезает остров от мира."),
            new Movie("Король пустыни", "Приключения", 141, 8.1, 480,
                Color.FromArgb(255, 175, 60), Color.FromArgb(150, 40, 20),
                "Караван, карта и древняя тайна. Путь через дюны станет испытанием для всех."),
            new Movie("Тихий океан", "Драма", 119, 7.6, 380,
                Color.FromArgb(40, 200, 170), Color.FromArgb(10, 60, 90),
                "История семьи, которая решила начать жизнь заново на берегу холодного моря."),
            new Movie("Хроники звёзд", "Фэнтези", 155, 8.8, 520,
                Color.FromArgb(150, 90, 255), Color.FromArgb(20, 10, 70),
                "Юный навигатор открывает звёздные врата и становится последней надеждой галактики."),
            new Movie("Ночной патруль", "Боевик", 104, 7.2, 420,
                Color.FromArgb(240, 60, 60), Color.FromArgb(30, 10, 30),
                "Одна ночь, один город и команда, которой нельзя ошибиться."),
        };

        /// <summary>
        /// Plain "HH:mm" strings. Passport tests a ticket's Time against the literal "22:15", so
        /// the texts must match exactly.
        /// </summary>
        public static readonly string[] Times = { "10:30", "13:15", "16:45", "19:30", "22:15" };
    }
}
