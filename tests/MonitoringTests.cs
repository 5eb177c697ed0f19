using System.Diagnostics;
using PCIComplianceMonitoring;
using Utility;

namespace Tests;

public class MonitoringTests
{
    /// <summary>
    /// The browsers' open pages, set by each test.
    /// </summary>
    private class Browsers : IUrlRetriever
    {
        public bool ChromeFirstValue;
        public List<string> Chrome = new(), Edge = new(), Firefox = new();
        /// <summary>
        /// Only Chrome can report a true first value; Edge and Firefox always report false.
        /// </summary>
        public (bool isSupported, List<string> urls) GetChromeUrls() => (ChromeFirstValue, Chrome);
        public (bool isSupported, List<string> urls) GetEdgeUrls() => (false, Edge);
        public (bool isSupported, List<string> urls) GetFirefoxURLs() => (false, Firefox);
    }

    /// <summary>
    /// Returns the given actions in turn, then None.
    /// </summary>
    private class ScriptedMonitor : IControlMonitor
    {
        private readonly Queue<RecordingAction> actions;
        /// <summary>
        /// Actions are returned once each, in order; after they run out, every call gives None.
        /// </summary>
        public ScriptedMonitor(params RecordingAction[] actions) => this.actions = new Queue<RecordingAction>(actions);
        public RecordingAction GetRequiredAction(CancellationToken token) => actions.Count > 0 ? actions.Dequeue() : RecordingAction.None;
        public void ResetState() { }
    }

    private static readonly CancellationToken token = CancellationToken.None;

    [Fact]
    public void With_resume_urls_a_pause_lasts_until_a_resume_url_appears()
    {
        var browsers = new Browsers();
        // Resume URLs come first, then pause URLs, then the browsers.
        var monitor = new UrlMonitor(new List<string> { "https://pay.example.com/done/" }, new List<string> { "pay.example.com/checkout" }, browsers);

        browsers.Edge.Add("https://pay.example.com/checkout/card");
        Assert.Equal(RecordingAction.Pause, monitor.GetRequiredAction(token));
        // With resume URLs set, closing the page does not end the pause; only a resume URL does.
        browsers.Edge.Clear();
        Assert.Equal(RecordingAction.Pause, monitor.GetRequiredAction(token));
        // Matches the resume URL even without its scheme and trailing slash.
        browsers.Edge.Add("pay.example.com/done");
        Assert.Equal(RecordingAction.None, monitor.GetRequiredAction(token));
        // Once resumed, the result stays None until a pause page opens again.
        Assert.Equal(RecordingAction.None, monitor.GetRequiredAction(token));
    }

    [Fact]
    public void Without_resume_urls_valid_pages_pause_while_open_and_www_is_optional()
    {
        var browsers = new Browsers();
        var monitor = new UrlMonitor(new List<string>(), new List<string> { "www.pay.example.com/checkout", "" }, browsers);

        // A partial host, a leading dot and a trailing dot do not count as the checkout page.
        browsers.Firefox.AddRange(new[] { "pay", ".pay.example.com/checkout", "pay.example.com/checkout." });
        Assert.Equal(RecordingAction.None, monitor.GetRequiredAction(token));
        // A scheme before the pause URL and extra path after it are allowed.
        browsers.Firefox.Add("http://pay.example.com/checkout/card");
        Assert.Equal(RecordingAction.Pause, monitor.GetRequiredAction(token));
        browsers.Firefox.Clear();
        Assert.Equal(RecordingAction.None, monitor.GetRequiredAction(token));
    }

    [Fact]
    public void A_browser_whose_first_value_is_true_gives_no_change_required()
    {
        // A true first value makes every call give NoChangeRequired, even with a pause page open
        // in another browser.
        var browsers = new Browsers { ChromeFirstValue = true };
        var monitor = new UrlMonitor(new List<string>(), new List<string> { "pay.example.com" }, browsers);

        Assert.Equal(RecordingAction.NoChangeRequired, monitor.GetRequiredAction(token));
        browsers.Edge.Add("pay.example.com");
        Assert.Equal(RecordingAction.NoChangeRequired, monitor.GetRequiredAction(token));
    }

    [Fact]
    public void A_run_of_pauses_raises_one_pause_then_one_unpause()
    {
        // Three Pauses and then None: events fire on change only, so there is one pause followed
        // by one unpause.
        var monitor = new AutoControlMonitor(new List<IControlMonitor> { new ScriptedMonitor(RecordingAction.Pause, RecordingAction.Pause, RecordingAction.Pause) });
        var events = new List<string>();
        monitor.OnPauseActiveRecordings += () => events.Add("pause");
        monitor.OnUnpauseActiveRecordings += () => events.Add("unpause");

        monitor.Run();
        EventQueueTests.WaitUntil(() => events.Count == 2);
        // This wait gives any extra events time to show up before the list is checked.
        Thread.Sleep(300);
        monitor.Stop();

        Assert.Equal(new[] { "pause", "unpause" }, events);
    }

    [Fact]
    public void A_running_process_pauses_the_recording()
    {
        // The test process itself is always running, so its name with ".exe" must match.
        var monitor = new AutoControlMonitor(new List<IControlMonitor> { new ProcessMonitor(new List<string> { Process.GetCurrentProcess().ProcessName + ".exe" }) });
        var paused = new ManualResetEventSlim();
        monitor.OnPauseActiveRecordings += paused.Set;

        monitor.Run();

        Assert.True(paused.Wait(TimeSpan.FromSeconds(5)));
        monitor.Stop();
    }

    [Fact]
    public void A_process_is_matched_by_name_and_by_window_title_when_titles_are_given()
    {
        string ownName = Process.GetCurrentProcess().ProcessName;

        Assert.Equal(RecordingAction.None, new ProcessMonitor(new List<string> { "no-such-process" }).GetRequiredAction(token));
        Assert.Equal(RecordingAction.Pause, new ProcessMonitor(new List<string> { ownName }, new List<string>()).GetRequiredAction(token));
        // With titles given, the process must also have a matching window title; an empty list
        // passes on the name alone.
        Assert.Equal(RecordingAction.None, new ProcessMonitor(new List<string> { ownName }, new List<string> { "No such window" }).GetRequiredAction(token));
    }
}
