/*
 * Checks the track tools and the streamed track. Curves and raceways are built directly on new
 * GameObjects, baked and sampled by mileage, and then the demo scene is loaded to test lane
 * positions and mark points. The area tests boot the game, on the demo track or without one, and
 * drive AreaManager through joined blocks, scene settings, looping scenes and repeated Init calls.
 * The last test loads one visible piece by data name.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Jobs 3 and 4: track streaming and gates, the track tools.</summary>
public class TrackTests
{
    [Fact]
    public void TheTrackToolsLayCurvesAndMapMileageOntoLanes()
    {
        if (Sandbox.Enter(this)) return;
        GameObject root = new GameObject("Curve");
        BezierCurveObject curve = root.AddComponent<BezierCurveObject>();
        // Two 10 m anchors bake to 20 m, and the baked curve is expected to hold 8 point objects.
        curve.AddACPoint(10f);
        curve.AddACPoint(10f);
        curve.Bake();
        Assert.Equal(20f, curve.Distance, 1);
        Assert.Equal(8, curve.PointObjs.Count);
        // On this straight curve, sampling at 15 m gives z 15. A negative mileage gives null.
        Assert.Equal(15f, curve.GetBezierPoint(15f).Position.z, 1);
        Assert.Null(curve.GetBezierPoint(-1f));

        // A rear anchor is named Anchor -1, and the length grows to 30.
        curve.AddRearACPoint(10f);
        curve.Bake();
        Assert.NotNull(root.transform.Find("Anchor -1"));
        Assert.Equal(30f, curve.Distance, 1);
        // DeleteACPoint removes the last front anchor, Anchor 2, and the length goes back to 20.
        curve.DeleteACPoint();
        curve.Bake();
        Assert.Null(root.transform.Find("Anchor 2"));
        Assert.Equal(20f, curve.Distance, 1);
        curve.AddACPoint(10f);
        Assert.Equal(2, root.transform.Find("Anchor 1").childCount);
        // A curve built only from a rear anchor bakes to its length, and a deleted rear anchor can
        // be replaced.
        BezierCurveObject rear = new GameObject("Rear").AddComponent<BezierCurveObject>();
        rear.AddRearACPoint(10f);
        rear.Bake();
        Assert.Equal(10f, rear.Distance, 1);
        rear.DeleteRearACPoint();
        rear.AddRearACPoint(12f);
        rear.Bake();
        Assert.Equal(12f, rear.Distance, 1);
        Assert.Equal(1, rear.transform.Find("Anchor 0").childCount);
        // A lone front anchor deleted and added again bakes to the new length.
        BezierCurveObject single = new GameObject("Single").AddComponent<BezierCurveObject>();
        single.AddACPoint(10f);
        single.Bake();
        single.DeleteACPoint();
        single.AddACPoint(12f);
        single.Bake();
        Assert.Equal(12f, single.Distance, 1);

        // On a 100 m ruler, the next-to-last sample point of a 60 m lane is expected to be null
        // because the lane ends before the ruler.
        RacewayObject shortLane = Raceway(100f, 60f);
        Assert.True(shortLane.HasBaked);
        Assert.Null(shortLane.Lanes[0].LaneSamplePoints[shortLane.Lanes[0].LaneSamplePoints.Length - 2]);
        Assert.Equal(30f, shortLane.GetPoint(0, 30f).Position.z, 0);
        // Even a 3 m raceway samples its midpoint.
        Assert.Equal(1.5f, Raceway(3f, 3f).GetPoint(0, 1.5f).Position.z, 1);

        DemoTrack.Register();
        // The next line finds the scene root at once, so the load completes without stepping
        // frames.
        Application.LoadLevelAdditiveAsync(DemoTrack.SceneName);
        RacewayObject raceway = GameObject.Find(DemoTrack.SceneName + "/Block_0/Raceway").GetComponent<RacewayObject>();
        raceway.Init();
        Assert.Equal(DemoTrack.BlockLength, raceway.TotalMileage, 1);
        // Lane 3 samples at x of 1.5 lane widths. Lane 4 and any mileage past the block's end give
        // null.
        SamplePoint point = raceway.GetPoint(3, 100f);
        Assert.Equal(1.5f * DemoTrack.LaneWidth, point.Position.x, 1);
        Assert.Equal(100f, point.Position.z, 0);
        Assert.Null(raceway.GetPoint(4, 100f));
        Assert.Null(raceway.GetPoint(0, DemoTrack.BlockLength + 1));

        // Marks are added out of order. A part of a name finds the one at the lower mileage, and
        // the 500 m mark is expected not to be kept.
        raceway.AddMarkPoint(120f, "L_DriftEnd");
        raceway.AddMarkPoint(60f, "L_DriftBegin");
        raceway.AddMarkPoint(500f, "Beyond");
        Assert.Equal(60f, raceway.GetMarkPoint("_Drift").Mileage);
        Assert.Equal(120f, raceway.GetMarkPoint("DriftEnd").transform.position.z, 1);
        Assert.Null(raceway.GetMarkPoint("Beyond"));
        raceway.RemoveMarkPoint("L_DriftBegin");
        Assert.Equal("L_DriftEnd", raceway.GetMarkPoint("_Drift").Name);
        // Removing a name used by two marks removes both.
        raceway.AddMarkPoint(80f, "Twin");
        raceway.AddMarkPoint(90f, "Twin");
        raceway.RemoveMarkPoint("Twin");
        Assert.Null(raceway.GetMarkPoint("Twin"));

        // Gizmos are switched on for the lanes' curves and for the mark points.
        raceway.ToggleGizmos(true);
        Assert.True(raceway.Lanes[2].BezierCurveObj.ShowGizmos);
        Assert.True(raceway.MarkPoints[0].ShowGizmos);
    }

    /// <summary>A raceway baked from a ruler and one lane, each a straight curve from the origin.</summary>
    static RacewayObject Raceway(float rulerLength, float laneLength)
    {
        GameObject raceway = new GameObject("Raceway");
        foreach (string name in new[] { "MileageRuler", "Lane 0" })
        {
            // The ruler and the lane each get a child Curve with one anchor of their own length.
            GameObject lane = Utility.Instance.CreateGameObject(raceway.transform, name);
            lane.AddComponent<LaneObject>();
            Utility.Instance.CreateGameObject(lane.transform, "Curve").AddComponent<BezierCurveObject>().AddACPoint(name == "Lane 0" ? laneLength : rulerLength);
        }
        RacewayObject obj = raceway.AddComponent<RacewayObject>();
        obj.Bake();
        return obj;
    }

    [Fact]
    public void TheAreaKeepsThreeJoinedBlocksWithGatesAndMovesOnWithThePlayer()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        TestGame.StartRace();
        AreaManager area = AreaManager.Instance;

        // Three blocks are in use at the start, each beginning within 1 cm of the previous block's
        // end.
        Assert.Equal(new[] { "Block_0", "Block_1", "Block_2" }, area.UsingBlocks.ConvertAll(b => b.name));
        Assert.True((area.UsingBlocks[1].transform.position - area.UsingBlocks[0].EndPoint.position).magnitude < 0.01f);
        // Block 0 carries two gates, the first a check gate at z 170.
        Transform gates = area.UsingBlocks[0].transform.Find("PassPoint");
        Assert.Equal(2, gates.childCount);
        Assert.Equal("FX_PassPoint_Check", gates.GetChild(0).name);
        Assert.Equal(170f, gates.GetChild(0).position.z, 0);

        string settingScene = null;
        // Going from block 0 to block 1 applies block 1's saved fog density and reports its scene
        // name.
        area.SceneSettingUpdateHander = (name, setting) => settingScene = name;
        area.UsingBlocks[1].ParentSceneSetting.RSSave.fogDensity = 0.25f;
        area.UpdateSceneSetting(area.UsingBlocks[0], area.UsingBlocks[1]);
        Assert.Equal(0.25f, RenderSettings.fogDensity);
        Assert.Equal(DemoTrack.SceneName, settingScene);

        BlockObject first = area.UsingBlocks[0];
        // Once the player leaves block 0, the window slides on to Block_1 through Block_3. The old
        // block is moved to y 1000 or above, and the kept raceways stay linked.
        Assert.True(TestGame.RunUntil(() => area.UsingBlocks[0].name == "Block_1", 30));
        Assert.Equal("Block_3", area.UsingBlocks[2].name);
        Assert.True(first.transform.position.y >= 1000);
        Assert.Same(area.UsingBlocks[1].RacewayObj, area.UsingBlocks[0].RacewayObj.NextRacewayObject);
    }

    static bool InitArea(List<string> blocks)
    {
        // Inits with no pass points and waits up to 10 s for the ready callback. Returns whether
        // it came.
        bool ready = false;
        AreaManager.Instance.Init(blocks, new List<PassPointInfo>(), () => ready = true);
        return TestGame.RunUntil(() => ready, 10);
    }

    static void AddScene(string name)
    {
        // Writes a bundle file named after the scene in lower case into the build's area folder,
        // with the scene name as its content.
        File.WriteAllText(Path.Combine(TestGame.Root, "Build", "windows", "asset", "level", "area", name.ToLower() + ".ab"), name);
    }

    [Fact]
    public void ALoopingTrackLoadsItsScenesAgainANewInitReplacesThemAndASceneWithoutItsRootIsSkipped()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        List<string> blocks = new List<string>();
        // Four scenes of two blocks each, added in order.
        for (int i = 1; i <= 4; i++)
        {
            DemoTrack.Register("Area1_Scene" + i);
            AddScene("Area1_Scene" + i);
            blocks.Add("Area1_Scene" + i + "/Block_0");
            blocks.Add("Area1_Scene" + i + "/Block_1");
        }
        AreaManager area = AreaManager.Instance;
        Assert.True(InitArea(new List<string>(blocks)));

        // Seven times the player leaves a raceway: block 0 the first time and block 1 after that,
        // with half a second for loading each time.
        for (int left = 0; left < 7; left++)
        {
            area.OnOutOfRaceway(AreaManager.PlayerCarGUID, area.UsingBlocks[left == 0 ? 0 : 1].RacewayObj);
            TestGame.Run(0.5f);
        }
        // The track has looped from scene 4 back to scene 1, and scene 3 has been unloaded.
        Assert.True(GameObject.Find("Area1_Scene3") == null);
        Assert.Equal(new[] { "Area1_Scene4/Block_0", "Area1_Scene4/Block_1", "Area1_Scene1/Block_0" },
            area.UsingBlocks.ConvertAll(b => b.transform.parent.name + "/" + b.name));

        // A second Init with the same list destroys the old Area1_Scene1 and uses a new load of
        // it.
        GameObject oldScene = GameObject.Find("Area1_Scene1");
        Assert.True(InitArea(new List<string>(blocks)));
        Assert.True(oldScene == null);
        Assert.Same(GameObject.Find("Area1_Scene1").transform, area.UsingBlocks[0].transform.parent);

        // Scene 5 builds a root with another name, so its block is skipped and only three blocks
        // are used.
        EngineHost.RegisterScene("Area1_Scene5", () => new GameObject("Elsewhere"));
        AddScene("Area1_Scene5");
        Assert.True(InitArea(new List<string> { "Area1_Scene1/Block_0", "Area1_Scene1/Block_1", "Area1_Scene1/Block_2", "Area1_Scene5/Block_0" }));
        Assert.Equal(3, area.UsingBlocks.Count);
    }

    [Fact]
    public void AVisibleObjectLoadsItsPieceOnce()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();

        VisibleObject piece = new GameObject("Piece").AddComponent<VisibleObject>();
        piece.DataName = "Effect/FX_Coin";
        GameObject created = null;
        piece.Create(go => created = go);
        Assert.True(TestGame.RunUntil(() => created != null, 5));
        Assert.Equal("FX_Coin", created.name);
        Assert.True(piece.Created);

        // A second Create hands back the same object. Destroy clears Created.
        GameObject again = null;
        piece.Create(go => again = go);
        Assert.Same(created, again);
        piece.Destroy();
        Assert.False(piece.Created);
    }
}
