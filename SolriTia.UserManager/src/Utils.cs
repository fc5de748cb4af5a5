using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SolriTia.UserManager
{
    public class Utils
    {
        public static string ConvertToUtf8(string text)
        {
            // The result of this call is discarded, so text is not trimmed.
            text.Trim().ToCharArray();
            byte[] nativeBytes = Encoding.UTF8.GetBytes(text);
            // The UTF-8 bytes are decoded as UTF-8. Any null characters in the text
            // are stripped here, e.g. "A\0" becomes "A".
            return Regex.Replace(new string(Encoding.UTF8.GetChars(nativeBytes)), @"\0", "");
        }

        public static string ConvertFromB64(string b64text)
        {
            var encoding = System.Text.Encoding.UTF8;
            var fromB64Bytes = System.Convert.FromBase64String(b64text);
            return encoding.GetString(fromB64Bytes);
        }

        public static string ConvertToB64(string text)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// Removes any duplicates from the Dictionary of Key data
        public static Dictionary<string, string> MergeDictionaries(Dictionary<string, string> d1, Dictionary<string, string> d2)
        {
            // On duplicate keys the value from d1 is kept, e.g. {a:1} and {a:2} give {a:1}. A null
            // d1 or d2 throws.
            return d1.Concat(d2).ToLookup(x => x.Key, x => x.Value).ToDictionary(g => g.Key, g => g.First());
        }
    }
}
