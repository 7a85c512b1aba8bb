/*
 * A lazily created singleton that owns the root GameObject, the asset and audio managers, and the
 * Lua script object. Init must run first: AudioMgr is created and Initialised is set only after
 * AssetMgr.Init calls back. The owner must call Update each frame to drive the asset manager.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// 自定义的build包的根节点 （非MonoBehaviour下的单例模式）
/// </summary>
public class Root
{

    public bool Initialised;
    public GameObject RootObject;//自定义生成的Root物体

    //Root下的管理器类型
    public AssetManager AssetMgr;
    public AudioManager AudioMgr;

    public Script LuaScript;

    private static Root _instance;
    public static Root Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Root();
            }
            return _instance;
        }
    }

    #region 方法

    //初始化Root
    public void Init(GameObject rootObject, Action onCompleted)
    {
        RootObject = rootObject;

        //实例化自定义管理类后加载数据
        AssetMgr = new AssetManager();
        AssetMgr.Init(() =>
        {
            AudioMgr = new AudioManager(RootObject);        //实例化声音管理类
            Initialised = true;
            if(onCompleted != null)
            {
                onCompleted();
            }
        }
        );
    }

    //帧数刷新
    public void Update()
    {
        // The null check lets Update run before Init has created the asset manager.
        if (AssetMgr != null)
            AssetMgr.Update();
    }

    #endregion
}
