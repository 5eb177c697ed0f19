using Microsoft.Extensions.Logging;
using System.IO.Abstractions;

namespace ClarifyPCIFor8x8.Settings;

/// <summary>
/// user friendly wrapper around the Generic DeserializeConfig with the correct types and correct file names 
/// and maps those attributes to the contained data structure.
/// </summary>
public class TenantAppSettingsHandler : AppSettingsHandler
{

    TenantAppSetting tenantAppSetting;

    public TenantAppSettingsHandler(string fileName, ILogger logger, IFileSystem fileSystem) : base(fileSystem)
    {
        logger.LogInformation($"Reading Tenant settings from {fileName}");
        // Constructors cannot await, so loading blocks here when the container builds the reader.
        tenantAppSetting = Initialise<TenantAppSetting>(fileName).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Retrieve the value for the config 'key'
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public async Task<string> Retrieve(string key)
    {
        // Keys are matched after upper-casing, so "tenantId" and "TENANTID" give the same value.
        // The timeout comes back as a string for the caller to parse.
        string result = key.ToUpper() switch
        {
            TenantAppSetting.TenantIDName => tenantAppSetting.TenantID,
            TenantAppSetting.PlatformIdName => tenantAppSetting.PlatformID,
            TenantAppSetting.AuthTokenName => tenantAppSetting.ApplicationAuthorisationToken,
            TenantAppSetting.UrlListName => tenantAppSetting.PciUrlList,
            TenantAppSetting.PauseTimeoutName => tenantAppSetting.PauseTimeoutInSeconds,
            _ => string.Empty,
        };
        return result;
    }

    /// <summary>
    /// Saves the specified file name.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    public async Task Save(string fileName)
    {
        // This writes every in-memory value, including ones never updated.
        await Save<TenantAppSetting>(tenantAppSetting, fileName);
    }

    public async Task Update(string key, string value)
    {
        // Unknown keys are ignored. Nothing reaches disk until Save is called.
        switch (key.ToUpper())
        {
            case TenantAppSetting.TenantIDName:
                tenantAppSetting.TenantID = value;
                break;
            case TenantAppSetting.PlatformIdName:
                tenantAppSetting.PlatformID = value;
                break;
            case TenantAppSetting.AuthTokenName:
                tenantAppSetting.ApplicationAuthorisationToken = value;
                break;
            case TenantAppSetting.UrlListName:
                tenantAppSetting.PciUrlList = value;
                break;
            case TenantAppSetting.PauseTimeoutName:
                tenantAppSetting.PauseTimeoutInSeconds = value;
                break;
        }
    }


}
