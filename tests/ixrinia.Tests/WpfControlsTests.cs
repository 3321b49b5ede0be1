using System;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;
using ixrinia.WpfControls;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// ixrinia.WpfControls is WPF (it cannot run here); only its timer queue, which runs a form's
    /// OnTimer script, loads without WPF.
    /// </summary>
    public class WpfControlsTests
    {
        [Fact]
        public async Task TimerFiresOnceAfterItsDelay()
        {
            var queue = new TimerQueue(NullLoggerFactory.Instance);
            var fired = new TaskCompletionSource<DateTime>();
            int count = 0;
            DateTime added = DateTime.Now;

            queue.AddTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                Interlocked.Increment(ref count);
                fired.TrySetResult(DateTime.Now);
                return Task.CompletedTask;
            });

            Assert.Same(fired.Task, await Task.WhenAny(fired.Task, Task.Delay(5000)));
            Assert.True((fired.Task.Result - added).TotalMilliseconds >= 90);
            await Task.Delay(300);
            Assert.Equal(1, count);
        }

        [Fact]
        public async Task TimerRemovedWhileTheQueueWaitsDoesNotFire()
        {
            var queue = new TimerQueue(NullLoggerFactory.Instance);
            int count = 0;
            TimerQueue.TimerAsyncDelegate callback = () =>
            {
                Interlocked.Increment(ref count);
                return Task.CompletedTask;
            };

            queue.AddTimer(TimeSpan.FromMilliseconds(1500), callback);
            // The queue is now waiting on this timer's delay; the form stops its timer.
            await Task.Delay(100);
            queue.RemoveTimer(callback);

            await Task.Delay(2000);
            Assert.Equal(0, count);
        }
    }
}
