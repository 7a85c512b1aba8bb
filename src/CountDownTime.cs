/*
 * A one-shot countdown: Start stamps the real time, and the owner must call OnFrameUpdate every
 * frame. Once cd seconds have passed, it invokes the callback once with the stored state and sets
 * IsOver.
 */
using System;
using UnityEngine;

public class CountDownTime
{
    private Action<AsyncResult> _callback;
    private AsyncResult _result;

    public bool IsOver = false;

    private float _cd = 0;
    private bool _timeCounting = false;
    private float _startCDTime = 0;

    public CountDownTime(float cd, Action<AsyncResult> callback, object state)
    {
        _cd = cd;
        _callback = callback;
        _result = new AsyncResult();
        _result.Param = state;
    }

    public void Start()
    {
        // realtimeSinceStartup ignores Time.timeScale, so pausing the game does not delay the
        // countdown.
        _startCDTime = Time.realtimeSinceStartup;
        _timeCounting = true;
    }

    public void OnFrameUpdate()
    {
        if (_timeCounting && (Time.realtimeSinceStartup - _startCDTime) >= _cd)
        {
            _timeCounting = false;

            if (_callback != null)
            {
                _callback(_result);
            }

            IsOver = true;
        }
    }
}
