using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using MELVOLIX.Libraries.Http;
using MELVOLIX.Libraries.Logging;
using System.IO.Abstractions;
using CommunityToolkit.WinUI.Notifications;
using ClarifyPCIFor8x8.Settings;
using ClarifyPCIFor8x8.Pausing;

namespace ClarifyPCIFor8x8;

static class Program
{
    private static ILogger? logger;
    /// <summary>
    /// This is static so the toast and exit handlers can reach the form. It stays null until the
    /// form is resolved from the container.
    /// </summary>
    private static ClarifyPCIClientSettingsForm settingsForm;

    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // The logging setup is given the folder holding the executing assembly, not the working
        // directory.
        string executableLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        LogExtensions.Initialize("ClarifyPCIFor8x8", "", null, executableLocation).GetAwaiter().GetResult();
        //So annoyingly to test toast notifications you need to have a unpublished build sitting around (as of writing)
        //so you can only test this in a clean build, sorry 
        ToastNotificationManagerCompat.OnActivated += toastArgs =>
        {
            // Toast activation can arrive off the UI thread, so the form is reached through
            // Invoke. A toast clicked before the form exists does nothing.
            settingsForm?.Invoke(new Action(() =>
            {
                settingsForm?.ShowWindow();
            }));
        };

        // This is registered before Run, so shutting down always goes through the form's
        // StopAnyExistingActions.
        Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();

        //Set up our Dependency Injection
        IHost host = new HostBuilder()
            .ConfigureServices((hostContext, services) =>
                {
                    //We're run in this pattern so these are Scoped instances instead of singleton
                    services.AddScoped<ClarifyPCIClientSettingsForm>();
                    services.AddScoped<IFileSystem, FileSystem>();
                    services.AddSingleton<SettingsReaderAndWriter>();
                    // The pauser is a single instance wrapped in the exception decorator, so
                    // callers get FailedChange rather than an exception. Both objects log under
                    // the ICallPauser category.
                    services.AddSingleton<ICallPauser>(serviceProvider => {
                        var callPauser = new CallPauser(serviceProvider.GetRequiredService<ILogger<ICallPauser>>(), serviceProvider.GetRequiredService<IHttpProvider>());
                        return new CallPauserExceptionDecorator(callPauser, serviceProvider.GetRequiredService<ILogger<ICallPauser>>());
                    });
                    services.AddScoped<IHttpProvider, HttpClientProvider>();
                    services.AddScoped<HttpClient>();
                    services.AddScoped<Utility.IUrlRetriever, Utility.UrlRetriever>();


                    services.AddLogging(option =>
                    {
                        option.SetMinimumLevel(LogLevel.Information);
                        //And we've added the NLog logging framework to enable us to log into the file a bit better
                        //we only have one config file & so assume were just picking what we want to log by default into it
                        option.AddNLog("nlog.config");
                    });
                })
            .Build();

        // This one scope lasts for the whole of Application.Run, so each scoped service has one
        // instance per run.
        using (var serviceScope = host.Services.CreateScope())
        {
            var services = serviceScope.ServiceProvider;
            logger = services.GetRequiredService<ILogger<ClarifyPCIClientSettingsForm>>();

            settingsForm = services.GetRequiredService<ClarifyPCIClientSettingsForm>();
            // Waited on before Run, so the form is initialised on this STA thread before the message
            // loop starts.
            settingsForm.Initialise().GetAwaiter().GetResult();
            Application.Run(settingsForm);
        }

        
    }

    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
        logger?.LogInformation("Shutting down");
        // Blocks because ApplicationExit handlers cannot be awaited, and the process could end
        // before the async work finished.
        settingsForm?.StopAnyExistingActions().GetAwaiter().GetResult();
    }

}

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NET
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
