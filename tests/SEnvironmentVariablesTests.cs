/*
 * Checks SEnvironmentVariables with xunit facts: loading the process environment or starting
 * empty, sharing a caller's dictionary, reading, setting and deleting names, and expanding
 * percent, braced and bare forms. Some facts set SENV_TEST_ process variables before a default
 * construction, so that instance sees them. Missing names read as the empty string.
 */
using Xunit;

namespace SEnvironmentVariables.Tests;

// One class, as some tests change the process environment.
public class SEnvironmentVariablesTests
{
    [Fact]
    public void LoadsTheProcessLevelOrStartsEmpty()
    {
        Environment.SetEnvironmentVariable("SENV_TEST_LOAD", "loaded");

        Assert.Equal("loaded", new SEnvironmentVariables()["SENV_TEST_LOAD"]);
        // With true the instance holds no variables, even though the process now has
        // SENV_TEST_LOAD.
        Assert.Empty(new SEnvironmentVariables(true).Variables);
    }

    [Fact]
    public void SharesTheCallersDictionaryBothWays()
    {
        var dictionary = new Dictionary<string, string> { ["A"] = "1" };
        var variables = new SEnvironmentVariables(dictionary);

        variables.Set("B", "2");
        dictionary["C"] = "3";

        // Same object, so edits through either reference show in the other.
        Assert.Same(dictionary, variables.Variables);
        Assert.Equal("2", dictionary["B"]);
        Assert.Equal("3", variables["C"]);
    }

    [Fact]
    public void ReadsSetsAndDeletesNames()
    {
        var variables = new SEnvironmentVariables(true);
        Assert.Equal(string.Empty, variables["SENV_TEST_EDIT"]);

        variables["SENV_TEST_EDIT"] = "value";
        Assert.True(variables.Contains("SENV_TEST_EDIT"));
        Assert.Equal("value", variables["SENV_TEST_EDIT"]);

        variables.Set("SENV_TEST_EDIT", null);
        Assert.False(variables.Contains("SENV_TEST_EDIT"));
    }

    [Fact]
    public void ExpandsPercentFormsAndTurnsBackslashesToSlashes()
    {
        var variables = new SEnvironmentVariables(new Dictionary<string, string> { ["HOME"] = @"C:\Users\me" });

        // Backslashes in both HOME's value and the literal become slashes, and %UNKNOWN% gives
        // nothing, leaving the trailing semicolon.
        Assert.Equal("C:/Users/me/.dotnet;", variables.ExpandVariables(@"%HOME%\.dotnet;%UNKNOWN%"));
    }

    [Fact]
    public void EmptyValueForANewNameAddsNothing()
    {
        var variables = new SEnvironmentVariables(true);

        variables["SENV_TEST_NEW"] = string.Empty;

        Assert.False(variables.Contains("SENV_TEST_NEW"));
    }

    [Fact]
    public void DeletingANameTheProcessHoldsBringsItsValueBackAndKeepsOtherEdits()
    {
        Environment.SetEnvironmentVariable("SENV_TEST_RELOAD", "process");
        var variables = new SEnvironmentVariables();
        variables["SENV_TEST_RELOAD"] = "edited";
        variables["SENV_TEST_OTHER"] = "kept";

        // The empty value drops the edit; the process value returns and SENV_TEST_OTHER is
        // untouched.
        variables["SENV_TEST_RELOAD"] = string.Empty;

        Assert.Equal("process", variables["SENV_TEST_RELOAD"]);
        Assert.Equal("kept", variables["SENV_TEST_OTHER"]);
    }

    [Fact]
    public void ExpandsBracedAndBareFormsWithUnknownNamesEmpty()
    {
        var variables = new SEnvironmentVariables(new Dictionary<string, string> { ["A"] = "1", ["AB"] = "2" });

        // $AB reads the name AB, not A followed by B.
        Assert.Equal("1-2-2--", variables.ExpandVariables("${A}-${AB}-$AB-${NONE}-$NONE"));
    }
}
