namespace AttendanceStatistics.Web.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            // Null, empty and whitespace-only input is returned unchanged, which keeps input[0]
            // from indexing an empty string.
            if (string.IsNullOrWhiteSpace(input)) return input;

            // Obtain the first character, convert it to uppercase, and concatenate the rest of the original string
            return char.ToUpper(input[0]) + input[1..];
        }
    }
}
