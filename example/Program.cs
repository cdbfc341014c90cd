// NAME=VALUE sets NAME to the expansion of VALUE (an empty VALUE deletes it); any other argument is expanded.
var variables = new SEnvironmentVariables.SEnvironmentVariables();
foreach (var arg in args)
{
    var index = arg.IndexOf('=');
    if (index > 0)
    {
        var name = arg[..index];
        variables[name] = variables.ExpandVariables(arg[(index + 1)..]);
        Console.WriteLine($"{name}={variables[name]}");
    }
    else
    {
        Console.WriteLine(variables.ExpandVariables(arg));
    }
}
