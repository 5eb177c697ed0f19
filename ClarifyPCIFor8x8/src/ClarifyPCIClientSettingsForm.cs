using Microsoft.Extensions.Logging;
using CommunityToolkit.WinUI.Notifications;
using ClarifyPCIFor8x8.Pausing;
using ClarifyPCIFor8x8.Properties;
using ClarifyPCIFor8x8.Settings;
using Utility;

namespace ClarifyPCIFor8x8;

/// <summary>
/// The settings window and tray icon: holds the agent's email, pauses and resumes the recording on
/// request, and lets the URL monitor pause it while a PCI page is open.
/// </summary>
public partial class ClarifyPCIClientSettingsForm : Form
{
    private readonly ILogger<ClarifyPCIClientSettingsForm> logger;
    private readonly SettingsReaderAndWriter settingsReaderAndWriter;
    private readonly ICallPauser callPauser;
    private readonly IUrlRetriever urlRetriever;
    private CallPauseSettings callPauseSettings = new();
    private AutoControlMonitor? autoControlMonitor;

    public ClarifyPCIClientSettingsForm(ILogger<ClarifyPCIClientSettingsForm> logger, SettingsReaderAndWriter settingsReaderAndWriter, ICallPauser callPauser, IUrlRetriever urlRetriever)
    {
        this.logger = logger;
        this.settingsReaderAndWriter = settingsReaderAndWriter;
        this.callPauser = callPauser;
        this.urlRetriever = urlRetriever;
        InitializeComponent();
        notifyIcon.Icon = Resources.Recording;
    }

    /// <summary>
    /// Reads the settings, configures the pauser and starts the URL monitoring. Nothing here
    /// yields, as Program awaits it before the message loop starts.
    /// </summary>
    public async Task Initialise()
    {
        callPauseSettings = new CallPauseSettings
        {
            tenantId = await settingsReaderAndWriter.RetrieveValue(SettingsType.TenantAppSettings, TenantAppSetting.TenantIDName),
            platformId = await settingsReaderAndWriter.RetrieveValue(SettingsType.TenantAppSettings, TenantAppSetting.PlatformIdName),
            applicationAuthorisationToken = await settingsReaderAndWriter.RetrieveValue(SettingsType.TenantAppSettings, TenantAppSetting.AuthTokenName),
            pauseTimeoutInSeconds = short.TryParse(await settingsReaderAndWriter.RetrieveValue(SettingsType.TenantAppSettings, TenantAppSetting.PauseTimeoutName), out short timeout) ? timeout : (short)0,
            emailAddress = await settingsReaderAndWriter.RetrieveValue(SettingsType.UserAppSettings, UserAppSetting.emailAddressName),
        };
        emailAddressTextBox.Text = callPauseSettings.emailAddress;
        await callPauser.Configure(callPauseSettings);
        callPauser.OnAutomaticResumeFromTimeout += (sender, result) => ShowResult(result, false);

        string pciUrlList = await settingsReaderAndWriter.RetrieveValue(SettingsType.TenantAppSettings, TenantAppSetting.UrlListName) ?? string.Empty;
        // The monitor's events come on its own thread and reach the window through BeginInvoke,
        // which needs the window's handle.
        CreateHandle();
        autoControlMonitor = new AutoControlMonitor(new List<IControlMonitor> { new UrlMonitor(new List<string>(), pciUrlList.Split(',').ToList(), urlRetriever) });
        autoControlMonitor.OnPauseActiveRecordings += () => ShowResult(callPauser.PauseRecording().GetAwaiter().GetResult(), true);
        autoControlMonitor.OnUnpauseActiveRecordings += () => ShowResult(callPauser.ResumeRecording().GetAwaiter().GetResult(), false);
        autoControlMonitor.Run();
    }

    public void ShowWindow()
    {
        Show();
        WindowState = FormWindowState.Normal;
        Activate();
    }

    /// <summary>
    /// Stops the monitoring and resumes a paused call. Program blocks the UI thread on this when
    /// the program exits, so the resume runs on the thread pool.
    /// </summary>
    public async Task StopAnyExistingActions()
    {
        autoControlMonitor?.Stop();
        notifyIcon.Visible = false;
        await Task.Run(() => callPauser.ResumeRecording()).ConfigureAwait(false);
    }

    private async void saveButton_Click(object sender, EventArgs e)
    {
        await settingsReaderAndWriter.UpdateValue(SettingsType.UserAppSettings, UserAppSetting.emailAddressName, emailAddressTextBox.Text);
        callPauseSettings = callPauseSettings with { emailAddress = emailAddressTextBox.Text };
        await callPauser.Configure(callPauseSettings);
        statusLabel.Text = $"Email address {emailAddressTextBox.Text} saved";
    }

    private async void pauseButton_Click(object sender, EventArgs e)
    {
        ShowResult(await callPauser.PauseRecording(), true);
    }

    private async void resumeButton_Click(object sender, EventArgs e)
    {
        ShowResult(await callPauser.ResumeRecording(), false);
    }

    private void notifyIcon_DoubleClick(object sender, EventArgs e)
    {
        ShowWindow();
    }

    /// <summary>
    /// Shows the outcome of a pause or resume in the tray icon, the status line and a toast. Called
    /// from any thread.
    /// </summary>
    private void ShowResult(RecordingChangeResult result, bool paused)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => ShowResult(result, paused)));
            return;
        }

        string change = paused ? "paused" : "resumed";
        string message = result switch
        {
            RecordingChangeResult.SuccessfulChange => $"Call recording {change}",
            RecordingChangeResult.FailedChange => $"Call recording could not be {change}",
            _ => $"Call recording already {change}",
        };
        if (result == RecordingChangeResult.SuccessfulChange)
        {
            notifyIcon.Icon = paused ? Resources.Paused : Resources.Recording;
        }
        else if (result == RecordingChangeResult.FailedChange)
        {
            notifyIcon.Icon = Resources.Warning;
        }
        logger.LogInformation(message);
        statusLabel.Text = message;
        new ToastContentBuilder().AddText(message).Show();
    }
}
