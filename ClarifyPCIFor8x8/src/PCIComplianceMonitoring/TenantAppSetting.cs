using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PCIComplianceMonitoring;

[ExcludeFromCodeCoverage]
public record TenantAppSetting
{
    /// <summary>
    /// Keep each name identical to the matching JsonPropertyName string below; the two are spelled
    /// separately.
    /// </summary>
    public const string TenantIDName = "TENANTID";
    public const string PlatformIdName = "PLATFORMID";
    public const string AuthTokenName = "APPLICATIONAUTHORISATIONTOKEN";
    public const string URlListName = "PCIURLLIST";
    public const string PauseTimeoutName = "PAUSETIMEOUTINSECONDS";
    
    [JsonPropertyName("TENANTID")]
    public string? TenantID { get; set; }
    
    [JsonPropertyName("PLATFORMID")]
    public string? PlatformID { get; set; }
    
    [JsonPropertyName("APPLICATIONAUTHORISATIONTOKEN")]
    public string? ApplicationAuthorisationToken { get; set; }
    [JsonPropertyName("PCIURLLIST")]
    public string? PciUrlList { get; set; }
    /// <summary>
    /// Held as text, not a number; a key absent from the JSON leaves it null.
    /// </summary>
    [JsonPropertyName("PAUSETIMEOUTINSECONDS")]
    public string? PauseTimeoutInSeconds { get; set; }

}
