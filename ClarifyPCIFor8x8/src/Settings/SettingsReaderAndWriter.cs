/*
 * Keeps both settings files in a ClarifyPCIFor8x8 folder under the ApplicationData special folder,
 * and routes reads and writes by SettingsType to the matching handler. Each handler reads its file
 * once, when this class is built. After that, reads come from memory and every update is written
 * straight back to disk.
 */
using Microsoft.Extensions.Logging;
using System.IO.Abstractions;

namespace ClarifyPCIFor8x8.Settings;

/// <summary>
/// Enumeration of the two config files we support - TenantAppSettings usually deployed via an MSI 
/// and another that the user can modify
/// </summary>
public enum SettingsType
{
    TenantAppSettings = 0, //Configured by the Deployment Tool
    UserAppSettings = 1 //Set by the end user
}

public class SettingsReaderAndWriter
{
    string tenantConfigFileName = "tenantAppSettings.config";
    string userConfigFileName = "userAppSettings.config";

    private readonly TenantAppSettingsHandler tenantAppSettings;
    private readonly UserAppSettingsHandler userAppSettings;
    public SettingsReaderAndWriter(ILogger<SettingsReaderAndWriter> logger, IFileSystem fileSystem)
    {
        // The two fields start as bare file names and are replaced with full paths here. For
        // example, tenantAppSettings.config becomes
        // ApplicationData\ClarifyPCIFor8x8\tenantAppSettings.config.
        string configFolder = fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClarifyPCIFor8x8");
        tenantConfigFileName = fileSystem.Path.Combine(configFolder, tenantConfigFileName);
        userConfigFileName = fileSystem.Path.Combine(configFolder, userConfigFileName);

        tenantAppSettings = new TenantAppSettingsHandler(tenantConfigFileName, logger, fileSystem);
        userAppSettings = new UserAppSettingsHandler(userConfigFileName, logger, fileSystem);
    }


    public async Task<string> RetrieveValue(SettingsType type, string key)
    {
        // An undefined enum value yields an empty string rather than an exception.
        return type switch
        {
            SettingsType.TenantAppSettings => await tenantAppSettings.Retrieve(key),
            SettingsType.UserAppSettings => await userAppSettings.Retrieve(key),
            _ => string.Empty,
        };
    }

    public async Task UpdateValue(SettingsType type, string key, string value)
    {
        // Any type other than TenantAppSettings, including an undefined enum value, goes to the
        // user file. The whole file is rewritten after each single change.
        if (type == SettingsType.TenantAppSettings)
        {
            await tenantAppSettings.Update(key, value);
            await tenantAppSettings.Save(tenantConfigFileName);
        }
        else
        {
            await userAppSettings.Update(key, value);
            await userAppSettings.Save(userConfigFileName);
        }
    }


}
