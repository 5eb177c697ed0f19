/*
 * Clamps a substring request to the string: a negative start counts as zero, and a range running
 * past the end is cut there.
 */
namespace Utility.Strings
{
    public static class StringExtensions
    {
        public static string SafeSubstring(this string input, int startIndex, int length)
        {
            startIndex = startIndex < 0 ? 0 : startIndex;

            string returnValue = string.Empty;

            // Null or empty input, a length of zero or less, or a start at or past the end give an
            // empty string; "abc".SafeSubstring(1, 5) gives "bc".
            if(!string.IsNullOrEmpty(input) && length > 0)
            {
                if(input.Length >= startIndex + length)
                {
                        returnValue = input.Substring(startIndex, length);
                }
                else if(input.Length > startIndex)
                {
                    returnValue = input.Substring(startIndex);
                }
            }

            return returnValue;
        }
    }
}
