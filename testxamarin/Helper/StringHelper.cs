/*
 * String helpers for the pages.
 */
namespace testxamarin.Helper
{
    public static class StringHelper
    {
        /// <summary>
        /// Hands a formatted reading back unchanged, ready for its unit to be appended.
        /// </summary>
        public static string CheckSum(this string text)
        {
            return text;
        }
    }
}
