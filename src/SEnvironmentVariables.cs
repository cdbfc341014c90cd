/*
 * Keeps a name-to-value map of environment variables, filled from the machine, process and user
 * levels, where a user value beats a machine value and a machine value beats a process value. Set
 * and the indexer edit only this map, and an empty value removes a name. ExpandVariables
 * substitutes references written in three syntaxes, looking each name up in the map through
 * Converter.
 */
using System.Collections;
using System.Text.RegularExpressions;
using cssys;

namespace SEnvironmentVariables;

public class SEnvironmentVariables
{
    // PATH=%USERPROFILE%\.dotnet;%PATH%
    // PATH=${USERPROFILE}\.dotnet;${PATH}
    // PATH=$USERPROFILE\.dotnet;$PATH
    private static Regex s_percentRegex = new Regex(@"%([a-zA-Z0-9_]+)%");
    private static Regex s_bracedRegex = new Regex(@"\$\{([a-zA-Z0-9_]+)\}");
    private static Regex s_dollarRegex = new Regex(@"\$([a-zA-Z0-9_]+)");

    /// <summary>
    /// Compares names as the platform does: without case on Windows, with case elsewhere.
    /// </summary>
    private Dictionary<string, string> _variables = new(OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    /// <summary>
    /// Passing true leaves the map empty, still using the platform comparer.
    /// </summary>
    public SEnvironmentVariables(bool withoutInitializing = false)
    {
        if (!withoutInitializing)
        {
            SetEnvironmentVariables();
        }
    }

    /// <summary>
    /// Stores the caller's dictionary itself, so edits made here appear in it, and its comparer,
    /// not the platform one, decides how names match.
    /// </summary>
    public SEnvironmentVariables(Dictionary<string, string> variables)
    {
        _variables = variables;
    }

    public Dictionary<string, string> Variables => _variables;

    /// <summary>
    /// A missing name reads as an empty string, so a caller cannot tell missing from empty here.
    /// </summary>
    public string this[string name]
    {
        get
        {
            if (_variables.ContainsKey(name))
            {
                return _variables[name];
            }

            return string.Empty;
        }
        set { Set(name, value); }
    }

    public bool Contains(string name)
    {
        return _variables.ContainsKey(name);
    }

    /// <summary>
    /// A non-empty value adds or replaces the entry, while a null or empty value removes it.
    /// </summary>
    public void Set(string name, string value)
    {
        if (_variables.ContainsKey(name))
        {
            if (!string.IsNullOrEmpty(value))
            {
                _variables[name] = value;
            }
            else
            {
                _variables.Remove(name);

                if (Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine) != null ||
                    Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process) != null)
                {
                    // Removing a name also set at machine or process level reloads that name from
                    // the environment, with the precedence of SetEnvironmentVariables, and keeps
                    // every other edit.
                    _variables[name] = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User) ??
                                       Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine) ??
                                       Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
                }
            }
        }
        else
        {
            // An unknown name with a null or empty value changes nothing.
            if (!string.IsNullOrEmpty(value))
            {
                _variables.Add(name, value);
            }
        }
    }

    /// <summary>
    /// Each pass runs on the output of the one before, so a value inserted by an earlier pass can
    /// be expanded again by a later one.
    /// </summary>
    public string ExpandVariables(string input)
    {
        var replacedInput = input.ReplaceAllRegex(s_percentRegex, Converter);
        replacedInput = replacedInput.ReplaceAllRegex(s_bracedRegex, Converter);
        replacedInput = replacedInput.ReplaceAllRegex(s_dollarRegex, Converter);
        return replacedInput.ToSlash();
    }

    /// <summary>
    /// groups[1] is the captured name, and an unknown name becomes empty, so "%FOO%\bin" with FOO
    /// unset yields "\bin".
    /// </summary>
    private string Converter(string[] groups)
    {
        var name = groups[1];
        if (_variables.ContainsKey(name))
        {
            return _variables[name];
        }

        return string.Empty;
    }

    /// <summary>
    /// Loads machine values, then adds process values only for new names, then lets user values
    /// overwrite. For PATH set at all three levels, the user value is kept.
    /// </summary>
    private void SetEnvironmentVariables()
    {
        // Clearing first makes this a full reload rather than a merge with earlier edits.
        _variables.Clear();

        foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine))
        {
            _variables.Add((string)entry.Key, (string)entry.Value);
        }

        foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process))
        {
            if (!_variables.ContainsKey((string)entry.Key))
            {
                _variables.Add((string)entry.Key, (string)entry.Value);
            }
        }

        foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User))
        {
            if (!_variables.ContainsKey((string)entry.Key))
            {
                _variables.Add((string)entry.Key, (string)entry.Value);
            }
            else
            {
                _variables[(string)entry.Key] = (string)entry.Value;
            }
        }
    }
}
