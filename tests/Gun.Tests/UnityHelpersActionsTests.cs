/*
 * Checks the UnityHelpers actions on the engine loop. A Sequence runs a MoveTo to its end before
 * its Call. An EaseExponentialOut changes a MoveTo's pace but not where it ends. Delayed.Call
 * fires only once its delay has passed. Each test resets EngineLoop first, so no earlier test's
 * objects or timers are ticked.
 */
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Gun.Tests
{
    public class UnityHelpersActionsTests
    {
        [Fact]
        public void SequenceOfMoveToAndCall_EndsAtTheTargetAndCallsOnce()
        {
            EngineLoop.Reset();
            GameObject mover = new GameObject("mover");
            int calls = 0;
            new Sequence(new MoveTo(new Vector3(3f, 0f, 0f), 0.5f), new Call(() => calls++)).Start(mover);

            EngineLoop.Tick(5);
            Assert.Equal(0, calls);
            // Partway through the move the Call has not run yet, and x lies strictly between the
            // start and the target.
            Assert.InRange(mover.transform.position.x, 0.1f, 2.9f);

            EngineLoop.Tick(30);
            Assert.Equal(3f, mover.transform.position.x, 4);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Ease_ReshapesTimeButEndsAtTheSameTarget()
        {
            EngineLoop.Reset();
            GameObject linear = new GameObject("linear"), eased = new GameObject("eased");
            new MoveTo(new Vector3(3f, 0f, 0f), 1f).Start(linear);
            new EaseExponentialOut(new MoveTo(new Vector3(3f, 0f, 0f), 1f)).Start(eased);

            EngineLoop.Tick(15);
            Assert.True(eased.transform.position.x > linear.transform.position.x + 1f);

            EngineLoop.Tick(30);
            Assert.Equal(3f, eased.transform.position.x, 4);
        }

        [Fact]
        public void DelayedCall_FiresAfterTheDelayNotBefore()
        {
            EngineLoop.Reset();
            int calls = 0;
            Delayed.Call(0.5f, () => calls++);

            // 0.4 s, then 0.6 s in total, falls on either side of the 0.5 s delay.
            EngineLoop.RunFor(0.4f);
            Assert.Equal(0, calls);

            EngineLoop.RunFor(0.2f);
            Assert.Equal(1, calls);
        }
    }
}
