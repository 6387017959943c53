/*
 * Decides whether characters are HTTP token characters using a 128-entry lookup table built once
 * in the static constructor. The table marks printable ASCII from 0x21 to 0x7E as valid, minus the
 * separator characters. IsValid checks a whole string against the table. ReplaceInvalidTokens
 * copies a string and swaps each non-token character for a replacement that must itself be a token
 * character. Both string methods throw an argument exception on null or empty input.
 */
using System.Text;

namespace Autodesk.Dorvanex.Net.Http
{
    public static class HttpCharacters
    {
        private static readonly bool[] _validTokenChars;

        static HttpCharacters()
        {
            _validTokenChars = new bool[128];
            // Starting at 0x21 leaves space (0x20) and all control characters false, and stopping
            // before 0x7f also excludes DEL.
            for (int i = 0x21; i < 0x7f; i++)
            {
                _validTokenChars[i] = true;
            }

            // remove separators
            _validTokenChars[(int)'('] = false;
            _validTokenChars[(int)')'] = false;
            _validTokenChars[(int)'<'] = false;
            _validTokenChars[(int)'>'] = false;
            _validTokenChars[(int)'@'] = false;
            _validTokenChars[(int)','] = false;
            _validTokenChars[(int)';'] = false;
            _validTokenChars[(int)':'] = false;
            _validTokenChars[(int)'\\'] = false;
            _validTokenChars[(int)'"'] = false;
            _validTokenChars[(int)'/'] = false;
            _validTokenChars[(int)'['] = false;
            _validTokenChars[(int)']'] = false;
            _validTokenChars[(int)'?'] = false;
            _validTokenChars[(int)'='] = false;
            _validTokenChars[(int)'{'] = false;
            _validTokenChars[(int)'}'] = false;
        }

        public static bool IsValidToken(char c)
        {
            // The c <= 127 test runs first, and short-circuit evaluation means non-ASCII
            // characters return false instead of indexing past the 128-slot table.
            return (c <= 127 && _validTokenChars[c]);
        }

        public static bool IsValid(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw Exceptions.Argument("s");
            }

            foreach (char c in s)
            {
                if (!IsValidToken(c))
                {
                    return false;
                }
            }

            return true;
        }

        public static string ReplaceInvalidTokens(string s, char newChar)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw Exceptions.Argument("s");
            }

            // Checking the replacement means the result always passes IsValid; for example "a b"
            // with '-' becomes "a-b".
            if (!IsValidToken(newChar))
            {
                throw Exceptions.Argument("newChar");
            }

            // Each input character maps to exactly one output character, so the result has the
            // same length as the input.
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (!IsValidToken(c))
                {
                    sb.Append(newChar);
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
