/*
 * Front end for asynchronous loading: each Load*Async call wraps its arguments in a task, appends
 * it to one shared TaskManager and returns that task's AsyncRequest for polling. The queue runs
 * one task at a time, so requests finish in the order they were made. Nothing advances unless
 * Update is called every frame. Init should finish first, because GetAssetDependencies answers
 * null until the manifest is stored, and bundle loads then fetch no dependencies.
 */
using System;
using UnityEngine;


public class LoadSceneResult : IAsyncResult
{
    public int ResponseCode { set; get; }

    public object AsyncState { set; get; }

    public string Id { set; get; }

    public string SceneName { set; get; }
}

public class LoadWWWResult : IAsyncResult
{
    public int ResponseCode { set; get; }
    public object AsyncState { set; get; }

    public string Id { set; get; }

    public WWW Www { set; get; }
}

public class LoadObjectResult : IAsyncResult
{
    public int ResponseCode { set; get; }
    public object AsyncState { set; get; }

    public string Id { set; get; }

    public UnityEngine.Object Obj { set; get; }
}

public class AssetManager
{
    public enum Type
    {
        Assetbundle,
        Resources,
        WWW,
    }

    public string AssetDir = "asset";

    private TaskManager _taskMgr = new TaskManager();
	
	private AssetBundleManifest _abManifest;

	public void Init(Action onReady)
	{
		// Uses the name-based constructor, so the asset named AssetBundleManifest is read from the
		// bundle named by AssetDir. onReady runs only when the loaded object is non-null. A null
		// result only logs an error, and onReady never fires.
		LoadBundleTask ar = new LoadBundleTask("AssetBundleManifest", AssetDir, delegate(LoadObjectResult lor){
				if (lor.Obj != null)
				{
					_abManifest = lor.Obj as AssetBundleManifest;
					if (onReady != null)
						onReady();
				}
				else 
				{
					Debug.LogError("BundleManager.Init failed! Can't load Object.");
				}
			}, null);
		_taskMgr.AddTask(ar);
		// Start launches a task only when none is running or the current one is done. Otherwise
		// the new task waits for a later Update.
		_taskMgr.Start();
	}

    public void Update()
    {
		_taskMgr.Update();
    }

    public AsyncRequest LoadWWWAsync(string id, string url, Action<LoadWWWResult> callback, object state)
    {
		LoadWWWTask request = new LoadWWWTask(id, url, callback, state);
		_taskMgr.AddTask(request);
		_taskMgr.Start();
		return request.Request;
    }
	

    public AsyncRequest LoadResourcesAsync(string resourcesPath, Action<LoadObjectResult> callback, object state)
    {
		LoadResourcesTask request = new LoadResourcesTask(resourcesPath, callback, state);
		_taskMgr.AddTask(request);
		_taskMgr.Start();
		return request.Request;
    }


	public AsyncRequest LoadBundleAsync(string assetPath, Action<LoadObjectResult> callback, object state)
    {
		LoadBundleTask request = new LoadBundleTask(assetPath, callback, state);
		_taskMgr.AddTask(request);
		_taskMgr.Start();
		return request.Request;
    }

	public AsyncRequest LoadSceneAsync(string assetPath, bool additive, Action<LoadSceneResult> callback, object state)
	{
		LoadBundleSceneTask request = new LoadBundleSceneTask(assetPath, additive, callback, state);
		_taskMgr.AddTask(request);
		_taskMgr.Start();
		return request.Request;
    }

    public void StopAllTask()
    {
        // Empties the pending queue and forgets the current task, then asks Unity to free assets
        // no longer referenced.
        _taskMgr.Stop();
        Resources.UnloadUnusedAssets();
    }

	public string[] GetAssetDependencies(string bundleName)
	{
        if (_abManifest != null)
        {
            return _abManifest.GetAllDependencies(bundleName);
        }
        return null;
	}
}
