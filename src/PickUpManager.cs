/*
 * Runs a fixed pool of coin pickups that are placed along the raceway ahead of the player car and
 * recycled when they drift too far away. Init queues the pool-creation tasks and a completion
 * callback in a TaskManager. Start records the player's raceway position. Update, called every
 * frame, pumps the tasks, recycles distant coins and queues a CreatePickUpTask to place a cached
 * coin. Every coin is in CacheCoins or in _createdPickUps, and the recycle paths move it from the
 * second list back to the first.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PassMileage / Count gives the spacing between coins. The three lane probabilities act as
/// cumulative thresholds, and whatever they leave below 1 goes to lane 3.
/// </summary>
public class PickUpSpawnSetting
{
    public float PassMileage = 1000.0f;//米
    /// <summary>
    /// Count is the divisor in UpdateSetting. A Count of 0 makes the interval infinite, so no coin
    /// ever passes the spawn check.
    /// </summary>
    public float Count = 5f;//个
    public float SpeedMax = 40f;//km/h
    public float Lane0Prob = 0.25f;
    public float Lane1Prob = 0.25f;
    public float Lane2Prob = 0.25f;


    public void Clone(PickUpSpawnSetting setting)
    {
        PassMileage = setting.PassMileage;
        Count = setting.Count;
        SpeedMax = setting.SpeedMax;
        Lane0Prob = setting.Lane0Prob;
        Lane1Prob = setting.Lane1Prob;
        Lane2Prob = setting.Lane2Prob;
    }
}

public class PickUpManager
{
    /// <summary>
    /// Set by Init and ReStart, cleared by Reset; nothing in this class reads it.
    /// </summary>
    public bool IsInit;

    public static PickUpManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new PickUpManager();
            return _instance;
        }
    }
    private static PickUpManager _instance;

    public PickUpSpawnSetting _spawnSetting = new PickUpSpawnSetting();
    public Transform PickUpRoot;
    /// <summary>
    /// Init creates this many coins and no more are made later, so this caps how many coins can be
    /// on the road at once.
    /// </summary>
    public int PoolCoinCount = 10;
    public List<GameCar> CacheCoins = new List<GameCar>();


    private GameCarSetting _templateSetting = new GameCarSetting();

    private GameCar _playerCar;
    private RacewayObject _lastRacewayObj;
    private float _lastRacewayMileage;
    /// <summary>
    /// Stays 100 until UpdateSetting runs; for example, PassMileage 1000 with Count 5 gives 200.
    /// </summary>
    private float _interval = 100f;
    private float _intervalRandomOffset = 10f;

    public List<GameCar> _createdPickUps = new List<GameCar>();

    private TaskManager _taskMgr = new TaskManager();

    private Action _onCompleted;

    public void Init(Action onCompleted)
    {
        _onCompleted = onCompleted;

        GameObject root = GameObject.Find("GameApp/DP_PickUp");
        if (root == null)
            PickUpRoot = Utility.Instance.CreateGameObject(GameObject.Find("GameApp").transform, "DP_PickUp").transform;
        else
            PickUpRoot = root.transform;

        _templateSetting.DataName = "Effect/FX_Coin";
        _templateSetting.Acceleration = 20f;
        for (int i = 0; i < PoolCoinCount; i++)
        {
            string guid = System.Guid.NewGuid().ToString();
            // Coins are built far off at (1000, -1000, 1000) so they stay out of view until
            // placed; the callback skips duplicates when adding to the cache.
            CreateNPCTask task = new CreateNPCTask(_templateSetting, GameCar.ControllerType.NPC1, new Vector3(1000f, -1000f, 1000f), Vector3.forward,
                delegate(GameCar car)
                {
                    if (car != null)
                    {
                        Utility.Instance.SetLayer(car.CarObj.gameObject, LayerMask.NameToLayer("MarkPoint"));
                        car.CarObj.transform.parent = PickUpManager.Instance.PickUpRoot;
                        if (!PickUpManager.Instance.CacheCoins.Contains(car))
                            PickUpManager.Instance.CacheCoins.Add(car);
                    }
                });
            _taskMgr.AddTask(task);
        }
        // Added after every coin task, so it sits last in the queue.
        CallbackTask task2 = new CallbackTask();
        task2.CallbackHander += onCompleted;
        _taskMgr.AddTask(task2);

        _taskMgr.Start();

        IsInit = true;
    }

    public void Reset()
    {
        // Stops pending tasks, then destroys each child of PickUpRoot by name through
        // GameCarManager.
        _taskMgr.Stop();

        if (PickUpRoot != null)
        {
            for (int i = 0; i < PickUpRoot.childCount; ++i)
            {
                GameCarManager.Instance.DestoryCar(PickUpRoot.GetChild(i).name);
            }
        }

        _createdPickUps.Clear();
        CacheCoins.Clear();

        IsInit = false;
    }
    public void Start()
    {
        // Needs the player car to exist, otherwise the next line throws. Its raceway position
        // becomes the reference for the next spawn distance.
        _playerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
        _lastRacewayObj = _playerCar.Info.Status.CurRacewayObj;
        _lastRacewayMileage = _playerCar.Info.Status.CurRacewayMileage;

        _taskMgr.Start();
    }

    public void ReStart()
    {
        // Relies on _playerCar having been set by Start.
        ClearCoin();
        _lastRacewayObj = _playerCar.Info.Status.CurRacewayObj;
        _lastRacewayMileage = _playerCar.Info.Status.CurRacewayMileage;

        _intervalRandomOffset = 0f;

        IsInit = true;
    }

    public void UpdateSetting(PickUpSpawnSetting setting)
    {
        _spawnSetting.Clone(setting);
        // Example: PassMileage 1000 and Count 5 give a 200 m spacing.
        _interval = _spawnSetting.PassMileage / _spawnSetting.Count;
    }

    /// <summary>
    /// Does not destroy the coin. It stops it, zeroes its speed, parks it at (1000, 1000, 1000),
    /// returns it to CacheCoins and removes the first entry with the same GUID.
    /// </summary>
    public void DestoryCoin(string guid)
    {
        GameCar coin = GameCarManager.Instance.GetCar(guid);
        coin.Stop();
        coin.Info.Setting.Attr.SpeedMax = 0f;
        coin.CarObj.transform.position = new Vector3(1000, 1000f, 1000f);
        coin.IsStart = false;
        CacheCoins.Add(coin);

        for (int i = 0; i < _createdPickUps.Count; ++i )
        {
            if (_createdPickUps[i].GUID == guid)
            {
                _createdPickUps.RemoveAt(i);
                break;
            }
        }
    }

    public void ClearCoin()
    {
        GameCar coin;
        // i never advances; removing index 0 shrinks the list until it is empty.
        for (int i = 0; i < _createdPickUps.Count; )
        {
            coin = _createdPickUps[i];
            coin.Stop();
            coin.Info.Setting.Attr.SpeedMax = 0f;
            coin.CarObj.transform.position = new Vector3(1000, 1000f, 1000f);
            coin.IsStart = false;
            CacheCoins.Add(coin);
            _createdPickUps.RemoveAt(i);
        }
    }

    public void Update()
    {
        // Runs before the player check so that Init's pool creation keeps progressing before
        // Start.
        _taskMgr.Update();

        if (_playerCar == null)
            return;

        //destory far pickup
        if (Time.frameCount % 3 == 0 && _createdPickUps.Count > 0)
        {
            float distance;
            for (int i = _createdPickUps.Count - 1; i >= 0; --i)
            {
                GameCar coin = _createdPickUps[i];
                distance = _playerCar.RequestDistance(coin);
                // A negative distance is behind the player. A coin is recycled once it is more
                // than DestroyDistance behind or more than SpawnDistance + 10 ahead. The break
                // limits this to one coin per check, and checks run every third frame.
                if (distance < -NPCCarManager.Instance.DestroyDistance
                    || distance > (NPCCarManager.Instance.SpawnDistance + 10f))
                {
                    coin.Stop();
                    coin.Info.Setting.Attr.SpeedMax = 0f;
                    coin.CarObj.transform.position = new Vector3(1000, 1000f, 1000f);
                    coin.IsStart = false;
                    CacheCoins.Add(coin);
                    _createdPickUps.RemoveAt(i);
                    break;
                }
            }
        }

        // Distance, as reported by RequestDistance, between the player and the last spawn point.
        float playerMileage = _playerCar.RequestDistance(_lastRacewayObj, _lastRacewayMileage);
        //spawn new pickup
        _intervalRandomOffset = UnityEngine.Random.Range(-30, 30);
        // Example: playerMileage 50, interval 200 and offset -10 give 240, so a coin spawns only
        // if SpawnDistance is above 240.
        float mileage = playerMileage + _interval + _intervalRandomOffset;
        if (mileage < NPCCarManager.Instance.SpawnDistance)
        {
            if (CacheCoins.Count > 0)
            {
                // The chosen mileage becomes the new last spawn point, which pushes the next coin
                // one interval further on.
                _playerCar.RequestRaceway(mileage, out _lastRacewayObj, out _lastRacewayMileage);

                int laneIndex = 0;
                // With each lane at 0.25: 0–24 gives lane 0, 25–49 lane 1, 50–74 lane 2 and 75–99
                // lane 3.
                int tmp = UnityEngine.Random.Range(0, 100);
                if (tmp < _spawnSetting.Lane0Prob * 100)
                {
                    laneIndex = 0;
                }
                else if (tmp < (_spawnSetting.Lane0Prob + _spawnSetting.Lane1Prob) * 100)
                {
                    laneIndex = 1;
                }
                else if (tmp < (_spawnSetting.Lane0Prob + _spawnSetting.Lane1Prob
                    + _spawnSetting.Lane2Prob) * 100)
                {
                    laneIndex = 2;
                }
                else
                {
                    laneIndex = 3;
                }

                int index = UnityEngine.Random.Range(0, CacheCoins.Count);
                GameCar coin = CacheCoins[index];
                CacheCoins.RemoveAt(index);

                // Placement runs later, when _taskMgr starts this task.
                _taskMgr.AddTask(new CreatePickUpTask(coin, _lastRacewayObj, _lastRacewayMileage,
                    laneIndex, _spawnSetting.SpeedMax));
            }
            else
            {
                UnityEngine.Debug.LogWarning("Spawn Coin CacheCoins.Count is 0");
            }
        }
    }
}

/// <summary>
/// Puts a pooled coin on a given raceway position and lane with a speed cap, then registers it as
/// active.
/// </summary>
class CreatePickUpTask : Task
{
    private GameCar _coin;
    private RacewayObject _curRacewayObj;
    private float _curRacewayMileage;
    private int _laneIndex;
    private float _speedMax;
    public CreatePickUpTask(GameCar coin, RacewayObject curRacewayObj, float curRacewayMileage, int laneIndex, float speedMax)
        : base()
    {
        _coin = coin;
        _curRacewayObj = curRacewayObj;
        _curRacewayMileage = curRacewayMileage;
        _laneIndex = laneIndex;
        _speedMax = speedMax;
    }

    public override void Start()
    {
        base.Start();

        // Layer and parent are set again on each placement, because a coin comes back here from
        // the cache after being recycled.
        Utility.Instance.SetLayer(_coin.CarObj.gameObject, LayerMask.NameToLayer("MarkPoint"));
        _coin.CarObj.transform.parent = PickUpManager.Instance.PickUpRoot;
        _coin.Info.Status.CurRacewayObj = _curRacewayObj;
        _coin.Info.Status.CurRacewayMileage = _curRacewayMileage;
        _coin.Info.Status.LaneIndex = _laneIndex;
        _coin.Info.Setting.Attr.SpeedMax = _speedMax;
        _coin.Start();
        // Once in this list, the coin is subject to Update's distance check and recycling.
        PickUpManager.Instance._createdPickUps.Add(_coin);

        // Marks the request done in the same call, so the task finishes within one step.
        Request.IsDone = true;
    }
}
