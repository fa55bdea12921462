using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelvaNix.Tests.FrameLoop
{
    /// <summary>
    /// The engine rules the game's scripts rest on: coroutines resume frame by frame on the game clock, and
    /// instantiated objects refer to their own parts.
    /// </summary>
    public class EngineTests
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

        [Fact]
        public void PooledCopiesOfAPrefabDriveTheirOwnParts()
        {
            Engine.Reset();
            GameObject prefab = Engine.CreatePrefab("Flash");
            var prefabFlash = prefab.AddComponent<UIImageFlash>();
            Engine.SetField(prefabFlash, "_image", prefab.GetComponent<Image>());
            prefab.GetComponent<Image>().enabled = false;

            var pool = new GameObject("Pool").AddComponent<UIObjectPool>();
            Assert.True(pool.TrySetMaxObjects(2));
            Transform dormant = new GameObject("Dormant").transform, active = new GameObject("Active").transform;
            pool.Initialize(prefab, dormant, active);
            Assert.Equal(2, dormant.childCount);

            GameObject spawned = pool.Spawn();
            Assert.Same(active, spawned.transform.parent);
            spawned.GetComponent<UIImageFlash>().Flash();
            Engine.Step();

            Assert.True(spawned.GetComponent<Image>().enabled);
            Assert.False(dormant.GetChild(0).GetComponent<Image>().enabled);
            Assert.False(prefab.GetComponent<Image>().enabled);
        }
    }
}
