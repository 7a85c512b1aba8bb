/*
 * Runs a callback once, a set number of frames after Start, passing it the state given at
 * construction; the owner must call OnFrameUpdate every frame and can poll IsOver.
 */
using System;
using UnityEngine;

public class CountDownFrame
{
    private Action<AsyncResult> _callback;
    private AsyncResult _result;

    public bool IsOver = false;

    private int _cd = 0;
    private bool _frameCounting = false;
    private int _startCDFrame = 0;

    public CountDownFrame(int cd, Action<AsyncResult> callback, object state)
    {
        _cd = cd;
        _callback = callback;
        _result = new AsyncResult();
        _result.Param = state;
    }

    public void Start()
    {
        _startCDFrame = Time.frameCount;
        _frameCounting = true;
    }

    public void OnFrameUpdate()
    {
        // Started at frame 10 with cd 3, it fires at frame 13; cd 0 fires on the first update
        // after Start.
        if( _frameCounting && (Time.frameCount - _startCDFrame) >= _cd)
        {
            _frameCounting = false;

            if( _callback != null )
            {
                _callback( _result );
            }

            IsOver = true;
        }
    }
}
