/*
 * Builds a looping race track out of scene blocks listed in a config, loading and unloading the
 * scenes those blocks live in and placing pass-point markers along it. Init trims the config,
 * queues async scene loads on a TaskManager, then a callback task creates the marker pools and
 * calls ReStart, which lays out the first blocks end to end. After Start, each time the player car
 * leaves a raceway, OnOutOfRaceway appends a block, drops the oldest, and swaps loaded scenes to
 * follow a preload window. Scenes are indexed in _areas by area name, then scene name, then block
 * name, and Update must be called each frame to run the queued tasks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// 场景（赛道）管理，管理场景加载，区域模块创建，输赢点位创建及更新
/// </summary>
public class AreaManager
{
    public Action<string, RacewayObject> OutOfRacewayHander;
    public Action<BlockObject> BlockChangedHander;
    public Action<string, SceneSetting> SceneSettingUpdateHander;
    /// <summary>
    /// Only OnOutOfRaceway calls carrying this id advance the block index and move the preload
    /// window; other cars only reach the handler.
    /// </summary>
    public static string PlayerCarGUID = "PlayerCar";
    public float TotalMileage = 0f;                                                 // 总路程
    /// <summary>
    /// Size of the lookahead window: scenes named by config rows up to this far past the current
    /// block index are loaded ahead of time.
    /// </summary>
    public int PreLoadSceneBlockCount = 5;                                          // 预加载场景格子
    /// <summary>
    /// ReStart lays out this many blocks; AddBlock itself keeps at most three in use by its own
    /// literal check.
    /// </summary>
    public int UsingBlockCountMax = 3;                                              // 实际占用ram场景格子
    public List<BlockObject> UsingBlocks = new List<BlockObject>();                 // 实际运算中的格子，必须少于UsingBlockCountMax
    private string PassPoint_Null_DataName = "Effect/FX_PassPoint_Null";
    private string PassPoint_Check_DataName = "Effect/FX_PassPoint_Check";
    private string PassPoint_Terminal_DataName = "Effect/FX_PassPoint_Terminal";
    /// <summary>
    /// Distance from the last placed pass point (or the negative start offset) to the end of the
    /// newest block; AddPassPoint reads and advances it.
    /// </summary>
    private float _currentMileage = 0f;
    private List<PassPointInfo> _passPointInfoList = new List<PassPointInfo>();     // 输赢点列表
    /// <summary>
    /// Each non-empty row names a block as scene/block, the area being the text before the first
    /// '_'; for "City_01/Block_3" the area is "City", the scene "City_01", the block "Block_3".
    /// Empty rows stand for a random unused block of the current area.
    /// </summary>
    private List<string> _sceneBlockCfg;
    private int _sceneBlockCfgRowCount;
    /// <summary>
    /// Counts raceways the player car has left since ReStart; it is never wrapped here, and it also
    /// drives the preload window.
    /// </summary>
    private int _curSceneBlockIndex = 0;
    /// <summary>
    /// Index into _passPointInfoList of the next pass point to place; AddPassPoint clamps it to the
    /// last entry once it runs past the end.
    /// </summary>
    private int _curPassIndex = 0;
    private TaskManager _taskMgr = new TaskManager();
    private Action _onCompleted;
    /// <summary>
    /// Pass points are only placed for blocks added while this is true, that is, after Start.
    /// </summary>
    private bool _start = false;
    public bool IsInit = false;
    private Dictionary<string, AreaData> _areas = new Dictionary<string, AreaData>();
    /// <summary>
    /// Parking spot for unused blocks; RemoveBlock and new-area registration raise it by
    /// _hidePosOffset so parked blocks stack apart instead of overlapping.
    /// </summary>
    private Vector3 _hidePos = new Vector3(1000, 1000, 1000);
    private Vector3 _hidePosOffset = new Vector3(0, 100, 0);
    private List<string> _loadedScenes = new List<string>();
    /// <summary>
    /// Area of the last named block AddBlock placed; empty config rows pick a random block from
    /// this area.
    /// </summary>
    private string _curAreaName = "";
    /// <summary>
    /// The first raceway exit only bumps the index; block swapping starts once the index passes
    /// this value.
    /// </summary>
    private int initAddBlockIndex = 1;
    private static AreaManager _instance = null;
    /// <summary>
    /// Created on first access and shared by every caller.
    /// </summary>
    public static AreaManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AreaManager();
            }
            return _instance;
        }
    }
    /// <summary>
    /// Update does nothing until this has run; onCompleted fires from OnInitCompleted, after the
    /// marker pools exist and ReStart has laid out the first blocks.
    /// </summary>
    public void Init(List<string> sceneBlockCfg, List<PassPointInfo> passPointInfoList, Action onCompleted)
    {
        Reset();
        _sceneBlockCfg = sceneBlockCfg;
        _sceneBlockCfgRowCount = _sceneBlockCfg.Count;
        // Strips trailing empty rows so the block index wraps at the last real block:
        // ["A_1/Block_1", "", ""] leaves one row and a row count of 1. Empty rows in the middle
        // stay.
        for (int i = _sceneBlockCfg.Count - 1; i >= 0; i--)
        {
            if (!string.IsNullOrEmpty(_sceneBlockCfg[i]))
            {
                break;
            }
            _sceneBlockCfg.RemoveAt(i);
            _sceneBlockCfgRowCount--;
        }
        _passPointInfoList = passPointInfoList;
        _onCompleted = onCompleted;
        // Scene loads are queued before the callback task, whose ReStart needs the scenes
        // registered in _areas to find its blocks.
        PreLoadScenes();
        CallbackTask callbackTask = new CallbackTask();
        callbackTask.CallbackHander += OnInitCompleted;
        _taskMgr.AddTask(callbackTask);
        _taskMgr.Start();
        IsInit = true;
    }
    public void Reset()
    {
        // Clear empties the list object handed to the previous Init, since Init keeps that
        // reference rather than a copy.
        if (_sceneBlockCfg != null)
        {
            _sceneBlockCfg.Clear();
        }
        for (int i = UsingBlocks.Count - 1; i >= 0; i--)
        {
            if (UsingBlocks[i] != null)
            {
                // Blocks in use are parked off-track, not destroyed.
                UsingBlocks[i].transform.position = _hidePos;
            }
            UsingBlocks.RemoveAt(i);
        }
        _curSceneBlockIndex = 0;
        _curPassIndex = 0;
        IsInit = false;
        _taskMgr.Stop();
        // the loaded scenes are forgotten below, so they go too, and Init loads them again
        foreach (AreaData area in _areas.Values)
        {
            foreach (SceneData scene in area.Scenes.Values)
            {
                GameObject.Destroy(scene.SceneObj.gameObject);
            }
        }
        _loadedScenes.Clear();
        _areas.Clear();
        TotalMileage = 0f;
        _currentMileage = 0f;
        _onCompleted = null;
        // The pools are destroyed so OnInitCompleted can create them afresh on the next Init.
        PoolManager.DestoryPool(PassPoint_Null_DataName);
        PoolManager.DestoryPool(PassPoint_Check_DataName);
        PoolManager.DestoryPool(PassPoint_Terminal_DataName);
        IsInit = false;
        _start = false;
    }
    /// <summary>
    /// Both counters begin at minus mileage, so the first pass point lands mileage units further
    /// along the blocks than its listed Mileage. Blocks already laid out by ReStart get their pass
    /// points here in track order, because AddBlockImpl only places them once _start is true.
    /// </summary>
    public void Start(RacewayObject racewayObj, float mileage)
    {
        _start = true;
        _currentMileage = -mileage;
        TotalMileage = -mileage;
        for (int i = 0; i < UsingBlocks.Count; i++)
        {
            AddPassPoint(UsingBlocks[i]);
        }
    }
    /// <summary>
    /// Lays out a fresh run without pass points: removes every block, adds UsingBlockCountMax
    /// blocks starting at config row 0, and applies the first block's scene lighting. Start must
    /// follow for pass points to appear.
    /// </summary>
    public void ReStart()
    {
        _start = false;
        _curSceneBlockIndex = 0;
        _curPassIndex = 0;
        TotalMileage = 0f;
        _currentMileage = 0f;
        while (UsingBlocks.Count > 0)
        {
            RemoveBlock();
        }
        for (int i = 0; i < UsingBlockCountMax; i++)
        {
            AddBlock(i);
        }
        UpdateSceneSetting(null, UsingBlocks[0]);
    }
    /// <summary>
    /// Each Return method hands a marker back to the pool of its own prefab path; RemoveBlock picks
    /// the method by the marker object's name.
    /// </summary>
    public void ReturnPassPointNullToPool(GameObject obj)
    {
        PoolManager.ReturnObjectToPool(PassPoint_Null_DataName, obj);
    }
    public void ReturnPassPointCheckToPool(GameObject obj)
    {
        PoolManager.ReturnObjectToPool(PassPoint_Check_DataName, obj);
    }
    public void ReturnPassPointTerminalToPool(GameObject obj)
    {
        PoolManager.ReturnObjectToPool(PassPoint_Terminal_DataName, obj);
    }
    /// <summary>
    /// Ticks the queued scene and callback tasks; does nothing between Reset and the next Init.
    /// </summary>
    public void Update()
    {
        if (!IsInit)
        {
            return;
        }
        _taskMgr.Update();
    }
    /// <summary>
    /// Returns null when index is at or past the count of blocks in use; index 0 is the oldest
    /// block.
    /// </summary>
    public BlockObject GetBlock(int index)
    {
        BlockObject result = null;
        if (index < UsingBlocks.Count)
        {
            result = UsingBlocks[index];
        }
        return result;
    }
    /// <summary>
    /// Switches lighting from lastBo's scene to nextBo's. Lights objects are only turned on off
    /// Windows, matching OnSceneCreated, which turns them off at load on those platforms; the
    /// handler receives the scene root's name.
    /// </summary>
    public void UpdateSceneSetting(BlockObject lastBo, BlockObject nextBo)
    {
        if (lastBo != null && lastBo.ParentSceneSetting != null)
        {
            if (lastBo.ParentSceneSetting.LightsObj != null)
            {
                lastBo.ParentSceneSetting.LightsObj.gameObject.SetActive(false);
            }
        }
        if (nextBo != null && nextBo.ParentSceneSetting != null)
        {
            nextBo.ParentSceneSetting.LoadRenderSettings();
            if (GameApp.Instance.CurPlatform != GameApp.Platform.Windows)
            {
                if (nextBo.ParentSceneSetting.LightsObj != null)
                {
                    nextBo.ParentSceneSetting.LightsObj.gameObject.SetActive(true);
                }
            }
            if (SceneSettingUpdateHander != null)
            {
                SceneSettingUpdateHander(nextBo.ParentSceneSetting.gameObject.name, nextBo.ParentSceneSetting);
            }
        }
    }
    /// <summary>
    /// Runs on every raceway exit. For the player car it advances _curSceneBlockIndex, appends
    /// config row _curSceneBlockIndex + 1 and shifts the preload window; the handler is then called
    /// for every car.
    /// </summary>
    public void OnOutOfRaceway(string carGUID, RacewayObject racewayObj)
    {
        if (carGUID == PlayerCarGUID)
        {
            _curSceneBlockIndex++;
            if (_curSceneBlockIndex > initAddBlockIndex)                // block 脱一个格子，加下个格子
            {
                // Trace after ReStart laid out rows 0 to 2: the second exit makes the index 2,
                // adds row 3, and AddBlock drops row 0.
                AddBlock(_curSceneBlockIndex + 1);
                // With the defaults 5 and 1, index 2 gives preLoadIndex 6, the row whose scene is
                // loaded below after wrapping.
                int preLoadIndex = PreLoadSceneBlockCount + _curSceneBlockIndex - initAddBlockIndex;    // 下个预加载场景的index
                string curSceneName = racewayObj.ParentBlock.transform.parent.name;
                // The scenes of the raceway being left and of the next raceway are never unloaded
                // here.
                string nextSceneName = racewayObj.NextRacewayObject != null ? racewayObj.NextRacewayObject.ParentBlock.transform.parent.name : "";
                List<string> scenesToUnload = new List<string>();
                for (int i = 0; i < _loadedScenes.Count; i++)
                {
                    string loadedSceneName = _loadedScenes[i];
                    // When this becomes true the scene is left loaded; it is queued for unloading
                    // only if it stays false and is neither the current nor the next raceway's
                    // scene.
                    bool needUnload = false;

                    #region 与上次预加载场景有交叉的不卸载
                    // The window runs from the row before the current index up to preLoadIndex;
                    // when preLoadIndex passes the list end, preIndex is how far it wrapped. With
                    // 8 rows and index 5, preLoadIndex is 9 and preIndex 1, so rows 4 to 7 are
                    // checked here and row 0 in the wrapped loop below.
                    int preIndex = preLoadIndex - _sceneBlockCfg.Count;
                    int end = preIndex >= 0 ? _sceneBlockCfg.Count : preLoadIndex;
                    for (int j = _curSceneBlockIndex - 1; j < end; j++)
                    {
                        string sceneName = _sceneBlockCfg[j];
                        if (!string.IsNullOrEmpty(sceneName))
                        {
                            // Compares the text before the first '/' with the loaded name; a row
                            // without '/' makes Substring throw.
                            if (sceneName.Substring(0, sceneName.IndexOf('/')).Trim() == loadedSceneName)
                            {
                                needUnload = true;
                                break;
                            }
                        }
                    }
                    if (preIndex > 0)
                    {
                        int toIndex = preIndex > _sceneBlockCfg.Count ? _sceneBlockCfg.Count : preIndex;
                        for (int j = 0; j < toIndex; j++)
                        {
                            string sceneName = _sceneBlockCfg[j];
                            if (!string.IsNullOrEmpty(sceneName))
                            {
                                if (sceneName.Substring(0, sceneName.IndexOf('/')).Trim() == loadedSceneName)
                                {
                                    needUnload = true;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion

                    #region 与当前场景有交叉的不卸载
                    if (!needUnload)
                    {
                        if (loadedSceneName != curSceneName && loadedSceneName != nextSceneName)
                        {
                            scenesToUnload.Add(loadedSceneName);
                        }
                    }
                    #endregion
                }
                // Unloading happens after the scan so _loadedScenes isn't modified while it is
                // iterated.
                for (int i = 0; i < scenesToUnload.Count; i++)
                {
                    UnloadScene(scenesToUnload[i]);
                    _loadedScenes.Remove(scenesToUnload[i]);
                }
                preLoadIndex %= _sceneBlockCfg.Count;       // the block list loops, as AddBlock does
                if (preLoadIndex < _sceneBlockCfg.Count)
                {
                    string sceneName = _sceneBlockCfg[preLoadIndex];
                    if (!string.IsNullOrEmpty(sceneName))
                    {
                        // Loads the scene part of the row, cut at the last '/'; an empty row
                        // passes through and LoadScene ignores it.
                        sceneName = sceneName.Substring(0, sceneName.LastIndexOf('/'));
                    }
                    LoadScene(sceneName);
                }
            }
        }
        if (OutOfRacewayHander != null)
        {
            OutOfRacewayHander(carGUID, racewayObj);
        }
    }
    /// <summary>
    /// Queues loads for the distinct scenes of rows 0 through min(PreLoadSceneBlockCount, rows -
    /// 1); with the default 5 and 10 rows that is rows 0 to 5.
    /// </summary>
    private void PreLoadScenes()
    {
        List<string> loadScene = new List<string>();
        int maxIndex = PreLoadSceneBlockCount < _sceneBlockCfgRowCount - 1 ? PreLoadSceneBlockCount : _sceneBlockCfgRowCount - 1;
        for (int i = 0; i <= maxIndex; i++)
        {
            if (!string.IsNullOrEmpty(_sceneBlockCfg[i]))
            {
                string sceneName = _sceneBlockCfg[i].Substring(0, _sceneBlockCfg[i].LastIndexOf('/'));
                if (!loadScene.Contains(sceneName))
                {
                    loadScene.Add(sceneName);
                }
            }
        }
        for (int i = 0; i < loadScene.Count; i++)
        {
            LoadScene(loadScene[i]);
        }
    }
    /// <summary>
    /// Queues an async load unless the scene is already registered under its area; the name must
    /// contain '_' for the area split.
    /// </summary>
    private void LoadScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }
        string areaName = sceneName.Substring(0, sceneName.IndexOf('_'));
        if (_areas.ContainsKey(areaName))
        {
            if (_areas[areaName].Scenes.ContainsKey(sceneName))
            {
                if (_areas[areaName].Scenes[sceneName] != null)
                {
                    return;
                }
            }
        }
        CreateSceneTask createSceneTask = new CreateSceneTask(sceneName);
        createSceneTask.SceneCreatedHander += OnSceneCreated;
        _taskMgr.AddTask(createSceneTask);
    }
    /// <summary>
    /// Queues the scene root's destruction and drops it from its area at once, so AddBlock and
    /// LoadScene stop seeing it before the task runs. The caller removes the name from
    /// _loadedScenes.
    /// </summary>
    public void UnloadScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }
        string areaName = sceneName.Substring(0, sceneName.IndexOf('_'));
        if (_areas.ContainsKey(areaName))
        {
            if (_areas[areaName].Scenes.ContainsKey(sceneName))
            {
                if (_areas[areaName].Scenes[sceneName] != null)
                {
                    DestroySceneTask destroySceneTask = new DestroySceneTask(_areas[areaName].Scenes[sceneName].SceneObj);
                    _taskMgr.AddTask(destroySceneTask);
                    _areas[areaName].Scenes.Remove(sceneName);
                }
            }
        }
    }
    /// <summary>
    /// Places config row sceneBlockIndex, wrapped by the row count so the track loops, after the
    /// last block in use. With more than two blocks in use the oldest is removed first, so at most
    /// three stay in use whatever UsingBlockCountMax holds.
    /// </summary>
    private void AddBlock(int sceneBlockIndex)
    {
        if (UsingBlocks.Count > 2)
        {
            RemoveBlock();
        }
        sceneBlockIndex = sceneBlockIndex % _sceneBlockCfgRowCount;
        string sceneBlockName = _sceneBlockCfg[sceneBlockIndex];
        if (string.IsNullOrEmpty(sceneBlockName))
        {
            // An empty row picks a random block from the loaded scenes of _curAreaName that isn't
            // already in use; with none free, nothing is added.
            AreaData curArea = _areas[_curAreaName];
            List<Transform> unusingBlockList = new List<Transform>();
            foreach (var scene in curArea.Scenes)
            {
                foreach (var block in scene.Value.Blocks)
                {
                    BlockObject bo = block.Value.GetComponent<BlockObject>();
                    if (!UsingBlocks.Contains(bo))
                    {
                        unusingBlockList.Add(block.Value);
                    }
                }
            }
            if (unusingBlockList.Count == 0)
            {
                return;
            }
            Transform theBlock = unusingBlockList[UnityEngine.Random.Range(0, unusingBlockList.Count)];
            AddBlockImpl(theBlock);
        }
        else
        {
            string areaName = sceneBlockName.Substring(0, sceneBlockName.IndexOf('_'));
            areaName = areaName.Trim();
            string sceneName = sceneBlockName.Substring(0, sceneBlockName.IndexOf('/'));
            sceneName = sceneName.Trim();
            string blockName = sceneBlockName.Substring(sceneBlockName.IndexOf('/') + 1);
            blockName = blockName.Trim();
            // A row whose scene isn't loaded yet, or whose block is missing, is skipped with a
            // warning, leaving the chain one block short.
            if (!_areas.ContainsKey(areaName) || !_areas[areaName].Scenes.ContainsKey(sceneName) || !_areas[areaName].Scenes[sceneName].Blocks.ContainsKey(blockName))
            {
                Debug.LogWarning("[AreaManager.AddBlock]There is no block : " + sceneBlockName);
                return;
            }
            Transform newBlock = _areas[areaName].Scenes[sceneName].Blocks[blockName];
            AddBlockImpl(newBlock);
            // Only named rows update the current area, so empty rows keep drawing from the last
            // named area.
            _curAreaName = areaName;
        }
    }
    /// <summary>
    /// Removes the oldest block: unlinks its raceway on both sides, parks it at a freshly raised
    /// hide position, and returns its pass-point markers to their pools.
    /// </summary>
    private void RemoveBlock()
    {
        if (UsingBlocks.Count > 0)
        {
            BlockObject oldBlock = UsingBlocks[0];
            oldBlock.RacewayObj.LastRacewayObject = null;
            oldBlock.RacewayObj.NextRacewayObject = null;
            _hidePos += _hidePosOffset;
            UsingBlocks[0].transform.position = _hidePos;
            if (UsingBlocks.Count > 1)
            {
                UsingBlocks[1].RacewayObj.LastRacewayObject = null;
            }
            UsingBlocks.RemoveAt(0);
            // Markers are matched by their trimmed object name; the container is destroyed so
            // AddPassPoint creates a new one if the block is reused.
            Transform passPoint = oldBlock.transform.Find("PassPoint");
            if (passPoint != null)
            {
                for (int j = 0; j < passPoint.childCount; j++)
                {
                    GameObject child = passPoint.GetChild(j).gameObject;
                    string childName = child.name.Trim();
                    if (childName == "FX_PassPoint_Null")
                    {
                        ReturnPassPointNullToPool(child);
                    }
                    else if (childName == "FX_PassPoint_Check")
                    {
                        ReturnPassPointCheckToPool(child);
                    }
                    else if (childName == "FX_PassPoint_Terminal")
                    {
                        ReturnPassPointTerminalToPool(child);
                    }
                }
                MonoBehaviour.DestroyImmediate(passPoint.gameObject);
            }
        }
    }
    /// <summary>
    /// Registers a loaded scene's root: every child whose name starts with "Block_" is indexed by
    /// name and parked at _hidePos. A null root, meaning no object was found by the scene's name,
    /// is ignored.
    /// </summary>
    private void OnSceneCreated(string sceneName, Transform sceneObj)
    {
        if (sceneObj == null)       // 场景根节点未找到
        {
            return;
        }
        string areaName = sceneName.Substring(0, sceneName.IndexOf('_'));
        // Off Windows, scene lights start off; UpdateSceneSetting turns on only those of the
        // active block's scene.
        if (GameApp.Instance.CurPlatform != GameApp.Platform.Windows)
        {
            SceneSetting ss = sceneObj.GetComponent<SceneSetting>();
            if (ss != null)
            {
                if (ss.LightsObj != null)
                {
                    ss.LightsObj.gameObject.SetActive(false);
                }
            }
        }
        if (_areas.ContainsKey(areaName))
        {
            #region area中已经包含该区域
            // For a tunnel scene the root's first child becomes the area's exit block, kept from
            // the first tunnel registered.
            if (sceneName.EndsWith("_Tunnel"))
            {
                if (_areas[areaName].ExitBlockObj == null)
                {
                    _areas[areaName].ExitBlockObj = sceneObj.GetChild(0);
                }
            }
            // A scene registered again only adds blocks not indexed yet, stripping a "
            // (UnityEngine.Transform)" suffix from their names, and isn't added to _loadedScenes a
            // second time.
            if (_areas[areaName].Scenes.ContainsKey(sceneName))
            {
                // 更新scene中不执行加载的Block
                for (int i = 0; i < sceneObj.childCount; i++)
                {
                    Transform block = sceneObj.GetChild(i);
                    if (block.name.StartsWith("Block_") && !_areas[areaName].Scenes[sceneName].Blocks.ContainsKey(block.name))
                    {
                        if (block.name.EndsWith(" (UnityEngine.Transform)"))
                        {
                            block.name = block.name.Replace(" (UnityEngine.Transform)", "");
                        }
                        _areas[areaName].Scenes[sceneName].Blocks[block.name] = block;
                        block.position = _hidePos;
                    }
                }
                return;
            }
            #endregion            
            #region 无scene，增加
            SceneData sceneData = new SceneData();
            sceneData.Name = sceneName;
            sceneData.SceneObj = sceneObj;
            for (int i = 0; i < sceneObj.childCount; i++)
            {
                Transform block = sceneObj.GetChild(i);
                if (block.name.StartsWith("Block_"))
                {
                    sceneData.Blocks[block.name] = block;
                    block.position = _hidePos;
                }
            }
            _areas[areaName].Scenes[sceneData.Name] = sceneData;
            _loadedScenes.Add(sceneData.Name);
            #endregion
        }
        else
        {
            #region 无area，参数区域及scene
            AreaData areaData = new AreaData();
            areaData.Name = areaName;
            if (sceneName.EndsWith("_Tunnel"))
            {
                areaData.ExitBlockObj = sceneObj.GetChild(0);
            }
            SceneData sceneData = new SceneData();
            sceneData.Name = sceneName;
            sceneData.SceneObj = sceneObj;
            for (int i = 0; i < sceneObj.childCount; i++)
            {
                Transform block = sceneObj.GetChild(i);
                if (block.name.StartsWith("Block_"))
                {
                    sceneData.Blocks[block.name] = block;
                    block.position = _hidePos;
                }
                // In a new area the hide position rises after each child, so those blocks stack
                // apart; the existing-area branches leave it unchanged.
                _hidePos += _hidePosOffset;
            }
            areaData.Scenes[sceneData.Name] = sceneData;
            _loadedScenes.Add(sceneData.Name);
            _areas[areaData.Name] = areaData;
            #endregion
        }
    }
    /// <summary>
    /// Creates the Null, Check and Terminal pools of 4, 6 and 4 markers one after another, each
    /// inside the previous one's completion callback, then runs ReStart and the Init callback.
    /// </summary>
    private void OnInitCompleted()
    {
        PoolManager.CreatePool(PassPoint_Null_DataName, 4, delegate ()
             { PoolManager.CreatePool(PassPoint_Check_DataName, 6, delegate () 
                 { PoolManager.CreatePool(PassPoint_Terminal_DataName, 4, delegate () 
                     {
                        ReStart();
                        if (_onCompleted != null) 
                        { 
                            _onCompleted(); 
                        } 
                     }); 
                 }); 
             });
    }
    /// <summary>
    /// The first block goes at the origin; each later one is placed at the previous block's
    /// EndPoint facing its forward direction, so blocks join end to end. The raceways are then
    /// linked both ways, after BlockChangedHander has already fired.
    /// </summary>
    private void AddBlockImpl(Transform newBlock)
    {
        if (UsingBlocks.Count == 0)
        {
            newBlock.position = Vector3.zero;
            newBlock.localEulerAngles = Vector3.zero;
        }
        else
        {
            newBlock.position = UsingBlocks[UsingBlocks.Count - 1].EndPoint.position;
            newBlock.rotation = Quaternion.LookRotation(UsingBlocks[UsingBlocks.Count - 1].EndPoint.forward);
        }
        BlockObject newBlockObj = newBlock.GetComponent<BlockObject>();
        if (newBlockObj == null)
        {
            newBlockObj = newBlock.gameObject.AddComponent<BlockObject>();
        }
        newBlockObj.Init();
        UsingBlocks.Add(newBlockObj);
        if (BlockChangedHander != null)
        {
            BlockChangedHander(newBlockObj);
        }
        BlockObject lastBlock = UsingBlocks.Count > 1 ? UsingBlocks[UsingBlocks.Count - 2] : null;
        if (lastBlock != null)
        {
            lastBlock.RacewayObj.NextRacewayObject = newBlockObj.RacewayObj;
            newBlockObj.RacewayObj.LastRacewayObject = lastBlock.RacewayObj;
        }
        newBlockObj.ToggleSceneHide(false);
        if (_start)
        {
            AddPassPoint(newBlockObj);
        }
    }
    /// <summary>
    /// Places at most one pass point per block. A point lies in this block when _currentMileage
    /// plus the block length reaches its Mileage, each Mileage counting from the previous point.
    /// Example: points 100 then 120, blocks 80 long, start 0: block 1 only adds 80; block 2 gets
    /// point 0 at 100 - 80 = 20 and leaves 60; block 3 gets point 1 at 120 - 60 = 60.
    /// </summary>
    private void AddPassPoint(BlockObject bo)
    {
        // Past the end of the list the last entry is reused.
        int index = _curPassIndex < _passPointInfoList.Count ? _curPassIndex : _passPointInfoList.Count - 1;
        if (bo.RacewayObj.TotalMileage + _currentMileage >= _passPointInfoList[index].Mileage)
        {
            float mileage = _passPointInfoList[index].Mileage - _currentMileage;
            if (mileage > 0 && mileage <= bo.RacewayObj.TotalMileage)
            {
                // Markers show the type of the point after the one being placed, wrapping to the
                // first entry after the last.
                int nextPassIndex = (_curPassIndex + 1) % _passPointInfoList.Count;
                PassPointInfo nextPoint = _passPointInfoList[nextPassIndex];
                // Lanes 0/1 and 2/3 give edge points; each marker sits midway between a pair, 2.5
                // units up, facing against the averaged sample direction.
                SamplePoint lane0Left = bo.RacewayObj.GetPoint(0, mileage);
                SamplePoint lane0Right = bo.RacewayObj.GetPoint(1, mileage);
                Vector3 lane0Point = Vector3.Lerp(lane0Left.Position, lane0Right.Position, 0.5f);
                Vector3 lane0Dir = -Vector3.Lerp(lane0Left.Direction, lane0Right.Direction, 0.5f);
                SamplePoint lane1Left = bo.RacewayObj.GetPoint(2, mileage);
                SamplePoint lane1Right = bo.RacewayObj.GetPoint(3, mileage);
                Vector3 lane1Point = Vector3.Lerp(lane1Left.Position, lane1Right.Position, 0.5f);
                Vector3 lane1Dir = -Vector3.Lerp(lane1Left.Direction, lane1Right.Direction, 0.5f);
                Transform passPointParent = bo.transform.Find("PassPoint");
                if (passPointParent == null)
                {
                    passPointParent = Utility.Instance.CreateGameObject(bo.transform, "PassPoint").transform;
                }
                switch (nextPoint.Type)
                {
                    case PassPointInfo.PointType.Null:
                        {
                            GameObject null0 = PoolManager.GetObjectFromPool(PassPoint_Null_DataName);
                            null0.transform.parent = passPointParent;
                            null0.transform.position = lane0Point + new Vector3(0f, 2.5f, 0f);
                            null0.transform.rotation = Quaternion.LookRotation(lane0Dir);
                            GameObject null1 = PoolManager.GetObjectFromPool(PassPoint_Null_DataName);
                            null1.transform.parent = passPointParent;
                            null1.transform.position = lane1Point + new Vector3(0f, 2.5f, 0f);
                            null1.transform.rotation = Quaternion.LookRotation(lane1Dir);
                        }
                        break;
                    case PassPointInfo.PointType.CheckPoint:
                        {
                            GameObject check0 = PoolManager.GetObjectFromPool(PassPoint_Check_DataName);
                            check0.transform.parent = passPointParent;
                            check0.transform.position = lane0Point + new Vector3(0f, 2.5f, 0f);
                            check0.transform.rotation = Quaternion.LookRotation(lane0Dir);
                            GameObject check1 = PoolManager.GetObjectFromPool(PassPoint_Check_DataName);
                            check1.transform.parent = passPointParent;
                            check1.transform.position = lane1Point + new Vector3(0f, 2.5f, 0f);
                            check1.transform.rotation = Quaternion.LookRotation(lane1Dir);
                        }
                        break;
                    case PassPointInfo.PointType.TerminalPoint:
                        {
                            GameObject terminal0 = PoolManager.GetObjectFromPool(PassPoint_Terminal_DataName);
                            terminal0.transform.parent = passPointParent;
                            terminal0.transform.position = lane0Point + new Vector3(0f, 2.5f, 0f);
                            terminal0.transform.rotation = Quaternion.LookRotation(lane0Dir);
                            GameObject terminal1 = PoolManager.GetObjectFromPool(PassPoint_Terminal_DataName);
                            terminal1.transform.parent = passPointParent;
                            terminal1.transform.position = lane1Point + new Vector3(0f, 2.5f, 0f);
                            terminal1.transform.rotation = Quaternion.LookRotation(lane1Dir);
                        }
                        break;
                }
                _curPassIndex++;
            }
            // After placing, the counter restarts at the pass point and holds what remains of this
            // block.
            _currentMileage = bo.RacewayObj.TotalMileage - mileage;
            TotalMileage += bo.RacewayObj.TotalMileage;
        }
        else
        {
            _currentMileage += bo.RacewayObj.TotalMileage;
            TotalMileage += bo.RacewayObj.TotalMileage;
        }
    }
}
/// <summary>
/// Per-area index of loaded scenes keyed by scene name; ExitBlockObj holds a tunnel scene's first
/// child.
/// </summary>
class AreaData
{
    public string Name = "";
    public Transform AreaObj;
    public Transform ExitBlockObj;
    public Dictionary<string, SceneData> Scenes = new Dictionary<string, SceneData>();
}
/// <summary>
/// A loaded scene's root and its "Block_" children keyed by name.
/// </summary>
class SceneData
{
    public string Name = "";
    public Transform SceneObj;
    public Dictionary<string, Transform> Blocks = new Dictionary<string, Transform>();
}
/// <summary>
/// Loads one scene from "Level/Area/" plus its name asynchronously and reports its root, found as a
/// GameObject named like the scene, through SceneCreatedHander once; two tasks for the same scene
/// compare equal.
/// </summary>
class CreateSceneTask : Task
{
    public Action<string, Transform> SceneCreatedHander;
    private string SceneName = "";
    private bool _loadCompleted;
    public CreateSceneTask(string sceneName)
    {
        SceneName = sceneName;
        _loadCompleted = false;
    }
    public override bool Equals(object obj)
    {
        return (obj as CreateSceneTask).SceneName == SceneName;
    }
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    public override void Start()
    {
        base.Start();
        string path = "Level/Area/" + SceneName;
        // The task is passed as async state and read back so the completion flag is set on this
        // instance.
        Root.Instance.AssetMgr.LoadSceneAsync(path, true, (LoadSceneResult lsr) => {
            CreateSceneTask owner = (CreateSceneTask)lsr.AsyncState;
            if (owner != null)
            {
                owner._loadCompleted = true;
            }
        }, this);
    }
    public override void Update()
    {
        // Runs once after loading: the handler is cleared and IsDone set so this block doesn't run
        // again.
        if (_loadCompleted && !Request.IsDone)
        {
            if (SceneCreatedHander != null)
            {
                GameObject go = GameObject.Find(SceneName);
                if (go != null)
                {
                    SceneCreatedHander(SceneName, go.transform);
                }
                else
                {
                    SceneCreatedHander(SceneName, null);
                }
                SceneCreatedHander = null;
            }
            Request.IsDone = true;      // 该task已完成
        }
    }
}
/// <summary>
/// Destroys a scene root and releases unused assets, finishing within Start.
/// </summary>
class DestroySceneTask : Task
{
    public Action<string, Transform> SceneCreatedHander;
    private Transform _sceneObj;
    public DestroySceneTask(Transform sceneObj)
    {
        _sceneObj = sceneObj;
    }
    public override void Start()
    {
        base.Start();
        if (_sceneObj != null)
        {
            GameObject.Destroy(_sceneObj.gameObject);
        }
        Resources.UnloadUnusedAssets();
        Request.IsDone = true;
    }
}
