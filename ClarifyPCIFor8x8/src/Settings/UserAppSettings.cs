namespace ClarifyPCIFor8x8.Settings;

using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Text.Json.Serialization;

/// <summary>
/// A Class representing the entire UserAppSetting file being the loaded values
/// </summary>
[ExcludeFromCodeCoverage]
public record UserAppSetting
{
    /// <summary>
    /// This constant is both the JSON property name and the key that Retrieve and Update compare
    /// against after upper-casing.
    /// </summary>
    public const string emailAddressName = "EMAILADDRESS";
    [JsonPropertyName(emailAddressName)]
    public string EmailAddress { get; set; }
}

/// <summary>
/// user friendly wrapper around the Generic DeserializeConfig with the correct types and correct file names 
/// and maps those attributes to the contained data structure.
/// </summary>
public class UserAppSettingsHandler : AppSettingsHandler
{
    /// <summary>
    /// Loaded once, when this handler is constructed.
    /// </summary>
    UserAppSetting userAppSetting;

    public UserAppSettingsHandler(string fileName, ILogger logger, IFileSystem fileSystem) : base(fileSystem)
    {
        logger.LogInformation($"Reading User AppSettings from {fileName}");
        // Constructors cannot await, so loading blocks here.
        userAppSetting = Initialise<UserAppSetting>(fileName).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Retrieve the value for the config 'key'
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public async Task<string> Retrieve(string key)
    {
        // Only the email key is recognised; every other key gives an empty string. The value can
        // be null if the file had no email.
        var result = key.ToUpper() == UserAppSetting.emailAddressName ? userAppSetting.EmailAddress : string.Empty;
        return result;
    }

    /// <summary>
    /// Update the internal config values by name
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public async Task Update(string key, string value)
    {
        // Other keys are ignored without error.
        if (key.ToUpper() == UserAppSetting.emailAddressName)
        {
            userAppSetting.EmailAddress = value;
        }
    }

    public async Task Save(string fileName)
    {
        await Save<UserAppSetting>(userAppSetting, fileName);
    }
}
