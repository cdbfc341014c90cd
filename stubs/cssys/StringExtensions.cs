// Stand-in for the two members of the author's own helper library cssys that SEnvironmentVariables calls.
using System.Text.RegularExpressions;

namespace cssys;

public static class StringExtensions
{
    /// <summary>
    /// Replaces every match in one pass; the converter gets the match's groups, the whole match at index 0.
    /// </summary>
    public static string ReplaceAllRegex(this string input, Regex regex, Func<string[], string> converter)
    {
        return regex.Replace(input, match => converter(match.Groups.Cast<Group>().Select(group => group.Value).ToArray()));
    }

    public static string ToSlash(this string path)
    {
        return path.Replace('\\', '/');
    }
}
