using System.Text.RegularExpressions;

namespace PELRARA
{
    // Checks on what a student types when registering or updating the profile.
    static class Register
    {
        // True when the text holds anything other than letters, digits and white space.
        public static bool HasSpecialCharacters(string text)
        {
            return text != null && Regex.IsMatch(text, @"[^A-Za-z0-9\s]");
        }
    }
}
