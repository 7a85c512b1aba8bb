/*
 * Builds and runs one race from the game's CSV data tables. Init sets up the shared services in
 * order and then calls InitRace, which reads the tables and hands the track blocks to AreaManager.
 * From there a chain of callbacks takes over: OnTrackReady creates the player car, CreateMatchCar
 * creates one match car per compete row in turn, InitTraffic sets up traffic and pickups, and
 * InitRules sets the play rules and an optional career mission and starts the race. The tables
 * stay in fields so a retry can rebuild the rules and put each car back at its start. Update ticks
 * every manager once a frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using CenterNS;

/// <summary>
/// 脚本宿主（Root.LuaScript）：启动 Center、用户数据、商店、广告、计时，
/// 按 Data/script/ 下的数据表搭起一场比赛，并每帧更新它们。
/// </summary>
public class Script
{
    public UIShopDlg ShopDlg;

    /// <summary>
    /// race.csv as key to value; a key written twice keeps its last value, and reading a missing
    /// key throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> _race;
    private List<PassPointInfo> _passPoints;
    /// <summary>
    /// competes.csv rows without the header; row i belongs to _matchCars[i], which InitPlay and
    /// ReStartRace rely on.
    /// </summary>
    private List<List<string>> _competes;
    private List<List<string>> _cars;
    private GameCar _playerCar;
    private List<GameCar> _matchCars = new List<GameCar>();

    #region 启动
    public void Init(Action onCompleted)
    {
        Debug.Log("[Script] Asset manifest loaded");

        // The purchase controller answers each purchase as not paid, and the ad controller answers
        // each pending request or play as done on its next Update.
        Center.Controller.SetController(new LocalPurchaseCtrller(), new LocalAdsCtrller());
        Center.Init();

        Center.Data.User.Load(() =>
        {
            // Save raises Version from -1, so a version below 0 is a player never saved before.
            if (Center.Data.User.Version < 0)
            {
                Center.Data.User.Save();
                Debug.Log("[Script] New player created and saved");
            }
            else
            {
                Debug.Log("[Script] User data loaded, version " + Center.Data.User.Version);
            }
        });

        ShopDlg = new UIShopDlg(GameApp.Instance.transform.Find("GUIRoot/Canvas/UIShopPanel/ShopDlg"));
        LoadShopItems();

        Center.View.SeachPanel = new UISeachPanel();
        Center.View.SeachPanel.Init();

        AdsManager.Instance.Init();
        AdsManager.Instance.StartRequestBannerAdTask();
        Debug.Log("[Script] Banner ad requested");

        TimeManager.Instance.Init();

        InitRace();

        // The race may not be built yet here: the track, cars and rules follow through callbacks
        // from AreaManager.Init.
        if (onCompleted != null)
        {
            onCompleted();
        }
    }

    public void Update()
    {
        Center.Update();
        AdsManager.Instance.Update();
        TimeManager.Instance.Update();

        RuleManager.Instance.Update();
        AreaManager.Instance.Update();
        NPCCarManager.Instance.Update();
        PickUpManager.Instance.Update();
        RoadObstacleManager.Instance.Update();
        PlayManager.Instance.Update();
        CareerManager.Instance.Update();
        CSCompeteManager.Instance.Update();
    }

    public byte[] ReadScriptFile(string fileName)
    {
        return Utility.Instance.Decrypt(File.ReadAllBytes(Utility.Instance.AppDataScriptPath + fileName));
    }
    #endregion

    #region 数据表
    private void LoadShopItems()
    {
        // shop.csv columns: group, item type, item count, currency type, currency count, product
        // ID.
        List<List<string>> rows = ReadRows("shop.csv");
        // Cleared first, so loading again replaces the items instead of adding to them.
        Center.Data.Shop.ShopItems.Clear();
        foreach (List<string> row in rows)
        {
            ShopData.ShopItem item = new ShopData.ShopItem();
            item.ItemType = int.Parse(row[1]);
            item.ItemCount = long.Parse(row[2]);
            item.CurrencyType = int.Parse(row[3]);
            item.CurrencyCount = long.Parse(row[4]);
            item.ProductID = row[5];

            int group = int.Parse(row[0]);
            // Items are grouped by the first column in file order; the first row of a group
            // creates its list.
            if (!Center.Data.Shop.ShopItems.ContainsKey(group))
            {
                Center.Data.Shop.ShopItems[group] = new List<ShopData.ShopItem>();
            }
            Center.Data.Shop.ShopItems[group].Add(item);
        }
        Debug.Log("[Script] Shop items loaded : " + rows.Count);

        // Listeners of the shop data are told once, after all items are in.
        if (Center.Data.Shop.ChangedHander != null)
        {
            Center.Data.Shop.ChangedHander();
        }
    }

    private static List<List<string>> ReadRows(string fileName)
    {
        List<List<string>> table = CSVHelper.ReadCSV(fileName);
        // The first row is the header and is dropped; a table with no rows at all makes RemoveAt
        // throw ArgumentOutOfRangeException.
        table.RemoveAt(0);
        return table;
    }

    private static float ToFloat(string value)
    {
        // Invariant culture, so a value such as "1.5" reads the same whatever the device's locale.
        return float.Parse(value, CultureInfo.InvariantCulture);
    }

    private static List<string> ToList(string value)
    {
        // Splits a ';' list and drops empty entries: "1;;2;" gives ["1", "2"], and an empty value
        // gives an empty list.
        return new List<string>(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
    }

    private float RaceFloat(string key)
    {
        return ToFloat(_race[key]);
    }

    private GameCarSetting ReadCarSetting(int carID)
    {
        // Linear search of cars.csv for the first row whose ID matches; every row checked on the
        // way must have a numeric ID.
        foreach (List<string> row in _cars)
        {
            if (int.Parse(row[0]) != carID)
            {
                continue;
            }
            // Columns 1 to 27 fill the setting in file order: data and layer names, driving
            // values, NOS, FX names, SFX names and the skill ID.
            GameCarSetting setting = new GameCarSetting();
            setting.DataName = row[1];
            setting.LayerName = row[2];
            setting.SpeedMax = ToFloat(row[3]);
            setting.Acceleration = ToFloat(row[4]);
            setting.Handling = ToFloat(row[5]);
            setting.BrakeAccel = ToFloat(row[6]);
            setting.Life = ToFloat(row[7]);
            setting.NOSLevel = int.Parse(row[8]);
            setting.NOSDuration = ToFloat(row[9]);
            setting.FX.FrontLightDataName = row[10];
            setting.FX.BrakeLightDataName = row[11];
            setting.FX.BrakeLightTrialDataName = row[12];
            setting.FX.TurnLightDataName = row[13];
            setting.FX.TyreSkidmarksDataName = row[14];
            setting.FX.TyreSmokeDataName = row[15];
            setting.FX.VentFireDataName = row[16];
            setting.FX.InvincibleDataName = row[17];
            setting.FX.CarChangeDataName = row[18];
            setting.FX.CoinStar = row[19];
            setting.SFX.DriveDataName = row[20];
            setting.SFX.SkidDataName = row[21];
            setting.SFX.NOSDataName = row[22];
            setting.SFX.HitSide = row[23];
            setting.SFX.HitRear = row[24];
            setting.SFX.HitFront = row[25];
            setting.SFX.CheckPoint = row[26];
            setting.SkillID = row[27];
            return setting;
        }
        // An unknown car ID stops the setup with an exception instead of leaving a car without
        // settings.
        throw new KeyNotFoundException("cars.csv has no car " + carID);
    }
    #endregion

    #region 比赛
    /// <summary>
    /// Race data: race.csv (settings by key), blocks.csv, passpoints.csv, cars.csv, obstacles.csv
    /// and competes.csv. The track's scenes must be loadable; without them there is no race.
    /// </summary>
    private void InitRace()
    {
        _race = new Dictionary<string, string>();
        foreach (List<string> row in ReadRows("race.csv"))
        {
            _race[row[0]] = row[1];
        }

        List<string> blocks = new List<string>();
        foreach (List<string> row in ReadRows("blocks.csv"))
        {
            // Added before the check, so an empty entry stays in the list passed to AreaManager
            // but has no scene checked.
            blocks.Add(row[0]);
            if (row[0].Length == 0)
            {
                continue;
            }
            // The scene is the text before the first '/', e.g. "Track1/Block2" gives "Track1"; a
            // non-empty entry without '/' makes Substring throw.
            string sceneName = row[0].Substring(0, row[0].IndexOf('/'));
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogWarning("[Script] Track scene " + sceneName + " can't be loaded : no race");
                // Returning here skips every step below, so AreaManager is never initialised and
                // OnTrackReady never runs.
                return;
            }
        }

        _passPoints = new List<PassPointInfo>();
        foreach (List<string> row in ReadRows("passpoints.csv"))
        {
            PassPointInfo info = new PassPointInfo();
            info.ID = int.Parse(row[0]);
            // Enum.Parse matches the type by its member name and throws on any other name.
            info.Type = (PassPointInfo.PointType)Enum.Parse(typeof(PassPointInfo.PointType), row[1]);
            info.Mileage = ToFloat(row[2]);
            info.CountDownRadio = ToFloat(row[3]);
            _passPoints.Add(info);
        }
        _competes = ReadRows("competes.csv");
        _cars = ReadRows("cars.csv");

        NPCCarSpawnSetting spawnSetting = new NPCCarSpawnSetting();
        // bool.Parse accepts only true or false, in any letter case.
        spawnSetting.OneWay = bool.Parse(_race["OneWay"]);
        spawnSetting.Interval = RaceFloat("Interval");
        spawnSetting.ReverseInterval = RaceFloat("ReverseInterval");
        spawnSetting.NpcTrafficSpeedMax = RaceFloat("NpcTrafficSpeedMax");
        spawnSetting.NpcAISpeedMax = RaceFloat("NpcAISpeedMax");
        spawnSetting.NpcAIChangeLaneTime = RaceFloat("NpcAIChangeLaneTime");
        spawnSetting.ReverseSpeedMax = RaceFloat("ReverseSpeedMax");
        NPCCarManager.Instance.UpdateSetting(spawnSetting);

        RuleManager.Instance.Init();

        // Obstacles are planned per block as AreaManager adds the blocks, the first ones included.
        RoadObstacleManager.Instance.Init();
        foreach (List<string> row in ReadRows("obstacles.csv"))
        {
            // Each row appends one entry to five parallel lists, so index i in every list
            // describes row i; distance and Line are ';' lists.
            RoadObstacleSpawnSetting setting = RoadObstacleManager.Instance.roadObstacleSpawnSetting;
            setting.BlockName.Add(row[0]);
            setting.RoadObstacleSize.Add(ToFloat(row[1]));
            setting.RoadObstacleCount.Add(int.Parse(row[2]));
            setting.distance.Add(ToList(row[3]).ConvertAll(ToFloat));
            setting.Line.Add(ToList(row[4]).ConvertAll(int.Parse));
        }

        // Runs last, so the traffic and obstacle settings above are in place before blocks are
        // added; the setup goes on in OnTrackReady.
        AreaManager.Instance.Init(blocks, _passPoints, OnTrackReady);
        Debug.Log("[Script] Loading track : " + string.Join(", ", blocks.ToArray()));
    }

    private GameCar CreateCar(string guid, int carID, GameCar.ControllerType type, int laneIndex, float mileage, Action<AsyncResult> onCompleted)
    {
        // Start position and heading come from block 0's raceway at the given lane and mileage.
        SamplePoint point = AreaManager.Instance.GetBlock(0).RacewayObj.GetPoint(laneIndex, mileage);
        GameCarManager.Instance.CreateCar(guid, ReadCarSetting(carID), type, GameApp.Instance.transform, point.Position, point.Direction, onCompleted);
        // GetCar is called right after CreateCar, before onCompleted, so the car must already be
        // known under guid by then.
        return PlaceCar(GameCarManager.Instance.GetCar(guid), laneIndex, mileage);
    }

    /// <summary>
    /// A car at its start place on the first block's raceway.
    /// </summary>
    private static GameCar PlaceCar(GameCar car, int laneIndex, float mileage)
    {
        // ReStartRace calls this with the same table values, so a retry puts each car back where
        // it was created.
        car.Info.Status.CurRacewayObj = AreaManager.Instance.GetBlock(0).RacewayObj;
        car.Info.Status.CurRacewayMileage = mileage;
        car.Info.Status.LaneIndex = laneIndex;
        return car;
    }

    private void OnTrackReady()
    {
        Debug.Log("[Script] Track ready, creating the player car");
        // The player's car is the one selected in the user data; once it is created, the match
        // cars follow, starting at compete row 0.
        _playerCar = CreateCar(GameCarManager.PlayerCarGUID, Center.Data.User.GetSelectedCarData().ID, GameCar.ControllerType.User,
            int.Parse(_race["StartLane"]), RaceFloat("StartMileage"), ar => CreateMatchCar(0));
    }

    /// <summary>
    /// competes.csv: ID, Type, MatchCar, StartPassPoint, SuccessCondition, FailCondition, Lane, Mileage.
    /// A match car is driven by the controller named like its compete type.
    /// </summary>
    private void CreateMatchCar(int index)
    {
        // Past the last row the chain moves on to traffic; with no compete rows that happens at
        // once.
        if (index >= _competes.Count)
        {
            InitTraffic();
            return;
        }
        List<string> row = _competes[index];
        GameCar.ControllerType type = (GameCar.ControllerType)Enum.Parse(typeof(GameCar.ControllerType), row[1]);
        // The next car is created only in this car's callback, so cars are made one at a time in
        // row order; compete ID 3 gives the GUID "MatchCar3".
        _matchCars.Add(CreateCar("MatchCar" + row[0], int.Parse(row[2]), type, int.Parse(row[6]), ToFloat(row[7]), ar => CreateMatchCar(index + 1)));
    }

    private void InitTraffic()
    {
        // Traffic uses the settings of race.csv's NPCCar ID and the ';' lists TrafficCars and
        // AICars; pickups are set up in its callback, and PickUpManager's callback goes on to
        // InitRules.
        NPCCarManager.Instance.Init(ReadCarSetting(int.Parse(_race["NPCCar"])), ToList(_race["TrafficCars"]), ToList(_race["AICars"]), () =>
        {
            PickUpSpawnSetting pickUpSetting = new PickUpSpawnSetting();
            pickUpSetting.PassMileage = RaceFloat("CoinPassMileage");
            pickUpSetting.Count = RaceFloat("CoinCount");
            pickUpSetting.SpeedMax = RaceFloat("CoinSpeedMax");
            pickUpSetting.Lane0Prob = RaceFloat("CoinLane0Prob");
            pickUpSetting.Lane1Prob = RaceFloat("CoinLane1Prob");
            pickUpSetting.Lane2Prob = RaceFloat("CoinLane2Prob");
            PickUpManager.Instance.Init(InitRules);
            PickUpManager.Instance.UpdateSetting(pickUpSetting);
        });
    }

    private void InitRules()
    {
        InitPlay();
        PlayManager.Instance.ShowFailedDlgHander = OnShowFailedDlg;
        PlayManager.Instance.ShowSettlementDlgHander = OnShowSettlementDlg;

        int careerID = int.Parse(_race["CareerID"]);
        // A CareerID of 0 or below means no mission; the Mission keys are then not read and may be
        // absent from race.csv.
        if (careerID > 0)
        {
            CareerManager.MissionInfo mission = new CareerManager.MissionInfo();
            mission.Type = (PlayManager.SettlementType)Enum.Parse(typeof(PlayManager.SettlementType), _race["MissionType"]);
            mission.Goal = int.Parse(_race["MissionGoal"]);
            mission.Countdown = RaceFloat("MissionCountdown");
            mission.Reward = int.Parse(_race["MissionReward"]);
            mission.Bonus = RaceFloat("MissionBonus");
            mission.BonusReward = int.Parse(_race["MissionBonusReward"]);
            CareerManager.Instance.Init(careerID, mission, _playerCar);
            CareerManager.Instance.MissionResultHander = OnMissionResult;
        }
        StartRace(careerID > 0);
    }

    /// <summary>
    /// The rules and the competes, at the start and on a retry.
    /// </summary>
    private void InitPlay()
    {
        PlayManager.PlayMode mode = (PlayManager.PlayMode)Enum.Parse(typeof(PlayManager.PlayMode), _race["Mode"]);
        // PlayManager gets the first match car, or null when there are no competes.
        PlayManager.Instance.Init(mode, RaceFloat("Countdown"), _passPoints, _playerCar, _matchCars.Count > 0 ? _matchCars[0] : null);

        CSCompeteManager.Instance.Init();
        CSCompeteManager.Instance.CSCompeteResultHander = OnCompeteResult;
        for (int i = 0; i < _competes.Count; i++)
        {
            List<string> row = _competes[i];
            int id = int.Parse(row[0]);
            // The same column was parsed as a GameCar.ControllerType in CreateMatchCar, so a
            // compete type's name must exist in both enums; a type outside the five cases below
            // adds no compete.
            CSCompeteManager.CSCompeteType type = (CSCompeteManager.CSCompeteType)Enum.Parse(typeof(CSCompeteManager.CSCompeteType), row[1]);
            int startPassPoint = int.Parse(row[3]);
            int success = int.Parse(row[4]);
            int fail = int.Parse(row[5]);
            switch (type)
            {
                case CSCompeteManager.CSCompeteType.AI1:
                    CSCompeteManager.Instance.Add(new CSCompeteAI1(id, type, _matchCars[i], startPassPoint, success, fail));
                    break;
                case CSCompeteManager.CSCompeteType.AI2:
                    CSCompeteManager.Instance.Add(new CSCompeteAI2(id, type, _matchCars[i], startPassPoint, success, fail));
                    break;
                case CSCompeteManager.CSCompeteType.AI3:
                    CSCompeteManager.Instance.Add(new CSCompeteAI3(id, type, _matchCars[i], startPassPoint, success, fail));
                    break;
                case CSCompeteManager.CSCompeteType.PVP:
                    CSCompeteManager.Instance.Add(new CSCompetePVP(id, type, _matchCars[i], startPassPoint, success, fail));
                    break;
                case CSCompeteManager.CSCompeteType.PVP2:
                    CSCompeteManager.Instance.Add(new CSCompetePVP2(id, type, _matchCars[i], startPassPoint, success, fail));
                    break;
            }
        }
    }

    /// <summary>
    /// Retry: the race again from its start, on the first block.
    /// </summary>
    private void ReStartRace()
    {
        AreaManager.Instance.ReStart();
        _playerCar.Reset();
        PlaceCar(_playerCar, int.Parse(_race["StartLane"]), RaceFloat("StartMileage"));
        for (int i = 0; i < _matchCars.Count; i++)
        {
            _matchCars[i].Reset();
            PlaceCar(_matchCars[i], int.Parse(_competes[i][6]), ToFloat(_competes[i][7]));
        }
        NPCCarManager.Instance.ReStart();
        PickUpManager.Instance.ReStart();
        InitPlay();
        // A career set up at the start restarts as well; StartRace gets false, so
        // CareerManager.Start is not called again.
        if (CareerManager.Instance.IsInit)
        {
            CareerManager.Instance.ReStart();
            PlayManager.Instance.CanAddTaskWin = false;
        }
        StartRace(false);
    }

    private void StartRace(bool career)
    {
        // AreaManager starts from the player's raceway and mileage, which PlaceCar set.
        AreaManager.Instance.Start(_playerCar.Info.Status.CurRacewayObj, _playerCar.Info.Status.CurRacewayMileage);
        StartCar(_playerCar);
        for (int i = 0; i < _matchCars.Count; i++)
        {
            StartCar(_matchCars[i]);
        }
        NPCCarManager.Instance.Start();
        PickUpManager.Instance.Start();
        RoadObstacleManager.Instance.Start();
        PlayManager.Instance.Start();
        if (career)
        {
            CareerManager.Instance.Start();
        }
        Debug.Log("[Script] Race started");
    }

    private static void StartCar(GameCar car)
    {
        car.Start();
        car.IsControlled = true;
        car.CurNOS.StartWork();
    }
    #endregion

    #region 对话框
    /// <summary>
    /// Retry (button 0) runs the race again from its start; give up (button 1) goes on to the
    /// settlement through PlayManager.
    /// </summary>
    private void OnShowFailedDlg(PlayManager.PlayTaskType type)
    {
        Center.View.CommonPanel.ShowMessageBoxDlg_YesNo(type.ToString(), "Retry or give up?", "Retry", "Give up", ar =>
        {
            // Runs for either button: clears the shown flag, sets the time scale back to 1, and
            // passes the task type, sent as the dialog's parameter, with the pressed button to
            // PlayManager.
            PlayManager.Instance.IsFailedDlgShow = false;
            Time.timeScale = 1;
            PlayManager.Instance.OnFailedDlgReturn((int)ar.Param, ar.ResultCode);
            if (ar.ResultCode == 0)
            {
                // Only button 0 restarts, after PlayManager has been told the result.
                ReStartRace();
            }
        }, (int)type);
    }

    private void OnShowSettlementDlg(PlayManager.PlayTaskType type)
    {
        // F0 rounds to whole numbers: a mileage of 1234.6 shows as 1235.
        string status = string.Format("Mileage {0:F0} m, time {1:F0} s, overtakes {2}, max combo {3}, coins {4}",
            _playerCar.CStatus.TotalMileage, _playerCar.CStatus.TotalTime, _playerCar.CStatus.Overtakes, _playerCar.CStatus.MaxCombo, _playerCar.CStatus.Pickups);
        Center.View.CommonPanel.ShowMessageBoxDlg_Done(type.ToString(), status, "Done", null, type);
        Debug.Log("[Script] Settlement : " + type + " - " + status);
    }

    private void OnMissionResult(bool completed, bool bonus)
    {
        // Bonus matters only on success: a mission not completed shows Failed whatever bonus is.
        Center.View.CommonPanel.ShowMessageBoxDlg_Done("Mission", completed ? (bonus ? "Completed with bonus" : "Completed") : "Failed", "OK", null, null);
        Debug.Log("[Script] Mission completed : " + completed + ", bonus : " + bonus);
    }

    private void OnCompeteResult(int id, bool won)
    {
        // For example, compete 3 won shows the title "Compete 3" with "You won".
        Center.View.CommonPanel.ShowMessageBoxDlg_Done("Compete " + id, won ? "You won" : "You lost", "OK", null, null);
        Debug.Log("[Script] Compete " + id + " won : " + won);
    }
    #endregion
}
