/*
 * Collects log entries into one bounded static queue and draws an on-screen overlay over the game.
 * Entries come from the static Error, Warn and Info methods and from Unity's log callback. Start
 * records the startup screen size and aspect ratio, which LimitResolution and DefaultResolution
 * rely on, and subscribes the callback; OnDestroy removes it. Each OnGUI draws either the main
 * button row, the filtered console or the statistics panel. Update averages the frame rate for
 * that panel. The queue and per-level counters are static and are changed under one lock when
 * entries are appended, so every instance and every static caller shares the same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Logger : MonoBehaviour
{
    #region 测试数据

    /// <summary>
    /// Master switch for drawing: when false OnGUI returns at once, but AddLog still queues
    /// entries.
    /// </summary>
    public bool ShowLog = true;

    #endregion 测试数据

    #region 生产数据

    /// <summary>
    /// Current resolution cap, where 0 means the startup resolution and 1 or 2 select the size
    /// pairs below; LimitResolution forces any other value to 0.
    /// </summary>
    private int ResolutionLimittedLevel = 0;

    #region 分辨率

    /// <summary>
    /// Level 1 and level 2 each hold one size for near 16:9 screens and one for near 4:3 screens;
    /// LimitResolution picks between them by the startup aspect ratio.
    /// </summary>
    private int Res_Level1_16_9_Width = 1280;
    private int Res_Level1_16_9_Height = 720;

    private int Res_Level1_4_3_Width = 1280;
    private int Res_Level1_4_3_Height = 1024;

    private int Res_Level2_16_9_Width = 1024;
    private int Res_Level2_16_9_Height = 576;

    private int Res_Level2_4_3_Width = 1024;
    private int Res_Level2_4_3_Height = 768;

    #endregion 分辨率

    #region GUI样式

    /// <summary>
    /// Recomputed on every OnGUI as a twelfth of the screen width and an eighth of its height, so
    /// at 1920x1080 a button is 160 by 135.
    /// </summary>
    private float _btHeight;
    private float _btWidth;

    #endregion GUI样式

    /// <summary>
    /// Read in Start before any resolution change; DefaultResolution restores this size, and
    /// LimitResolution only shrinks when this width reaches the preset width.
    /// </summary>
    private int _default_Width;
    private int _default_Height;

    /// <summary>
    /// Startup width over height, for example 1920/1080 ≈ 1.778.
    /// </summary>
    private float _radio;

    private bool showLog = true;
    private bool showWarning = true;
    private bool showError = true;

    /// <summary>
    /// Chooses the label of the resolution button and which action that button takes next.
    /// </summary>
    private bool _limitRes;

    #region Statistics

    /// <summary>
    /// Horizontal shift for the main buttons and statistics panel, (Screen.width - 270) / 2, which
    /// is 825 at width 1920.
    /// </summary>
    private int rightOffset;
    private const float MB_SIZE = 1024.0f * 1024.0f;
    /// <summary>
    /// Queue capacity; AddLog drops the oldest entries so at most this many are held.
    /// </summary>
    private const int LOG_MAX_COUNT = 999;
    private const int WND_ID = 0x1000;

    private const float EDGE_X = 10;
    private const float EDGE_Y = 10;
    private bool showStatistics = false;
    private bool showConsole = false;
    private bool pause = false;
    private bool showStackTrace = false;
    private float updateInterval = 0.2f;
    /// <summary>
    /// Per-level counts kept equal to the queue contents by AddLog and reset by the console's Clear
    /// button.
    /// </summary>
    private static int logCount = 0;
    private static int warningCount = 0;
    private static int errorCount = 0;
    private static Vector2 scrollPos;
    private static Queue<Log> logQueue = new Queue<Log>();
    private string framerate;
    /// <summary>
    /// Frame rate accumulators: accum sums timeScale/deltaTime over frames, frames counts them, and
    /// timeleft counts down to the next published value, starting at 0 so the first Update
    /// publishes at once.
    /// </summary>
    private float accum = 0.0f;

    private int frames = 0;
    private float timeleft;

    private static readonly object _syncRoot = new object();

    #endregion Statistics

    #endregion 生产数据

    /// <summary>
    /// 日志信息
    /// </summary>
    /// <param name="info">Info.</param>
    /// <param name="region">Region.</param>
    public static void Error(string info, string region = "")
    {
        AddLog(LogLevel.ERROR, info, region);
    }

    /// <summary>
    /// 标记黄色的Log
    /// </summary>
    /// <param name="info">Info.</param>
    /// <param name="region">Region.</param>
    public static void Warn(string info, string region = "")
    {
        AddLog(LogLevel.WARNING, info, region);
    }

    /// <summary>
    /// 标记白色的Log
    /// </summary>
    /// <param name="info">Info.</param>
    /// <param name="region">Region.</param>
    public static void Info(string info, string region = "")
    {
        AddLog(LogLevel.INFO, info, region);
    }

    /// <summary>
    /// 设置分辨率
    /// </summary>
    /// <param name="level">Level.</param>
    public void LimitResolution(int level)
    {
        // Out-of-range levels fall back to 0, which restores the startup resolution.
        if (level < 0 || level > 2)
        {
            level = 0;
        }

        ResolutionLimittedLevel = level;
        // Keeps the resolution button label in step when the level is set from code.
        _limitRes = ResolutionLimittedLevel > 0;

        if (level == 0)
        {
            DefaultResolution();
            return;
        }

        int _16_9Width = 0;
        int _16_9Height = 0;
        int _4_3Width = 0;
        int _4_3Height = 0;

        switch (level)
        {
            case 1:
                _16_9Width = Res_Level1_16_9_Width;
                _16_9Height = Res_Level1_16_9_Height;
                _4_3Width = Res_Level1_4_3_Width;
                _4_3Height = Res_Level1_4_3_Height;
                break;
            case 2:
                _16_9Width = Res_Level2_16_9_Width;
                _16_9Height = Res_Level2_16_9_Height;
                _4_3Width = Res_Level2_4_3_Width;
                _4_3Height = Res_Level2_4_3_Height;
                break;
        }

        // If the startup width is smaller than the chosen preset, these current sizes stay and
        // SetResolution just reapplies them in fullscreen.
        var width = Screen.width;
        var height = Screen.height;

        // Ratios within 0.1 of 16:9 get the preset pair, so a 1920x1080 start at level 2 becomes
        // 1024x576.
        if (Mathf.Abs(_radio - 1.778f) < 0.1f)
        {
            //16/9
            if (_default_Width >= _16_9Width)
            {
                width = _16_9Width;
                height = _16_9Height;
            }
        }
        else if (Mathf.Abs(_radio - 1.333f) < 0.1f)
        {
            //4/3
            if (_default_Width >= _4_3Width)
            {
                width = _4_3Width;
                height = _4_3Height;
            }
        }
        else
        {
            //其他比例
            if (_default_Width >= _16_9Width)
            {
                width = _16_9Width;
                height = (int)(_16_9Width / _radio);
            }
        }

        // The third argument asks for fullscreen.
        Screen.SetResolution(width, height, true);
    }

    #region Unity

    private void Start()
    {
        scrollPos = new Vector2(0.0f, 1.0f);
        // Routes every Unity log message into the queue through LogCallback.
        Application.logMessageReceived += LogCallback;

        // Captured before anything changes the resolution so DefaultResolution can return to it.
        _default_Width = Screen.width;
        _default_Height = Screen.height;

        _radio = (float)Screen.width / Screen.height;

        _limitRes = ResolutionLimittedLevel > 0;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= LogCallback;
    }

    private void OnGUI()
    {
        if (!ShowLog)
        {
            return;
        }

        _btHeight = Screen.height / 8.0f;
        _btWidth = Screen.width / 12.0f;

        rightOffset = (Screen.width - 270) / 2;

        // An open console or statistics panel replaces the main button row until its Hide button
        // is pressed; the console wins if both flags are set.
        if (showConsole)
        {
            ShowConsole();
            return;
        }

        if (showStatistics)
        {
            ShowStatistics();
            return;
        }

        // Buttons run right to left, the nth at Screen.width - EDGE_X - n * (_btWidth + EDGE_X) -
        // rightOffset; at width 1920 the Console button sits at x = 1920 - 10 - 170 - 825 = 915.
        if (GUI.Button(new Rect(Screen.width - EDGE_X - (_btWidth + EDGE_X) - rightOffset, EDGE_Y, _btWidth, _btHeight), "Console"))
        {
            showConsole = true;
        }

        if (GUI.Button(new Rect(Screen.width - EDGE_X - 2 * (_btWidth + EDGE_X) - rightOffset, EDGE_Y, _btWidth, _btHeight), "Statistics"))
        {
            showStatistics = true;
        }

        string tempPause = pause ? "Continue" : "Pause";

        if (GUI.Button(new Rect(Screen.width - EDGE_X - 3 * (_btWidth + EDGE_X) - rightOffset, EDGE_Y, _btWidth, _btHeight), tempPause))
        {
            pause = !pause;
            // A time scale of 0 freezes scaled game time and makes Update add 0 per frame, so the
            // shown FPS reads 0 while paused.
            Time.timeScale = (pause ? 0 : 1);
        }


        string tempLimitRes = _limitRes ? "DefaultRes" : "LimitRes";

        if (GUI.Button(new Rect(Screen.width - EDGE_X - 4 * (_btWidth + EDGE_X) - rightOffset, EDGE_Y, _btWidth, _btHeight), tempLimitRes))
        {
            _limitRes = !_limitRes;

            // The button always applies level 2; switching back restores the startup size but
            // leaves ResolutionLimittedLevel unchanged.
            if (_limitRes)
            {
                LimitResolution(2);
            }
            else
            {
                DefaultResolution();
            }
        }
    }

    private void Update()
    {
        // Averages per-frame rates instead of counting frames over time: with timeScale 1 and
        // deltaTime 0.02 each frame adds 50, and the published value is the mean over roughly
        // updateInterval seconds.
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            var fps = accum / frames;
            framerate = fps.ToString();
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }

    #endregion Unity

    #region Logger

    private void DefaultResolution()
    {
        Screen.SetResolution(_default_Width, _default_Height, true);
    }

    private void ShowStatistics()
    {
        // In the Windows editor the panel is 70 pixels taller to fit four memory lines instead of
        // one.
        var editorOffset = Application.platform != RuntimePlatform.WindowsEditor ? 0 : 70;
        GUI.Box(new Rect(Screen.width - EDGE_X - 300 - rightOffset, EDGE_Y, 300, 140 + editorOffset), "");

        if (GUI.Button(new Rect(Screen.width - 2 * EDGE_X - (_btWidth + EDGE_X) - rightOffset, EDGE_Y + 5, _btWidth, _btHeight), "Hide"))
        {
            showStatistics = false;
        }

        GUILayout.BeginArea(new Rect(Screen.width - EDGE_X - 280 - rightOffset, 5 * EDGE_Y, 300, 140 + editorOffset));
        GUILayout.Label("Screen : " + Screen.width + " x " + Screen.height);
        GUILayout.Label("FPS : " + framerate);
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Byte counts divided by MB_SIZE are shown as fractional megabytes.
            GUILayout.Label("Total Reserved Memory : " + Profiler.GetTotalReservedMemory() / MB_SIZE + " MB");
            GUILayout.Label("Total Allocated Memory : " + Profiler.GetTotalAllocatedMemory() / MB_SIZE + " MB");
            GUILayout.Label("Mono Heap Size : " + Profiler.GetMonoHeapSize() / MB_SIZE + " MB");
            GUILayout.Label("Mono Used Size : " + Profiler.GetMonoUsedSize() / MB_SIZE + " MB");
        }
        else
        {
            GUILayout.Label("Memory : " + Profiler.GetTotalAllocatedMemory() / MB_SIZE + " MB");
        }

        GUILayout.EndArea();
    }

    private void ShowConsole()
    {
        GUI.Box(new Rect(EDGE_X, EDGE_Y, Screen.width - 2 * EDGE_X, 70), "");

        if (GUI.Button(new Rect(Screen.width - 2 * EDGE_X - (_btWidth + EDGE_X), EDGE_Y + 5, _btWidth, _btHeight), "Hide"))
        {
            showConsole = false;
        }

        if (GUI.Button(new Rect(Screen.width - 2 * EDGE_X - 2 * (_btWidth + EDGE_X), EDGE_Y + 5, _btWidth, _btHeight), "Clear"))
        {
            // Counters are cleared with the queue so the toggle labels stay in step with it.
            logQueue.Clear();
            logCount = 0;
            warningCount = 0;
            errorCount = 0;
        }

        string tempStr = pause ? "Continue" : "Pause";

        if (GUI.Button(new Rect(Screen.width - 2 * EDGE_X - 3 * (_btWidth + EDGE_X), EDGE_Y + 5, _btWidth, _btHeight), tempStr))
        {
            pause = !pause;
            Time.timeScale = (pause ? 0 : 1);
        }

        //stackTrace
        showStackTrace = GUI.Toggle(new Rect(Screen.width - 2 * EDGE_X - 4 * (_btWidth * 1.2f + EDGE_X), EDGE_Y + 15, _btWidth * 1.2f, _btHeight), showStackTrace, "   <color=lime>StackTrace</color>");
        //error toggle
        showError = GUI.Toggle(new Rect(Screen.width - 2 * EDGE_X - 5 * (_btWidth * 1.2f + EDGE_X), EDGE_Y + 15, _btWidth * 1.2f, _btHeight), showError, "   <color=red>Error</color>  " + errorCount);
        //warning toggle
        showWarning = GUI.Toggle(new Rect(Screen.width - 2 * EDGE_X - 6 * (_btWidth * 1.2f + EDGE_X), EDGE_Y + 15, _btWidth * 1.2f, _btHeight), showWarning, "   <color=yellow>Warning</color>  " + warningCount);
        //log toggle
        showLog = GUI.Toggle(new Rect(Screen.width - 2 * EDGE_X - 7 * (_btWidth * 1.2f + EDGE_X), EDGE_Y + 15, _btWidth * 1.2f, _btHeight), showLog, "   <color=white>Info</color>  " + logCount);

        GUI.Box(new Rect(EDGE_X, EDGE_Y + 80, Screen.width - 2 * EDGE_X, Screen.height - 2 * EDGE_X - 90), "");

        GUILayout.BeginArea(new Rect(1.5f * EDGE_X, EDGE_Y + 85, Screen.width - 2 * EDGE_X - EDGE_X, Screen.height - 2 * EDGE_X - 100));
        GUILayout.BeginVertical();

        // With an empty queue no scroll view is drawn at all.
        if (logQueue.Count > 0)
        {
            scrollPos = GUILayout.BeginScrollView(scrollPos);

            // a copy taken under the lock, as AddLog may run on another thread
            Log[] logs;
            lock (_syncRoot)
            {
                logs = logQueue.ToArray();
            }

            foreach (Log log in logs)
            {
                // The three nested checks hide an entry only when the toggle for its own level is
                // off.
                if (showError || log.Level != LogLevel.ERROR)
                {
                    if (showWarning || log.Level != LogLevel.WARNING)
                    {
                        if (showLog || log.Level != LogLevel.INFO)
                        {
                            string tempColor = "<color=";

                            switch (log.Level)
                            {
                                case LogLevel.INFO:
                                    tempColor += "white>";
                                    break;

                                case LogLevel.WARNING:
                                    tempColor += "yellow>";
                                    break;

                                case LogLevel.ERROR:
                                    tempColor += "red>";
                                    break;
                            }

                            string tc = "</color>";

                            // Lines read "(MM-dd HH:mm:ss.fff) [region] text" in the level's
                            // colour, with the bracket part left out when the region is empty.
                            if (!String.IsNullOrEmpty(log.Info))
                            {
                                GUILayout.Label(String.IsNullOrEmpty(log.Region) ? tempColor + "(" + log.Time + ") " + log.Info + tc : tempColor + "(" + log.Time + ") " + "[" + log.Region + "] " + log.Info + tc);
                            }

                            // Only entries from LogCallback carry a stack trace; the static
                            // methods pass the empty default.
                            if (showStackTrace && !String.IsNullOrEmpty(log.StackTrace))
                            {
                                GUILayout.Label("<color=lime>" + log.StackTrace + "</color>");
                            }
                        }
                    }
                }
            }

            GUILayout.EndScrollView();
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    private void LogCallback(string logString, string stackTrace, LogType type)
    {
        // Log types outside the listed cases keep OFF, so such entries are queued but raise none
        // of the three counters.
        LogLevel level = LogLevel.OFF;

        switch (type)
        {
            case LogType.Log:
                level = LogLevel.INFO;
                break;

            case LogType.Warning:
                level = LogLevel.WARNING;
                break;

            case LogType.Assert:
            case LogType.Error:
            case LogType.Exception:
                level = LogLevel.ERROR;
                break;

            default:
                break;
        }

        // The fixed region "UnityLog" sets these entries apart from ones added through the static
        // methods.
        AddLog(level, logString, "UnityLog", stackTrace);
    }

    private static void AddLog(LogLevel level, string info, string region, string stackTrace = "")
    {
        lock (_syncRoot)
        {
            // Stamping inside the lock keeps queue order the same as timestamp order across
            // threads.
            var time = DateTime.Now.ToString("MM-dd HH:mm:ss.fff");

            Log log = new Log(level, time, region, info, stackTrace);

            // Evicts oldest entries until there is room for one more and lowers the removed
            // entry's counter, keeping the counts equal to what is queued.
            while (logQueue.Count >= LOG_MAX_COUNT)
            {
                Log removed = logQueue.Dequeue();

                if (removed.Level == LogLevel.INFO)
                {
                    logCount--;
                }
                else if (removed.Level == LogLevel.WARNING)
                {
                    warningCount--;
                }
                else if (removed.Level == LogLevel.ERROR)
                {
                    errorCount--;
                }
            }

            logQueue.Enqueue(log);

            if (log.Level == LogLevel.INFO)
            {
                logCount++;
            }
            else if (log.Level == LogLevel.WARNING)
            {
                warningCount++;
            }
            else if (log.Level == LogLevel.ERROR)
            {
                errorCount++;
            }

            // A very large y scrolls the console to its newest entries on the next draw.
            scrollPos = new Vector2(0, 100000);
        }
    }

    #endregion Logger

}
//END CLASS
