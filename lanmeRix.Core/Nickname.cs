using System;

namespace lanmeRix.Core
{
    /// <summary>
    /// Validation of the player name: 3 to 16 printable ASCII characters,
    /// without a leading or trailing space.
    /// </summary>
    public static class Nickname
    {
        public const int MinLength = 3;

        public const int MaxLength = 16;

        /// <returns>Error message in English, or null if the name is acceptable.</returns>
        public static string Validate(string nickname)
        {
            // Null and empty input get the too-short message.
            if (string.IsNullOrEmpty(nickname) || nickname.Length < MinLength)
            {
                return "The nickname must be at least " + MinLength + " characters long.";
            }

            if (nickname.Length > MaxLength)
            {
                return "The nickname can be at most " + MaxLength + " characters long.";
            }

            foreach (var ch in nickname)
            {
                // Only 0x20 (space) through 0x7E (tilde) are allowed, so tabs, control characters
                // and non-ASCII letters are rejected.
                if (ch < ' ' || ch > '~')
                {
                    return "The nickname can only contain letters A-Z, digits, spaces and the"
                         + " usual punctuation (no umlauts or other special characters).";
                }
            }

            // This runs after the character check, so only spaces can be trimmed here. For
            // example, " Bob" fails but "B o b" passes.
            if (nickname.Trim() != nickname)
            {
                return "The nickname can't start or end with a space.";
            }

            return null;
        }
    }
}
