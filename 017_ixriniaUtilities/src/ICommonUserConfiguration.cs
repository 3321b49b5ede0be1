namespace ixrinia.Utilities;

/// <summary>
/// Shared sign-on credentials that all environments use in place of their own.
/// </summary>
public interface ICommonUserConfiguration
{
    //Used by armor environment.  When other schemes are running, they must interpret the settings
    //on an as needed basis.  All environments should use these strings in place of their own username/password.

    string SignonUsername { get; set; }
    /// <summary>
    /// This password is held as a plain string property.
    /// </summary>
    string SignonPassword { get; set; }
    Credentials Credentials { get; set; }
}
