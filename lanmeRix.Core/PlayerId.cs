using System;
using System.Globalization;
using System.Security.Cryptography;

namespace lanmeRix.Core
{
    /// <summary>
    /// PlayerIDs: generating new 10 digit IDs and parsing entered ones.
    /// </summary>
    public static class PlayerId
    {
        /// <summary>Lowest generated 10 digit PlayerID.</summary>
        public const int NewIdMin = 2000000000;

        /// <summary>Exclusive upper limit of the generated 10 digit PlayerIDs.</summary>
        public const int NewIdMaxExclusive = 2099999999;

        /// <summary>New random PlayerID.</summary>
        public static int Generate()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                return Generate(rng);
            }
        }

        /// <summary>
        /// Same as <see cref="Generate()"/>, but with a given randomness source (tests).
        /// </summary>
        public static int Generate(RandomNumberGenerator rng)
        {
            var bytes = new byte[4];
            uint value;
            // Draws are repeated until one falls below the limit, so each ID remains equally
            // likely.
            do
            {
                rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            // largest multiple of 99999999 below uint.MaxValue, keeps the modulo unbiased
            while (value >= 4199999958u);

            // Accepted draws 0..4199999957 cover each of the 99999999 residues exactly 42 times.
            // IDs lie in 2000000000..2099999998, below int.MaxValue; for example, a draw of
            // 150000000 gives 2050000001.
            return NewIdMin + (int)(value % 99999999u);
        }

        /// <summary>
        /// PlayerID from input: every whole number above zero is accepted.
        /// False for anything that is not a whole number.
        /// </summary>
        public static bool TryParse(string text, out int id)
        {
            // id is 0 whenever false is returned.
            id = 0;
            // NumberStyles.None after Trim allows no sign or separators. "+5", "0" and values
            // above int.MaxValue fail, while "007" is accepted as 7.
            if (text == null
                || !int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                || value <= 0)
            {
                return false;
            }

            id = value;
            return true;
        }
    }
}
