/*
 * Loads a scene stored in an encrypted asset bundle through an inner TaskManager that this task
 * pumps from Update. Start queues a download for each dependency bundle and then one for the main
 * bundle. Each finished download appends a CreateBundleTask to the same queue, so every bundle is
 * created after all downloads, in download order. The created main bundle starts a level load by
 * name. When that finishes, the callback gets the result and every bundle is unloaded with
 * Unload(false), which keeps objects already loaded from them alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


class LoadBundleSceneTask : Task
{
    public string AssetPath = "";

    private string _bundleName = "";
    private string _assetName = "";

    private bool _additive;
    private Action<LoadSceneResult> _callback;
	private LoadSceneResult	_result;

    private TaskManager _taskMgr = new TaskManager();

    private AssetBundle _mainBundle;
    /// <summary>
    /// Dependency bundles created so far. Null bundles are never added.
    /// </summary>
    private List<AssetBundle> _dependBundles = new List<AssetBundle>();

    /// <summary>
    /// Stays null until the main bundle exists, so Update reports no progress before then.
    /// </summary>
    private AsyncOperation _request;

    public LoadBundleSceneTask(string assetPath, bool additive, Action<LoadSceneResult> callback, object state)
	{
        AssetPath = assetPath;
        Utility.Instance.GetAssetBundleName(AssetPath, out _bundleName, out _assetName);
        _additive = additive;
        _callback = callback;
		_result = new LoadSceneResult();
		_result.AsyncState = state;
		_result.Id = assetPath;
		_result.SceneName = _assetName;
	}

	public override void Start()
    {
        // load all depend bundles
        string[] dependList = Root.Instance.AssetMgr.GetAssetDependencies(_bundleName);
        if (dependList != null)
        {
            for (int i = 0; i < dependList.Length; ++i)
            {
                // The URL is built from AppDataUrl, the asset folder and the bundle name, and Trim
                // drops whitespace around it.
                string dependPath = (Utility.Instance.AppDataUrl + "asset/" + dependList[i]).Trim();
                // With two dependencies A and B, the queue starts as [get A, get B, get main].
                // Finishing get A appends make A, and so on, until the queue is [make A, make B,
                // make main].
                LoadWWWTask tmpTask = new LoadWWWTask(dependList[i], dependPath, (LoadWWWResult lwr) =>
                {
                    LoadBundleSceneTask loadTask = (LoadBundleSceneTask)lwr.AsyncState;
                    byte[] encryptedBundleData = lwr.Www.bytes;
                    CreateBundleTask createTask = new CreateBundleTask(lwr.Id, encryptedBundleData, (CreateBundleResult cbr) =>
                    {
                        ((LoadBundleSceneTask)cbr.AsyncState).OnDependBundleCreated(cbr.Bundle);
                    }, loadTask);
                    _taskMgr.AddTask(createTask);
                }, this);
                _taskMgr.AddTask(tmpTask);
            }
        }
        // load bundles
		string mainBundlePath = (Utility.Instance.AppDataUrl + "asset/" + _bundleName).Trim();
        LoadWWWTask mainRequest = new LoadWWWTask(_assetName, mainBundlePath, (LoadWWWResult lwr) =>
        {
            LoadBundleSceneTask loadTask = (LoadBundleSceneTask)lwr.AsyncState;
            byte[] encryptedBundleData = lwr.Www.bytes;
            CreateBundleTask createTask = new CreateBundleTask(lwr.Id, encryptedBundleData, (CreateBundleResult cbr) => 
			    {
				    ((LoadBundleSceneTask)cbr.AsyncState).OnMainBundleCreated(cbr.Bundle);
			    }, loadTask);
            _taskMgr.AddTask(createTask);
        }, this);
        _taskMgr.AddTask(mainRequest);
        // Starts only the first download. The inner Update starts each following task after the
        // previous one finishes.
        _taskMgr.Start();

        base.Start();
    }

    public override void Stop()
    {
        UnloadAllBunldes();
        _request = null;
        base.Stop();
    }

    public override void Update()
    {
        // The inner queue advances only through this call, so downloads and bundle creation move
        // only while the outer manager keeps calling OnIdle.
        _taskMgr.Update();

        if (_request != null)
        {
            if (_request.isDone)
            {
                Request.Progress = 1.0f;
                Request.IsDone = true;
                if (_callback != null)
                {
					_callback.Invoke(_result);
                }

                UnloadAllBunldes();
            }
            else
            {
                // The download and creation stages do not feed Progress. The scene load fills the
                // last tenth, so a load at 0.5 reports 0.95.
                Request.Progress = 0.9f + _request.progress * 0.1f;
            }
        }
    }

    public void OnDependBundleCreated(AssetBundle ab)
    {
        if (ab != null)
        {
            _dependBundles.Add(ab);
        }
    }

    /// <summary>
    /// Given the queue order, this runs only after all dependency create tasks have run. A null
    /// bundle ends the task with ResponseCode 1 and no scene load.
    /// </summary>
    public void OnMainBundleCreated(AssetBundle ab)
    {
        _mainBundle = ab;
        Request.Progress = 0.9f;

        if (_mainBundle == null)
        {
            Request.Progress = 1.0f;
            Request.IsDone = true;
            if (_callback != null)
            {
                _result.ResponseCode = 1;
                _callback.Invoke(_result);
            }
            UnloadAllBunldes();
            return;
        }

        if (_additive)
        {
            _request = Application.LoadLevelAdditiveAsync(_assetName);
        }
        else
        {
            _request = Application.LoadLevelAsync(_assetName);
        }

    }


    /// <summary>
    /// Unload(false) frees bundle data but keeps objects already taken from it. The dependency list
    /// is cleared so each entry is unloaded once.
    /// </summary>
    private void UnloadAllBunldes()
    {
        if (_mainBundle != null)
        {
            _mainBundle.Unload(false);
        }
        foreach (var ab in _dependBundles)
        {
            ab.Unload(false);
        }
        _dependBundles.Clear();
    }
	

}
