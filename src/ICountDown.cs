/*
 * Read-only countdown properties: ID, duration, start time, timer span and completion flag.
 */
using System;
using System.Timers;

// 倒数计时
public interface ICountDown
{
    int ID { get; }
    double Duration { get; }
    DateTime StartTime { get; }
    TimeSpan Timer { get; }
    bool IsOver { get; }
}
