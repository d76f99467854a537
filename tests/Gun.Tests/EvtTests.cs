using System.Collections.Generic;
using Xunit;

namespace Gun.Tests
{
    public class EvtTests
    {
        [Fact]
        public void DispatchCallsEachListenerLatestFirstUntilUnregistered()
        {
            var calls = new List<string>();
            EvtDelegate<int> first = n => calls.Add("first" + n);
            EvtDelegate<int> second = n => calls.Add("second" + n);
            Evt<int>.Register("EvtTests.Score", first);
            Evt<int>.Register("EvtTests.Score", second);
            // Registering a listener twice is ignored: first is called once per dispatch and stays
            // behind second.
            Evt<int>.Register("EvtTests.Score", first);

            Evt<int>.Dispatch("EvtTests.Score", 7);
            Evt<int>.Unregister("EvtTests.Score", second);
            Evt<int>.Dispatch("EvtTests.Score", 8);
            // Dispatching an event with no listeners does nothing.
            Evt<int>.Dispatch("EvtTests.Unknown", 9);

            Assert.Equal(new[] { "second7", "first7", "first8" }, calls);
        }

        [Fact]
        public void ChangesDuringADispatchWaitUntilItEnds()
        {
            int late = 0, early = 0;
            EvtDelegate lateListener = () => late++;
            EvtDelegate earlyListener = null;
            earlyListener = () =>
            {
                early++;
                Evt.Register("EvtTests.Nested", lateListener);
                Evt.Unregister("EvtTests.Nested", earlyListener);
            };
            Evt.Register("EvtTests.Nested", earlyListener);

            // Changes made inside a dispatch apply once it ends: the first dispatch reaches only
            // the early listener, the second only the late one.
            Evt.Dispatch("EvtTests.Nested");
            Assert.Equal((1, 0), (early, late));

            Evt.Dispatch("EvtTests.Nested");
            Assert.Equal((1, 1), (early, late));
        }

        [Fact]
        public void AListenerThatThrowsDoesNotHoldBackLaterRegistrations()
        {
            var calls = new List<string>();
            EvtDelegate<decimal> thrower = n => { throw new System.InvalidOperationException(); };
            EvtDelegate<decimal> later = n => calls.Add("later" + n);
            Evt<decimal>.Register("EvtTests.Throws", thrower);

            // The exception reaches the dispatcher.
            Assert.Throws<System.InvalidOperationException>(() => Evt<decimal>.Dispatch("EvtTests.Throws", 1m));
            Evt<decimal>.Unregister("EvtTests.Throws", thrower);
            // This registration must take effect at once; it would not if the failed dispatch
            // still counted as running.
            Evt<decimal>.Register("EvtTests.Throws", later);
            Evt<decimal>.Dispatch("EvtTests.Throws", 2m);

            Assert.Equal(new[] { "later2" }, calls);
        }
    }
}
