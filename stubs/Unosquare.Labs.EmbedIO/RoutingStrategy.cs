// Replacement for EmbedIO 2.2's RoutingStrategy: how WebServer reads "{name}" placeholders in Web API routes.

/// <summary>
/// How a WebServer matches Web API routes. Regex: a "{name}" in a route matches one path segment,
/// handed to the method's parameter of that name.
/// Declared in the global namespace on purpose: the program names it as plain "RoutingStrategy" in a file
/// that also has "using System.Windows;", whose System.Windows.RoutingStrategy (WPF routed events) would
/// make the name ambiguous if this enum stood in a namespace imported by a using directive. C# looks in
/// the global namespace's own members before the file's using directives, so the plain name finds this one.
/// </summary>
public enum RoutingStrategy
{
    Regex,
}
