using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelvaNix.Tests.FrameLoop
{
    /// <summary>
    /// The frame loop the game's scripts run on: coroutines resume frame by frame on the game clock.
    /// </summary>
    public class FrameLoopTests
    {
        [Fact]
        public void FlashCoroutineShowsNextFrameFadesAndCanRunAgain()
        {
            Engine.Reset();
            var flash = new GameObject("Flash").AddComponent<UIImageFlash>();
            var image = flash.GetComponent<Image>();
            Engine.SetField(flash, "_image", image);
            image.enabled = false;
            Engine.Step();

            flash.Flash(0.1f, 0.25f);
            Assert.False(image.enabled);
            Engine.Step();
            Assert.True(image.enabled);

            // Half-way through the fade-in the image is partly visible; after in and out time it is hidden again.
            Engine.Step(3);
            Assert.InRange(image.color.a, 0.01f, 0.99f);
            Assert.True(Engine.RunUntil(() => !image.enabled, 60));
            Assert.Equal(0f, image.color.a);
            Assert.InRange(Time.time, 0.35f + 1f / 60f, 0.5f);

            // The finished routine cleared its handle, so the next Flash starts a new one.
            flash.Flash();
            Engine.Step();
            Assert.True(image.enabled);
        }
    }
}
