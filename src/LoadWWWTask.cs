using System;
using UnityEngine;

class LoadWWWTask : Task
{
    public string Url = "";

    private Action<LoadWWWResult> _callback;
    private LoadWWWResult _result;
    private WWW _www;


    public LoadWWWTask(string id , string url, Action<LoadWWWResult> callback, object state)
    {
        Url = url;
        _callback = callback;
        _result = new LoadWWWResult();
		_result.AsyncState = state;
        _result.Id = id;
    }

    public override void Start()
    {
        _www = new WWW(Url);
        base.Start();
    }
    public override void Stop()
    {
        // Disposing and nulling the WWW stops Update from polling it.
        if (_www != null)
        {
            _www.Dispose();
            _www = null;
        }
        base.Stop();
    }

    public override void Update()
    {
        if (_www != null)
        {
            if (_www.isDone)
            {
                if (!string.IsNullOrEmpty(_www.error))
                {
                    Debug.LogError("Download : [" + Url + "] failed！  \nError : " + _www.error);
                    Request.Progress = 1.0f;
                    Request.IsDone = true;
					if (_callback != null)
					{
						_result.ResponseCode = -1;
						_callback(_result);
					}
                }
                else
                {
                    Request.Progress = 1.0f;
                    Request.IsDone = true;
                    if (_callback != null)
					{
						_result.ResponseCode = 0;
						_result.Www = _www;
                        _callback.Invoke(_result);
					}
                    // The WWW is disposed right after the callback returns, so the callback must
                    // take what it needs, such as the bytes, before returning.
                    _www.Dispose();
                    _www = null;
                }
            }
            else
            {
                Request.Progress = _www.progress;
            }
        }
    }

}
