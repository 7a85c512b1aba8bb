/*
 * Each Update does one step on the current task: it starts it, polls it, or retires it once done.
 * The next task is dequeued on the Update after the previous one is retired. Overall progress
 * combines the count of finished tasks with the running task's own progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued tasks strictly one at a time, first in first out. Request.IsDone is set when the
/// last queued task is done.
/// </summary>
public class TaskManager
{
    public AsyncRequest Request = new AsyncRequest();

    private Task _curTask;
    private Queue<Task> _tasks = new Queue<Task>();


    /// <summary>
    /// A float, so the progress division is not integer division: 1 of 4 done gives 0.25.
    /// </summary>
    private float _totalCount = 0;
    private int _completedCount = 0;

    public void AddTask(Task act)
    {
        _tasks.Enqueue(act);
    }

    public void Start()
    {
        // The total is the queue length at this call. Tasks enqueued later are not counted.
        _totalCount = _tasks.Count;
        _completedCount = 0;
        Request.Progress = 0.0f;
        Request.IsDone = false;

        if (_tasks.Count > 0)
        {
            if (_curTask == null || _curTask.Request.IsDone == true)
            {
                _curTask = _tasks.Dequeue();
                _curTask.Start();
            }
        }
    }

    public void Stop()
    {
        _tasks.Clear();
        _curTask = null;
        _totalCount = 0;
        _completedCount = 0;
    }

    public void Update()
    {
        if (_curTask == null)
        {
            if (_tasks.Count == 0)
            {
                return;
            }
        }


        if (_curTask != null)
        {
            // A current task that is not started, for example one that was stopped, is started
            // here and polled from the next Update.
            if (!_curTask.IsStart)
            {
                _curTask.Start();
                return;
            }
            if (_curTask.Request.IsDone)
            {
                _curTask = null;
                _completedCount++;
                Request.Progress = _completedCount / _totalCount;
                Request.IsDone = _tasks.Count == 0;
            }
            else
            {
                _curTask.OnIdle();

                // OnIdle can run callbacks that call Stop on this manager, which clears the
                // current task.
                if (_curTask != null)
                {
                    // For example, total 4, completed 1 and current at 0.5 give (1 + 0.5) / 4 =
                    // 0.375.
                    Request.Progress = (_completedCount + _curTask.Request.Progress) / _totalCount;
                }
            }

        }
        else if (_tasks.Count > 0)
        {
            _curTask = _tasks.Dequeue();
            _curTask.Start();
        }
    }

    public Task[] GetTasks()
    {
        // Returns only the waiting tasks, not the running one.
        return _tasks.ToArray();
    }

    public float GetCurTaskProgress()
    {
        if (_curTask == null)
        {
            return 0;
        }
        return _curTask.Request.Progress;
    }
}
