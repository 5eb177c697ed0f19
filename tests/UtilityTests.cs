using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Utility;
using Utility.Cloud;
using Utility.Collections.BlockingCollection;
using Utility.DateTimeUtility;
using Utility.EncodingUtility;
using Utility.Strings;
using Utility.Threading;
using Utility.Threading.Timers;
using Utility.TimeManagement;
using Utility.Timers;

namespace Tests;

public class UtilityTests
{
    public class Contact
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public List<string> Notes { get; set; }
        /// <summary>
        /// This property has no setter, so encoding must leave it as it was.
        /// </summary>
        public string ReadOnly { get; } = "<kept>";
        public int Age { get; set; }
        public HashSet<string> Tags { get; set; }
        public IEnumerable<string> Lines { get; set; }
        public Contact[] Friends { get; set; }
        public Contact Referrer { get; set; }
    }

    private readonly StringDataEncoder encoder = new(new StringHtmlEncoder());

    [Fact]
    public void A_models_strings_are_html_encoded_with_leading_phone_numbers_kept()
    {
        // The leading phone number keeps its "+" and brackets, while the text after it is still
        // encoded.
        var contact = new Contact { Name = "<b>Ann</b>", Phone = "+44 (0)20 7946-0000 ext <1>", Notes = new List<string> { "a&b", "+1 555 0100" }, Age = 3 };

        var encoded = (Contact)encoder.HtmlEncodeModel(contact);

        Assert.Equal("&lt;b&gt;Ann&lt;/b&gt;", encoded.Name);
        Assert.Equal("+44 (0)20 7946-0000 ext &lt;1&gt;", encoded.Phone);
        Assert.Equal(new[] { "a&amp;b", "+1 555 0100" }, encoded.Notes);
        Assert.Equal("<kept>", encoded.ReadOnly);
        // Decoding goes past the URL layer: "%26amp%3B" gives "&amp;" and then "&".
        Assert.Equal("&", encoder.DecodeQueryParamString("%26amp%3B"));
        // A null model gives null, not an exception.
        Assert.Null(encoder.HtmlEncodeModel(null));
    }

    [Fact]
    public void Arrays_nested_lists_dictionaries_and_anonymous_types_are_encoded()
    {
        var htmlEncoder = new StringHtmlEncoder();

        Assert.Equal(new[] { "&lt;a&gt;" }, (string[])htmlEncoder.EncodeModel(new[] { "<a>" }));
        var nested = (List<List<string>>)htmlEncoder.EncodeModel(new List<List<string>> { new() { "<i>" } });
        Assert.Equal("&lt;i&gt;", nested[0][0]);
        // Only string values are encoded; keys and non-string values stay as they are.
        var dictionary = (Dictionary<string, object>)htmlEncoder.EncodeModel(new Dictionary<string, object> { ["<k>"] = "<v>", ["n"] = 1 });
        Assert.Equal("&lt;v&gt;", dictionary["<k>"]);
        Assert.Equal(1, dictionary["n"]);
        // Anonymous types come back as dictionaries of encoded members, nested ones included, and
        // phone numbers are kept.
        var anonymous = (IDictionary<string, object>)htmlEncoder.EncodeModel(new { Text = "<t>", Inner = new { Phone = "+1 555" } });
        Assert.Equal("&lt;t&gt;", anonymous["Text"]);
        Assert.Equal("+1 555", ((IDictionary<string, object>)anonymous["Inner"])["Phone"]);
        var anonymousList = (List<object>)htmlEncoder.EncodeModel(new[] { new { Text = "<l>" } }.ToList());
        Assert.Equal("&lt;l&gt;", ((IDictionary<string, object>)anonymousList[0])["Text"]);
        // An array of anonymous objects comes back as a List<object>, not an array.
        var anonymousArray = (List<object>)htmlEncoder.EncodeModel(new[] { new { Text = "<r>" } });
        Assert.Equal("&lt;r&gt;", ((IDictionary<string, object>)anonymousArray[0])["Text"]);
    }

    [Fact]
    public void String_sequences_arrays_of_models_and_back_references_are_encoded_once()
    {
        // Lines is a lazy query; the copy must hold its filtered result.
        var contact = new Contact { Name = "<c>", Tags = new HashSet<string> { "<t>" }, Lines = new[] { "<l>", "" }.Where(line => line != "") };
        // Referrer points back to the root, so encoding must not loop; the test finishing shows
        // that it ends.
        contact.Friends = new[] { new Contact { Name = "<f>", Referrer = contact } };

        var encoded = (Contact)encoder.HtmlEncodeModel(contact);

        Assert.Equal("&lt;c&gt;", encoded.Name);
        Assert.Equal(new[] { "&lt;t&gt;" }, encoded.Tags);
        Assert.Equal(new[] { "&lt;l&gt;" }, encoded.Lines);
        Assert.Equal("&lt;f&gt;", encoded.Friends[0].Name);
    }

    [Fact]
    public void A_failed_encoding_returns_the_model()
    {
        // ReadOnlyDictionary has no parameterless constructor, so the copy fails and the same
        // instance is returned.
        var noParameterlessConstructor = new ReadOnlyDictionary<string, object>(new Dictionary<string, object> { ["a"] = "<b>" });

        Assert.Same(noParameterlessConstructor, encoder.HtmlEncodeModel(noParameterlessConstructor));
    }

    [Fact]
    public void A_date_and_time_at_an_offset_becomes_utc()
    {
        // Only the date part of the first argument is used: 1 March 00:00 plus 1:30:15 is
        // 01:30:15, and less 120 minutes gives 23:30:15 on 28 February; the 500 ms are dropped.
        var utc = new DateTimeParser().ParseDateAndTimeToUtcForOffsetInMinutes(new DateTime(2026, 3, 1, 23, 0, 0), new TimeSpan(0, 1, 30, 15, 500), 120);

        Assert.Equal(new DateTime(2026, 2, 28, 23, 30, 15), utc);
        Assert.Equal(DateTimeKind.Utc, utc.Kind);
    }

    [Fact]
    public void The_cloud_environment_is_jalrotra_in_any_case()
    {
        var cloud = new CloudUtility();
        try
        {
            // The check ignores case, so "JalroTra" counts.
            Environment.SetEnvironmentVariable("CLOUD_ENV", "JalroTra");
            Assert.True(cloud.IsCloudEnv());
            Environment.SetEnvironmentVariable("CLOUD_ENV", "other");
            Assert.False(cloud.IsCloudEnv());
        }
        finally
        {
            // Cleared in finally so a failed assertion cannot leak the variable into other tests.
            Environment.SetEnvironmentVariable("CLOUD_ENV", null);
        }
        Assert.False(cloud.IsCloudEnv());
    }

    [Fact]
    public void SafeSubstring_clamps_instead_of_throwing()
    {
        // A start below 0 is clamped to 0, and a length past the end is cut to fit.
        Assert.Equal("ab", "abc".SafeSubstring(-1, 2));
        Assert.Equal("bc", "abc".SafeSubstring(1, 10));
        Assert.Equal("", "abc".SafeSubstring(3, 1));
        Assert.Equal("", "abc".SafeSubstring(0, 0));
        // A null string gives an empty string, not an exception.
        Assert.Equal("", ((string)null).SafeSubstring(0, 1));
    }

    [Fact]
    public void The_blocking_collection_hands_items_from_a_producer_to_a_consumer()
    {
        using var queue = new BlockingCollectionCreator<int>().Create();
        Assert.False(queue.TryTake(out _));

        Task.Run(() => { queue.Add(1); queue.Add(2); });

        Assert.Equal(1, queue.Take(CancellationToken.None));
        Assert.Equal(2, queue.Take(CancellationToken.None));
        Assert.Equal(0, queue.Count);
        // A token that is already cancelled throws at once instead of waiting.
        Assert.Throws<OperationCanceledException>(() => queue.Take(new CancellationToken(true)));
    }

    [Fact]
    public void The_wrappers_do_what_they_wrap()
    {
        string threadName = null;
        var thread = new ThreadCreator().CreateThread(() => threadName = Thread.CurrentThread.Name, "Wrapped");
        thread.Start();
        Assert.True(thread.Join(5000));
        Assert.Equal("Wrapped", threadName);

        var threadTimerFired = new ManualResetEventSlim();
        // Created with Infinite due time and period, then started once with Change.
        var threadTimer = new ThreadTimerCreator().CreateTimer(_ => threadTimerFired.Set(), null, Timeout.Infinite, Timeout.Infinite);
        threadTimer.Change(TimeSpan.FromMilliseconds(10), Timeout.InfiniteTimeSpan);
        Assert.True(threadTimerFired.Wait(5000));
        threadTimer.Dispose();

        var timerFired = new ManualResetEventSlim();
        var timer = new TimerCreator().NewTimer(10);
        timer.Elapsed += (sender, e) => timerFired.Set();
        timer.Start();
        Assert.True(timerFired.Wait(5000));
        timer.Stop();
        timer.Dispose();

        var timeManager = new TimeManager();
        double before = timeManager.GetCurrentMilliseconds();
        Thread.Sleep(20);
        // The range allows for sleep overshoot and coarse clocks.
        Assert.InRange(timeManager.GetCurrentMilliseconds() - before, 15, 5000);
        var guids = new GuidCreator();
        Assert.NotEqual(guids.NewGuid(), guids.NewGuid());
        // This only holds when the tests run on Linux.
        Assert.True(new Utility.Runtime.Runtime().IsOSPlatform(OSPlatform.Linux));
        Assert.Equal(Environment.GetEnvironmentVariable("PATH"), new Utility.Environment.Environment().GetEnvironmentVariable("PATH"));
    }
}
