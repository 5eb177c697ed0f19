namespace ClarifyPCIFor8x8.Pausing;

/// <summary>
/// What actually happened as a result of us trying to change recording state
/// </summary>
public enum RecordingChangeResult
{
    /// <summary>
    /// Returned when the state already matches the request. No API call is made.
    /// </summary>
    NoChangeMade, //Can happen if we hit the Pause button & its already paused (or vice-versa)
    SuccessfulChange, //We successfully paused or resumed the recording
    FailedChange //Something went wrong attempting to change the recording
};

/// <summary>
/// Pausing and resuming report their outcome as a RecordingChangeResult.
/// </summary>
public interface ICallPauser
{

    /// <summary>
    /// Event fired in the event we paused the call and then the timer fired and revoked the pause.
    /// </summary>
    event EventHandler<RecordingChangeResult>? OnAutomaticResumeFromTimeout;

    /// <summary>
    /// Either resume an existing pause or be a NOP if we're not paused
    /// </summary>
    /// <returns></returns>
    Task<RecordingChangeResult> ResumeRecording();

    /// <summary>
    /// Pause the current recording if its not paused already
    /// </summary>
    Task<RecordingChangeResult> PauseRecording();

    /// <summary>
    /// Must be called before pausing or resuming; until then both fail without contacting the API.
    /// </summary>
    Task Configure(CallPauseSettings callPauseSettings);
}
