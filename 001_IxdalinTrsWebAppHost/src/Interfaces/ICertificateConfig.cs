namespace Ixdalin.Trs.WebApp.Host.Interfaces;

/// <summary>
/// Represents a certificate configuration
/// </summary>
public interface ICertificateConfig
{
    /// <summary>
    /// Gets the certificate subject name
    /// </summary>
    string Subject { get; }

    /// <summary>
    /// Gets the certificate store name
    /// </summary>
    /// <remarks>
    /// Specify null or omit to use either local machine or file-system file according to Location property
    /// </remarks>
    string Store { get; }

    /// <summary>
    /// Gets the certificate store location
    /// </summary>
    string Location { get; }

    /// <summary>
    /// Gets the certificate path (relative to the executing folder)
    /// </summary>
    string Path { get; }

    /// <summary>
    /// Gets the certificate password
    /// </summary>
    string Password { get; }

    /// <summary>
    /// Gets a value indicating whether should allow invalid certificates or not
    /// </summary>
    bool AllowInvalid { get; }
}
