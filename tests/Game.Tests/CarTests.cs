/*
 * Drives cars through whole-game scenarios. Some tests boot without a track and build cars
 * directly with GameCarManager or Car. Others start a race on a fresh data root, often after
 * editing the script CSVs, and feed key taps through TestGame.Tap. Time advances only through
 * TestGame.Run and TestGame.RunUntil, so lane changes, NOS, rebirth, skill cooldowns and traffic
 * recycling are checked against bounded waits in seconds. Results are read from
 * StateMgr.CurStateId, Info.Status with its AttrBuff, and NPCCarManager's caches.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 5, 6 and 13: the player car, traffic and AI drivers, skills.</summary>
public class CarTests
{
    [Fact]
    public void ACarCreatedFromAPlaceholderBodyCompletesAndCanBeDestroyed()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        GameCarSetting setting = new GameCarSetting();
        setting.DataName = "Car/NPCCar/NPC_Car_02";
        AsyncResult done = null;
        // The car is registered under its name at once, as GetCar on the next line shows. Loading
        // completes later and fires the callback with the name as Param.
        GameCarManager.Instance.CreateCar("Test", setting, GameCar.ControllerType.NPC1, null, Vector3.zero, Vector3.forward, ar => done = ar);
        GameCar car = GameCarManager.Instance.GetCar("Test");

        Assert.True(TestGame.RunUntil(() => done != null, 10));
        Assert.Equal("Test", done.Param);
        // IsCreated is true only after loading, and the body model lands under
        // BodyMesh/ChassisMesh.
        Assert.True(car.IsCreated);
        Assert.NotNull(car.CarObj.transform.Find("BodyMesh/ChassisMesh/NPC_Car_02/Body"));
        Assert.Contains("Test", GameCarManager.Instance.GetCarList());

        GameCarManager.Instance.DestoryCar("NPC_Cache");
        GameCarManager.Instance.DestoryCar("Test");
        // The car object is gone only after a frame has run, and it is tested with == null because
        // a destroyed object compares equal to null.
        TestGame.Run(TestGame.Frame);
        Assert.Null(GameCarManager.Instance.GetCar("Test"));
        Assert.True(car.CarObj == null);

        // A bundle of three bytes that do not load still makes CreateCar call back, but it leaves
        // the registered car with IsCreated false.
        File.WriteAllBytes(Path.Combine(TestGame.Root, "Build", "windows", "asset", "car", "npccar", "npc_car_broken.ab"), new byte[] { 0xff, 0xfe, 0 });
        GameCarSetting broken = new GameCarSetting();
        broken.DataName = "Car/NPCCar/NPC_Car_Broken";
        AsyncResult failed = null;
        GameCarManager.Instance.CreateCar("Broken", broken, GameCar.ControllerType.NPC1, null, Vector3.zero, Vector3.forward, ar => failed = ar);
        Assert.True(TestGame.RunUntil(() => failed != null, 10));
        Assert.False(GameCarManager.Instance.GetCar("Broken").IsCreated);

        // Car.Create fills Info.Setting from the given CarSetting without any frame being run, and
        // it keeps the attribute values set here, SpeedMin 20 and BrakeHandling 0.5.
        CarSetting plain = new CarSetting();
        plain.CarDataName = setting.DataName;
        plain.Attr.SpeedMin = 20;
        plain.Attr.BrakeHandling = 0.5f;
        Car core = new Car();
        core.Create("Plain", plain, null, Vector3.zero, Vector3.forward, null);
        Assert.Equal(20, core.Info.Setting.Attr.SpeedMin);
        Assert.Equal(0.5f, core.Info.Setting.Attr.BrakeHandling);
    }

    [Fact]
    public void ACarBodyWithoutSomeDummyPointsIsCreatedAndChangedToAndFrom()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.BootWithoutTrack();
        string sport = Path.Combine(TestGame.Root, "Build", "windows", "asset", "car", "sport");
        string[] missing = { "Wheel ", "D_Seat_", "D_Light_FL", "D_Front", "D_Rear", "D_Left", "D_Right" };
        // Builds car_bare.ab as a text copy of car_sport01.ab. Every line whose trimmed text
        // starts with one of the prefixes is dropped, and Car_Sport01 is renamed Car_Bare
        // throughout. The prefix "Wheel " keeps its trailing space, so only lines starting with
        // exactly that are removed.
        File.WriteAllLines(Path.Combine(sport, "car_bare.ab"), File.ReadAllLines(Path.Combine(sport, "car_sport01.ab"))
            .Where(l => !missing.Any(m => l.Trim().StartsWith(m))).Select(l => l.Replace("Car_Sport01", "Car_Bare")));
        int created = 0;
        foreach (string body in new[] { "Bare", "Sport01" })
        {
            GameCarSetting setting = new GameCarSetting();
            setting.DataName = "Car/Sport/Car_" + body;
            GameCarManager.Instance.CreateCar(body, setting, GameCar.ControllerType.NPC1, null, Vector3.zero, Vector3.forward, ar => created++);
        }
        // Both bodies must finish loading, and the body lacking those points still completes.
        Assert.True(TestGame.RunUntil(() => created == 2, 10));
        Assert.True(GameCarManager.Instance.GetCar("Bare").IsCreated);

        GameCar car = GameCarManager.Instance.GetCar("Sport01");
        int changed = 0;
        // ChangeBodyCompletedHander fires once per finished ChangeBody, so changed counts
        // completed swaps.
        car.EventListener.ChangeBodyCompletedHander += () => changed++;
        car.CarObj.ChangeBody("Car/Sport/Car_Bare");
        Assert.True(TestGame.RunUntil(() => changed == 1, 5));
        // After the swap to the bare body, Dp_GasLight_01 is still set while Dp_Rear is null, and
        // the missing point does not stop the swap from completing.
        Assert.NotNull(car.CarObj.Dp_GasLight_01);
        Assert.Null(car.CarObj.Dp_Rear);
        car.CarObj.ChangeBody("Car/Sport/Car_Sport01");
        Assert.True(TestGame.RunUntil(() => changed == 2, 5));
        // Swapping back gives a body length of 4.4, compared after rounding both values to one
        // decimal.
        Assert.Equal(4.4f, car.Info.Status.BodyLength, 1);
    }

    [Fact]
    public void ThePlayerCarDrivesChangesLaneByKeyAndFiresNOS()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        // In the Car_Sport01 row, the field after "3," changes from 4 to 5. The test then expects
        // Handling to read 0.5, and reapplying the car's own GCSetting through UpdateGSetting must
        // leave it there.
        File.WriteAllText(TestGame.ScriptFile("cars.csv"), File.ReadAllText(TestGame.ScriptFile("cars.csv")).Replace("Car_Sport01,Car,150,20,50,100,3,4,", "Car_Sport01,Car,150,20,50,100,3,5,"));
        GameCar player = TestGame.StartRace();
        Assert.True(player.IsControlled);
        Assert.Equal(0.5f, player.Info.Setting.Attr.Handling, 3);
        player.UpdateGSetting(player.GCSetting);
        Assert.Equal(0.5f, player.Info.Setting.Attr.Handling, 3);

        // After three seconds of driving, speed must exceed 100 without passing SpeedMax, and
        // mileage must exceed 50.
        TestGame.Run(3);
        Assert.True(player.Info.Status.Speed > 100f);
        Assert.True(player.Info.Status.Speed <= player.Info.Setting.Attr.SpeedMax);
        Assert.True(player.Info.Status.Mileage > 50f);

        // A tap on D enters CarChangeLaneState with LaneIndex already at 2 before the move ends.
        // Once back in CarRunState, the car sits at x = 0.5 × LaneWidth, to one decimal.
        TestGame.Tap(KeyCode.D);
        Assert.Equal("CarChangeLaneState", player.StateMgr.CurStateId);
        Assert.Equal(2, player.Info.Status.LaneIndex);
        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarRunState", 2));
        Assert.Equal(0.5f * DemoTrack.LaneWidth, player.CarObj.transform.position.x, 1);
        TestGame.Tap(KeyCode.LeftArrow);
        Assert.Equal(1, player.Info.Status.LaneIndex);

        // W right after the start does not fire NOS, since PlayDeltaTime has not yet passed NOSCD,
        // and the wait then runs until it has.
        TestGame.Tap(KeyCode.W);
        Assert.False(player.CurNOS.IsPlaying);
        Assert.True(TestGame.RunUntil(() => player.CurNOS.PlayDeltaTime > player.CurNOS.NOSCD, 15));
        // With CurCombo set to 5, UpArrow fires NOS at level 5. While it plays, SpeedMaxAddtion is
        // positive and speed rises above the base SpeedMax.
        player.Info.Status.CurCombo = 5;
        TestGame.Tap(KeyCode.UpArrow);
        Assert.Equal(5, player.CurrentNOSLevel);
        Assert.True(player.CurNOS.IsPlaying);
        Assert.True(player.Info.Status.AttrBuff.SpeedMaxAddtion > 0f);
        Assert.True(TestGame.RunUntil(() => player.Info.Status.Speed > player.Info.Setting.Attr.SpeedMax, 3));
        Assert.True(TestGame.RunUntil(() => !player.CurNOS.IsPlaying, 10));
        // When NOS ends, the bonus drops back to 0, and PlayDeltaTime grows again over the next
        // second.
        Assert.Equal(0f, player.Info.Status.AttrBuff.SpeedMaxAddtion);
        float fuel = player.CurNOS.PlayDeltaTime;
        TestGame.Run(1);
        Assert.True(player.CurNOS.PlayDeltaTime > fuel);
    }

    [Fact]
    public void AtLifeZeroThePlayerIsRebornAndDrivesOn()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        GameCar player = TestGame.StartRace();
        TestGame.Run(1);

        // Setting Life to 0 is enough. One frame later the car is in CarRebirthState, ignoring
        // collisions, with time slowed.
        player.CStatus.Life = 0;
        TestGame.Run(TestGame.Frame);
        Assert.Equal("CarRebirthState", player.StateMgr.CurStateId);
        Assert.True(player.Info.Status.AttrBuff.IgnoreCol);
        Assert.True(Time.timeScale < 1);
        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarRunState", 5));
        // Within five seconds the car is back in CarRunState, with Life refilled from
        // GCSetting.Life, normal time and collisions on again.
        Assert.Equal(player.GCSetting.Life, player.CStatus.Life);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(player.Info.Status.AttrBuff.IgnoreCol);

        // A stop time of 0.2 s is over within 0.5 s, leaving timeScale at 1.
        player.StateMgr.ToggerStopTime(0.2f);
        TestGame.Run(0.5f);
        Assert.Equal(1f, Time.timeScale);
        // After 3 s of bullet time, the test expects timeScale to equal the last argument, 0.5.
        player.StateMgr.ToggerBulletTime(0.3f, 0.2f, 0.5f);
        TestGame.Run(3f);
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void TrafficIsSpawnedAheadAndOncomingAndRecycledBehind()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        // Setting OneWay to "false" makes the race two-way, so oncoming traffic is spawned.
        TestGame.SetRace("OneWay", "false");
        int failedSpawns = 0;
        // Counts failed spawns from the log: messages that begin "NPCCarManager.SpawnNPC e" or
        // contain "CacheCars is null". The || is evaluated before ?:, so a line matching either
        // adds 1.
        Application.logMessageReceived += (text, stack, type) => failedSpawns += text.StartsWith("NPCCarManager.SpawnNPC e") || text.Contains("CacheCars is null") ? 1 : 0;
        GameCar player = TestGame.StartRace();
        GameCar traffic = TestGame.RunningTraffic();

        Assert.NotNull(traffic);
        // The first running traffic car is 80 to 120 ahead of the player, driven by NPC1 with
        // SpeedMax 60. RunningTraffic(true) returns an oncoming car in a lane below 2.
        Assert.InRange(player.RequestDistance(traffic), 80f, 120f);
        Assert.Equal(GameCar.ControllerType.NPC1, traffic.CurCtrllerType);
        Assert.Equal(60f, traffic.Info.Setting.Attr.SpeedMax);
        Assert.True(TestGame.RunningTraffic(true).Info.Status.LaneIndex < 2);

        // Within 30 s the car stops. It is then either further behind than DestroyDistance or
        // parked at height 999, and it is back in CacheCars for reuse.
        Assert.True(TestGame.RunUntil(() => !traffic.IsStart, 30));
        Assert.True(player.RequestDistance(traffic) < -NPCCarManager.Instance.DestroyDistance || traffic.CarObj.transform.position.y == 999f);
        Assert.Contains(traffic, NPCCarManager.Instance.CacheCars);
        // Clear of the oncoming lanes, the player drives on while oncoming cars keep coming.
        TestGame.Tap(KeyCode.D);
        TestGame.Run(1f);
        TestGame.Tap(KeyCode.D);
        TestGame.Run(20f);
        // No spawn error may be logged during the whole run, including these 20 seconds.
        Assert.Equal(0, failedSpawns);

        // Reset removes every runtime NPC object, leaving NPC_Runtime empty after one frame.
        NPCCarManager.Instance.Reset();
        TestGame.Run(TestGame.Frame);
        Assert.Equal(0, GameObject.Find("GameApp/DP_NPC/NPC_Runtime").transform.childCount);
    }

    [Fact]
    public void InPoliceModePoliceCarsAreSpawnedFromTheirOwnCache()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        // Both settings are made before StartRace, so they apply from the first spawn.
        NPCCarManager.Instance.NpcAIPercentage = 0.5f;
        NPCCarManager.Instance.IsPolice = true;
        GameCar player = TestGame.StartRace();
        int failedSpawns = 0;
        Application.logMessageReceived += (text, stack, type) => failedSpawns += text.StartsWith("NPCCarManager.SpawnNPC e") ? 1 : 0;

        // The wait ends when the police cache holds fewer cars than the AI cache. Then 20 more
        // seconds must pass with no spawn error and with a running car driven by NPC2.
        Assert.True(TestGame.RunUntil(() => NPCCarManager.Instance.CachePoliceCars.Count < NPCCarManager.Instance.CacheAICars.Count, 20));
        TestGame.Run(20);
        Assert.Equal(0, failedSpawns);
        Assert.Contains(GameCarManager.Instance.GetCarList().Select(GameCarManager.Instance.GetCar), c => c.IsStart && c.CurCtrllerType == GameCar.ControllerType.NPC2);
    }

    [Fact]
    public void ASwitchToTwoWayMidRaceClearsTheLeftLanesThenSpawnsOncomingCars()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        GameCar player = TestGame.StartRace();
        // True for any running car other than the player that drives the same way, in a lane below
        // 2, more than 60 ahead.
        Func<bool> aheadOnTheLeft = () => GameCarManager.Instance.GetCarList().Select(GameCarManager.Instance.GetCar)
            .Any(c => c.IsStart && c != player && !c.Info.Status.Reverse && c.Info.Status.LaneIndex < 2 && player.RequestDistance(c) > 60);
        Assert.True(TestGame.RunUntil(aheadOnTheLeft, 20));

        NPCCarSpawnSetting setting = new NPCCarSpawnSetting();
        // Clone copies the manager's current setting, so only OneWay differs in the update.
        setting.Clone(NPCCarManager.Instance.SpawnSetting);
        setting.OneWay = false;
        NPCCarManager.Instance.UpdateSetting(setting);
        // One frame after the update, no such car remains ahead in those lanes, and an oncoming
        // car is already running.
        TestGame.Run(TestGame.Frame);
        Assert.False(aheadOnTheLeft());
        Assert.NotNull(TestGame.RunningTraffic(true));
    }

    [Fact]
    public void TheSkillFromCarsCsvFiresFromItsKeyPlaysEndsCoolsDownAndFiresAgain()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        GameCar player = TestGame.StartRace();
        // The player's SkillID from cars.csv must be Skill01's, and its first cooldown must end
        // within 4 s.
        Assert.Equal(Skill01.ID, player.Info.Setting.Attr.SkillID);
        Skill skill = player.SkillMgr.GetSkill(Skill01.ID);
        Assert.True(TestGame.RunUntil(() => !skill.IsCDing, 4));

        for (int fired = 0; fired < 2; fired++)
        {
            TestGame.Tap(KeyCode.S);
            Assert.True(skill.IsOn);
            // While the skill is on, the buff brings handling to 0.167 overall. The addition is
            // 0.167 minus base Handling, so a base of 0.5 would give -0.333.
            Assert.Equal(0.167f - player.Info.Setting.Attr.Handling, player.Info.Status.AttrBuff.HandlingAddtion, 3);
            // The skill is still on at 9.5 s and off within the next second, so it lasts between
            // 9.5 and 10.5 s. It then cools down with the buff back at 0.
            TestGame.Run(9.5f);
            Assert.True(skill.IsOn);
            Assert.True(TestGame.RunUntil(() => !skill.IsOn, 1));
            Assert.True(skill.IsCDing);
            Assert.Equal(0f, player.Info.Status.AttrBuff.HandlingAddtion);
            // A tap during cooldown does not turn the skill on.
            TestGame.Tap(KeyCode.S);
            Assert.False(skill.IsOn);
            Assert.True(TestGame.RunUntil(() => !skill.IsCDing, 4));
        }

        // The skill is fired a third time, and the wait runs until PlayDeltaTime drops below 0.1.
        TestGame.Tap(KeyCode.S);
        Assert.True(TestGame.RunUntil(() => skill.PlayDeltaTime < 0.1f, 11));
        // A lane change then completes. Afterwards the skill is off, and its FX_Skill01_Right
        // effect under Dp_OriginalPoint is inactive.
        TestGame.Tap(KeyCode.D);
        Assert.Equal("CarChangeLaneState", player.StateMgr.CurStateId);
        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarRunState", 2));
        Assert.False(skill.IsOn);
        Assert.False(player.CarObj.Dp_OriginalPoint.Find("FX_Skill01_Right").gameObject.activeSelf);
    }
}
