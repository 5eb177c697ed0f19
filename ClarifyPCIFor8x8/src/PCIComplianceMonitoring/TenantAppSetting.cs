using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PCIComplianceMonitoring;

[ExcludeFromCodeCoverage]
public record TenantAppSetting
{
    /// <summary>
    /// Each name is both the JSON property name and the key that the handler compares against after
    /// upper-casing.
    /// </summary>
    public const string TenantIDName = "TENANTID";
    public const string PlatformIdName = "PLATFORMID";
    public const string AuthTokenName = "APPLICATIONAUTHORISATIONTOKEN";
    public const string UrlListName = "PCIURLLIST";
    public const string PauseTimeoutName = "PAUSETIMEOUTINSECONDS";
    
    [JsonPropertyName(TenantIDName)]
    public string? TenantID { get; set; }
    
    [JsonPropertyName(PlatformIdName)]
    public string? PlatformID { get; set; }
    
    [JsonPropertyName(AuthTokenName)]
    public string? ApplicationAuthorisationToken { get; set; }
    [JsonPropertyName(UrlListName)]
    public string? PciUrlList { get; set; }
    /// <summary>
    /// Held as text, not a number; a key absent from the JSON leaves it null.
    /// </summary>
    [JsonPropertyName(PauseTimeoutName)]
    public string? PauseTimeoutInSeconds { get; set; }

}
