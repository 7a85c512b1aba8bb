/*
 * Hands a DateTime to a callback together with caller state. Built with false, GetDateTime calls
 * back at once with the local DateTime.Now. Built with true, it only stores the callback and
 * result, and a time arrives only when OnCallback is called.
 */
using System;
using UnityEngine;


public class GetDateTimeResult : IAsyncResult
{
    public int ResponseCode { set; get; }

    public object AsyncState { set; get; }

    public DateTime Time { set; get; }
}


public class WorldClockAPI
{
    /// <summary>
    /// 是否使用世界时钟接口
    /// </summary>
    private bool UseWorldClockAPI;
    private Action<GetDateTimeResult> _callback;
	private GetDateTimeResult _result;
	
    private string worldClockUrl = "http://worldclockapi.com/api/json/est/now";
    private string worldClockFMT = "yyyy-MM-dd'T'HH:mmzzz";
	
    public WorldClockAPI(bool useWorldClockAPI)
    {
        UseWorldClockAPI = useWorldClockAPI;
    }

    public void GetDateTime(Action<GetDateTimeResult> callback, object state)
    {
        // Each call replaces the stored callback and result, so OnCallback answers only the latest
        // request.
        _callback = callback;
		_result = new GetDateTimeResult();
		_result.AsyncState = state;

        if (!UseWorldClockAPI)
        {
            OnCallback(System.DateTime.Now);
            return;
        }
    }


    public void OnCallback(DateTime dt)
    {
        _result.Time = dt;
        if (_callback != null)
        {
            _callback.Invoke(_result);
        }
    }
}


public class WorldClock
{
	public string currentDateTime;
	public string utcOffset;
	public string dayOfTheWeek;
	public string timeZoneName;
	public long currentFileTime;
	public string ordinalDate;
	public string serviceResponse;
}
