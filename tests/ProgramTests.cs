using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ClarifyPCIFor8x8;
using ClarifyPCIFor8x8.Properties;

namespace Tests;

/// <summary>
/// Jobs A1 to A9: the program started through its own Main, under a display, with the 8x8 API
/// stand-in that .ci/run starts for platform "test", tenant "t1", token "secret" and the recorded
/// agent "agent@example.com".
/// </summary>
public class ProgramTests
{
    [Fact]
    public void Start_reads_both_settings_and_shows_the_window_with_the_recording_icon()
    {
        // Each run writes fresh settings to a new folder, so tests share no settings.
        using var program = new RunningProgram("agent@example.com");

        Assert.Equal("Recording", program.Icon);
        // Main must carry STAThread, since WinForms needs a single-threaded apartment.
        Assert.NotNull(typeof(ClarifyPCIClientSettingsForm).Assembly.EntryPoint.GetCustomAttribute<STAThreadAttribute>());
        Assert.Equal("agent@example.com", program.OnUi(() => program.Control<TextBox>("emailAddressTextBox").Text));
        Assert.Contains("Reading Tenant settings from " + program.ConfigFolder, program.Log);
        // This line is checked in a different log file from the one Log reads.
        Assert.Contains("Urls to Pause on www.pay.example.com/checkout", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ClarifyPCIFor8x8.log")));
    }

    [Fact]
    public void Saving_the_email_writes_it_and_configures_the_pauser_with_it()
    {
        using var program = new RunningProgram("nobody@example.com");

        program.OnUi(() => program.Control<TextBox>("emailAddressTextBox").Text = "agent@example.com");
        program.Click("saveButton");
        // Waiting for the status ensures the save has finished before the pause uses the email.
        program.WaitUntil(() => program.Status == "Email address agent@example.com saved");
        program.Click("pauseButton");

        program.WaitUntil(() => program.Icon == "Paused");
        Assert.Contains("agent@example.com", File.ReadAllText(Path.Combine(program.ConfigFolder, "userAppSettings.config")));
    }

    [Fact]
    public void A_payment_page_pauses_the_recording()
    {
        using var program = new RunningProgram("agent@example.com");

        program.OpenPage("chrome https://pay.example.com/checkout/card");

        program.WaitUntil(() => program.Icon == "Paused" && program.Toasts.Contains("Call recording paused"));
    }

    [Fact]
    public void Closing_the_payment_page_resumes_the_recording()
    {
        using var program = new RunningProgram("agent@example.com");
        program.OpenPage("firefox pay.example.com/checkout/card");
        program.WaitUntil(() => program.Icon == "Paused");

        // Writing the file replaces the open pages, which closes the payment page.
        program.OpenPage("firefox https://www.example.com/");

        program.WaitUntil(() => program.Icon == "Recording" && program.Toasts.Contains("Call recording resumed"));
    }

    [Fact]
    public void The_pause_timeout_resumes_the_recording_while_the_page_is_still_open()
    {
        // A one-second timeout; the other tests use "0".
        using var program = new RunningProgram("agent@example.com", pauseTimeout: "1");
        program.OpenPage("edge https://pay.example.com/checkout/card");
        program.WaitUntil(() => program.Icon == "Paused");

        // The page stays open, so only the timeout can bring back Recording.
        program.WaitUntil(() => program.Icon == "Recording" && program.Toasts.Contains("Call recording resumed"));
    }

    [Fact]
    public void The_pause_and_resume_buttons_change_the_recording_once()
    {
        using var program = new RunningProgram("agent@example.com");

        program.Click("pauseButton");
        program.WaitUntil(() => program.Icon == "Paused");
        // A second pause click changes nothing and only updates the status.
        program.Click("pauseButton");
        program.WaitUntil(() => program.Status == "Call recording already paused");
        program.Click("resumeButton");
        program.WaitUntil(() => program.Icon == "Recording");
        program.Click("resumeButton");
        program.WaitUntil(() => program.Status == "Call recording already resumed");
    }

    [Fact]
    public void A_failed_pause_shows_the_warning_and_the_next_try_asks_the_api_again()
    {
        // This is not the recorded agent, so the API answers that recording is not enabled.
        using var program = new RunningProgram("nobody@example.com");

        program.Click("pauseButton");
        program.WaitUntil(() => program.Icon == "Warning" && program.Toasts.Contains("Call recording could not be paused"));
        program.Click("pauseButton");

        // Two matching log lines show that the second click asked the API again instead of being
        // skipped.
        program.WaitUntil(() => program.Log.Split('\n').Count(line => line.Contains("Response from API was") && line.Contains("not enabled")) == 2);
    }

    [Fact]
    public void Clicking_a_toast_brings_up_the_window()
    {
        using var program = new RunningProgram("agent@example.com");
        program.Click("pauseButton");
        program.WaitUntil(() => program.Toasts.Contains("Call recording paused"));
        program.OnUi(program.Form.Hide);

        program.OnUi(() =>
        {
            // The toast's first control holds its text; clicking it must bring the hidden form
            // back.
            var toastText = program.NewToasts().Single().Controls[0];
            // OnClick is protected, so reflection raises the click directly.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toastText, new object[] { EventArgs.Empty });
        });

        program.WaitUntil(() => program.OnUi(() => program.Form.Visible && program.Form.WindowState == FormWindowState.Normal));
    }

    [Fact]
    public void Closing_the_window_stops_monitoring_and_resumes_a_paused_call()
    {
        // No using here: Dispose is called mid-test so the shutdown log can be read afterwards.
        var program = new RunningProgram("agent@example.com");
        program.OpenPage("chrome https://pay.example.com/checkout/card");
        program.WaitUntil(() => program.Icon == "Paused");

        program.Dispose();

        string shutdown = program.Log.Substring(program.Log.IndexOf("Shutting down"));
        // Closing while paused must resume the call during shutdown.
        Assert.Contains("Call recording for agent@example.com is recording", shutdown);
    }
}

/// <summary>
/// The program run through its own Main, with settings in a new application-data folder. Every run
/// uses the same UI thread, as Mono's WinForms keeps the first UI thread for its
/// SynchronizationContext.
/// </summary>
sealed class RunningProgram : IDisposable
{
    /// <summary>
    /// Program and its settings form are not public, so they are reached through reflection.
    /// </summary>
    private static readonly Type program = typeof(ClarifyPCIClientSettingsForm).Assembly.GetType("ClarifyPCIFor8x8.Program");
    private static readonly FieldInfo formField = program.GetField("settingsForm", BindingFlags.NonPublic | BindingFlags.Static);
    private static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ClarifyPCIFor8x8.nlog.log");
    /// <summary>
    /// One static STA thread runs each program's Main in turn; its message loop holds the thread
    /// until that program exits.
    /// </summary>
    private static readonly BlockingCollection<Action> uiThreadWork = StartUiThread();
    private readonly long logStart;
    private readonly List<Form> oldToasts;
    private readonly ManualResetEventSlim exited = new();

    public RunningProgram(string email, string pauseTimeout = "0")
    {
        // A unique folder per run keeps settings files apart.
        string applicationData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        ConfigFolder = Path.Combine(applicationData, "ClarifyPCIFor8x8");
        Directory.CreateDirectory(ConfigFolder);
        File.WriteAllText(Path.Combine(ConfigFolder, "tenantAppSettings.config"), $@"{{ ""TENANTID"": ""t1"", ""PLATFORMID"": ""test"", ""APPLICATIONAUTHORISATIONTOKEN"": ""secret"",
            ""PCIURLLIST"": ""www.pay.example.com/checkout,cards.example.org"", ""PAUSETIMEOUTINSECONDS"": ""{pauseTimeout}"" }}");
        File.WriteAllText(Path.Combine(ConfigFolder, "userAppSettings.config"), $@"{{ ""EMAILADDRESS"": ""{email}"" }}");
        // On Linux the application-data folder follows XDG_CONFIG_HOME, so the program reads this
        // run's settings.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", applicationData);
        // Records where the shared log ends, so Log shows only this run's lines.
        logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

        // Cleared so the wait below cannot pick up the previous run's form.
        formField.SetValue(null, null);
        uiThreadWork.Add(() =>
        {
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            exited.Set();
        });
        // Main blocks the UI thread in its message loop, so the constructor polls for the visible
        // form instead.
        WaitUntil(() => formField.GetValue(null) is Form form && form.Visible);
        Form = (ClarifyPCIClientSettingsForm)formField.GetValue(null);
        // Forms already open count as old, so Toasts holds only this run's toasts.
        oldToasts = OnUi(() => Application.OpenForms.Cast<Form>().ToList());
    }

    public ClarifyPCIClientSettingsForm Form { get; }

    public string ConfigFolder { get; }

    /// <summary>
    /// The program's own log lines since it started.
    /// </summary>
    public string Log => Read(logFile, logStart);

    /// <summary>
    /// Which of the resources' icons the tray shows, told apart by colour.
    /// </summary>
    public string Icon
    {
        get
        {
            Color shown = OnUi(() => Control<NotifyIcon>("notifyIcon").Icon.ToBitmap().GetPixel(8, 8));
            // Compares the pixel at (8, 8); the three resource icons must differ there, or Single
            // throws.
            return new[] { "Paused", "Recording", "Warning" }.Single(name => ((Icon)Resources.ResourceManager.GetObject(name)).ToBitmap().GetPixel(8, 8) == shown);
        }
    }

    public string Status => OnUi(() => Control<Label>("statusLabel").Text);

    public List<string> Toasts => OnUi(() => NewToasts().Select(toast => toast.Controls[0].Text).ToList());

    /// <summary>
    /// The toast stand-in's windows shown since this run started, on the UI thread.
    /// </summary>
    public IEnumerable<Form> NewToasts() => Application.OpenForms.Cast<Form>().Where(form => form.Text == "ClarifyPCIFor8x8").Except(oldToasts);

    public T Control<T>(string name) => (T)typeof(ClarifyPCIClientSettingsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

    /// <summary>
    /// Invoke runs the function on the form's UI thread and blocks until it returns.
    /// </summary>
    public T OnUi<T>(Func<T> function) => (T)Form.Invoke(function);

    public void OnUi(Action action) => Form.Invoke(action);

    public void Click(string button) => OnUi(() => Control<Button>(button).PerformClick());

    /// <summary>
    /// The browsers' open pages, as the browser stand-in reads them.
    /// </summary>
    public void OpenPage(string browserAndUrl) => File.WriteAllText(Path.Combine(ConfigFolder, "browserUrls.txt"), browserAndUrl);

    /// <summary>
    /// Reads a file that the program may be writing.
    /// </summary>
    public static string Read(string path, long from = 0)
    {
        // FileShare.ReadWrite lets this read go ahead while the program keeps the file open for
        // writing.
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        reader.BaseStream.Seek(from, SeekOrigin.Begin);
        return reader.ReadToEnd();
    }

    public void WaitUntil(Func<bool> condition) => EventQueueTests.WaitUntil(condition);

    public void Dispose()
    {
        // Close is sent only while the program is still running.
        if (!exited.IsSet)
        {
            OnUi(Form.Close);
        }
        // Main must return within 15 seconds of the close.
        Assert.True(exited.Wait(TimeSpan.FromSeconds(15)), "The program did not exit");
    }

    private static BlockingCollection<Action> StartUiThread()
    {
        var work = new BlockingCollection<Action>();
        var thread = new Thread(() =>
        {
            foreach (Action action in work.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true };
        // Marking the thread as background keeps its endless loop from holding the test host open.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }
}
