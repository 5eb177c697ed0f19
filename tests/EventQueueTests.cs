using MELVOLIX.Libraries.Collections;

namespace Tests;

public class EventQueueTests
{
    [Fact]
    public void Items_are_handled_one_at_a_time_in_order_on_the_queue_thread_past_a_throwing_handler()
    {
        var handled = new List<string>();
        // The handler throws for item 2; the queue must go on, so items 1, 3 and 4 are still
        // handled.
        using var queue = new EventQueue<int>(item =>
        {
            if (item.Value == 2)
            {
                throw new InvalidOperationException();
            }
            handled.Add($"{item.Value} on {Thread.CurrentThread.Name}");
        }, "Test queue");
        queue.Start();

        for (int value = 1; value <= 4; value++)
        {
            queue.Enqueue(new QueueItem<int>(value));
        }

        WaitUntil(() => handled.Count == 3);
        Assert.Equal(new[] { "1 on Test queue", "3 on Test queue", "4 on Test queue" }, handled);
    }

    [Fact]
    public void Stop_ends_the_handling_and_Dispose_ends_the_thread()
    {
        var handled = new List<int>();
        var queue = new EventQueue<int>(item => handled.Add(item.Value));
        queue.Start();
        WaitUntil(() => queue.IsRunning);

        queue.Stop();
        WaitUntil(() => !queue.IsRunning);
        // An item enqueued after Stop must never be handled, even by Dispose.
        queue.Enqueue(new QueueItem<int>(1));
        queue.Dispose();

        Thread.Sleep(50);
        Assert.Empty(handled);
    }

    /// <summary>
    /// Polls every 10 ms and fails after 10 seconds; other test classes reuse it for asynchronous
    /// waits.
    /// </summary>
    internal static void WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < deadline, "Timed out");
            Thread.Sleep(10);
        }
    }
}
