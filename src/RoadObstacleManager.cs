/*
 * Places stationary obstacle cars along the raceway from a singleton. Each block change reported
 * by AreaManager reads the next spawn pattern, which cycles, and queues Trap entries giving the
 * lane and mileage within that block. Update creates one obstacle car at a time through
 * GameCarManager; its creation callback places it at the oldest trap, which is then dropped. Every
 * fourth frame Update destroys one obstacle the player has passed. Call Init, then Start, then
 * Update each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//临时记录障碍物生成的配置
public class RoadObstacleSpawnSetting
{
    /// <summary>
    /// The lists run in parallel by pattern index. distance[index] holds start distances within a
    /// block, and each start spawns RoadObstacleCount[index] obstacles spaced
    /// RoadObstacleSize[index] apart. Line[index] only needs to be non-empty.
    /// </summary>
    public List<float> RoadObstacleSize = new List<float>();
    public List<string> BlockName = new List<string>();
    public List<int> RoadObstacleCount = new List<int>();
    public List<List<float>> distance = new List<List<float>>();
    public List<List<int>> Line = new List<List<int>>();
}

public class RoadObstacleManager
{
	#region 单例与初始化
	static RoadObstacleManager _instance;
	public static RoadObstacleManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new RoadObstacleManager();

			return _instance;
		}
    }

    public int GetRoadblock = 0;//玩家碰撞路障的次数    

    #endregion
    private GameCar _playerCar;
	private Transform _RoadObstacleRoot;

	/// <summary>
	/// The root object is looked up first and created only when missing. _lastDistance is read
	/// before it is zeroed: it is 0 on the first Init, so the block handler is added then, while a
	/// later Init after distances have built up does not add it again.
	/// </summary>
	public void Init() 
	{
		// 由于不是语言动态生成的,所以也不进行实例化 会出现多个同名对象的bug 可以直接进行查找,如果没有进行创建后查找
		GameObject go = GameObject.Find("GameApp/DP_RoadObstacle");
		if (go == null)
			_RoadObstacleRoot = Utility.Instance.CreateGameObject(GameObject.Find("GameApp").transform, "DP_RoadObstacle").transform;
		else
			_RoadObstacleRoot = go.transform;
		if (_lastDistance == 0)
			AreaManager.Instance.BlockChangedHander += OnBlockChanged;
		_lastDistance = 0;
		// Any previous spawn settings are replaced; the callers fill this object after Init.
		roadObstacleSpawnSetting = new RoadObstacleSpawnSetting();
        _newRoadObstacle = new List<Vector3>(); 
		_RoadObstacleDirection = new List<Vector3>(); 
        _RoadObstacleMileage = new List<float>();
        _createdRoadObstacles = new Hashtable();
		_createdTraps = new List<Trap>();
		OverTakeMemory = new Queue<BlockObject>();
		_laneIndex = 0;
		index = 0;
		_createdCars = new List<GameCar>();
		
		IsShun = false;
    }

    /// <summary>
    /// Update does nothing until the player car is found here.
    /// </summary>
    public void Start() 
	{
		GetRoadblock = 0;
		_playerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
    }

	public void Update()
	{
		if (_playerCar == null)
			return;
		// _waitforCreate keeps a single creation in flight until its callback clears it, so traps
		// are handled oldest first, one at a time.
		if(_createdTraps.Count > 0 && !_waitforCreate)
		{
			_waitforCreate = true;
			CreateRoadBstacle();
		}
		//d删除路障
		if (Time.frameCount % 4 == 0 && _createdCars.Count > 0)
		{
			// Walks backwards so that RemoveAt leaves unvisited items in place, and returns after
			// the first removal, so at most one obstacle goes per pass.
			for (int i = _createdCars.Count - 1; i >= 0; i--)
			{
				// Destroys an obstacle with no raceway, or one on the player's raceway more than
				// DestroyDistance behind, or one on the raceway before the player's where the
				// player's mileage plus the obstacle's remaining length reaches 15. For example,
				// at 90 on a 100-long previous raceway with the player at 6: 6 + 10 = 16, so it is
				// destroyed.
				if (_createdCars[i] == null)
					continue;				
				//同路&m落后
				if (_createdCars[i].Info.Status.CurRacewayObj == null || (_createdCars[i].Info.Status.CurRacewayObj == _playerCar.Info.Status.CurRacewayObj && _createdCars[i].Info.Status.CurRacewayMileage + DestroyDistance < _playerCar.Info.Status.CurRacewayMileage)
				    || (_createdCars[i].Info.Status.CurRacewayObj == _playerCar.Info.Status.CurRacewayObj.LastRacewayObject && _playerCar.Info.Status.CurRacewayMileage + (_createdCars[i].Info.Status.CurRacewayObj.TotalMileage - _createdCars[i].Info.Status.CurRacewayMileage) >= DestroyDistance))
				{
					GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
					_createdCars.RemoveAt(i);
					return;
				}
			}
		}
	}
	
	private void CreateRoadBstacle()
	{
		string guid = Guid.NewGuid().ToString();
		_templateSetting.DataName = "Obstacle/Roadbock_Box";  
		_curCtrllerType = GameCar.ControllerType.NPC1;
		// The car is made far off the track at (1000, −1000, 1000) and only moved onto the road by
		// SpawnRoadBstacle; the callback compares the GUID so that it acts only on its own car.
		GameCarManager.Instance.CreateCar(guid, _templateSetting, _curCtrllerType, NPCCarManager.Instance.NpcRuntimeRoot, new Vector3(1000, -1000, 1000), Vector3.forward, (ar) =>
		{
			if ((string)ar.Param == guid)
			{
				GameCar car = GameCarManager.Instance.GetCar(guid);
				if (car != null)
				{
					car.CarObj.transform.parent = _RoadObstacleRoot;
					_curWaitSpawnCar = car;
					if(_createdTraps.Count > 0)
						SpawnRoadBstacle(_createdTraps[0]);
					_waitforCreate = false;
					_createdCars.Add(car);
				}
			}	
		});	
	}
	
    /// <summary>
    /// The car is placed only if the player is on another raceway object or at least 50 units
    /// behind the trap. For example, a trap at 120 with the player at 80 on the same raceway gives
    /// 40, so it is not placed. The trap is dropped and the car stays tracked either way. Reverse
    /// with zero speed and zero maximum speed leaves it standing.
    /// </summary>
    private void SpawnRoadBstacle(Trap trap)
    {
		laneIndex = trap.Line;
		racewayObj = trap.racewayObject;
		racewayMileage = trap.Dis;
		if (_curWaitSpawnCar != null)
		{
			if (GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID).Info.Status.CurRacewayObj != racewayObj || (racewayMileage - GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID).Info.Status.CurRacewayMileage) >= 50f){            
	            _curWaitSpawnCar.Info.Status.LaneIndex = laneIndex;
	            _curWaitSpawnCar.Info.Status.CurRacewayObj = racewayObj;
	            _curWaitSpawnCar.Info.Status.CurRacewayMileage = racewayMileage;
	            _curWaitSpawnCar.Info.Status.Reverse = true;
	            _curWaitSpawnCar.Info.Setting.Attr.SpeedMax = 0;
	            _curWaitSpawnCar.Info.Status.Speed = 0;
	            _curWaitSpawnCar.Start();
	           }
			if(_createdTraps.Count > 0)
				_createdTraps.RemoveAt(0);
			_curWaitSpawnCar = null;
		}
    }

    public void OnBlockChanged(BlockObject obj)
    {
		// With OverTakeMemoryMax at 1, this ignores only the same block reported twice in a row.
		if (OverTakeMemory.Contains(obj))
        {			
            return;
        }
		if(OverTakeMemory.Count >= OverTakeMemoryMax)
        {         
            OverTakeMemory.Dequeue();    
        }   
		
        OverTakeMemory.Enqueue(obj);
			

		// The pattern index wraps to 0 past the last pattern and is incremented at the end, so
		// each new block takes the next pattern in turn.
		if (roadObstacleSpawnSetting.distance.Count <= index)
			index = 0;
        if (roadObstacleSpawnSetting.distance.Count > index)
        {
            for (int i = 0; i < roadObstacleSpawnSetting.distance[index].Count; i++)
            {
				if(index < roadObstacleSpawnSetting.Line.Count && roadObstacleSpawnSetting.Line[index].Count > 0)
					{
						IsChange = false;
						IsShun = true;
						if (roadObstacleSpawnSetting.RoadObstacleCount.Count > index && roadObstacleSpawnSetting.RoadObstacleSize.Count > index && roadObstacleSpawnSetting.distance.Count > index && roadObstacleSpawnSetting.distance[index].Count > i)
						{

							for (int count = 0; count < roadObstacleSpawnSetting.RoadObstacleCount[index]; count++)
							{
								float ad = roadObstacleSpawnSetting.RoadObstacleSize[index] * count;
								// Offsets beyond the block's TotalMileage are skipped. For
								// example, distance 20 with size 10 and count 3 on a 40-long block
								// gives 20, 30 and 40, all of them kept.
								if (roadObstacleSpawnSetting.distance[index][i] + ad <= obj.RacewayObj.TotalMileage)
									{
										Trap trap = new Trap();//添加新的路障时创建一个临时变量参数
										trap.Dis = roadObstacleSpawnSetting.distance[index][i] + ad;
									if (IsShun)
									{
										// IsShun was set to true just above, so lanes always
										// alternate: even counts take Map3Lane_2 and odd counts
										// take Map3Lane.
										if (count % 2 == 0)
											_laneIndex = NPCCarManager.Instance.Map3Lane_2;
										else
											_laneIndex = NPCCarManager.Instance.Map3Lane;
									}

									trap.Line = _laneIndex;
										lastLan = _laneIndex;
										trap.racewayObject = obj.RacewayObj;
										SamplePoint point = obj.RacewayObj.GetPoint(_laneIndex, roadObstacleSpawnSetting.distance[index][i] + ad); 

										_newRoadObstacle.Add(point.Position); //临时记录点
										_RoadObstacleDirection.Add(point.Direction); 
										// Range(0, 99) yields 0 to 98. It rerolls until the value
										// is unused for this start distance, since the memory is
										// cleared after each one, so each batch needs fewer than
										// 99 obstacles.
										int randomInt = UnityEngine.Random.Range(0, 99);
										while (OverIntMemory.Contains(randomInt))
											randomInt = UnityEngine.Random.Range(0, 99);
										OverIntMemory.Enqueue(randomInt);
										_RoadObstacleMileage.Add(100f * (_lastDistance + ad) + randomInt);
										_createdTraps.Add(trap);//记录在临时记录里面的点位置	
									}
							}
						}
						IsChange = false;
						OverIntMemory.Clear();
						// Each processed start distance is added to the running total that feeds
						// the recorded mileage values.
						if (roadObstacleSpawnSetting.distance.Count > index && roadObstacleSpawnSetting.distance[index].Count > i)
							_lastDistance += roadObstacleSpawnSetting.distance[index][i];
					}
            }
        }
		index++;
    }
	public RoadObstacleSpawnSetting roadObstacleSpawnSetting = new RoadObstacleSpawnSetting();		  
	private List<Vector3> _newRoadObstacle = new List<Vector3>();
	private List<Vector3> _RoadObstacleDirection = new List<Vector3>();
	private List<float> _RoadObstacleMileage = new List<float>();
	private Hashtable _createdRoadObstacles = new Hashtable();
	private List<Trap> _createdTraps = new List<Trap>();
	private int _laneIndex = 0;
	private float Lane0 = 0.25f;
	private float Lane1 = 0.25f;
	private float Lane2 = 0.25f;
	private float _lastDistance;
	private bool _waitforCreate = false;
	private bool _Start = false;
	private GameCarSetting _templateSetting = new GameCarSetting();
	private GameCar.ControllerType _curCtrllerType = GameCar.ControllerType.MAX;
	public Queue<BlockObject> OverTakeMemory = new Queue<BlockObject>();
	public int OverTakeMemoryMax = 1;
	private GameCar _curWaitSpawnCar;
	private List<GameCar> _createdCars = new List<GameCar>();
    private RacewayObject racewayObj;
    private int laneIndex;
    private float racewayMileage;
	/// <summary>
	/// Distance in raceway mileage units that an obstacle may fall behind the player before Update
	/// destroys it.
	/// </summary>
	private float DestroyDistance = 15; 

	private int index = 0;
	private bool IsChange = false;

	private Queue<int> OverIntMemory = new Queue<int>();

	public bool IsShun = false;
	private int lastLan;
}
