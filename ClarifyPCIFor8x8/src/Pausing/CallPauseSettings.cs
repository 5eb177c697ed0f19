namespace ClarifyPCIFor8x8.Pausing;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Record representing the settings required to pause a call in a 8x8 situation
/// </summary>
/// <param name="tenantId">Tenant ID of the client (to be obtained from API)</param>
/// <param name="applicationAuthorisationToken">API secret (obtained from client) used to authenticate pause requests (Assuming HTTP BASIC)</param>
/// <param name="pauseTimeoutInSeconds">Timeout in seconds before the call recording will automatically be resumed (0 or less = Don't resume unless we're told to)</param>
[ExcludeFromCodeCoverage]
public record CallPauseSettings
{
    /// <summary>
    /// Tenant id and token make up the Basic credentials. Tenant id, platform id and email make up
    /// the request URL.
    /// </summary>
    public string tenantId { get; set; }
    public string platformId { get; set; }
    public string applicationAuthorisationToken { get; set; }
    /// <summary>
    /// A short limits the timeout to 32767 s. 0 or less means no automatic resume.
    /// </summary>
    public short pauseTimeoutInSeconds { get; set; }
    public string emailAddress { get; set; }
}
