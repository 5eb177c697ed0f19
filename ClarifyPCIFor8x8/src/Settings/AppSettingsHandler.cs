using System.IO.Abstractions;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ClarifyPCIFor8x8.Settings;

/// <summary>
/// Abstract base class to repeat some common code for both settings types
/// </summary>
public abstract class AppSettingsHandler
{
    readonly IFileSystem fileSystem;

    public AppSettingsHandler(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;
    }

    /// <summary>
    /// A missing file, or a file holding the JSON literal null, gives a new T with default values.
    /// Malformed JSON throws from the deserializer. Property names match in any case, and trailing
    /// commas are accepted.
    /// </summary>
    protected async Task<T> Initialise<T>(string fileName) where T : class, new()
    {
        JsonSerializerOptions serializeOptions = new() { AllowTrailingCommas = true, PropertyNameCaseInsensitive = true };


        //If the settings file doesn't exist we just create something with default values
        if (!fileSystem.File.Exists(fileName))
        {
            return new T();
        }

        //Then we read the data from the configFile
        using FileSystemStream jsonData = fileSystem.File.OpenRead(fileName);
        return await JsonSerializer.DeserializeAsync<T>(jsonData, serializeOptions) ?? new T();
    }

    protected async Task Save<T>(T appSettings, string fileName) where T : class
    {
        JsonSerializerOptions serializeOptions = new()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true
        };

        string filePath = Path.GetDirectoryName(fileName);
        //Creates the directory for us as required
        fileSystem.Directory.CreateDirectory(filePath);
        //Will overwrite any existing file (and creates it if it doesn't exist)
        using FileSystemStream createStream = fileSystem.File.Create(fileName);
        await JsonSerializer.SerializeAsync(createStream, appSettings, serializeOptions);
    }

}
