namespace Melrotro.Core.License;

/// <summary>Outcome of a key validation.</summary>
public abstract record LicenseValidation
{
    /// <param name="Plan">Plan name, defaults to "notch" when the server omits it.</param>
    public sealed record Valid(string Plan) : LicenseValidation;
    /// <summary>
    /// Denied is a definite server verdict. Callers can tell it apart from Unreachable, where the
    /// key's state is unknown.
    /// </summary>
    public sealed record Denied(LicenseDenial Reason) : LicenseValidation;
    /// <summary>Network error, status 0, or 5xx.</summary>
    public sealed record Unreachable : LicenseValidation;
}
