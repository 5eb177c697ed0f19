using System.Net;
using System.Net.Http.Headers;
using ClarifyPCIFor8x8.Pausing;
using MELVOLIX.Libraries.Http;
using Microsoft.Extensions.Logging.Abstractions;

namespace Tests;

/// <summary>
/// The pauser's rules, over an API that answers as each test sets.
/// </summary>
public class CallPauserTests
{
    private class Api : IHttpProvider
    {
        public AuthenticationHeaderValue Authorisation;
        public List<string> Requests = new();
        /// <summary>
        /// A 200 with "done" counts as a successful change; the last test shows that a 200 with
        /// another body counts as a failure.
        /// </summary>
        public Func<HttpResponseMessage> Answer = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("done") };
        public void SetAuthorisation(AuthenticationHeaderValue authorisation) => Authorisation = authorisation;
        public Task<HttpResponseMessage> PutAsync(string url, HttpContent content)
        {
            Requests.Add(url);
            return Task.FromResult(Answer());
        }
    }

    private readonly Api api = new();
    private readonly ICallPauser pauser;

    public CallPauserTests()
    {
        // Every test goes through the exception decorator, so thrown exceptions come back as
        // FailedChange instead of escaping the test.
        pauser = new CallPauserExceptionDecorator(new CallPauser(NullLogger<ICallPauser>.Instance, api), NullLogger<ICallPauser>.Instance);
    }

    private Task Configure() => pauser.Configure(new CallPauseSettings { tenantId = "t1", platformId = "eu", applicationAuthorisationToken = "abc", emailAddress = "a@b.com" });

    [Fact]
    public async Task A_pause_is_put_with_the_tenants_basic_credentials()
    {
        await Configure();

        Assert.Equal(RecordingChangeResult.SuccessfulChange, await pauser.PauseRecording());

        // The header must equal this exact Basic value for tenant "t1" and token "abc"; changing
        // either setting changes it.
        Assert.Equal("Basic dDE6YWJj", api.Authorisation.ToString());
        // Platform "eu" becomes the host prefix, followed by tenant "t1" and then the email
        // address.
        Assert.Equal(new[] { "https://eu.8x8.com/api/tstats/rccontrol/pause/t1/email/a@b.com" }, api.Requests);
    }

    [Fact]
    public async Task An_unconfigured_pauser_fails_without_a_request()
    {
        Assert.Equal(RecordingChangeResult.FailedChange, await pauser.PauseRecording());
        Assert.Empty(api.Requests);
    }

    [Fact]
    public async Task An_answer_other_than_200_fails_and_a_resume_then_changes_nothing()
    {
        await Configure();
        api.Answer = () => new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent("") };

        Assert.Equal(RecordingChangeResult.FailedChange, await pauser.PauseRecording());
        // A failed pause leaves nothing to undo, so resume reports NoChangeMade and sends no
        // second request.
        Assert.Equal(RecordingChangeResult.NoChangeMade, await pauser.ResumeRecording());
        Assert.Single(api.Requests);
    }

    [Fact]
    public async Task An_exception_becomes_a_failed_change()
    {
        await Configure();
        api.Answer = () => throw new HttpRequestException("No answer");

        Assert.Equal(RecordingChangeResult.FailedChange, await pauser.PauseRecording());
    }

    [Fact]
    public async Task An_exception_in_the_timeouts_resume_is_reported_as_a_failed_change()
    {
        // A one-second timeout makes the automatic resume fire soon after the pause, and that
        // resume then throws.
        await pauser.Configure(new CallPauseSettings { tenantId = "t1", platformId = "eu", applicationAuthorisationToken = "abc", emailAddress = "a@b.com", pauseTimeoutInSeconds = 1 });
        var automaticResumes = new List<RecordingChangeResult>();
        pauser.OnAutomaticResumeFromTimeout += (sender, result) => automaticResumes.Add(result);
        Assert.Equal(RecordingChangeResult.SuccessfulChange, await pauser.PauseRecording());
        api.Answer = () => throw new HttpRequestException("No answer");

        // The timeout's resume runs on a timer thread, so the test polls the reported results.
        EventQueueTests.WaitUntil(() => automaticResumes.Contains(RecordingChangeResult.FailedChange));
    }

    [Fact]
    public async Task A_failed_pauses_timer_does_not_resume_a_later_pause_before_its_own_timeout()
    {
        await pauser.Configure(new CallPauseSettings { tenantId = "t1", platformId = "eu", applicationAuthorisationToken = "abc", emailAddress = "a@b.com", pauseTimeoutInSeconds = 2 });
        api.Answer = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Recording not enabled") };
        Assert.Equal(RecordingChangeResult.FailedChange, await pauser.PauseRecording());
        // If the failed pause had started a 2-second timer, it would fire about 1 second into the
        // second pause.
        await Task.Delay(1000);
        api.Answer = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("done") };
        Assert.Equal(RecordingChangeResult.SuccessfulChange, await pauser.PauseRecording());

        // By now, 2.5 seconds after the first pause, its timer would have fired; only two requests
        // show that it did not.
        await Task.Delay(1500);
        Assert.Equal(2, api.Requests.Count);
        // This resume comes from the second pause's own timeout, about 2 seconds after that pause.
        EventQueueTests.WaitUntil(() => api.Requests.Count == 3);
        Assert.Equal("https://eu.8x8.com/api/tstats/rccontrol/resume/t1/email/a@b.com", api.Requests[2]);
    }
}
