/*
 * Turns encrypted bundle bytes into an AssetBundle. The constructor decrypts the bytes, Start
 * begins AssetBundle.CreateFromMemory, and Update polls that request until it is done, then
 * reports through the callback.
 */
using System;
using UnityEngine;


class CreateBundleTask : Task
{
    private Action<CreateBundleResult> _callback;

    private CreateBundleResult _result;


    private byte[] _decryptedData;

    private AssetBundleCreateRequest _request;

    public string ID = "";

    public CreateBundleTask(string id, byte[] encryptedData, Action<CreateBundleResult> callback, object state)
    {
        ID = id;
        _callback = callback;
        _result = new CreateBundleResult();
        _result.AsyncState = state;
        _result.Id = id;
        _decryptedData = Utility.Instance.Decrypt(encryptedData);

    }

    public override void Start()
    {
        _request = AssetBundle.CreateFromMemory(_decryptedData);
        base.Start();
    }

    public override void Stop()
    {
        _request = null;
        base.Stop();
    }

    public override void Update()
    {
        if (_request != null)
        {
            // The callback runs once, because the owning TaskManager drops the task after IsDone
            // is set.
            if (_request.isDone)
            {
                Request.Progress = 1.0f;
                Request.IsDone = true;
                if (_callback != null)
                {
                    // ResponseCode is 0 whenever the request finishes, even if the bundle is null.
                    // The bundle loaders check Bundle for null instead.
                    _result.ResponseCode = 0;
                    _result.Bundle = _request.assetBundle;
                    _callback(_result);
                }
            }
            else
            {
                Request.Progress = _request.progress;
            }
        }
    }

}
