/*
 * Stands in for the com.dortenix.core utility package: the string extensions that the game calls.
 */
namespace com.dortenix.core
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
