/*
 * Checks collisions, mark points, coins and road blocks on the demo track in a sandbox. Each test
 * moves cars, coins or mark points to a chosen distance ahead of the player and steps frames until
 * the game reacts. StartRace here bundles a new data root and fast traffic with the race start, so
 * traffic pulls away unless a test slows it or places it. Each test then checks life, combo, lane,
 * drive state, pickup caches or collider parts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7, 8 and 9: collisions, mark points, coins and road blocks.</summary>
public class RoadTests
{
    static GameCar StartRace()
    {
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        return TestGame.StartRace();
    }

    [Fact]
    public void RearEndingACarCostsTheRammerALifeAndShovesTheCarAside()
    {
        if (Sandbox.Enter(this)) return;
        GameCar player = StartRace();
        GameCar traffic = TestGame.RunningTraffic();
        // The traffic car is slowed and placed 10 m ahead in the player's lane so the player
        // rear-ends it. A combo of 2 lets the reset to 0 be seen.
        traffic.Info.Setting.Attr.SpeedMax = 20;
        int lane = player.Info.Status.LaneIndex;
        TestGame.PlaceAhead(traffic, 10, lane);
        player.Info.Status.CurCombo = 2;

        Assert.True(TestGame.RunUntil(() => player.CStatus.Life < player.GCSetting.Life, 5));
        Assert.True(player.Info.Status.CurLimitTime > 0);
        // The speed limit after the hit is the player's current speed times RearEndSpeedRadio,
        // compared to three decimals.
        Assert.Equal(player.Info.Status.Speed * RuleManager.Instance.RearEndSpeedRadio, player.Info.Status.CurLimitSpeed, 3);
        Assert.Equal(0, player.Info.Status.CurCombo);
        // The struck car changes lane away from the player and keeps its full life.
        Assert.Equal("CarChangeLaneState", traffic.StateMgr.CurStateId);
        Assert.NotEqual(lane, traffic.Info.Status.LaneIndex);
        Assert.Equal(traffic.GCSetting.Life, traffic.CStatus.Life);
    }

    [Fact]
    public void AHeadOnHitRollsBothCarsOver()
    {
        if (Sandbox.Enter(this)) return;
        GameCar player = StartRace();
        GameCar traffic = TestGame.RunningTraffic();
        // A reversed car is oncoming, so 30 m ahead in the same lane it meets the player head on.
        traffic.Info.Status.Reverse = true;
        TestGame.PlaceAhead(traffic, 30, player.Info.Status.LaneIndex);

        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarOverRollState", 5));
        Assert.Equal("CarOverRollState", traffic.StateMgr.CurStateId);
        // After rolling over, the player's car stops within 2 s.
        Assert.True(TestGame.RunUntil(() => !player.IsStart, 2));
    }

    [Fact]
    public void MarkPointsToggleInvincibilityAndDrift()
    {
        if (Sandbox.Enter(this)) return;
        GameCar player = StartRace();
        // Marks at 20, 50, 80 and 110 m ahead switch invincibility on and off, then a drift in and
        // out.
        TestGame.AddMark("InvincibleBegin", 20);
        TestGame.AddMark("InvincibleEnd", 50);
        TestGame.AddMark("L_DriftBegin", 80);
        TestGame.AddMark("L_DriftEnd", 110);
        List<string> drift = new List<string>();
        player.StateMgr.DriftEnterHander = d => drift.Add("enter " + d);
        player.StateMgr.DriftExitHander = d => drift.Add("exit " + d);

        Assert.True(TestGame.RunUntil(() => player.Info.Status.AttrBuff.Invincible, 5));
        Assert.True(TestGame.RunUntil(() => !player.Info.Status.AttrBuff.Invincible, 5));
        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarDriftState", 5));
        // While drifting the drive state is DriftReady. Both handlers are expected to report -1
        // for this drift.
        Assert.Equal(CarStateManager.DriveState.DriftReady, player.StateMgr.CurDriveState);
        Assert.True(TestGame.RunUntil(() => player.StateMgr.CurStateId == "CarRunState", 5));
        Assert.Equal(CarStateManager.DriveState.Normal, player.StateMgr.CurDriveState);
        Assert.Equal(new[] { "enter -1", "exit -1" }, drift);
    }

    [Fact]
    public void ACoinReachedIsCountedAndGoesBackToTheCache()
    {
        if (Sandbox.Enter(this)) return;
        GameCar player = StartRace();
        Assert.True(TestGame.RunUntil(() => PickUpManager.Instance._createdPickUps.Count > 0, 10));
        GameCar coin = PickUpManager.Instance._createdPickUps[0];
        // The first coin is moved 15 m ahead in the player's lane.
        TestGame.PlaceAhead(coin, 15, player.Info.Status.LaneIndex);
        int picked = 0;
        player.StateMgr.PickUpCoinHander = () => picked++;

        // The pickup is counted once and the coin stops. It goes back to CacheCoins, leaves the
        // created list, and an FX_CoinStar appears under the car's front point.
        Assert.True(TestGame.RunUntil(() => player.CStatus.Pickups == 1, 5));
        Assert.Equal(1, picked);
        Assert.False(coin.IsStart);
        Assert.Contains(coin, PickUpManager.Instance.CacheCoins);
        Assert.DoesNotContain(coin, PickUpManager.Instance._createdPickUps);
        Assert.NotNull(player.CarObj.Dp_Front.Find("FX_CoinStar"));

        // After Reset and one frame, the pickup root has no children left.
        PickUpManager.Instance.Reset();
        TestGame.Run(TestGame.Frame);
        Assert.Equal(0, GameObject.Find("GameApp/DP_PickUp").transform.childCount);

        bool pool = false;
        // Init reports its pool ready through the callback. After that, Start and manual Update
        // calls place coins until two exist.
        CoinManager.Instance.Init(() => pool = true);
        Assert.True(TestGame.RunUntil(() => pool, 5));
        CoinManager.Instance.Start();
        Assert.True(TestGame.RunUntil(() => { CoinManager.Instance.Update(); return CoinManager.Instance._createdCoins.Count == 2; }, 10));
        Transform placed = CoinManager.Instance._createdCoins[1].transform;
        // The second coin sits under RootObj, ahead of the player's car in z.
        Assert.Same(CoinManager.Instance.RootObj, placed.parent);
        Assert.True(placed.position.z > player.CarObj.transform.position.z);
    }

    [Fact]
    public void RoadBlocksArePlacedOnTheBlocksAndAHitOneIsCountedAndKnockedAway()
    {
        if (Sandbox.Enter(this)) return;
        GameCar player = StartRace();
        GameCar block = null;
        // Waits until a started car with the road block's data name exists.
        Assert.True(TestGame.RunUntil(() => (block = GameCarManager.Instance.GetCarList().Select(GameCarManager.Instance.GetCar)
            .FirstOrDefault(c => c.IsStart && c.Info.Setting.CarDataName == "Obstacle/Roadbock_Box")) != null, 10));
        // The block stands still at mileage 120 on its raceway.
        Assert.Equal(120f, block.Info.Status.CurRacewayMileage);
        Assert.Equal(0f, block.Info.Status.Speed);
        // The block is moved into the player's lane so the player drives into it, with a combo of
        // 2 to watch reset.
        block.Info.Status.LaneIndex = player.Info.Status.LaneIndex;
        player.Info.Status.CurCombo = 2;

        // The hit is counted once and the combo resets. The block's box collider is turned off and
        // a Rigidbody is on it.
        Assert.True(TestGame.RunUntil(() => RoadObstacleManager.Instance.GetRoadblock == 1, 10));
        Assert.Equal(0, player.Info.Status.CurCombo);
        BoxCollider box = block.CarObj.transform.Find("BodyMesh/ChassisMesh/Roadbock_Box").GetComponent<BoxCollider>();
        Assert.False(box.enabled);
        Assert.NotNull(box.GetComponent<Rigidbody>());
    }
}
