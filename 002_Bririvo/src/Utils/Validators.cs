using Brimevex.Global;
using System.Text.RegularExpressions;

namespace Bririvo.Utils
{
    public static class Validators
    {
        /// <summary>
        /// True when the text, after space cleanup, holds at least three space-separated words, for
        /// example "A B C".
        /// </summary>
        public static bool IsValidFullFIO(string input)
        {
            string text = TextHelpers.CleanupSpaces(input);
            if (string.IsNullOrEmpty(text))
                return false;
            return text.Split(' ').Length >= 3;
        }
        /// <summary>
        /// Matches anywhere in the text with a top-level domain of 2 to 4 word characters.
        /// </summary>
        public static bool IsValidEmail(string input)
        {
            string text = TextHelpers.CleanupSpaces(input);
            if (string.IsNullOrEmpty(text))
                return false;
            return new Regex(@"\b[\w\.-]+@[\w\.-]+\.\w{2,4}\b").IsMatch(text);
        }
    }
}
