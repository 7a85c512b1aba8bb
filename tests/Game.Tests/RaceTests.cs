/*
 * Checks race rules by booting the game on the demo track in a sandbox, editing race.csv or other
 * script tables before the start, and stepping frames until the rule shows in game state or in the
 * common message box. BoxTitle reads the box's title text, and Click presses a named button under
 * the box's path, so dialogs are read and answered as a player would. Exceptions hooks the engine
 * log before a scenario and collects exception messages, so a test can assert that a flow such as
 * a retry or a collision threw nothing.
 */
using System.Collections.Generic;
using System.Linq;
using CenterNS;
using UnityEngine;
using Xunit;

/// <summary>Jobs 10, 11 and 12: race rules and their dialogs, career missions, competes.</summary>
public class RaceTests
{
    /// <summary>
    /// The path of the message box under GameApp. Its buttons are children named after this path.
    /// </summary>
    static readonly string Box = "GUIRoot/Canvas/UICommonPanel/MessageBoxDlg";

    static string BoxTitle
    {
        get { return Center.View.CommonPanel.MessageBoxDlg.TxTitle.text; }
    }

    static void Click(string button)
    {
        EngineHost.Click(GameApp.Instance.transform.Find(Box + "/" + button).gameObject);
    }

    static List<string> Exceptions()
    {
        List<string> exceptions = new List<string>();
        // The handler stays subscribed for the rest of the sandboxed run, so the returned list
        // keeps filling after this method returns.
        Application.logMessageReceived += (text, stack, type) =>
        {
            // Only exception entries are kept. Errors and warnings are ignored.
            if (type == LogType.Exception)
                exceptions.Add(text);
        };
        return exceptions;
    }

    [Fact]
    public void ACheckGateAddsTimeAndTheTerminalWins()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        // Fast traffic pulls away from the player and stays out of the gate timing.
        TestGame.FastTraffic();
        GameCar player = TestGame.StartRace();
        int results = 0;
        PlayManager.Instance.PlayResultHander = () => results++;

        // Passing the first checkpoint is expected to add time and lift the countdown above 60 s.
        Assert.True(TestGame.RunUntil(() => player.Info.Status.CheckPoint == 1, 20));
        Assert.True(player.CStatus.CountdownTime > 60f);
        // The terminal ends the race with a Win box. By then two gates have been passed.
        Assert.True(TestGame.RunUntil(() => results == 1, 20));
        Assert.Equal("Win", BoxTitle);
        Assert.Equal(2, player.CStatus.PassCount);
        Click("BT_ButtonDone");
        Assert.False(Center.View.CommonPanel.MessageBoxDlg.Obj.activeSelf);
    }

    [Fact]
    public void TimeOutShowsTheFailedDialogRetryRunsTheRaceAgainAndGivingUpEndsInTheSettlement()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        // A 6-second countdown makes the race time out early.
        TestGame.SetRace("Countdown", "6");
        GameCar player = TestGame.StartRace();
        List<string> exceptions = Exceptions();
        int results = 0;
        PlayManager.Instance.PlayResultHander = () => results++;

        Assert.True(TestGame.RunUntil(() => PlayManager.Instance.IsFailedDlgShow, 30));
        // Half a second after it shows, the failed dialog is expected to have paused the game with
        // timeScale 0.
        TestGame.Run(0.5f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("TimeOut", BoxTitle);
        // The player has moved past block 0's raceway, so a retry has somewhere to move back to.
        Assert.NotSame(AreaManager.Instance.GetBlock(0).RacewayObj, player.Info.Status.CurRacewayObj);
        // Life is lowered so the retry can be seen to restore it to the setting's value.
        player.CStatus.Life = 1;

        // Button0 retries: the game resumes and the player is back on block 0 at mileage 20, with
        // full life, the full 6 s countdown and the running state.
        Click("BT_Button0");
        Assert.False(PlayManager.Instance.IsFailedDlgShow);
        Assert.Equal(1f, Time.timeScale);
        Assert.Same(AreaManager.Instance.GetBlock(0).RacewayObj, player.Info.Status.CurRacewayObj);
        Assert.Equal(20f, player.Info.Status.CurRacewayMileage);
        Assert.Equal(player.GCSetting.Life, player.CStatus.Life);
        Assert.Equal(6f, player.CStatus.CountdownTime, 1);
        Assert.Equal("CarRunState", player.StateMgr.CurStateId);
        // No traffic car under NPC_Runtime is still started and no pickups remain, so the retry
        // has cleared the road.
        Assert.DoesNotContain(GameCarManager.Instance.GetCarList().Select(GameCarManager.Instance.GetCar), c => c.IsStart && c.CarObj.transform.parent.name == "NPC_Runtime");
        Assert.Empty(PickUpManager.Instance._createdPickUps);

        // The road fills again near the player: a traffic car within 120 m and coins within 200 m.
        GameCar traffic = TestGame.RunningTraffic();
        Assert.InRange(player.RequestDistance(traffic), 0f, 120f);
        Assert.True(TestGame.RunUntil(() => PickUpManager.Instance._createdPickUps.Count > 0, 5));
        Assert.All(PickUpManager.Instance._createdPickUps, coin => Assert.InRange(player.RequestDistance(coin), 0f, 200f));
        // The second run times out as well, and no result has been reported yet.
        Assert.True(TestGame.RunUntil(() => PlayManager.Instance.IsFailedDlgShow, 30));
        Assert.Equal("TimeOut", BoxTitle);
        Assert.Equal(0, results);

        // Button1 gives up. A second later the result handler has run once, the box is shown again
        // for the settlement, and no exception was logged.
        Click("BT_Button1");
        TestGame.Run(1);
        Assert.Equal(1, results);
        Assert.True(Center.View.CommonPanel.MessageBoxDlg.Obj.activeSelf);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void InEndlessModeLifeZeroCrashes()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        TestGame.SetRace("Mode", "NoCountdown_NoCheck_NoTerminal");
        GameCar player = TestGame.StartRace();

        // With this Mode, setting life to 0 is expected to bring up the Crashed box within 2 s,
        // without moving the car to CarRebirthState.
        player.CStatus.Life = 0;
        Assert.True(TestGame.RunUntil(() => PlayManager.Instance.IsFailedDlgShow, 2));
        Assert.Equal("Crashed", BoxTitle);
        Assert.NotEqual("CarRebirthState", player.StateMgr.CurStateId);
    }

    [Fact]
    public void ACareerMissionCompletesWithItsGoalAndWins()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        // Career 1 with a CollectCoins mission whose goal is one coin.
        TestGame.SetRace("CareerID", "1");
        TestGame.SetRace("MissionType", "CollectCoins");
        TestGame.SetRace("MissionGoal", "1");
        GameCar player = TestGame.StartRace();
        List<string> mission = new List<string>();
        CareerManager.Instance.MissionProgressChangedHander = n => mission.Add("progress " + n);

        Assert.True(TestGame.RunUntil(() => PickUpManager.Instance._createdPickUps.Count > 0, 10));
        // The first coin is moved 15 m ahead in the player's lane so the car runs into it.
        TestGame.PlaceAhead(PickUpManager.Instance._createdPickUps[0], 15, player.Info.Status.LaneIndex);
        Assert.True(TestGame.RunUntil(() => BoxTitle == "Win", 5));
        // Exactly one progress report arrives, with a count of 1.
        Assert.Equal(new[] { "progress 1" }, mission);
    }

    [Fact]
    public void ACareerRaceGoesOnAfterAnInvincibleHitWithoutNOS()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        TestGame.SetRace("CareerID", "1");
        GameCar player = TestGame.StartRace();
        List<string> exceptions = Exceptions();
        GameCar traffic = TestGame.RunningTraffic();
        // Slowed to 20 and placed 10 m ahead in the same lane, the traffic car is caught by the
        // player.
        traffic.Info.Setting.Attr.SpeedMax = 20;
        // While the player is invincible, the hit rolls the other car over.
        player.ToggleBuffInvincible(true);
        TestGame.PlaceAhead(traffic, 10, player.Info.Status.LaneIndex);

        Assert.True(TestGame.RunUntil(() => traffic.StateMgr.CurStateId == "CarOverRollState", 5));
        // One more second must move the player over 20 m, with no exception logged and the race
        // still running.
        float mileage = player.Info.Status.Mileage;
        TestGame.Run(1);
        Assert.Empty(exceptions);
        Assert.True(player.IsStart);
        Assert.True(player.Info.Status.Mileage > mileage + 20);
    }

    [Theory]
    [InlineData("AI1")]
    [InlineData("AI2")]
    [InlineData("AI3")]
    [InlineData("PVP")]
    [InlineData("PVP2")]
    public void AGainstASlowMatchCarThePlayerWinsTheCompete(string type)
    {
        // The case argument is passed on, so the sandbox runs the same data row.
        if (Sandbox.Enter(this, type)) return;
        TestGame.NewDataRoot();
        TestGame.FastTraffic();
        // Adds a car row with id 1002 and a compete row with id 7 of the given type that names car
        // 1002.
        TestGame.AddRows("cars.csv", "1002,Car/Sport/Car_Sport02,Car,40,20,50,100,3,4,5,,,,,,,,,,,,,,,,,,");
        TestGame.AddRows("competes.csv", "7," + type + ",1002,0,15,300,2,5");
        List<string> events = new List<string>();
        // The add handler is set before the start so the compete's start is caught. The result
        // handler is added once the race is running.
        CSCompeteManager.Instance.CSCompeteAddHander = (id, t) => events.Add("start " + id + " " + t);
        GameCar player = TestGame.StartRace();
        CSCompeteManager.Instance.CSCompeteResultHander += (id, won) => events.Add("result " + id + " " + won);

        // For AI3 the match car, with GUID MatchCar7, is expected to have handling 0.5 one frame
        // after the start.
        if (type == "AI3")
        {
            TestGame.Run(TestGame.Frame);
            Assert.Equal(0.5f, GameCarManager.Instance.GetCar("MatchCar7").Info.Setting.Attr.Handling, 3);
        }
        // Within 20 s the compete starts and ends with the player reported as the winner.
        Assert.True(TestGame.RunUntil(() => events.Count == 2, 20));
        Assert.Equal(new[] { "start 7 " + type, "result 7 True" }, events);
        TestGame.Run(TestGame.Frame);
        // A compete added later with the same id 7 can still be fetched with Get(7).
        CSCompeteManager.Instance.Add(new CSCompete(7, CSCompeteManager.CSCompeteType.AI1, null, 0, 0, 0));
        TestGame.Run(TestGame.Frame);
        Assert.NotNull(CSCompeteManager.Instance.Get(7));
        // For these types the player is also expected to have a PassCount of 1 by now.
        if (type == "AI2" || type == "AI3" || type.StartsWith("PVP"))
        {
            Assert.Equal(1, player.CStatus.PassCount);
        }
    }
}
