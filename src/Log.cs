/*
 * A serializable record of a single log entry: its level, time text, region, message and stack
 * trace, stored exactly as passed in.
 */
using UnityEngine;

[System.Serializable]
public class Log
{
    public LogLevel Level;

    public string Time;

    public string Region;

    public string Info;

    public string StackTrace;

    public Log(LogLevel level, string time, string region, string info, string stackTrace)
    {
        Level = level;
        Time = time;
        Region = region;
        Info = info;
        StackTrace = stackTrace;
    }
}
