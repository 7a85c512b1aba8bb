/*
 * Base task driven by TaskManager: Start sets IsStart, and after that OnIdle forwards to Update.
 * CallbackTask runs its handler once inside Start and is done at once. WaitForTask stays undone
 * until OnTrigger is called.
 */
using System;
using UnityEngine;


public class Task
{
    public bool IsStart;
    public AsyncRequest Request = new AsyncRequest();

    public void OnIdle()
    {
        if (IsStart)
        {
            Update();
        }
    }

    public virtual void Start()
    {
        IsStart = true;
    }

    public virtual void Stop()
    {
        IsStart = false;
    }

    public virtual void Update()
    {
    }
}

public class CallbackTask : Task
{
    public Action CallbackHander;

    public override void Start()
    {
        base.Start();
        if (CallbackHander != null)
        {
            CallbackHander();
            // Cleared so a repeated Start does not run the handler again.
            CallbackHander = null;
        }
        Request.IsDone = true;
    }
}

public class WaitForTask : Task
{
    public override void Start()
    {
        base.Start();
        Request.IsDone = false;
    }

    public void OnTrigger()
    {
        Request.IsDone = true;
    }
}
