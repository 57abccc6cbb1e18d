/*
 * String checks shared by the screens. A blank string is null, empty or made only of white space,
 * so ids that the server sends as "" or " " count as absent.
 */
public static class StringUtil
{
    /// <summary>
    /// "abc" and " a " give true; null, "" and "   " give false.
    /// </summary>
    public static bool IsNotBlank(string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
