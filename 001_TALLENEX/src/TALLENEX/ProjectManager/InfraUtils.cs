using System;

namespace InfraTools
{
    static class InfraUtils
    {
        // https://stackoverflow.com/questions/339192/simple-string-wildcard
        // https://stackoverflow.com/questions/6907678/comparing-a-wildcard-string-mas-to-a-basic-string-in-c-sharp
        internal static bool IsMatchStr(string str1, string str2)
        {
            bool res1, res2;
            try
            {
                string st1 = str1.Replace("*", ".*?");
                string st2 = str2.Replace("*", ".*?");
                res1 = System.Text.RegularExpressions.Regex.IsMatch(st1, "^(?i)" + st2 + "$");
                res2 = System.Text.RegularExpressions.Regex.IsMatch(st2, "^(?i)" + st1 + "$");
            }
            catch
            {
                return false;
            }
            return res1 | res2;
        }
    }
}
