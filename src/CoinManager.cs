/*
 * Spawns pooled coin objects at raceway points chosen relative to the player car and tracks them
 * until they are returned to the pool. Init finds or creates the root object and creates the pool.
 * Start records the player car and its raceway position. Each Update measures how far the player
 * is from the last spawn point and, when the next spot falls within SpawnDistance, queues a
 * CreateCoinTask for a random lane. The task runs on the manager's TaskManager: it takes a pooled
 * object, places it at the sampled lane point and adds it to _createdCoins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoinSpawnSetting
{
    public float PassMileage = 1000f;
    public float Count = 5;
    /// <summary>
    /// NPC 交通最高速度
    /// </summary>
    public float SpeedMax = 40;

    public float Lane0Prob = 0.25f;
    public float Lane1Prob = 0.25f;
    public float Lane2Prob = 0.25f;

    /// <summary>
    /// Copies the six fields from a PickUpSpawnSetting. UpdateSetting then derives the spawn
    /// interval from PassMileage and Count.
    /// </summary>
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

public class CoinManager
{
    private static CoinManager _instance;

    public static CoinManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CoinManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 金幣產生設定
    /// </summary>
    public CoinSpawnSetting _spawnSetting = new CoinSpawnSetting();
    /// <summary>
    /// 碰撞設計 : (玩家) 請求 (金幣管理者) : 指定距離內的賽道位置 (指定距離 + 玩家外積指定距離向量)
    /// </summary>
    public float SpawnDistance = 200f;
    public Transform RootObj;
    /// <summary>
    /// 簡易 : 固定間隔
    /// </summary>
    private float _interval = 100;
    /// <summary>
    /// 希望固定間隔可能亂數一下
    /// </summary>
    private float _intervalRandomOffset = 10;
    /// <summary>
    /// 產生的所有金幣
    /// </summary>
    public List<GameObject> _createdCoins = new List<GameObject>();
    private float _destroyDistance = 15f;
    private TaskManager _taskMgr = new TaskManager();
    /// <summary>
    /// 來自NAS資料夾路徑
    /// </summary>
    public string DataName = "Effect/FX_Coin";
    public int PoolAmount = 25;

    private GameCar _playerCar;
    private RacewayObject _lastRacewayObj;
    /// <summary>
    /// 上個金幣所在賽道數值
    /// </summary>
    private float _lastRacewayMileage;
    public bool IsInit = false;

    public void Init(Action onCompleted)
    {
        //Runway
        var objRoot = GameObject.Find("GameApp/DP_Static");
        if (objRoot == null)
        {
            // When GameApp/DP_Static is not found, a DP_Static object is created under GameApp to
            // hold the coins.
            RootObj = Utility.Instance.CreateGameObject(GameObject.Find("GameApp").transform, "DP_Static").transform;
        }
        else
        {
            RootObj = objRoot.transform;
        }
        PoolManager.CreatePool(DataName, PoolAmount, delegate 
        {
            if (onCompleted != null)
            {
                onCompleted();
            }
        });
        // Set right after CreatePool is called, not inside its completion callback.
        IsInit = true;
    }

    public void Reset()
    {
        // Tracked coins are forgotten and the player car is cleared, so Update does nothing until
        // Start runs again.
        _createdCoins.Clear();
        _playerCar = null;
        IsInit = false;
    }

    public void Start()
    {
        _playerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
        _lastRacewayObj = _playerCar.Info.Status.CurRacewayObj;
        _lastRacewayMileage = _playerCar.Info.Status.CurRacewayMileage;
        _taskMgr.Start();
    }

    //UI 改變參數設定NPC產生的參數
    public void UpdateSetting(PickUpSpawnSetting setting)
    {
        _spawnSetting.Clone(setting);
        // Example: the defaults PassMileage 1000 and Count 5 give an interval of 200, replacing
        // the initial 100.
        _interval = _spawnSetting.PassMileage / _spawnSetting.Count;
    }

    public void Update()
    {
        if (_playerCar == null)
        {
            return;
        }

        _taskMgr.Update();

        #region 重要 - IsAble DP 每次update產生
        var delta = _playerCar.RequestDistance(_lastRacewayObj, _lastRacewayMileage);
        //時間亂數Offset
        _intervalRandomOffset = UnityEngine.Random.Range(-30, 30);
        var currentSpawnDistance = delta + _interval + _intervalRandomOffset;
        // Example: delta 40, interval 100 and offset -10 give 130, which is under the
        // SpawnDistance of 200. A coin is then queued at that distance and the spawn point moves
        // there. At most one coin is queued per Update.
        if (currentSpawnDistance < SpawnDistance)
        {
            _playerCar.RequestRaceway(currentSpawnDistance, out _lastRacewayObj, out _lastRacewayMileage);

            var laneIndex = 0;
            int prob = UnityEngine.Random.Range(0, 100);
            // prob runs from 0 to 99. With the default 0.25 probabilities, 0-24 picks lane 0,
            // 25-49 lane 1, 50-74 lane 2 and 75-99 lane 3.
            if(prob < _spawnSetting.Lane0Prob * 100)
            {
                laneIndex = 0;
            }
            else if (prob < (_spawnSetting.Lane0Prob + _spawnSetting.Lane1Prob)*100)
            {
                laneIndex = 1;
            }
            else if (prob < (_spawnSetting.Lane0Prob + _spawnSetting.Lane1Prob + _spawnSetting.Lane2Prob)*100)
            {
                laneIndex = 2;
            }
            else
            {
                laneIndex = 3;
            }
            _taskMgr.AddTask(new CreateCoinTask(_lastRacewayObj, _lastRacewayMileage, laneIndex));
        }
        #endregion
    }

    public void ReturnPool(GameObject obj)
    {
        // Drops the object from the tracked list before giving it back to the pool.
        _createdCoins.Remove(obj);
        PoolManager.ReturnObjectToPool(DataName, obj);
    }
}

class CreateCoinTask : Task
{
    public string GUID;
    public Action<GameCar> _completedHander;

    private RacewayObject _curRacewayObj;
    private float _curRacewayMileage;
    private int _laneIndex;
    private bool _isCompleted;

    /// <summary>
    /// 建構產生金幣任務 : 建構式
    /// </summary>
    /// <param name="curRacewayObj"></param>
    /// <param name="curRacewayMileage"></param>
    /// <param name="laneIndex"></param>
    /// <param name="onCompleted"></param>
    public CreateCoinTask(RacewayObject curRacewayObj, float curRacewayMileage, int laneIndex, Action<GameCar> onCompleted = null)
    {
        _curRacewayObj = curRacewayObj;
        _curRacewayMileage = curRacewayMileage;
        _laneIndex = laneIndex;
        _completedHander = onCompleted;
        // A fresh GUID for each task means Equals matches only this same task.
        GUID = Guid.NewGuid().ToString();
    }

    public override bool Equals(object obj)
    {
        var task = obj as CreateCoinTask;
        return task != null && task.GUID == GUID;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override void Start()
    {
        base.Start();

        _isCompleted = false;

        var obj = PoolManager.GetObjectFromPool(CoinManager.Instance.DataName);
        // placed at its raceway point, under the coin root
        SamplePoint sp = _curRacewayObj.GetPoint(_laneIndex, _curRacewayMileage);
        obj.transform.parent = CoinManager.Instance.RootObj;
        // If the raceway returns no sample point, the coin keeps the transform it had in the pool
        // but is still tracked.
        if (sp != null)
        {
            obj.transform.position = sp.Position;
            obj.transform.rotation = Quaternion.LookRotation(sp.Direction);
        }
        CoinManager.Instance._createdCoins.Add(obj);
        _isCompleted = true;
    }

    public override void Update()
    {
        base.Update();
        if (_isCompleted)
        {
            // Start finishes in one call, so the first Update after it marks the request done.
            Request.IsDone = true;
        }
    }
}
