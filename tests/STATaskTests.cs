/*
 * Checks that STATask.Run runs work on a single-threaded apartment thread and that both a returned
 * value and a thrown exception come back through the returned Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace bigui.Tests
{
    public class STATaskTests
    {
        [Fact]
        public async Task WorkRunsOnAnSTAThreadAndItsResultReachesTheTask()
        {
            // The cast assumes that Run gives a typed Task for a delegate that returns a value.
            var task = (Task<ApartmentState>)STATask.Run(() => Thread.CurrentThread.GetApartmentState());

            Assert.Equal(ApartmentState.STA, await task);
        }

        [Fact]
        public async Task ExceptionReachesTheTask()
        {
            Task task = STATask.Run(() => { throw new InvalidOperationException("failed"); });

            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => task);
            Assert.Equal("failed", e.Message);
        }
    }
}
