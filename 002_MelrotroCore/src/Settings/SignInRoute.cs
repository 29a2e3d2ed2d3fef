/*
 * Models three sign-in routes: opening an app by id, showing a command, or showing a titled URL.
 */
using System;

namespace Melrotro.Core.Settings;

public abstract record SignInRoute
{
    public sealed record OpenApp(string AppId, string Name, string? Fallback = null) : SignInRoute;
    public sealed record Guidance(string Command) : SignInRoute;
    public sealed record Modal(string Title, Uri Url) : SignInRoute;
}
