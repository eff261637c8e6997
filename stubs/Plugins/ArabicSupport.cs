// Stand-in for the ArabicSupport plug-in (ArabicSupport.ArabicFixer): puts Arabic text in display order; no shaping into presentation forms.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        private static bool IsArabic(char c) => c >= '\u0600' && c <= '\u06FF' || c >= '\u0750' && c <= '\u077F' || c >= '\uFB50' && c <= '\uFEFF';
        private static bool IsTashkeel(char c) => c >= '\u064B' && c <= '\u0652';
        private static bool IsLtr(char c) => char.IsLetterOrDigit(c) && !IsArabic(c);

        /// <summary>
        /// A line holding Arabic is laid out right to left: runs of Latin letters and digits keep
        /// their own order, everything else is reversed. Tashkeel is dropped unless asked for, and
        /// digits become Arabic-Indic ones when asked for.
        /// </summary>
        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(str)) return str;
            bool arabic = false;
            foreach (char c in str) arabic |= IsArabic(c);
            if (!arabic) return str;
            var text = new StringBuilder();
            foreach (char c in str)
            {
                if (!showTashkeel && IsTashkeel(c)) continue;
                text.Append(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }
            var runs = new List<string>();
            for (int i = 0; i < text.Length;)
            {
                int j = i;
                bool ltr = IsLtr(text[i]);
                while (j < text.Length && IsLtr(text[j]) == ltr) j++;
                string run = text.ToString(i, j - i);
                if (!ltr) { char[] a = run.ToCharArray(); System.Array.Reverse(a); run = new string(a); }
                runs.Add(run);
                i = j;
            }
            runs.Reverse();
            return string.Concat(runs);
        }
    }
}
