/*
 * Turns text into a look-alike form one character at a time. The constructor fills a lookup table
 * once. PseudoLocalize walks the input and asks ReplaceChar for each character, and ReplaceChar
 * falls back to the character itself when the table has no entry. The table holds one entry for
 * each printable ASCII character from space to '~', and every replacement is a single character,
 * so the output length always equals the input length.
 */
using System.Collections.Generic;
using System.Text;

namespace Pelmerel.Mobile.Commons.Core.Localization
{
    public class PseudoLocalizer
    {
        /// <summary>
        /// Built once in the constructor and only read afterwards; keys are single characters and
        /// values are one-character strings.
        /// </summary>
        private Dictionary<char, string> replacements;

        public PseudoLocalizer()
        {
            // Must run before PseudoLocalize is used, because ReplaceChar reads the table without
            // a null check.
            InitReplacements();
        }

        /// <summary>
        /// The input is iterated directly, so a null name throws and an empty name returns an empty
        /// string; for example "a(b" becomes mapped 'a', then '{', then mapped 'b'.
        /// </summary>
        public string PseudoLocalize(string name)
        {
            var translatedName = new StringBuilder();
            foreach (char ch in name)
            {
                translatedName.Append(ReplaceChar(ch));
            }

            return translatedName.ToString();
        }

        private string ReplaceChar(char ch)
        {
            string result;
            // TryGetValue keeps characters outside the table, such as non-ASCII letters, tabs or
            // newlines, from throwing; those characters are copied through unchanged.
            if (!replacements.TryGetValue(ch, out result))
            {
                result = ch.ToString();
            }

            return result;
        }

        private void InitReplacements()
        {
            // Dictionary.Add throws on a repeated key, so each character may appear only once in
            // this list; a duplicate would make every construction fail.
            replacements = new Dictionary<char, string>();
            replacements.Add(' ', "\u2003");
            replacements.Add('!', "\u00A1");
            replacements.Add('"', "\u2033");
            replacements.Add('#', "\u266F");
            replacements.Add('$', "\u20AC");
            replacements.Add('%', "\u2030");
            replacements.Add('&', "\u214B");
            replacements.Add('\'', "\u00B4");
            // Round brackets map to curly ones, and the '{' and '}' entries further down map curly
            // brackets back to round ones, so the two kinds swap places.
            replacements.Add('(', "{");
            replacements.Add(')', "}");
            replacements.Add('*', "\u204E");
            replacements.Add('+', "\u207A");
            replacements.Add(',', "\u060C");
            replacements.Add('-', "\u2010");
            replacements.Add('.', "\u00B7");
            replacements.Add('/', "\u2044");
            // Every digit has its own entry, so numbers are transformed as well as words.
            replacements.Add('0', "\u24EA");
            replacements.Add('1', "\u2460");
            replacements.Add('2', "\u2461");
            replacements.Add('3', "\u2462");
            replacements.Add('4', "\u2463");
            replacements.Add('5', "\u2464");
            replacements.Add('6', "\u2465");
            replacements.Add('7', "\u2466");
            replacements.Add('8', "\u2467");
            replacements.Add('9', "\u2468");
            replacements.Add(':', "\u2236");
            replacements.Add(';', "\u204F");
            replacements.Add('<', "\u2264");
            replacements.Add('=', "\u2242");
            replacements.Add('>', "\u2265");
            replacements.Add('?', "\u00BF");
            replacements.Add('@', "\u055E");
            // Uppercase and lowercase letters have separate entries, so 'A' and 'a' are mapped
            // independently and the case of each letter is kept.
            replacements.Add('A', "\u00C5");
            replacements.Add('B', "\u0181");
            replacements.Add('C', "\u00C7");
            replacements.Add('D', "\u00D0");
            replacements.Add('E', "\u00C9");
            replacements.Add('F', "\u0191");
            replacements.Add('G', "\u011C");
            replacements.Add('H', "\u0124");
            replacements.Add('I', "\u00CE");
            replacements.Add('J', "\u0134");
            replacements.Add('K', "\u0136");
            replacements.Add('L', "\u013B");
            replacements.Add('M', "\u1E40");
            replacements.Add('N', "\u00D1");
            replacements.Add('O', "\u00D6");
            replacements.Add('P', "\u00DE");
            replacements.Add('Q', "\u01EA");
            replacements.Add('R', "\u0154");
            replacements.Add('S', "\u0160");
            replacements.Add('T', "\u0162");
            replacements.Add('U', "\u00DB");
            replacements.Add('V', "\u1E7C");
            replacements.Add('W', "\u0174");
            replacements.Add('X', "\u1E8A");
            replacements.Add('Y', "\u00DD");
            replacements.Add('Z', "\u017D");
            replacements.Add('[', "\u2045");
            replacements.Add('\\', "\u2216");
            replacements.Add(']', "\u2046");
            replacements.Add('^', "\u02C4");
            replacements.Add('_', "\u203F");
            replacements.Add('`', "\u2035");
            replacements.Add('a', "\u00E5");
            replacements.Add('b', "\u0180");
            replacements.Add('c', "\u00E7");
            replacements.Add('d', "\u00F0");
            replacements.Add('e', "\u00E9");
            replacements.Add('f', "\u0192");
            replacements.Add('g', "\u011D");
            replacements.Add('h', "\u0125");
            replacements.Add('i', "\u00EE");
            replacements.Add('j', "\u0135");
            replacements.Add('k', "\u0137");
            replacements.Add('l', "\u013C");
            replacements.Add('m', "\u0271");
            replacements.Add('n', "\u00F1");
            replacements.Add('o', "\u00F6");
            replacements.Add('p', "\u00FE");
            replacements.Add('q', "\u01EB");
            replacements.Add('r', "\u0155");
            replacements.Add('s', "\u0161");
            replacements.Add('t', "\u0163");
            replacements.Add('u', "\u00FB");
            replacements.Add('v', "\u1E7D");
            replacements.Add('w', "\u0175");
            replacements.Add('x', "\u1E8B");
            replacements.Add('y', "\u00FD");
            replacements.Add('z', "\u017E");
            // This is the reverse of the '(' and ')' entries above, so a literal '{' in the input
            // shows up as '(' in the output.
            replacements.Add('{', "(");
            replacements.Add('|', "\u00A6");
            replacements.Add('}', ")");
            replacements.Add('~', "\u02DE");
        }
    }
}
