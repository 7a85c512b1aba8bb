/*
 * Checks asset loading, effects and the object pool against a game booted without a track. Each
 * test returns at once when Sandbox.Enter(this) is true, boots, then steps frames with
 * TestGame.RunUntil or TestGame.Run until callbacks fire or destroyed objects are gone. Load
 * requests are queued on Root.Instance.AssetMgr and finish one after another in the order asked.
 * Effect and PoolManager load their bundle by path and then copy its object, and a later use of an
 * already loaded path is served without waiting for frames.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Job 2: asset loading, effects and the object pool.</summary>
public class AssetTests
{
    [Fact]
    public void LoadsRunOneAtATimeInTheOrderAsked()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        // Both files get three bytes that the loader cannot turn into a bundle, as the results for
        // "broken" and the scene show below.
        File.WriteAllBytes(Path.Combine(TestGame.Root, "Build", "windows", "asset", "effect", "fx_broken.ab"), new byte[] { 0xff, 0xfe, 0 });
        File.WriteAllBytes(Path.Combine(TestGame.Root, "Build", "windows", "asset", "level", "area", "broken.ab"), new byte[] { 0xff, 0xfe, 0 });
        List<string> done = new List<string>();
        Dictionary<string, LoadObjectResult> results = new Dictionary<string, LoadObjectResult>();
        AssetManager assets = Root.Instance.AssetMgr;

        // Six requests of four kinds are queued before any frame runs, and each callback records
        // its name so the order of completion can be compared with the order of requests.
        assets.LoadBundleAsync("Car/Sport/Car_Sport01", r => { done.Add("car"); results["car"] = r; }, null);
        assets.LoadBundleAsync("Effect/FX_Broken", r => { done.Add("broken"); results["broken"] = r; }, null);
        assets.LoadResourcesAsync("Missing", r => { done.Add("resources"); results["resources"] = r; }, null);
        LoadWWWResult www = null;
        // The URL is the script URL with "Build/script" swapped for "Data/script", plus shop.csv,
        // and its bytes are checked below to start with a CSV header.
        assets.LoadWWWAsync("shop", Utility.Instance.AppDataScriptUrl.Replace("Build/script", "Data/script") + "shop.csv", r => { done.Add("www"); www = r; }, null);
        LoadSceneResult scene = null;
        assets.LoadSceneAsync("Level/Area/Broken", true, r => { done.Add("scene"); scene = r; }, null);
        // Only this last request passes an async state, which must come back unchanged in its
        // result's AsyncState.
        AsyncRequest last = assets.LoadBundleAsync("Effect/FX_Coin", r => { done.Add("coin"); results["coin"] = r; }, "state");

        // When the first callback fires, only the car is done, so the second load has not finished
        // alongside it.
        Assert.True(TestGame.RunUntil(() => done.Count > 0, 5));
        Assert.Equal(new[] { "car" }, done);
        Assert.True(TestGame.RunUntil(() => last.IsDone, 5));

        Assert.Equal(new[] { "car", "broken", "resources", "www", "scene", "coin" }, done);
        // The broken scene and bundle give response code 1 and the missing resource gives 0, while
        // both failed object loads leave Obj null.
        Assert.Equal(1, scene.ResponseCode);
        GameObject car = (GameObject)results["car"].Obj;
        Assert.Equal("Car_Sport01", car.name);
        Assert.NotNull(car.transform.Find("D_Wheel_FL"));
        Assert.Equal(1, results["broken"].ResponseCode);
        Assert.Null(results["broken"].Obj);
        Assert.Equal(0, results["resources"].ResponseCode);
        Assert.Null(results["resources"].Obj);
        Assert.StartsWith("Group,", System.Text.Encoding.UTF8.GetString(www.Www.bytes));
        Assert.Equal("state", results["coin"].AsyncState);
    }

    [Fact]
    public void AnEffectPlacesACopyUnderEachAnchorAndAReuseLoadsNothing()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        List<Transform> anchors = new List<Transform> { new GameObject("A").transform, new GameObject("B").transform };
        bool created = false;
        // The effect asks for one copy per anchor, and its callback flags when they exist.
        Effect fx = new Effect("Effect/FX_Coin", anchors, -1, () => created = true);
        Assert.True(TestGame.RunUntil(() => created, 5));

        Assert.Equal(2, fx.FxObjects.Length);
        for (int i = 0; i < 2; i++)
        {
            Assert.Same(anchors[i], fx.FxObjects[i].transform.parent);
            Assert.Equal("FX_Coin", fx.FxObjects[i].name);
            // Copies start inactive and only Play switches them on.
            Assert.False(fx.FxObjects[i].activeSelf);
        }
        fx.Play();
        Assert.True(fx.FxObjects[1].activeSelf);

        anchors.Add(new GameObject("C").transform);
        // With a third anchor added, the same path returns at once. The copy under the first
        // anchor is the one fx already holds, and only the new anchor gets a fresh copy.
        Effect again = new Effect("Effect/FX_Coin", anchors, -1);
        Assert.Same(fx.FxObjects[0], again.FxObjects[0]);
        Assert.Equal("FX_Coin", again.FxObjects[2].name);
        Assert.Same(anchors[2], again.FxObjects[2].transform.parent);

        // A null anchor still yields a named copy in its slot instead of a null entry.
        Effect withNullAnchor = new Effect("Effect/FX_Coin", new List<Transform> { anchors[0], null }, -1);
        Assert.Same(fx.FxObjects[0], withNullAnchor.FxObjects[0]);
        Assert.Equal("FX_Coin", withNullAnchor.FxObjects[1].name);

        GameObject first = fx.FxObjects[0];
        fx.Destory();
        TestGame.Run(TestGame.Frame);
        // One frame is run before the check, and a destroyed object compares equal to null through
        // Unity's == operator, hence first == null rather than Assert.Null.
        Assert.True(first == null);
        Assert.Null(fx.FxObjects[0]);
    }

    [Fact]
    public void APoolHandsOutActiveCopiesGrowsWhenEmptyAndTakesThemBack()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        int ready = 0;
        // Two CreatePool calls for the same path, with sizes 2 and 5, are made before the bundle
        // arrives, and both callbacks must fire.
        PoolManager.CreatePool("Effect/FX_Coin", 2, () => ready++);
        PoolManager.CreatePool("Effect/FX_Coin", 5, () => ready++);
        Assert.True(TestGame.RunUntil(() => ready == 2, 5));
        // Once the bundle is loaded, a further CreatePool calls back at once without a frame,
        // moving ready from 2 to 3.
        PoolManager.CreatePool("Effect/FX_Coin", 5, () => ready++);
        Assert.Equal(3, ready);

        Transform holder = new GameObject("Holder").transform;
        List<GameObject> taken = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            GameObject go = PoolManager.GetObjectFromPool("Effect/FX_Coin");
            go.transform.parent = holder;
            taken.Add(go);
        }
        // Three distinct objects come out, all active and named after the prefab.
        Assert.Equal(3, new HashSet<GameObject>(taken).Count);
        Assert.All(taken, go => Assert.True(go.activeSelf && go.name == "FX_Coin"));

        // Returning an object deactivates it, detaches it from its parent and makes it the next
        // object handed out.
        PoolManager.ReturnObjectToPool("Effect/FX_Coin", taken[0]);
        Assert.False(taken[0].activeSelf);
        Assert.Null(taken[0].transform.parent);
        Assert.Same(taken[0], PoolManager.GetObjectFromPool("Effect/FX_Coin"));

        PoolManager.DestoryPool("Effect/FX_Coin");
        // Destroying a pool that was never created must not throw.
        PoolManager.DestoryPool("Effect/Unknown");
        TestGame.Run(TestGame.Frame);
        // After a frame all three taken objects are destroyed, although none was returned at the
        // time, so DestoryPool also removes copies still out of the pool.
        Assert.All(taken, go => Assert.True(go == null));
    }
}
