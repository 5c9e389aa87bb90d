using System;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Conversions between the device's hex words, numbers, ASCII text and bit strings.
    /// </summary>
    public static class CommonFunctions
    {
        public static bool OnlyHexInString(string text)
        {
            return text != null && text.All(Uri.IsHexDigit);
        }

        public static bool OnlyBinaryInString(string text)
        {
            return text != null && text.All(c => c == '0' || c == '1');
        }

        public static ulong HexToNum(string hexword, int bytesize)
        {
            return Convert.ToUInt64(hexword, 16);
        }

        /// <summary>
        /// Upper-case hex of bytesize * 2 digits; a negative number keeps its low bytes, so -1 in
        /// two bytes is "FFFF".
        /// </summary>
        public static string NumToHex(long number, int bytesize)
        {
            string hexword = number.ToString("X" + (bytesize * 2));
            return hexword.Substring(hexword.Length - bytesize * 2);
        }

        public static string HexToAscii(string hexword, int bytesize)
        {
            string text = "";
            for (int i = 0; i + 2 * bytesize <= hexword.Length; i += 2 * bytesize)
            {
                text += (char)Convert.ToInt32(hexword.Substring(i, 2 * bytesize), 16);
            }
            return text;
        }

        public static string AsciiToHex(string text)
        {
            return string.Concat(text.Select(c => ((int)c).ToString("X2")));
        }

        /// <summary>
        /// Four bits make a hex digit; a bit string that is not a whole number of digits is padded
        /// on the left.
        /// </summary>
        public static string BinToHex(string bits)
        {
            return Convert.ToUInt64(bits, 2).ToString("X" + ((bits.Length + 3) / 4));
        }
    }
}
