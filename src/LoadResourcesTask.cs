/*
 * Loads an asset from Unity's Resources folder asynchronously. Start issues Resources.LoadAsync,
 * and Update mirrors the request's progress until it is done, then passes the asset to the
 * callback.
 */
using System;
using UnityEngine;


class LoadResourcesTask : Task
{
    public string ResourcesPath = "";

    private Action<LoadObjectResult> _callback;
	private LoadObjectResult _result;

    private ResourceRequest _request;

	public LoadResourcesTask(string resourcesPath, Action<LoadObjectResult> callback, object state)
    {
        ResourcesPath = resourcesPath;
        _callback = callback;
		_result = new LoadObjectResult();
		_result.AsyncState = state;
		_result.Id = ResourcesPath;
    }

    public override void Start()
    {
        _request = Resources.LoadAsync(ResourcesPath);
        base.Start();
    }

    public override void Stop()
    {
        // Dropping the request stops Update from polling or calling back.
        _request = null;
        base.Stop();
    }
    public override void Update()
    {
        if (_request != null)
        {
            if (_request.isDone)
            {
                Request.Progress = 1.0f;
                Request.IsDone = true;
                if (_callback != null)
                {
					// ResponseCode is 0 on every finish, so callers check Obj for null themselves.
					_result.ResponseCode = 0;
					_result.Obj = _request.asset;
                    _callback.Invoke(_result);
                }
            }
            else
            {
                Request.Progress = _request.progress;
            }
        }
    }

}
