/*
 * Lazily created singleton that owns the live countdowns, ticks them from Update and drops each
 * one once it is over. IDs come from a static counter that starts at 1. It also stores DateTime
 * values in PlayerPrefs as the text of their binary form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class TimeManager
{
	public static TimeManager Instance
    {
        get
        {
            if (_instance ==null)
            {
                _instance = new TimeManager();
            }
            return _instance;
        }
    }

    private static TimeManager _instance = null;
	
    private List<CountDown> _countDownList = new List<CountDown>();

    private static int _countDownID = 1;

    public void Init()
    {

    }
    public void Update()
    {
        // Walking backwards lets RemoveAt run without skipping an entry. A finished countdown is
        // removed on the Update after it ends.
        for (int i = _countDownList.Count - 1; i >= 0; --i )
        {
            if(_countDownList[i].IsOver)
            {
                _countDownList.RemoveAt(i);
                continue;
            }
            _countDownList[i].Update();
        }
    }


    public ICountDown AddCountDown(DateTime startTime, double duration, Action timeIsUpHander)
    {//添加倒计时, 

        int startID = _countDownID;
        _countDownID++;

        // Unlike the end-time overload, this one does not call Init, so the countdown stays idle
        // until Init is called on it.
        CountDown cd = new CountDown();
        cd.ID = startID;
        cd.Duration = duration;
        cd.StartTime = startTime;
        cd.TimeIsUpHander = timeIsUpHander;
        _countDownList.Add(cd);
        return cd;
    }

    public ICountDown AddCountDown(DateTime startTime, DateTime endTime, Action timeIsUpHander)
    {//添加倒计时, 

        int startID = _countDownID;
        _countDownID++;

        CountDown cd = new CountDown();
        cd.ID = startID;
        // For example, start 10:00 and end 10:05 give a Duration of 300 seconds.
        TimeSpan span = endTime - startTime;
        cd.Duration = span.TotalSeconds;
        cd.StartTime = startTime;
        cd.TimeIsUpHander = timeIsUpHander;
        cd.Init();
        _countDownList.Add(cd);
        return cd;
    }

    /// <summary>
    /// Calls UnInit on each countdown with this ID. Entries leave the list only in Update, once
    /// IsOver is set.
    /// </summary>
    public void RemoveCountDown(int id)
    {
        for (int i=0;i<_countDownList.Count;++i)
        {
            if (_countDownList[i].ID == id)
            {
                _countDownList[i].UnInit();
            }
        }
    }

    /// <summary>
    /// Adding one minute cuts each remaining Timer by 60 seconds at its next Update.
    /// </summary>
    public void AddTime(int days, int hours, int minutes, int seconds)
    {
        for (int i = 0; i < _countDownList.Count; ++i)
        {
            _countDownList[i].NowTime = _countDownList[i].NowTime.Add(new TimeSpan(days, hours, minutes, seconds));
        }
    }

    public DateTime ReadTimestamp(string key, DateTime defaultValue)
    {
        // A missing key reads as "0" and yields the default. Text that is not a number makes
        // Convert.ToInt64 throw.
        long ticks = Convert.ToInt64(PlayerPrefs.GetString(key, "0"));
        if (ticks == 0)
            return defaultValue;
        return DateTime.FromBinary(ticks);
    }

    public void WriteTimestamp(string key, DateTime time)
    {
        // ToBinary keeps the DateTime Kind, and FromBinary in ReadTimestamp restores it.
        PlayerPrefs.SetString(key, time.ToBinary().ToString());
    }
}
