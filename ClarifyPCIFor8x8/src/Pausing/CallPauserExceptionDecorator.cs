/*
 * Wraps another ICallPauser and passes each call through to it, so an exception from pausing or
 * resuming is logged and returned as FailedChange instead of reaching the caller. The inner
 * pauser's timeout event is raised again with this wrapper as sender, so subscribers only need to
 * watch the wrapper.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using PCIComplianceMonitoring;

namespace ClarifyPCIFor8x8.Pausing;

/// <summary>
/// Optional wrapper around an <see cref="ICallPauser"/> that logs any exception and reports it as a failed change
/// </summary>
public class CallPauserExceptionDecorator : ICallPauser
{
    private readonly ICallPauser _decoratee;
    private readonly ILogger<ICallPauser> _logger;

    public event EventHandler<RecordingChangeResult> OnAutomaticResumeFromTimeout;

    public CallPauserExceptionDecorator(ICallPauser decoratee, ILogger<ICallPauser> logger)
    {
        _decoratee = decoratee;
        // This is subscribed once, in the constructor, and passes the inner result through
        // unchanged.
        _decoratee.OnAutomaticResumeFromTimeout += (sender, e) =>
        {
            OnAutomaticResumeFromTimeout?.Invoke(this, e);
        };
        _logger = logger;
    }

    public Task Configure(CallPauseSettings callPauseSettings)
    {
        // Configure is not wrapped in a try, so an exception from it still reaches the caller.
        return _decoratee.Configure(callPauseSettings);
    }

    public async Task<RecordingChangeResult> PauseRecording()
    {
        try
        {
            return await _decoratee.PauseRecording();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to pause recording, exception was thrown");
        }

        return RecordingChangeResult.FailedChange;
    }

    public async Task<RecordingChangeResult> ResumeRecording()
    {
        try
        {
            return await _decoratee.ResumeRecording();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to pause recording, exception was thrown");
        }
        return RecordingChangeResult.FailedChange;
    }


}
