using System;

namespace InfraTools
{
    static class InfraUtils
    {
        // https://stackoverflow.com/questions/339192/simple-string-wildcard
        // https://stackoverflow.com/questions/6907678/comparing-a-wildcard-string-mas-to-a-basic-string-in-c-sharp
        internal static bool IsMatchStr(string str1, string str2)
        {
            // Matching is two-way and case-insensitive, so either argument may hold the wildcards:
            // "ROAD*" matches "road_1" on either side. Any regex failure, such as a null argument,
            // returns false.
            bool res1, res2;
            try
            {
                // names are literal but for * (anything) and . (any character, so that *.* is every file, the active one too)
                string st1 = System.Text.RegularExpressions.Regex.Escape(str1).Replace(@"\*", ".*?").Replace(@"\.", ".");
                string st2 = System.Text.RegularExpressions.Regex.Escape(str2).Replace(@"\*", ".*?").Replace(@"\.", ".");
                res1 = System.Text.RegularExpressions.Regex.IsMatch(str1, "^(?i)" + st2 + "$");
                res2 = System.Text.RegularExpressions.Regex.IsMatch(str2, "^(?i)" + st1 + "$");
            }
            catch
            {
                return false;
            }
            return res1 | res2;
        }
    }
}
