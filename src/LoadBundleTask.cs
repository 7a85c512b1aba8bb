/*
 * Loads one asset from an encrypted asset bundle in the same way as the scene loader. An inner
 * TaskManager, pumped from Update, downloads the dependency bundles and then the main bundle, and
 * each download appends its CreateBundleTask, so creation follows all downloads. Once the main
 * bundle exists, the named asset is loaded asynchronously. The callback then receives it with
 * ResponseCode 0, or receives ResponseCode 1 and a null Obj if the main bundle could not be
 * created. All bundles are unloaded afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


class LoadBundleTask : Task
{
    public string AssetPath = "";

    private string _bundleName = "";
    private string _assetName = "";

    private Action<LoadObjectResult> _callback;
	/// <summary>
	/// Created at the field so both constructors share it.
	/// </summary>
	private LoadObjectResult _result = new LoadObjectResult();
    private TaskManager _taskMgr = new TaskManager();

    private AssetBundle _mainBundle;
    private List<AssetBundle> _dependBundles = new List<AssetBundle>();

    private AssetBundleRequest _request;


	/// <summary>
	/// Splits the path into bundle and asset names through Utility. Id is the full path.
	/// </summary>
	public LoadBundleTask(string assetPath, Action<LoadObjectResult> callback, object state)
	{
        AssetPath = assetPath;
        Utility.Instance.GetAssetBundleName(AssetPath, out _bundleName, out _assetName);
        _callback = callback;
		_result.AsyncState = state;
		_result.Id = assetPath;
	}
	/// <summary>
	/// Takes the names as given. AssetPath stays empty, so the error log for a null main bundle
	/// shows no path.
	/// </summary>
	public LoadBundleTask(string assetName, string bundleName, Action<LoadObjectResult> callback, object state)
    {
        _assetName = assetName;
        _bundleName = bundleName;
        _callback = callback;
		_result.AsyncState = state;
		_result.Id = assetName;
    }

	public override void Start()
    {
        // load all depend bundles
        string[] dependList = Root.Instance.AssetMgr.GetAssetDependencies(_bundleName);
		if (dependList != null)
		{
			for (int i = 0; i < dependList.Length; ++i)
			{
                string dependPath = (Utility.Instance.AppDataUrl + "asset/" + dependList[i]).Trim();
                LoadWWWTask tmpTask = new LoadWWWTask(dependList[i], dependPath, (LoadWWWResult lwr) =>
                {
                    LoadBundleTask loadTask = (LoadBundleTask)lwr.AsyncState;
                    byte[] encryptedBundleData = lwr.Www.bytes;
                    CreateBundleTask createTask = new CreateBundleTask(lwr.Id, encryptedBundleData, (CreateBundleResult cbr) =>
                    {
                        ((LoadBundleTask)cbr.AsyncState).OnDependBundleCreated(cbr.Bundle);
                    }, loadTask);
                    // Appends to the same inner queue from inside the download callback, behind
                    // every download still waiting.
                    _taskMgr.AddTask(createTask);
                }, this);
                _taskMgr.AddTask(tmpTask);
			}
		}

        // load bundles
        string mainBundlePath = (Utility.Instance.AppDataUrl + "asset/" + _bundleName).Trim();
        LoadWWWTask mainRequest = new LoadWWWTask(_assetName, mainBundlePath, (LoadWWWResult lwr)=>
		{
			LoadBundleTask loadTask = (LoadBundleTask)lwr.AsyncState;
	        byte[] encryptedBundleData = lwr.Www.bytes;
	        CreateBundleTask createTask = new CreateBundleTask(lwr.Id, encryptedBundleData, (CreateBundleResult cbr) => 
			    {
			        ((LoadBundleTask)cbr.AsyncState).OnMainBundleCreated(cbr.Bundle);
			    }, loadTask);
	        _taskMgr.AddTask(createTask);
		}, this);
		_taskMgr.AddTask(mainRequest);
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
        _taskMgr.Update();

        if (_request != null)
        {
            if (_request.isDone)
            {
                Request.Progress = 1.0f;
                Request.IsDone = true;
                if (_callback != null)
                {
					_result.ResponseCode = 0;
					// Obj is whatever the request yielded, and ResponseCode is 0 whether or not it
					// is null.
					_result.Obj = _request.asset;
                    _callback.Invoke(_result);
                }

                // Unloading with false right after the callback frees bundle data while the
                // returned asset stays usable.
                UnloadAllBunldes();
            }
            else
            {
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

    public void OnMainBundleCreated(AssetBundle ab)
    {
        _mainBundle = ab;
        // Progress jumps straight to nine tenths here, and the asset load then fills 0.9 to 1.0.
        Request.Progress = 0.9f;
        if (_mainBundle != null)
        {
            _request = _mainBundle.LoadAssetAsync(_assetName);
        }
        else
        {
            Debug.LogError("AssetPath : " + AssetPath + " \t OnMainBundleCreated ab == nil");
            Request.Progress = 1.0f;
            Request.IsDone = true;
            if (_callback != null)
            {
				_result.ResponseCode = 1;
				_result.Obj = null;
                _callback.Invoke(_result);
            }

            UnloadAllBunldes();
        }

    }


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
