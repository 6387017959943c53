/*
 * Classifies characters as allowed or not in an HTTP token, such as a header name, using a
 * 128-entry lookup table built once. Whole strings can then be tested or rewritten with a
 * replacement for each disallowed character.
 */
using System.Text;

namespace Autodesk.Dorvanex.Http
{
    public static class HttpCharacters
    {
        private static readonly bool[] _validTokenChars;

        static HttpCharacters()
        {
            _validTokenChars = new bool[128];
            // Starts from visible ASCII 33 to 126, which leaves space, control characters and 127
            // false, and the lines below then clear the separators.
            for (var c = 33; c < 127; c++)
                _validTokenChars[c] = true;
            _validTokenChars['('] = false;
            _validTokenChars[')'] = false;
            _validTokenChars['<'] = false;
            _validTokenChars['>'] = false;
            _validTokenChars['@'] = false;
            _validTokenChars[','] = false;
            _validTokenChars[';'] = false;
            _validTokenChars[':'] = false;
            _validTokenChars['\\'] = false;
            _validTokenChars['"'] = false;
            _validTokenChars['/'] = false;
            _validTokenChars['['] = false;
            _validTokenChars[']'] = false;
            _validTokenChars['?'] = false;
            _validTokenChars['='] = false;
            _validTokenChars['{'] = false;
            _validTokenChars['}'] = false;
        }

        public static bool IsValidToken(char c)
        {
            // The range check comes first so characters above 127 return false without indexing
            // past the table: 'é' gives false, 'a' true and ':' false.
            return c <= 127 && _validTokenChars[c];
        }

        public static bool IsValid(string s)
        {
            if (string.IsNullOrEmpty(s))
                throw Exceptions.Argument("s");

            foreach (var c in s)
            {
                if (!IsValidToken(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each input char maps to exactly one output char, so length is kept, and "a b:c" with '_'
        /// gives "a_b_c". A surrogate pair becomes two replacement characters.
        /// </summary>
        public static string ReplaceInvalidTokens(string s, char newChar)
        {
            if (string.IsNullOrEmpty(s))
                throw Exceptions.Argument("s");
            // Requiring newChar to be a token character makes every result pass IsValid.
            if (!IsValidToken(newChar))
                throw Exceptions.Argument("newChar");

            var sb = new StringBuilder();
            foreach (var c in s)
            {
                if (!IsValidToken(c))
                    sb.Append(newChar);
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
