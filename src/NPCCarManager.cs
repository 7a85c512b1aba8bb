/*
 * Pools NPC cars and keeps them moving around the player car on the raceway. Init queues creation
 * tasks whose callbacks put each finished car into CacheCars, CachePoliceCars or CacheAICars by
 * controller type. Each Update steps the task queue, then, while started, either works on a
 * one-way/two-way switch or spawns, and then recycles. Spawning takes a cached car, places it
 * through AddNPCCar and lists it in _createdCars, or in _reverseCreatedCars for oncoming traffic.
 * Recycling parks cars under NPC_Runtime far away and returns them to their cache; any other car
 * is destroyed. Start needs the player car registered in GameCarManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 车辆数据
/// </summary>
public class NPCCarManager
{
    /// <summary>
    /// Created on first use by the Instance getter; every method here reaches the caches through
    /// that same instance.
    /// </summary>
    private static NPCCarManager _instance;

    /// <summary>
    /// 自动生成数据
    /// </summary>
    public NPCCarSpawnSetting SpawnSetting = new NPCCarSpawnSetting();

    /// <summary>
    /// Init fills this list with each name prefixed by "Car/NPCCar/" and then drops its first
    /// entry. CreateNPC indexes the list modulo its count, so at least one entry must remain before
    /// NPC1 cars are built.
    /// </summary>
    private List<string> TrafficCarDataNames = new List<string>();
    private List<string> AiCarDataNames = new List<string>();

    /// <summary>
    /// Mileage ahead of the player where SpawnNPC places a same-direction car when _createdCars is
    /// empty.
    /// </summary>
    public float SpawnStartDistance = 100;

    /// <summary>
    /// SpawnNPC adds no car whose spot would lie further ahead than this. Update_RecycleNPC drops
    /// same-direction cars beyond this plus 10, so beyond 210 by default.
    /// </summary>
    public float SpawnDistance = 200;

    /// <summary>
    /// Serves both as the first oncoming car's distance ahead and as the bound for later oncoming
    /// spawns. Update_RecycleNPC recycles oncoming cars beyond this plus 10, so beyond 260 by
    /// default.
    /// </summary>
    public float ReverseSpawnDistance = 250;

    /// <summary>
    /// Update_RecycleNPC recycles a car once it is more than this far behind the player, that is,
    /// when its distance is below -15.
    /// </summary>
    public float DestroyDistance = 15;

    /// <summary>
    /// AI车概率 0.7-0.3：代表 70% Npc1车，30% NpcAI车
    /// </summary>
    public float NpcAIPercentage = 0.1f;

    /// <summary>
    /// 双车出现概率
    /// </summary>
    public float NpcDoublePercentage = 0.1f;

    /// <summary>
    /// 池的大小 
    /// </summary>
    public int PoolCars = 15;

    /// <summary>
    /// Decides whether SpawnNPC draws its non-NPC1 cars from CachePoliceCars (true) or CacheAICars
    /// (false).
    /// </summary>
    public bool IsPolice = false;

    /// <summary>
    /// Runs the creation tasks and Init's completion callback. Update steps it every frame and
    /// Reset stops it.
    /// </summary>
    public TaskManager TaskMgr = new TaskManager();

    /// <summary>
    /// Lanes used by the latest same-direction spawns, kept out of the next pick. It holds up to
    /// two lanes in one-way mode and one in two-way mode.
    /// </summary>
    List<int> _laneIndexMemory = new List<int>();
    /// <summary>
    /// The last oncoming lane used, so ReverseSpawnNPC alternates between lanes 0 and 1.
    /// </summary>
    List<int> _reverseLaneIndexMemory = new List<int>();
    /// <summary>
    /// Same-direction cars on the road, in spawn order; SpawnNPC measures the next spot from the
    /// last entry.
    /// </summary>
    List<GameCar> _createdCars = new List<GameCar>();
    /// <summary>
    /// Oncoming cars on the road, in spawn order; ReverseSpawnNPC measures from the last entry.
    /// </summary>
    List<GameCar> _reverseCreatedCars = new List<GameCar>();
    /// <summary>
    /// Idle NPC1 cars ready to spawn. The creation callback and every recycle path add to it,
    /// spawning removes from it, and the Contains checks keep each car listed once.
    /// </summary>
    public List<GameCar> CacheCars = new List<GameCar>();
    public List<GameCar> CacheAICars = new List<GameCar>();
    public List<GameCar> CachePoliceCars = new List<GameCar>();
    /// <summary>
    /// isinit只能表示Npc已init，但不能说明 创建和销毁出来的Npc 都已存放到了对应 列表 里面（因为异步加载）
    /// </summary>
    public bool IsInit = false;

    /// <summary>
    /// AddNPCCar multiplies this by ReverseInterval to get the range for
    /// _reverseIntervalRandomOffset. At 0 the range collapses to 0, so the offset stays 0.
    /// </summary>
    float IntervalRandomProb = 0;
    /// <summary>
    /// Added to SpawnSetting.Interval in SpawnNPC; Start and ReStart reset it to 0.
    /// </summary>
    float _intervalRandomOffset = 0;
    float _reverseIntervalRandomOffset = 0;

    /// <summary>
    /// Init finds both roots under GameApp/DP_NPC or creates them there. CreateNPCTask passes
    /// NpcRuntimeRoot to GameCarManager as the new car's root.
    /// </summary>
    public Transform NpcCacheRoot;
    public Transform NpcRuntimeRoot;

    /// <summary>
    /// X coordinate for parking recycled cars. Each recycle adds 20 first, so the first parked car
    /// sits at (10020, 999, 999) and the next at (10040, 999, 999), each in a spot of its own.
    /// </summary>
    float DisIndex = 10000;

    /// <summary>
    /// Set in Start; every spawn and recycle distance is measured from this car.
    /// </summary>
    public GameCar PlayerCar;
    /// <summary>
    /// The target texture of a camera under the player car's ParRefCamera child, given to new NPC
    /// cars on iOS.
    /// </summary>
    public Texture RefTexture;

    /// <summary>
    /// The int Random.Range excludes its maximum, so Map3Lane starts as 0 or 1 and Map3Lane_2 as 2
    /// or 3. Both are drawn when the singleton is built.
    /// </summary>
    public int Map3Lane = UnityEngine.Random.Range(0, 2);
    public int Map3Lane_2 = UnityEngine.Random.Range(2, 4);

    public static NPCCarManager Instance {
        get {
            if (_instance == null)
            {
                _instance = new NPCCarManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Picks Map3Lane_2 from lanes 0–3 other than Map3Lane. Example: with Map3Lane 1 the choices
    /// are 0, 2 and 3, each equally likely.
    /// </summary>
    public void ChangeLane2 () {
        var random = new List<int>{0,1,2,3};
        random.Remove(Map3Lane);
        Map3Lane_2 = random[UnityEngine.Random.Range(0,random.Count)];
    }

    #region Init
    /// <summary>
    /// 初始化车辆数据
    /// </summary>
    /// <param name="templateSetting"></param>
    /// <param name="trafficCarDataNames"></param>
    /// <param name="aiCarDataNames"></param>
    /// <param name="onCompleted"></param>
    public void Init(GameCarSetting templateSetting, List<string> trafficCarDataNames, List<string> aiCarDataNames, Action onCompleted)
    {
        // Reset runs first, so cars from an earlier run are destroyed and every list is emptied
        // before the pool is rebuilt.
        Reset();
        if (templateSetting != null && trafficCarDataNames != null && aiCarDataNames != null)
        {
            // A single template shared by every CreateNPC call. CreateNPC overwrites its DataName
            // each time, but CreateNPCTask copies the template in its constructor, so each queued
            // task keeps the name it was given.
            _templateSetting = templateSetting;

            string carPath = "";
            carPath = "Car/NPCCar/";

            TrafficCarDataNames.Clear();
            for (int i = 0; i < trafficCarDataNames.Count; i++)
            {
                TrafficCarDataNames.Add(carPath + trafficCarDataNames[i]);
            }

            AiCarDataNames.Clear();
            for (int i = 0; i < aiCarDataNames.Count; i++)
            {
                AiCarDataNames.Add(carPath + aiCarDataNames[i]);
            }

            _onCompleted = onCompleted;

            // The scene must contain GameApp/DP_NPC, or reading .transform on the null result
            // throws.
            Transform root = GameObject.Find("GameApp/DP_NPC").transform;
            NpcCacheRoot = root.Find("NPC_Cache");
            if (NpcCacheRoot == null)
            {
                NpcCacheRoot = Utility.Instance.CreateGameObject(root, "NPC_Cache").transform;
            }

            NpcRuntimeRoot = root.Find("NPC_Runtime");
            if (NpcRuntimeRoot == null)
            {
                NpcRuntimeRoot = Utility.Instance.CreateGameObject(root, "NPC_Runtime").transform;
            }

            // After this, NPC1 cars use only the second and later names passed in; an empty list
            // throws here.
            TrafficCarDataNames.RemoveAt(0);
            // With PoolCars 15 and NpcAIPercentage 0.1, aiNumber is (int)1.5 = 1 and positive is
            // 14. The loops then queue 14 NPC1, 1 NPC3 and 1 NPC2 car, 16 in all.
            int aiNumber = (int)(PoolCars * NpcAIPercentage);
            int positive = PoolCars - aiNumber;

            for (int i = 0; i < positive; i++)
            {
                // The loop index lets CreateNPC cycle through the data names: index modulo the
                // number of names.
                CreateNPC(GameCar.ControllerType.NPC1, i);
            }

            for (int i = 0; i < aiNumber; i++)
            {
                CreateNPC(GameCar.ControllerType.NPC3, i);
            }

            for (int i = 0; i < aiNumber; i++)
            {
                CreateNPC(GameCar.ControllerType.NPC2, i);
            }

            // Queued after every creation task, so onCompleted sits behind the whole pool in
            // TaskMgr's queue.
            CallbackTask task = new CallbackTask();
            task.CallbackHander += onCompleted;

            TaskMgr.AddTask(task);

            TaskMgr.Start();
        }
        else
        {
            Debug.LogError("NPCCarManager.Init Error!");
        }
        // Set on both branches of the argument check.
        IsInit = true;
    }

    private GameCarSetting _templateSetting;
    private Action _onCompleted;
    #endregion

    /// <summary>
    /// Reads the player car from GameCarManager, so that car must already be registered. Start
    /// seeds both spawn anchors from the player's raceway position and turns spawning on.
    /// </summary>
    public void Start()
    {
        PlayerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);

        // The ParRefCamera child is optional; without it RefTexture keeps its current value.
        var refyt = PlayerCar.CarObj.CarTransform.Find("ParRefCamera");
        if (refyt != null)
        {
            RefTexture = refyt.GetComponentInChildren<Camera>().targetTexture;
        }

        // AddNPCCar falls back to _lastRacewayObj when a car has no raceway, so the anchors start
        // at the player rather than empty.
        _lastRacewayObj = PlayerCar.Info.Status.CurRacewayObj;
        _lastRacewayMileage = PlayerCar.Info.Status.CurRacewayMileage;

        _reverseLastRacewayObj = PlayerCar.Info.Status.CurRacewayObj;
        _reverseLastRacewayMileage = PlayerCar.Info.Status.CurRacewayMileage;

        _intervalRandomOffset = 0;
        _reverseIntervalRandomOffset = 0;

        _start = true;
    }

    /// <summary>
    /// Sends every listed NPC back to its cache through ClearNPC and re-seeds the anchors from the
    /// player's current spot. Unlike Init it builds no cars, and it relies on PlayerCar from an
    /// earlier Start.
    /// </summary>
    public void ReStart()
    {
        ClearNPC();

        _lastRacewayObj = PlayerCar.Info.Status.CurRacewayObj;
        _lastRacewayMileage = PlayerCar.Info.Status.CurRacewayMileage;

        _reverseLastRacewayObj = PlayerCar.Info.Status.CurRacewayObj;
        _reverseLastRacewayMileage = PlayerCar.Info.Status.CurRacewayMileage;

        _intervalRandomOffset = 0;
        _reverseIntervalRandomOffset = 0;

        _start = true;

        IsInit = true;
    }

    public void Pause()
    {
        // Stops spawning and switching only; Update still steps tasks and recycles cars.
        _start = false;
    }

    public void Continue()
    {
        _start = true;
    }

    /// <summary>
    /// 外部调用
    /// </summary>
    /// <param name="setting"></param>
    public void UpdateSetting(NPCCarSpawnSetting setting)
    {
        // A change of OneWay starts a switch only while running. The comparison reads the current
        // SpawnSetting before Clone takes in the new values.
        if (_start)
        {
            if (setting.OneWay != SpawnSetting.OneWay)
            {
                SwitchWay(setting.OneWay);
            }
        }

        SpawnSetting.Clone(setting);
    }

    /// <summary>
    /// Stops the task queue, destroys the cars under NpcRuntimeRoot, empties every list and flag,
    /// and turns spawning off.
    /// </summary>
    public void Reset()
    {
        TaskMgr.Stop();

        if (NpcRuntimeRoot != null)
        {
            for (int i = 0; i < NpcRuntimeRoot.childCount; i++)
            {
                // Each child's name is passed as a GUID; DestoryCar returns early when no car is
                // registered under it.
                GameCarManager.Instance.DestoryCar(NpcRuntimeRoot.GetChild(i).name);
            }
        }

        _laneIndexMemory.Clear();
        _reverseLaneIndexMemory.Clear();
        _createdCars.Clear();
        _reverseCreatedCars.Clear();
        CacheCars.Clear();
        CacheAICars.Clear();
        CachePoliceCars.Clear();

        _inSwitchWay = false;
        _start = false;

        IsInit = false;
    }

    /// <summary>
    /// Only sets flags; Update then calls Update_SwitchOneTwoWay in place of normal spawning until
    /// the switch ends.
    /// </summary>
    private void SwitchWay(bool oneWay)
    {
        _inSwitchWay = true;
        _willTwoWay = !oneWay;
    }

    /// <summary>
    /// Recycles same-direction cars in the given lane that are more than frontDistance ahead of the
    /// player. Distance is measured across at most one raceway boundary. A car on any other raceway
    /// keeps distance 0 and is never removed here.
    /// </summary>
    public void ClearPlayerFront(int laneIndex, float frontDistance)
    {
        if (_createdCars == null)
        {
            return;
        }

        // Walks backwards because RemoveAt(i) inside the loop would shift the entries not yet
        // visited.
        for (int i = _createdCars.Count - 1; i >= 0; i--)
        {
            if (_createdCars[i].Info.Status.LaneIndex == laneIndex)
            {
                float distance = 0;
                if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj)
                {
                    distance = _createdCars[i].Info.Status.CurRacewayMileage - PlayerCar.Info.Status.CurRacewayMileage;
                }
                else if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj.NextRacewayObject)
                {
                    // Car on the player's next raceway. Example: player at 40 of a 100-long
                    // raceway, car at 30 on the next one gives 30 + (100 - 40) = 90 ahead.
                    distance = _createdCars[i].Info.Status.CurRacewayMileage + (PlayerCar.Info.Status.CurRacewayObj.TotalMileage - PlayerCar.Info.Status.CurRacewayMileage);
                }
                else if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj.LastRacewayObject)
                {
                    // Car on the player's previous raceway. Example: car at 80 of its 100-long
                    // raceway, player at 10 gives -(100 - 80 + 10) = -30, that is, 30 behind.
                    distance = -(_createdCars[i].Info.Status.CurRacewayObj.TotalMileage - _createdCars[i].Info.Status.CurRacewayMileage + PlayerCar.Info.Status.CurRacewayMileage);
                }

                if (distance > frontDistance)
                {
                    // Only cars whose parent is named NPC_Runtime go back to a pool; any other car
                    // is destroyed through GameCarManager.
                    var parent = _createdCars[i].CarObj.transform.parent.name;
                    if (parent == "NPC_Runtime")
                    {
                        var _carlocaltimer = _createdCars[i];
                        // Returns the car to the cache that matches its controller type; NPC1 goes
                        // to CacheCars, NPC2 to CachePoliceCars, NPC3 to CacheAICars.
                        switch (_carlocaltimer.CurCtrllerType)
                        {
						    case GameCar.ControllerType.NPC1:
                                if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                }
							break;
						    case GameCar.ControllerType.NPC2:
                                if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                }
							break;
						    case GameCar.ControllerType.NPC3:
                                if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                }
							break;
						}
                        // Parking: the car stops, gets a SpeedMax of 0, loses collision and moves
                        // to a far-off spot, so it stays out of play until AddNPCCar restores it.
                        _carlocaltimer.Stop();
                        _createdCars[i].Info.Setting.Attr.SpeedMax = 0;
                        _createdCars[i].ToggleCollision(false);
                        DisIndex += 20;
                        _createdCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                        _createdCars[i].IsStart = false;
                        _createdCars[i].Animator.DipCrash();
                    }
                    else
                    {
                        GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
                    }


                    // The car leaves _createdCars on both branches, pooled or destroyed.
                    _createdCars.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of ClearPlayerFront for cars behind: with backDistance 20, a car 25 behind has
    /// distance -25 &lt; -20 and is recycled.
    /// </summary>
    public void ClearPlayerBack(int laneIndex, float backDistance)
    {
        if (_createdCars == null)
        {
            return;
        }

        for (int i = _createdCars.Count - 1; i >= 0; i--)
        {
            if (_createdCars[i].Info.Status.LaneIndex == laneIndex)
            {
                float distance = 0;
                if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj)
                {
                    distance = _createdCars[i].Info.Status.CurRacewayMileage - PlayerCar.Info.Status.CurRacewayMileage;
                }
                else if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj.NextRacewayObject)
                {
                    distance = _createdCars[i].Info.Status.CurRacewayMileage + (PlayerCar.Info.Status.CurRacewayObj.TotalMileage - PlayerCar.Info.Status.CurRacewayMileage);
                }
                else if (_createdCars[i].Info.Status.CurRacewayObj == PlayerCar.Info.Status.CurRacewayObj.LastRacewayObject)
                {
                    distance = -(_createdCars[i].Info.Status.CurRacewayObj.TotalMileage - _createdCars[i].Info.Status.CurRacewayMileage + PlayerCar.Info.Status.CurRacewayMileage);
                }

                if (distance < -backDistance)
                {
                    var parent = _createdCars[i].CarObj.transform.parent.name;
                    if (parent == "NPC_Runtime")
                    {
                        var _carlocaltimer = _createdCars[i];
                        switch (_carlocaltimer.CurCtrllerType)
                        {
						    case GameCar.ControllerType.NPC1:
                                if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                }
							break;
						    case GameCar.ControllerType.NPC2:
                                if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                }
							break;
						    case GameCar.ControllerType.NPC3:
                                if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                {
                                    NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                }
							break;
						}
                        _carlocaltimer.Stop();
                        _createdCars[i].Info.Setting.Attr.SpeedMax = 0;
                        _createdCars[i].ToggleCollision(false);
                        DisIndex += 20;
                        _createdCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                        _createdCars[i].IsStart = false;
                        _createdCars[i].Animator.DipCrash();
                    }
                    else
                    {
                        GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
                    }


                    _createdCars.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Recycles every car in both lists regardless of distance, leaving both lists empty; ReStart
    /// relies on that.
    /// </summary>
    public void ClearNPC()
    {
        //right
        for (int i = _createdCars.Count - 1; i >= 0; i--)
        {
            var parent = _createdCars[i].CarObj.transform.parent.name;
            if (parent == "NPC_Runtime")
            {
                var _carlocaltimer = _createdCars[i];
                switch (_carlocaltimer.CurCtrllerType)
                {
				    case GameCar.ControllerType.NPC1:
                        if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                        }
					break;
				    case GameCar.ControllerType.NPC2:
                        if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                        }
					break;
				    case GameCar.ControllerType.NPC3:
                        if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                        }
					break;
				}
                _carlocaltimer.Stop();
                _createdCars[i].Info.Setting.Attr.SpeedMax = 0;
                _createdCars[i].ToggleCollision(false);
                DisIndex += 20;
                _createdCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                _createdCars[i].IsStart = false;
                _createdCars[i].Animator.DipCrash();
            }
            else
            {
                GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
            }
            _createdCars.RemoveAt(i);
        }

        //left 
        for (int i = _reverseCreatedCars.Count - 1; i >= 0; i--)
        {
            var parent = _reverseCreatedCars[i].CarObj.transform.parent.name;
            if (parent == "NPC_Runtime")
            {
                var _carlocaltimer = _reverseCreatedCars[i];
                switch (_carlocaltimer.CurCtrllerType)
                {
				    case GameCar.ControllerType.NPC1:
                        if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                        }
					break;
				    case GameCar.ControllerType.NPC2:
                        if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                        }
					break;
				    case GameCar.ControllerType.NPC3:
                        if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                        {
                            NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                        }
					break;
				}
                _carlocaltimer.Stop();
                _reverseCreatedCars[i].Info.Setting.Attr.SpeedMax = 0;
                _reverseCreatedCars[i].ToggleCollision(false);
                DisIndex += 20;
                _reverseCreatedCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                _reverseCreatedCars[i].IsStart = false;
                _reverseCreatedCars[i].Animator.DipCrash();
            }
            else
            {
                GameCarManager.Instance.DestoryCar(_reverseCreatedCars[i].GUID);
            }
            _reverseCreatedCars.RemoveAt(i);
        }
    }

    /// <summary>
    /// The car is appended, so it becomes the last entry that the matching spawner measures its
    /// next spot from.
    /// </summary>
    public void AddNPC(GameCar car, bool reverse)
    {
        if (reverse)
        {
            _reverseCreatedCars.Add(car);
        }
        else
        {
            _createdCars.Add(car);
        }
    }

    public void Update()
    {
        // Steps the tasks first, so caches filled by this frame's completed creations are
        // available to the spawners below.
        TaskMgr.Update();

        // While a switch is pending it replaces normal spawning; Update_SwitchOneTwoWay does its
        // own spawning. Recycling below runs even when stopped.
        if (_start && _inSwitchWay)
        {
            Update_SwitchOneTwoWay();
        }
        else if (_start)
        {
            Update_SpawnNewNPC();
        }

        Update_RecycleNPC();
    }

    /// <summary>
    /// Runs only on frames whose frameCount is a multiple of 3. Each run recycles at most one
    /// same-direction car and one oncoming car: the first loop breaks after a removal and the
    /// second returns.
    /// </summary>
    private void Update_RecycleNPC()
    {
        //order by right
        if (Time.frameCount % 3 == 0)
        {
            if (_createdCars.Count > 0)
            {
                for (int i = _createdCars.Count - 1; i >= 0; i--)
                {
                    // RequestDistance is negative for cars behind the player, so same-direction
                    // cars are kept only between -15 and 210 with the defaults.
                    float distance = PlayerCar.RequestDistance(_createdCars[i]);

                    if (distance < -DestroyDistance || distance > SpawnDistance + 10)
                    {
                        //get cache!
                        var parent = _createdCars[i].CarObj.transform.parent.name;
                        if (parent == "NPC_Runtime")
                        {
                            var _carlocaltimer = _createdCars[i];
                            switch (_carlocaltimer.CurCtrllerType)
                            {
								case GameCar.ControllerType.NPC1:
                                    if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC2:
                                    if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC3:
                                    if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                    }
								break;
							}

                            _carlocaltimer.Stop();
                            _carlocaltimer.Info.Setting.Attr.SpeedMax = 0;
                            _carlocaltimer.ToggleCollision(false);

                            DisIndex += 20;
                            _carlocaltimer.CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                            _carlocaltimer.IsStart = false;
                            _carlocaltimer.Animator.DipCrash();
						}
                        else
                        {
                            GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
                        }

                        _createdCars.RemoveAt(i);
                        break;
                    }
                }
            }
            //order by left
            if (_reverseCreatedCars.Count > 0)
            {
                for (int i = _reverseCreatedCars.Count - 1; i >= 0; i--)
                {
                    float distance = PlayerCar.RequestDistance(_reverseCreatedCars[i]);

                    // Oncoming cars are kept between -15 and 260 with the defaults.
                    if (distance < -DestroyDistance || distance > ReverseSpawnDistance + 10)
                    {

                        //get cache!
                        var parent = _reverseCreatedCars[i].CarObj.transform.parent.name;
                        if (parent == "NPC_Runtime")
                        {
                            var _carlocaltimer = _reverseCreatedCars[i];
                            switch (_carlocaltimer.CurCtrllerType)
                            {
								case GameCar.ControllerType.NPC1:
                                    if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC2:
                                    if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC3:
                                    if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                    }
								break;
							}

                            _carlocaltimer.Stop();
                            _carlocaltimer.Info.Setting.Attr.SpeedMax = 0;
                            _carlocaltimer.ToggleCollision(false);

                            DisIndex += 20;
                            _carlocaltimer.CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                            _carlocaltimer.IsStart = false;
                            _carlocaltimer.Animator.DipCrash();
						}
                        else
                        {
                            GameCarManager.Instance.DestoryCar(_reverseCreatedCars[i].GUID);
                        }

                        _reverseCreatedCars.RemoveAt(i);
                        return;
                    }
                }
            }
        }
    }

    private void Update_SpawnNewNPC()
    {
        // Same-direction cars spawn in both modes; oncoming cars only when SpawnSetting is
        // two-way.
        SpawnNPC();

        if (!SpawnSetting.OneWay)
        {
            ReverseSpawnNPC();
        }
    }

    /// <summary>
    /// _willTwoWay holds the target mode of the pending switch; _inSwitchWay stays true until that
    /// switch completes.
    /// </summary>
    bool _willTwoWay;
    bool _inSwitchWay = false;
    /// <summary>
    /// Clears lanes before changing mode. Going two-way, it recycles same-direction cars in lanes 0
    /// and 1, the lanes ReverseSpawnNPC uses, when they are more than 50 ahead, and it spawns with
    /// the new layout. Going one-way, it recycles far oncoming cars and waits until none remain.
    /// </summary>
    private void Update_SwitchOneTwoWay()
    {
        if (_willTwoWay)
        {
            bool noFar = false;

            if (_createdCars.Count > 0)
            {
                //order by right
                for (int i = _createdCars.Count - 1; i >= 0; i--)
                {
                    // Lanes 0 and 1 are the indices ReverseSpawnNPC gives oncoming cars, so
                    // same-direction cars there must go first.
                    if (_createdCars[i].Info.Status.LaneIndex == 0 || _createdCars[i].Info.Status.LaneIndex == 1)
                    {
                        float distance = PlayerCar.RequestDistance(_createdCars[i]);

                        if (distance > 50 || distance == 10000)
                        {
                            //remove
                            //get cache!
                            var parent = _createdCars[i].CarObj.transform.parent.name;
                            if (parent == "NPC_Runtime")
                            {
                                var _carlocaltimer = _createdCars[i];
                                switch (_carlocaltimer.CurCtrllerType)
                                {
									case GameCar.ControllerType.NPC1:
                                        if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                        {
                                            NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                        }
									break;
									case GameCar.ControllerType.NPC2:
                                        if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                        {
                                            NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                        }
									break;
									case GameCar.ControllerType.NPC3:
                                        if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                        {
                                            NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                        }
									break;
								}

                                _carlocaltimer.Stop();
                                _createdCars[i].Info.Setting.Attr.SpeedMax = 0;
                                _createdCars[i].ToggleCollision(false);

                                DisIndex += 20;
                                _createdCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                                _createdCars[i].IsStart = false;
                                _createdCars[i].Animator.DipCrash();
							}
                            else
                            {
							    GameCarManager.Instance.DestoryCar(_createdCars[i].GUID);
                            }

                            _createdCars.RemoveAt(i);
                        }
                        else
                        {
                            // A nearby car in lane 0 or 1, ahead by 50 or less or behind, keeps
                            // the switch open; Update_RecycleNPC later removes it once it falls
                            // more than DestroyDistance behind.
                            noFar = true;
                        }
                    }
                }
            }

            // Set before spawning, so cars added during the switch already use the target lane
            // layout.
            SpawnSetting.OneWay = !_willTwoWay;
            SpawnNPC();

            if (!SpawnSetting.OneWay)
            {
                ReverseSpawnNPC();
            }

            // The switch ends only in a frame where no lane 0 or 1 car was left nearby.
            if (!noFar)
            {
                SpawnSetting.OneWay = !_willTwoWay;

                _inSwitchWay = false;
            }
        }
        else
        {
            //left remove
            if (_reverseCreatedCars.Count > 0)
            {
                //order by left
                for (int i = _reverseCreatedCars.Count - 1; i >= 0; i--)
                {
                    float distance = PlayerCar.RequestDistance(_reverseCreatedCars[i]);

                    if (distance > 50 || distance == 10000)
                    {
                        //remove
                        //get cache!
                        var parent = _reverseCreatedCars[i].CarObj.transform.parent.name;
                        if (parent == "NPC_Runtime")
                        {
                            var _carlocaltimer = _reverseCreatedCars[i];
                            switch (_carlocaltimer.CurCtrllerType)
                            {
								case GameCar.ControllerType.NPC1:
                                    if (!NPCCarManager.Instance.CacheCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC2:
                                    if (!NPCCarManager.Instance.CachePoliceCars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CachePoliceCars.Add(_carlocaltimer);
                                    }
								break;
								case GameCar.ControllerType.NPC3:
                                    if (!NPCCarManager.Instance.CacheAICars.Contains(_carlocaltimer))
                                    {
                                        NPCCarManager.Instance.CacheAICars.Add(_carlocaltimer);
                                    }
								break;
							}

                            _carlocaltimer.Stop();
                            _reverseCreatedCars[i].Info.Setting.Attr.SpeedMax = 0;
                            _reverseCreatedCars[i].ToggleCollision(false);

                            DisIndex += 20;
                            _reverseCreatedCars[i].CarObj.transform.position = new Vector3(DisIndex, 999, 999);
                            _reverseCreatedCars[i].IsStart = false;
                            _reverseCreatedCars[i].Animator.DipCrash();
						}
                        else
                        {
							GameCarManager.Instance.DestoryCar(_reverseCreatedCars[i].GUID);
                        }

                        _reverseCreatedCars.RemoveAt(i);
                    }
                }
            }

            // The switch to one-way ends once every oncoming car is gone; no new cars spawn in
            // this branch meanwhile.
            if (_reverseCreatedCars.Count == 0)
            {
                SpawnSetting.OneWay = !_willTwoWay;

                _inSwitchWay = false;
            }
        }
    }

    GameCar _curWaitSpawnCar;
    /// <summary>
    /// Places at most one same-direction car per call, plus a possible side-by-side partner. Each
    /// new car goes Interval beyond the newest listed car, or SpawnStartDistance ahead of the
    /// player when none is listed.
    /// </summary>
    private void SpawnNPC()
    {
        if (!_start)
        {
            return;
        }

        try
        {
            float interVal = SpawnSetting.Interval + _intervalRandomOffset;

            if (_createdCars.Count > 0)
            {
                GameCar lastCar = _createdCars[_createdCars.Count - 1];
                float mileage = PlayerCar.RequestDistance(lastCar.GUID) + interVal;
                // Skips the spawn when the new spot would lie beyond SpawnDistance ahead or behind
                // the player. Example: newest car 150 ahead with an interval of 40 spawns at 190;
                // newest at 170 would give 210 > 200, so nothing spawns this frame.
                if (mileage > SpawnDistance || mileage < 0)
                {
                    return;
                }

                // Writes the target spot into _lastRacewayObj/_lastRacewayMileage, which AddNPCCar
                // reads.
                lastCar.RequestRaceway(interVal, out _lastRacewayObj, out _lastRacewayMileage);
            }
            else
            {
                PlayerCar.RequestRaceway(SpawnStartDistance, out _lastRacewayObj, out _lastRacewayMileage);
            }

            int laneIndex = -1;
            GameCar curCar = null;

            // With no NPC1 car cached nothing spawns, even when the police or AI cache still holds
            // cars.
            if (CacheCars.Count <= 0)
            {
                Debug.LogWarning("[NPCCarManager.SpawnNPC] CacheCars is null");
                return;
            }

            // Ends true only when the chosen car came from CacheCars; only then can a partner car
            // be added below.
            bool ispolice = true;

            // One draw covers CacheCars plus the police or AI cache. Example: 10 NPC1 and 2 AI
            // cars give Range(0, 12); 0–9 pick from CacheCars and 10–11 pick AI index og - 10.
            int og = UnityEngine.Random.Range(0, CacheCars.Count + (IsPolice ? CachePoliceCars.Count : CacheAICars.Count));
            if (og < CacheCars.Count)
            {
                curCar = CacheCars[og];
                ispolice = true;
                CacheCars.RemoveAt(og);
            }
            else
            {
                int ogIndex = og - CacheCars.Count;
                if (IsPolice)
                {
                    curCar = CachePoliceCars[ogIndex];
                    CachePoliceCars.RemoveAt(ogIndex);
                }
                else
                {
                    curCar = CacheAICars[ogIndex];
                    CacheAICars.RemoveAt(ogIndex);
                }

                ispolice = false;
            }

            if (SpawnSetting.OneWay)
            {
                // Trims memory left longer by the other mode. At most two lanes are excluded, so
                // at least two of the four lanes remain to pick from.
                while (_laneIndexMemory.Count > 2)
                {
                    _laneIndexMemory.RemoveAt(0);
                }

                List<int> laneRandom = new List<int>();
                for (int i = 0; i < 4; ++i)
                {
                    bool isMemory = false;

                    for (int j = 0; j < _laneIndexMemory.Count; ++j)
                    {
                        if (i == _laneIndexMemory[j])
                        {
                            isMemory = true;
                            break;
                        }
                    }
                    if (!isMemory)
                    {
                        laneRandom.Add(i);
                    }
                }

                // Example: with memory [1, 3] the candidates are lanes 0 and 2.
                laneIndex = laneRandom[UnityEngine.Random.Range(0, laneRandom.Count)];

                _laneIndexMemory.Add(laneIndex);
                if (_laneIndexMemory.Count > 2)
                {
                    _laneIndexMemory.RemoveAt(0);
                }
            }
            else
            {
                // Two-way mode keeps same-direction cars in lanes 2 and 3 and excludes the last
                // one used, so spawns alternate. A memory entry of 0 or 1 left by one-way mode
                // excludes nothing.
                while (_laneIndexMemory.Count > 1)
                {
                    _laneIndexMemory.RemoveAt(0);
                }

                List<int> laneRandom = new List<int>();
                for (int i = 2; i < 4; ++i)
                {
                    bool isMemory = false;

                    for (int j = 0; j < _laneIndexMemory.Count; ++j)
                    {
                        if (i == _laneIndexMemory[j])
                        {
                            isMemory = true;
                            break;
                        }
                    }
                    if (!isMemory)
                    {
                        laneRandom.Add(i);
                    }
                }

                laneIndex = laneRandom[UnityEngine.Random.Range(0, laneRandom.Count)];

                _laneIndexMemory.Add(laneIndex);
                if (_laneIndexMemory.Count > 1)
                {
                    _laneIndexMemory.RemoveAt(0);
                }
            }

            // Uses the spot just written by RequestRaceway above.
            AddNPCCar(curCar, laneIndex, false);

            // Range(0, 100) is below 10 for values 0–9, so NpcDoublePercentage 0.1 adds a partner
            // about one time in ten.
            if (ispolice && UnityEngine.Random.Range(0, 100) < NpcDoublePercentage * 100)
            {

                if (CacheCars.Count <= 0)
                {
                    Debug.LogWarning("[NPCCarManager.SpawnNPC.CreateDoubleNPC] CacheCars is null");
                    return;
                }

                int ogTimer = UnityEngine.Random.Range(0, CacheCars.Count);
                GameCar curCarTimer = CacheCars[ogTimer];
                CacheCars.RemoveAt(ogTimer);

                // Picks a neighbouring lane for the partner: 0 pairs with 1 and 3 with 2. In
                // one-way mode lanes 1 and 2 pair with a random neighbour; in two-way mode lane 1
                // pairs with 0 and lane 2 with 3.
                if (curCar.Info.Status.LaneIndex == 0)
                {
                    //left 1
                    laneIndex = 1;
                }
                else if (curCar.Info.Status.LaneIndex == 3)
                {
                    //right 2
                    laneIndex = 2;
                }
                else if (SpawnSetting.OneWay)
                {
                    //one way
                    laneIndex = UnityEngine.Random.Range(0, 2) == 0 ? curCar.Info.Status.LaneIndex - 1 : curCar.Info.Status.LaneIndex + 1;
                }
                else
                {
                    //two way
                    if (curCar.Info.Status.LaneIndex == 1)
                    {
                        //right 1
                        laneIndex = 0;
                    }
                    else if (curCar.Info.Status.LaneIndex == 2)
                    {
                        //left 2
                        laneIndex = 3;
                    }
                }

                // The partner gets the same raceway spot as the first car, so the two run side by
                // side.
                AddNPCCar(curCarTimer, laneIndex, false);
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged as a warning and ends this spawn attempt without leaving
            // Update.
            Debug.LogWarning("NPCCarManager.SpawnNPC e : " + ex.ToString());
        }
    }

    /// <summary>
    /// Oncoming counterpart of SpawnNPC. It uses ReverseInterval without a random offset,
    /// ReverseSpawnDistance both as the first spot and as the bound, only NPC1 cars, and lanes 0
    /// and 1.
    /// </summary>
    private void ReverseSpawnNPC()
    {
        if (!_start)
        {
            return;
        }

        try
        {
            float interVal = SpawnSetting.ReverseInterval;

            if (_reverseCreatedCars.Count > 0)
            {
                GameCar lastCar = _reverseCreatedCars[_reverseCreatedCars.Count - 1];
                float mileage = PlayerCar.RequestDistance(lastCar.GUID) + interVal;
                if (mileage > ReverseSpawnDistance || mileage < 0)
                {
                    return;
                }

                // Fills the reverse anchor that AddNPCCar reads when reverse is true.
                lastCar.RequestRaceway(interVal, out _reverseLastRacewayObj, out _reverseLastRacewayMileage);
            }
            else
            {
                PlayerCar.RequestRaceway(ReverseSpawnDistance, out _reverseLastRacewayObj, out _reverseLastRacewayMileage);
            }

            int laneIndex = -1;
            GameCar curCar = null;

            if (CacheCars.Count <= 0)
            {
                Debug.LogWarning("[NPCCarManager.ReverseSpawnNPC] CacheCars is null");
                return;
            }

            #region 逆向NPC 防连线
            {
                int og = UnityEngine.Random.Range(0, CacheCars.Count);
                curCar = CacheCars[og];
                CacheCars.RemoveAt(og);
            }
            // Keeps one remembered lane, so a new oncoming car never reuses the previous car's
            // lane. Example: memory [0] leaves only lane 1.
            while (_reverseLaneIndexMemory.Count > 1)
            {
                _reverseLaneIndexMemory.RemoveAt(0);
            }
            List<int> laneRandom = new List<int>();
            for (int i = 0; i < 2; ++i)
            {
                bool isMemory = false;

                for (int j = 0; j < _reverseLaneIndexMemory.Count; ++j)
                {
                    if (i == _reverseLaneIndexMemory[j])
                    {
                        isMemory = true;
                        break;
                    }
                }
                if (!isMemory)
                {
                    laneRandom.Add(i);
                }
            }
            laneIndex = laneRandom[UnityEngine.Random.Range(0, laneRandom.Count)];
            _reverseLaneIndexMemory.Add(laneIndex);
            if (_reverseLaneIndexMemory.Count > 1)
            {
                _reverseLaneIndexMemory.RemoveAt(0);
            }

            #endregion

            AddNPCCar(curCar, laneIndex, true);

            // Unlike SpawnNPC, the partner chance applies to every oncoming car, and the partner
            // takes the other oncoming lane at the same spot.
            if (UnityEngine.Random.Range(0, 100) < NpcDoublePercentage * 100)
            {
                if (CacheCars.Count <= 0)
                {
                    Debug.LogWarning("[NPCCarManager.ReverseSpawnNPC.CreateDoubleNPC] CacheCars is null");
                    return;
                }

                int ogTimer = UnityEngine.Random.Range(0, CacheCars.Count);
                GameCar curCarTimer = CacheCars[ogTimer];
                CacheCars.RemoveAt(ogTimer);

                if (curCar.Info.Status.LaneIndex == 0)
                {
                    //left 1
                    laneIndex = 1;
                }
                else
                {
                    //right 1
                    laneIndex = 0;
                }

                AddNPCCar(curCarTimer, laneIndex, true);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("NPCCarManager.SpawnNPC e : " + ex.ToString());
        }
    }

    /// <summary>
    /// Set by Start, ReStart and Continue, cleared by Pause and Reset; it gates spawning and
    /// switching, not recycling.
    /// </summary>
    private bool _start;

    /// <summary>
    /// Spot for the next same-direction car, written by SpawnNPC through RequestRaceway and read by
    /// AddNPCCar.
    /// </summary>
    RacewayObject _lastRacewayObj;
    float _lastRacewayMileage;

    /// <summary>
    /// Spot for the next oncoming car, written by ReverseSpawnNPC and read by AddNPCCar.
    /// </summary>
    RacewayObject _reverseLastRacewayObj;
    float _reverseLastRacewayMileage;

    /// <summary>
    /// Sets the shared template's DataName for the given type and queues a task that builds the car
    /// at (1000, -1000, 1000). Example: with 3 traffic names, index 4 takes name 4 % 3 = 1. NPC2
    /// cars always use the police car name.
    /// </summary>
    void CreateNPC(GameCar.ControllerType type, int index)
    {
        string carPath = "";
        carPath = "Car/NPCCar/";

        if (type == GameCar.ControllerType.NPC1)
        {
            int randomIndex = index % TrafficCarDataNames.Count;
            _templateSetting.DataName = TrafficCarDataNames[randomIndex];
        }
        else if (type == GameCar.ControllerType.NPC2)
        {
			_templateSetting.DataName = carPath + "NPC_Car_Police";
        }
        else if (type == GameCar.ControllerType.NPC3)
        {
            int randomIndex = index % AiCarDataNames.Count;

            _templateSetting.DataName = AiCarDataNames[randomIndex];
        }

        CreateNPCTask createCarTask = new CreateNPCTask(this._templateSetting, type, new Vector3(1000, -1000, 1000), Vector3.forward, delegate (GameCar car) {
            // A null car is not cached.
            if (car != null)
            {

                if(GameApp.Instance.CurPlatform == GameApp.Platform.iOS)
                {
                   car.CarObj.SetReflectionTexture(RefTexture);
                }

				// A completed car goes straight into the cache for its controller type, so it can
				// spawn once a spawner picks it.
				switch (car.CurCtrllerType)
                {
				    case GameCar.ControllerType.NPC1:
                        if (!NPCCarManager.Instance.CacheCars.Contains(car))
                        {
                            NPCCarManager.Instance.CacheCars.Add(car);
                        }
					break;
				    case GameCar.ControllerType.NPC2:
                        if (!NPCCarManager.Instance.CachePoliceCars.Contains(car))
                        {
                            NPCCarManager.Instance.CachePoliceCars.Add(car);
                        }
					break;
				    case GameCar.ControllerType.NPC3:
                        if (!NPCCarManager.Instance.CacheAICars.Contains(car))
                        {
                            NPCCarManager.Instance.CacheAICars.Add(car);
                        }
					break;
				}
            }
        });

        TaskMgr.AddTask(createCarTask);
    }

    /// <summary>
    /// Turns a cached car into a live one. It sets lane, direction and raceway spot, moves it to
    /// that lane's sample point, sets its speed by type, restores body, collider and children,
    /// starts it in CarRunState and lists it through AddNPC.
    /// </summary>
    void AddNPCCar(GameCar curCar, int laneIndex, bool reverse)
    {
        curCar.Info.Status.LaneIndex = laneIndex;
        curCar.Info.Status.Reverse = reverse;

        if (reverse)
        {
            curCar.Info.Status.CurRacewayObj = _reverseLastRacewayObj;
            curCar.Info.Status.CurRacewayMileage = _reverseLastRacewayMileage;
        }
        else
        {
            curCar.Info.Status.CurRacewayObj = _lastRacewayObj;
            curCar.Info.Status.CurRacewayMileage = _lastRacewayMileage;
        }

        // A car without a raceway takes the point from the same-direction anchor instead.
        SamplePoint sp = curCar.Info.Status.CurRacewayObj != null
            ? curCar.Info.Status.CurRacewayObj.GetPoint(laneIndex, curCar.Info.Status.CurRacewayMileage)
            : _lastRacewayObj.GetPoint(laneIndex, _lastRacewayMileage);
        curCar.CarObj.CarTransform.position = (sp.Position);
        curCar.CarObj.CarTransform.rotation = Quaternion.LookRotation(sp.Direction);

        CarController controller = curCar.GetCurController();
        if(controller != null)
        {
            // Clears controller flags that may remain from the car's previous run.
            controller._isHitMe = false;
            controller._isChangeLine = false;
        }

        // NPC1 cars get the traffic speed, NPC2 and NPC3 the AI speed and lane-change time, and
        // NPC2 also a Handling of 1.2.
        if(curCar.CurCtrllerType == GameCar.ControllerType.NPC1)
        {
            curCar.Info.Setting.Attr.SpeedMax = SpawnSetting.NpcTrafficSpeedMax;
        }
        else if(curCar.CurCtrllerType == GameCar.ControllerType.NPC2)
        {
            curCar.Info.Setting.Attr.Handling = 1.2f;
            ((CarNPC2Controller)curCar.GetCurController()).NpcAIChangeLaneTime = SpawnSetting.NpcAIChangeLaneTime;
            curCar.Info.Setting.Attr.SpeedMax = SpawnSetting.NpcAISpeedMax;
        }
        else if(curCar.CurCtrllerType == GameCar.ControllerType.NPC3)
        {
            ((CarNPC3Controller)curCar.GetCurController()).NpcAIChangeLaneTime = SpawnSetting.NpcAIChangeLaneTime;
            curCar.Info.Setting.Attr.SpeedMax = SpawnSetting.NpcAISpeedMax;
        }

        // Every oncoming car uses ReverseSpeedMax, replacing the type's speed set above.
        if (curCar.Info.Status.Reverse)
        {
            curCar.Info.Setting.Attr.SpeedMax = SpawnSetting.ReverseSpeedMax;
        }

        curCar.Info.Status.AttrBuff.HandlingAddtion = 0f;
        // The car starts at its full SpeedMax instead of accelerating from zero.
        curCar.Info.Status.Speed = curCar.Info.Setting.Attr.SpeedMax;

        // The body's collider is turned on as a trigger; a missing collider only logs a warning.
        BoxCollider boxCollider = curCar.CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = true;
            boxCollider.isTrigger = true;
        }
        else
        {
            Debug.LogWarning("Can't find BoxCollider !");
        }

        // Resets the body's local transform to (0, 0, PosZ), no rotation and unit scale, so a
        // reused car does not keep any offset from its last run.
        curCar.CarObj.BodyMeshRenderObj.parent.localPosition = new Vector3(0, 0, curCar.PosZ);
        curCar.CarObj.BodyMeshRenderObj.parent.localEulerAngles = Vector3.zero;
        curCar.CarObj.BodyMeshRenderObj.parent.localScale = Vector3.one;

        // Object.Destroy removes the Rigidbody at the end of the frame.
        GameObject.Destroy(curCar.CarObj.BodyMeshRenderObj.parent.GetComponent<Rigidbody>());

        // Both child paths must exist, or Find returns null and the call throws.
        curCar.CarObj.transform.Find("BodyMesh/WheelMeshs").gameObject.SetActive(true);

        curCar.CarObj.transform.Find("BodyMesh/EffectRoot").gameObject.SetActive(true);

        curCar.ToggleCollision(true);
        curCar.Start();
        // Pooled cars keep their GUID, so the player's OverTakeMemory is cleared when it already
        // lists this car.
        if(PlayerCar.StateMgr.OverTakeMemory.Contains(curCar.GUID)) {
            PlayerCar.StateMgr.OverTakeMemory.Clear();
        }

		curCar.StateMgr.ChangeState("CarRunState");

        curCar.IsStart = true;
        curCar.CarObj.transform.Find("BodyMesh").gameObject.SetActive(true);

        curCar.ToggleFrontLight(false);

        // With IntervalRandomProb 0 this range is (0, 0) and the offset is 0.
        float cal = IntervalRandomProb * SpawnSetting.ReverseInterval;
        _reverseIntervalRandomOffset = UnityEngine.Random.Range(-cal, cal);
		
		// The reverse flag picks _reverseCreatedCars or _createdCars.
		Instance.AddNPC(curCar, reverse);
    }
}

/// <summary>
/// Task that loads an asset bundle by data name and marks its request done, with progress 1, when
/// the load callback runs.
/// </summary>
class PreloadCarTask : Task
{
    public string CarDataName = "";
    public PreloadCarTask(string carDataName)
    {
        CarDataName = carDataName;
    }

    /// <summary>
    /// Two preload tasks are equal when they name the same data.
    /// </summary>
    public override bool Equals(object obj)
    {
        PreloadCarTask task = (obj as PreloadCarTask);
        return (task.CarDataName == CarDataName);
    }
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override void Start()
    {
        // The task passes itself as the async state, so the callback can find its Request.
        Root.Instance.AssetMgr.LoadBundleAsync(CarDataName, delegate(LoadObjectResult lor)
        {
            PreloadCarTask task = (PreloadCarTask)lor.AsyncState;
            if (task != null)
            {
                task.Request.Progress = 1f;
                task.Request.IsDone = true;
            }
        }, this);

        base.Start();
    }
}

/// <summary>
/// Task that builds one NPC car through GameCarManager under a GUID of its own. The creation
/// callback hands the car to CompletedHander and sets a flag, and Update then marks the request
/// done.
/// </summary>
class CreateNPCTask : Task
{
    public string GUID;
    public Action<GameCar> CompletedHander;
    private GameCarSetting _templateSetting;
    private GameCar.ControllerType _ctrllerType;
    private Vector3 _position;
    private Vector3 _direction;

    private bool _isCompleted;

    public CreateNPCTask(GameCarSetting templateSetting, GameCar.ControllerType ctrllerType, Vector3 position, Vector3 direction, Action<GameCar> onCompleted)
        : base()
    {
        // Copies the template, so later changes to the shared template's DataName do not reach
        // this task.
        _templateSetting = new GameCarSetting(templateSetting);
        _ctrllerType = ctrllerType;
        _position = position;
        _direction = direction;
        CompletedHander = onCompleted;
        // A fresh GUID per task; GameCarManager registers the car under it, and the callback
        // matches on it.
        GUID = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Two creation tasks are equal when their GUIDs match.
    /// </summary>
    public override bool Equals(object obj)
    {
        CreateNPCTask task = (obj as CreateNPCTask);
        return (task.GUID == GUID);
    }
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override void Start()
    {
        base.Start();

        _isCompleted = false;

        // The car is created with NpcRuntimeRoot as its root; the recycle paths pool only cars
        // whose parent is named NPC_Runtime.
        GameCarManager.Instance.CreateCar(GUID, _templateSetting,
            _ctrllerType, NPCCarManager.Instance.NpcRuntimeRoot, _position, _direction,
            delegate(AsyncResult ar)
            {
                // Acts only on the callback for this task's GUID, then fetches the registered car
                // by that GUID for CompletedHander.
                if ((string)ar.Param == GUID)
                {
                    GameCar car = GameCarManager.Instance.GetCar(GUID);
                    if (CompletedHander != null)
                        CompletedHander(car);

                    _isCompleted = true;
                }
            });
    }
    public override void Update()
    {
        base.Update();

        // The request is marked done from Update, on the step after the callback set the flag.
        if (_isCompleted)
        {
            Request.IsDone = true;
        }
    }
}

/// <summary>
/// Debug marker for a spawn spot. It creates a green gizmo object at a lane point of a raceway, and
/// Update moves that object along the lane at Speed, forward or backward.
/// </summary>
public class SpawnNPCInfo
{
    public CarSetting TemplateSetting;
    public GameCar.ControllerType CtrllerType = GameCar.ControllerType.MAX;
    public int LaneIndex;
    public RacewayObject RacewayObj;
    public float RacewayMileage;
    public bool Reverse;
    public float Speed;

    private int RacewayMileageIndex;
    private Vector3 _endDirectin = Vector3.zero;

    private GameObject _spGo;

    public SpawnNPCInfo(CarSetting setting, GameCar.ControllerType ctrllerType,
        int laneIndex, RacewayObject racewayObj, float racewayMileage, bool reverse, float speed)
    {
        // Keeps a copy of the setting passed in.
        TemplateSetting = new CarSetting(setting);
        CtrllerType = ctrllerType;
        LaneIndex = laneIndex;
        RacewayObj = racewayObj;
        RacewayMileage = racewayMileage;
        Reverse = reverse;
        Speed = speed;

        Transform noParent = null;
        // The name is built from the raceway's parent and grandparent names plus the mileage, so
        // RacewayObj needs both ancestors.
        _spGo = Utility.Instance.CreateGameObject(noParent, "SP_NPC[" + RacewayObj.transform.parent.parent.name + "-" + RacewayObj.transform.parent.name
            + "] " + RacewayMileage);
        SamplePoint sp = RacewayObj.GetPoint(LaneIndex, RacewayMileage);
        _spGo.transform.position = sp.Position;
        PointObject po = _spGo.AddComponent<PointObject>();
        po.ShowGizmos = true;
        po.GizmosSize = 4f;
        po.GizmosColor = Color.green;
    }

    public void Update()
    {
        // Converts km/h to metres per frame. Example: 72 km/h is 20 m/s, and at deltaTime 0.02 the
        // step is 0.4.
        float distance = Speed / 3.6f * Time.deltaTime;

        SamplePoint sp = CalCurvePoint(distance);
        // A null point leaves the marker where it is.
        if (sp != null)
            _spGo.transform.position = sp.Position;
    }

    /// <summary>
    /// Moves the mileage by the step in the travel direction and hops to the neighbouring raceway
    /// at an end. Example: 99.8 + 0.4 on a 100-long raceway passes the end and restarts at 0 on the
    /// next one, dropping the 0.2 overshoot.
    /// </summary>
    private SamplePoint CalCurvePoint(float distance)
    {
        if (!Reverse)
            RacewayMileage += distance;
        else
            RacewayMileage -= distance;

        if (RacewayMileage >= RacewayObj.TotalMileage)
        {
            RacewayObj = RacewayObj.NextRacewayObject;
            RacewayMileage = 0;
        }
        else if (RacewayMileage < 0)
        {
            RacewayObj = RacewayObj.LastRacewayObject;
            // Going backwards past 0 lands at the end of the previous raceway, or at 0 when there
            // is none.
            RacewayMileage = RacewayObj != null ? RacewayObj.TotalMileage : 0;
        }

        if (RacewayObj == null)
            return null;

        // Index of the sample point at or before the mileage, floored at 0.
        RacewayMileageIndex = RacewayObj.MileageRuler.GetNextSamplePointIndex(RacewayMileage) - 1;
        if (RacewayMileageIndex < 0)
            RacewayMileageIndex = 0;

        SamplePoint sp = RacewayObj.GetPoint(LaneIndex, RacewayMileage);
        // On the second-to-last segment the direction is stored, and on the last segment that
        // stored direction replaces the sampled one.
        if (RacewayMileageIndex + 1 == RacewayObj.MileageRuler.LaneSamplePoints.Length - 2)
        {
            _endDirectin = sp.Direction;
        }
        else if (RacewayMileageIndex + 1 == RacewayObj.MileageRuler.LaneSamplePoints.Length - 1)
        {
            sp.Direction = _endDirectin;
        }

        return sp;
    }
}
