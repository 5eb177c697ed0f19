using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;
using Microsoft.Extensions.Logging;
using MELVOLIX.Libraries.Http;

namespace ClarifyPCIFor8x8.Pausing;

/// <summary>
/// Sends API to ISV platform to tell them to pause a call 
/// </summary>
public class CallPauser : ICallPauser
{
    private readonly ILogger<ICallPauser> logger;
    private readonly IHttpProvider httpProvider;
    private CallPauseSettings? callPauseSettings;
    /// <summary>
    /// This becomes true only after a pause request succeeds. It turns a second pause, or a resume
    /// without a pause, into NoChangeMade with no API call.
    /// </summary>
    bool aCallIsPausedCurrently = false;

    Timer? callUnpauseTimer;

    public event EventHandler<RecordingChangeResult> OnAutomaticResumeFromTimeout;

    public CallPauser(ILogger<ICallPauser> logger, IHttpProvider httpProvider)
    {
        this.logger = logger;
        this.httpProvider = httpProvider;
    }

    public async Task Configure(CallPauseSettings settings)
    {
        callPauseSettings = settings;
        // Basic credentials are "tenantId:token" as ASCII, then base64. For example, "t1:abc"
        // becomes "dDE6YWJj". Non-ASCII characters become '?'.
        byte[] bytes = Encoding.ASCII.GetBytes($"{callPauseSettings.tenantId}:{callPauseSettings.applicationAuthorisationToken}");
        httpProvider.SetAuthorisation(new AuthenticationHeaderValue("Basic", Convert.ToBase64String(bytes)));
    }


    /// <summary>
    /// Sends an API Request to pause the current recording & Sets a timer 
    /// </summary>
    public async Task<RecordingChangeResult> PauseRecording()
    {
        if (aCallIsPausedCurrently)
        {
            return RecordingChangeResult.NoChangeMade;
        }

        // Any earlier pause's timer is stopped first, so the timer running is always the one of the
        // last pause. A null setting or a timeout of 0 or less compares false, so no timer is
        // started. The timer starts before the request. If the pause then fails, its timer still
        // fires, and the resume returns NoChangeMade.
        StopUnpauseTimer();
        if (callPauseSettings?.pauseTimeoutInSeconds > 0)
        {
            logger.LogInformation($"Pausing call (with automatic unpause in {callPauseSettings.pauseTimeoutInSeconds}s) for User {callPauseSettings.emailAddress} on Tenant {callPauseSettings.tenantId} using Platform {callPauseSettings.platformId}.");
            // The interval is in milliseconds: 90 s gives 90000. A short times 1000 tops out at
            // 32767000, which fits an int.
            callUnpauseTimer = new Timer(callPauseSettings.pauseTimeoutInSeconds * 1000);
            callUnpauseTimer.Elapsed += CallUnpauseTimer_Elapsed;
            // Fires once rather than repeating.
            callUnpauseTimer.AutoReset = false;
            callUnpauseTimer.Start();
        }
        else
        {
            logger.LogInformation($"Pausing call for User {callPauseSettings?.emailAddress} on Tenant {callPauseSettings?.tenantId} using Platform {callPauseSettings?.platformId}.");
        }
        // A failed pause leaves the flag false, so the next press tries again.
        aCallIsPausedCurrently = await SendAPIRequest("pause");
        return aCallIsPausedCurrently ? RecordingChangeResult.SuccessfulChange : RecordingChangeResult.FailedChange;
    }

    /// <summary>
    /// Elapsed runs on a thread-pool thread. Subscribers to OnAutomaticResumeFromTimeout must
    /// marshal to the UI themselves. The handler returns void, so the resume is waited on
    /// synchronously, and an exception from it is logged and reported as FailedChange.
    /// </summary>
    private void CallUnpauseTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        logger.LogInformation($"Resuming recording as the Automatic unpause timer ({callPauseSettings.pauseTimeoutInSeconds}s) has fired ");
        var result = RecordingChangeResult.FailedChange;
        try
        {
            result = ResumeRecording().GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unable to resume recording when the Automatic unpause timer fired, exception was thrown");
        }
        OnAutomaticResumeFromTimeout?.Invoke(this, result);
    }

    /// <inheritdoc/>
    public async Task<RecordingChangeResult> ResumeRecording()
    {
        if (!aCallIsPausedCurrently)
        {
            return RecordingChangeResult.NoChangeMade;
        }
        StopUnpauseTimer();

        logger.LogInformation($"Unpausing any paused call for User {callPauseSettings?.emailAddress} on Tenant {callPauseSettings?.tenantId} using Platform {callPauseSettings?.platformId}.");
        var result = await SendAPIRequest("resume");
        // The flag is cleared only on success, so a failed resume can be retried.
        if (result)
        {
            aCallIsPausedCurrently = false;
        }
        return result ? RecordingChangeResult.SuccessfulChange : RecordingChangeResult.FailedChange;
    }



    private void StopUnpauseTimer()
    {
        //Stop any timer that is either running OR may have fired & failed to unpause the call
        if (callUnpauseTimer != null)
        {
            // Stopping and unhooking before Dispose keeps a pending Elapsed from starting a second
            // resume.
            callUnpauseTimer.Stop();
            callUnpauseTimer.Elapsed -= CallUnpauseTimer_Elapsed;
            callUnpauseTimer.Dispose();
        }
    }

    /// <summary>
    /// Sends the API request.
    /// </summary>
    /// <param name="apiToAccess">The API to access (usually pause or resume).</param>
    /// <returns></returns>
    private async Task<bool> SendAPIRequest(string apiToAccess)
    {
        //We do this check in various places (i.e. before we even unpause/pause or call the API, but its nicer to do the protection here
        if (callPauseSettings == null)
        {
            // An unconfigured pauser reports failure without sending any request.
            return false;
        }

        //We should not allow just any platform to be accessed for obvious security concerns
        string apiURL = $"https://{callPauseSettings.platformId}.8x8.com/api/tstats/rccontrol/{apiToAccess}/{callPauseSettings.tenantId}/email/{callPauseSettings.emailAddress}";
        using HttpResponseMessage response = await httpProvider.PutAsync(apiURL, null);

        logger.LogDebug($"API request sent to {apiURL}");

        HttpContent resultValue = response.Content;
        // The body is read both for the log and for the "not enabled" check below.
        string resultContent = await resultValue.ReadAsStringAsync();
        logger.LogInformation($"Response from API was {resultValue} & {resultContent}");

        // We appear to get a "200 response" even when the call isn't being recorded to the message says "could not be paused / resumed"
        return response.StatusCode == System.Net.HttpStatusCode.OK && !resultContent.Contains("not enabled");
    }


}
