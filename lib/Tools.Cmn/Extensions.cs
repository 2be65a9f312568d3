/*
 * String and assembly helpers. SameText ignores case under ordinal rules and Greater compares
 * ordinally, so neither depends on the current culture.
 */
using System;
using System.Reflection;

namespace Tools.Cmn
{
    public static class Extensions
    {
        public static bool SameText(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Ordinal, so that yyyy/mm/dd dates compare by their text.
        /// </summary>
        public static bool Greater(this string text, string other)
        {
            // For "1390/10/01" against "1390/09/05" the first difference is at index 5, '1'
            // against '0', so the result is true; equal text gives 0 and so false.
            return string.CompareOrdinal(text, other) > 0;
        }

        public static string GetSimpleName(this Assembly assembly)
        {
            return assembly.GetName().Name;
        }
    }
}
