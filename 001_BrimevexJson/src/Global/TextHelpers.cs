using System;
using System.Text.RegularExpressions;

namespace Brimevex.Global
{
    public static class TextHelpers
    {
        /// <summary>
        /// Russian noun form for the count: 1 день, 3 дня, 5 дней, 11 дней, 21 день.
        /// </summary>
        public static string Case(int count, string one, string few, string many)
        {
            var n = Math.Abs(count) % 100;
            if (n >= 11 && n <= 14)
                return many;

            switch (n % 10)
            {
                case 1: return one;
                case 2:
                case 3:
                case 4: return few;
                default: return many;
            }
        }

        /// <summary>
        /// The digits of a phone; a Russian number (10 digits, or 11 starting with 8 or 7) becomes
        /// "+7XXXXXXXXXX". Null when the text holds no digits.
        /// </summary>
        public static string ExtractPhone(this string text)
        {
            if (text == null)
                return null;

            var digits = Regex.Replace(text, @"\D", "");
            if (digits.Length == 11 && (digits[0] == '8' || digits[0] == '7'))
                digits = digits.Substring(1);
            if (digits.Length == 10)
                return "+7" + digits;

            return digits.Length == 0 ? null : digits;
        }

        /// <summary>
        /// A Russian number as "+7 (912) 345-67-89"; any other text is returned unchanged.
        /// </summary>
        public static string ToReadablePhone(this string phone)
        {
            var p = phone.ExtractPhone();
            if (p == null || p.Length != 12 || !p.StartsWith("+7"))
                return phone;

            return $"+7 ({p.Substring(2, 3)}) {p.Substring(5, 3)}-{p.Substring(8, 2)}-{p.Substring(10, 2)}";
        }

        /// <summary>
        /// Upper-cases the first character and leaves the rest as it is.
        /// </summary>
        public static string Capitalize(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Trims and collapses every run of white space into one space.
        /// </summary>
        public static string CleanupSpaces(string text)
        {
            return text == null ? null : Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Shortens the text to at most maxLength characters, cutting at a word and adding "…".
        /// </summary>
        public static string GetChunk(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
                return text;

            var chunk = text.Substring(0, maxLength - 1);
            var space = chunk.LastIndexOf(' ');
            if (space > 0)
                chunk = chunk.Substring(0, space);

            return chunk.TrimEnd() + "…";
        }
    }
}
