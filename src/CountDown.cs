/*
 * Counts down to StartTime plus Duration on a local clock. Init asks WorldClockAPI for the current
 * time, and Update then advances NowTime by unscaled frame time, so Time.timeScale does not slow
 * it. TimeIsUpHander fires once, when Timer first reaches zero or less.
 */
using System;
using UnityEngine; 


/// <summary>
/// 倒计时
/// </summary>
class CountDown : ICountDown
{//倒计时
    public int ID { set; get; }

    public double Duration { set; get; }
    public DateTime StartTime { set; get; }
    public TimeSpan Timer { set; get; }
    public bool IsOver { set; get; }

    public Action TimeIsUpHander;

    public DateTime NowTime;

    const string START_TIME = "CountDown ";
    const string FMT = "O";

    private WorldClockAPI _worldClockAPI = new WorldClockAPI(false);
    private bool _bInit = false;

    public void Init()
    {
        _bInit = false;
        IsOver = false;
        // WorldClockAPI built with false calls back before GetDateTime returns, so InitDateTime
        // has run when Init returns.
        _worldClockAPI.GetDateTime((GetDateTimeResult gdtr) => 
        {
            ((CountDown)gdtr.AsyncState).InitDateTime(gdtr.Time);
        }, this);
    }

    public void UnInit()
    {

    }

    public void InitDateTime(DateTime dt)
    {
        NowTime = dt;
        // Remaining time is StartTime + Duration − NowTime. For example, start 10:00:00, Duration
        // 90 and now 10:00:30 give 60 seconds.
        Timer = (StartTime - NowTime).Add(TimeSpan.FromSeconds(Duration));
        _bInit = true;
    }

    public void Update()
    {
        if (!_bInit)
        {
            return;
        }

        NowTime = NowTime.AddSeconds(Time.unscaledDeltaTime);
        if (!IsOver)
        {
            // Here Duration is truncated to whole seconds, so 90.7 counts as 90.
            Timer = (StartTime - NowTime).Add(new TimeSpan(0, 0, (int)Duration));
            if (Timer.TotalSeconds <= 0)
            {
                IsOver = true;
                if (TimeIsUpHander != null) {
                    TimeIsUpHander();
                }
            }
        }
    }
}
