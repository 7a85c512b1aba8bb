/*
 * Runs one race session as a lazily created singleton. Init decodes the play mode into three
 * ModeInfo flags, keeps the pass-point list and both cars, and hooks their raycast events. Start
 * then seeds each car's timers and mileage baseline. Update, called every frame, always pumps the
 * task queue; while the race is running it advances the player's total time and countdown from
 * real elapsed time and turns a timeout or lost life into an outcome. The raycast handlers count
 * pass points, grant countdown time, detect the terminal and return gate objects to AreaManager's
 * pools, and every outcome goes through AddTask into a TaskManager whose tasks fire the public
 * delegates; Init must come before Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//=========游戏玩法过程管理器
public class PlayManager
{
    #region 单例与初始化
    static PlayManager _instance;
    /// <summary>
    /// Creates the shared instance on first access and returns that same object afterwards.
    /// </summary>
    public static PlayManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new PlayManager();

            return _instance;
        }
    }
    #endregion

    #region 事件
    /// <summary>
    /// PlayShowSettlementDlgTask invokes this only for the outcomes Win through Behind, just before
    /// the settlement dialog delegate.
    /// </summary>
    public Action PlayResultHander;

    /// <summary>
    /// PlayShowFailedDlgTask sets this to true when it starts, and that task finishes once
    /// something sets it back to false.
    /// </summary>
    public bool IsFailedDlgShow = false;

    public Action<PlayTaskType> ShowFailedDlgHander;
    public Action<PlayTaskType> ShowSettlementDlgHander;

    /// <summary>
    /// Raised from Update at the moment the player's countdown hits zero, just before TimeOut is
    /// queued.
    /// </summary>
    public Action PlayerCarCountdownEndHander;
    /// <summary>
    /// Raised on every terminal pass by the player, even when CanAddTaskWin or the mode means no
    /// result is queued.
    /// </summary>
    public Action PlayerCarArriveTerminalHander;

    public Action SettlementHideHander;
    #endregion

    #region 其他
    /// <summary>
    /// Each value is one combination of three options in the order countdown, check, terminal; Init
    /// maps the chosen value to the ModeInfo flags, and MAX means no mode, as set by Reset.
    /// </summary>
    public enum PlayMode
    {
        //计时模式
        Countdown_Check_Terminal = 0,               //非设计形式，就是把计时、赛点、终点加起来的效果      
        Countdown_NoCheck_Terminal,
        Countdown_Check_NoTerminal, 
        Countdown_NoCheck_NoTerminal, 

        //自由模式
        NoCountdown_Check_Terminal,
        NoCountdown_NoCheck_Terminal,
        NoCountdown_Check_NoTerminal,
        NoCountdown_NoCheck_NoTerminal, 

        MAX,
    }

    /// <summary>
    /// The order is relied on: PlayShowSettlementDlgTask treats every value up to Behind as a race
    /// result, so new result types must stay before Rebirth.
    /// </summary>
    public enum PlayTaskType
    { 
        //对应结算页面按钮的显示顺序
        Win = 0,
        TimeOut,
        Crashed,      
        Behind,    

        //不对应结算
        Rebirth,
		ShowFailedDlg,
		ShowSettlementDlg,
    }

    //结算内容 多项的话显示前三项
    public enum SettlementType
    { 
		TotalMileage = 1,
		TotalTime,
		OvertakeCars,
		MaxCombo,
		CrashedCars,
		CollectCoins
    }
    #endregion

    #region
    /// <summary>
    /// Flags derived from PlayMode in Init and cleared in Reset; Update and the hit handlers read
    /// these flags rather than the mode itself.
    /// </summary>
    public class PlayModeInfo
    { 
		public bool HasCountdown;
		public bool HasCheck;
		public bool HasTerminal;
	}

    /// <summary>
    /// How many failures may still open the failed dialog instead of settlement. Each
    /// PlayShowFailedDlgTask constructor decrements it, and Reset restores it to 1, so by default
    /// the first failure shows the failed dialog and the next goes straight to settlement.
    /// </summary>
    public int FailedChooseCount = 1;
    /// <summary>
    /// Index of the first TerminalPoint in the pass-point list, or -1 when the mode has no terminal
    /// or the list holds none.
    /// </summary>
    public int TerminalPointPassID = -1;

    public bool IsInit = false;
    /// <summary>
    /// Only Reset assigns it in this class; while false, the player's terminal pass queues neither
    /// Win nor Behind.
    /// </summary>
    public bool CanAddTaskWin = true;
    public bool HasFailed = false;

    public PlayModeInfo ModeInfo = new PlayModeInfo();

    private List<PassPointInfo> _passPointInfoList = new List<PassPointInfo>();
	private PlayMode _mode = PlayMode.MAX;
    private TaskManager TaskMgr = new TaskManager();   
    /// <summary>
    /// Base countdown in seconds; each pass point scales it by its CountDownRadio, both for the
    /// starting time and for check-point bonuses.
    /// </summary>
    private float _passCountDown;

    private GameCar _playerCar;
    private GameCar _matchCar;
    private int _failedChoose;
    private bool _start = false;

    /// <summary>
    /// Mileage at the player's last counted pass. A gate is hit by rays over many frames, so hits
    /// within 100 mileage units of this value are ignored.
    /// </summary>
    private float _playerLastPassPointMileage = 0;
    private float _matchLastPassPointMileage = 0;
    /// <summary>
    /// Set when the match car's pass lands on a terminal entry; a later terminal pass by the player
    /// then queues Behind instead of Win.
    /// </summary>
    private bool _matchArriveTerminalPoint = false;

    /// <summary>
    /// Real-time stamp from Start, Continue or the last running Update. It uses
    /// realtimeSinceStartup, so elapsed time ignores Time.timeScale.
    /// </summary>
    private float _startTime;
    #endregion

    #region 功能方法  

    /// <summary>
    /// A nonzero resultCode re-queues the same outcome. Because the failed dialog's task already
    /// used up a choice, the repeat usually lands in settlement: with FailedChooseCount 1, the
    /// first Crashed drops it to 0, and a return with code 1 or 2 makes AddTask(Crashed) queue the
    /// settlement task. Code 0 does nothing.
    /// </summary>
    public void OnFailedDlgReturn(int playTaskType, int resultCode)
    {
        //resultCode 0 return 1 offline 2 retry //0
        if (resultCode != 0)
        {
            PlayTaskType pt = (PlayTaskType)playTaskType;
            AddTask(pt);
        }
    }

	public void Init(PlayMode mode, float passCountDown, List<PassPointInfo> passPointInfoList, GameCar playerCar, GameCar matchCar) 
	{	
        // Reset runs first because the three flags below are only ever set to true, and the
        // previous cars' hit handlers must be removed before those references are replaced.
        Reset();
	
		_mode = mode;
		// For example, Countdown_NoCheck_Terminal sets HasCountdown and HasTerminal but leaves
		// HasCheck false.
		if (  _mode == PlayMode.Countdown_Check_NoTerminal ||
			 _mode == PlayMode.Countdown_Check_Terminal ||
			 _mode == PlayMode.Countdown_NoCheck_Terminal ||
			 _mode == PlayMode.Countdown_NoCheck_NoTerminal )
        {
            ModeInfo.HasCountdown = true;
        }
		if (  _mode == PlayMode.Countdown_Check_NoTerminal ||
			 _mode == PlayMode.Countdown_Check_Terminal ||
			 _mode == PlayMode.NoCountdown_Check_Terminal ||
			 _mode == PlayMode.NoCountdown_Check_NoTerminal )
        {
            ModeInfo.HasCheck = true;
        }
        if (_mode == PlayMode.Countdown_Check_Terminal ||
            _mode == PlayMode.Countdown_NoCheck_Terminal ||
            _mode == PlayMode.NoCountdown_Check_Terminal ||
            _mode == PlayMode.NoCountdown_NoCheck_Terminal )
        {
            ModeInfo.HasTerminal = true;
        }

        _passCountDown = passCountDown;
        // The caller's list itself is kept, not a copy. Start reads element 0 of it, so it needs
        // at least one entry by the time Start runs.
        _passPointInfoList = passPointInfoList;
        _playerCar = playerCar;
        _matchCar = matchCar;

        IsInit = true;

        // Timing and pass counting stay off until Start is called.
        _start = false;

        if (_playerCar != null)
        {
            _playerCar.EventListener.RaycastHitHander += OnPlayerCar_RaycastHit;
        }

        if (_matchCar != null)
        {
            _matchCar.EventListener.RaycastHitHander += OnMatchCar_RaycastHit;
        }

        if (ModeInfo.HasTerminal)
        {
            // Only the first terminal entry is recorded; the loop stops there.
            for (int i = 0; i < _passPointInfoList.Count; i++)
            {
                if (_passPointInfoList[i].Type == PassPointInfo.PointType.TerminalPoint)
                {
                    TerminalPointPassID = i;
                    break;
                }
            }
            // A missing terminal is only logged; Init carries on with TerminalPointPassID left at
            // -1.
            if (TerminalPointPassID == -1)
            {
                UnityEngine.Debug.LogError("[PlayManager.Init] (Terminal)Mode but there is no TerminalPoint");
            }
        }
	}

	/// <summary>
	/// Any failure type sets HasFailed. If a failure choice remains, it freezes scaled time and
	/// queues the failed dialog; otherwise it queues settlement. Win always goes to settlement, and
	/// Rebirth queues a task that waits for the player car to leave CarRebirthState. ShowFailedDlg
	/// and ShowSettlementDlg match no case, so they queue nothing.
	/// </summary>
	public void AddTask(PlayTaskType type)
    {
        switch (type)
        { 
            case PlayTaskType.Win: 
                TaskMgr.AddTask(new PlayShowSettlementDlgTask(PlayTaskType.Win));
                break;

            case PlayTaskType.TimeOut:
                HasFailed = true;
                if (FailedChooseCount > 0)
                {
                    // A timeScale of 0 stops scaled-time gameplay while the dialog is up, and this
                    // method never restores it.
                    Time.timeScale = 0;
                    TaskMgr.AddTask(new PlayShowFailedDlgTask(PlayTaskType.TimeOut));
                }
                else
                { 
                    TaskMgr.AddTask(new PlayShowSettlementDlgTask(PlayTaskType.TimeOut));
                }
                break;

            case PlayTaskType.Crashed:
                HasFailed = true;           
                if (FailedChooseCount > 0)
                {
                    Time.timeScale = 0;
                    TaskMgr.AddTask(new PlayShowFailedDlgTask(PlayTaskType.Crashed));
                }
                else
                {
                    TaskMgr.AddTask(new PlayShowSettlementDlgTask(PlayTaskType.Crashed));
                }
                break;

            case PlayTaskType.Behind:
                HasFailed = true;          
                if (FailedChooseCount > 0)
                {
                    Time.timeScale = 0;
                    TaskMgr.AddTask(new PlayShowFailedDlgTask(PlayTaskType.Behind));
                }
                else
                {
                    TaskMgr.AddTask(new PlayShowSettlementDlgTask(PlayTaskType.Behind));
                }
                break;

            case PlayTaskType.Rebirth:
                TaskMgr.AddTask(new PlayRebirthTask(_playerCar));
                break;        
        }
    }
    #endregion

    #region 虚方法
    /// <summary>
    /// Seeds both cars' run statistics. TotalMileage starts from the car's current mileage, and the
    /// countdown becomes the base times the first point's ratio, for example 60 × 0.5 = 30 seconds.
    /// Restamping _startTime keeps setup time out of the first delta.
    /// </summary>
    public virtual void Start()
    {
        _start = true;
        if (_playerCar != null)
        {
            _playerCar.CStatus.TotalMileage = _playerCar.Info.Status.Mileage;
            _playerCar.CStatus.PassCount = 0;
            _playerCar.CStatus.CountdownTime = _passCountDown * _passPointInfoList[0].CountDownRadio;
            _playerCar.CStatus.TotalTime = 0f;
        }
        if (_matchCar != null)
        {
            _matchCar.CStatus.TotalMileage = _matchCar.Info.Status.Mileage;
			_matchCar.CStatus.PassCount = 0;
			_matchCar.CStatus.CountdownTime = _passCountDown * _passPointInfoList[0].CountDownRadio;
            _matchCar.CStatus.TotalTime = 0f;
        }
        _startTime = Time.realtimeSinceStartup;
        TaskMgr.Start();

        HasFailed = false;
    }

    /// <summary>
    /// Unhooks the raycast handlers before dropping the car references; otherwise the old cars'
    /// events would keep calling into this singleton. The pass-point list and IsInit are left as
    /// they are.
    /// </summary>
    public virtual void Reset()
    {
        _mode = PlayMode.MAX;
        ModeInfo.HasCountdown = false;
        ModeInfo.HasCheck = false;
        ModeInfo.HasTerminal = false;
        TerminalPointPassID = -1;

        if (_playerCar != null)
        {
            _playerCar.EventListener.RaycastHitHander -= OnPlayerCar_RaycastHit;
        }
        if (_matchCar != null)
        {
            _matchCar.EventListener.RaycastHitHander -= OnMatchCar_RaycastHit;
        }

        _playerCar = null;
        _matchCar = null;

        _start = false;
        _playerLastPassPointMileage = 0;
        _matchLastPassPointMileage = 0;
        _matchArriveTerminalPoint = false;

        FailedChooseCount = 1;

        CanAddTaskWin = true;
        HasFailed = false;
    }

    /// <summary>
    /// Only stops timing and pass counting; Update still pumps the task queue.
    /// </summary>
    public virtual void Pause()
    {
        _start = false;     
    }

    /// <summary>
    /// Restamping the start time keeps the paused interval out of the next delta.
    /// </summary>
    public virtual void Continue()
    {   
        _start = true;  
        _startTime = Time.realtimeSinceStartup;
    }

    public virtual void Update() 
    {
        // Tasks run even while the race is stopped, so that dialogs and rebirth can finish.
        TaskMgr.Update();

        if (false == _start)
            return;

        // Seconds since the last stamp; for example, stamps at 12.00 and 12.02 give 0.02 seconds
        // for this frame.
        float deltaTime = Time.realtimeSinceStartup - _startTime;

        // Timers advance only while the player car reports IsStart; the match car's countdown and
        // total time are never ticked here.
        if (_playerCar != null && _playerCar.IsStart)
        {
            _playerCar.CStatus.TotalTime += deltaTime;        
            if (ModeInfo.HasCountdown)
            {
                _playerCar.CStatus.CountdownTime -= deltaTime;
                // The countdown is clamped to zero, then the event and TimeOut fire, and the race
                // stops so that this happens only once.
                if (_playerCar.CStatus.CountdownTime <= 0)
                {
                    _playerCar.CStatus.CountdownTime = 0;
                    if (PlayerCarCountdownEndHander != null)
                        PlayerCarCountdownEndHander();
                    AddTask(PlayTaskType.TimeOut);
                    _start = false;
                }
            }
            // With neither terminal nor countdown, zero life ends the run as Crashed. In any other
            // mode it sends the car into CarRebirthState instead, and the state check stops a
            // rebirth task being queued on every frame.
            if (!ModeInfo.HasTerminal && !ModeInfo.HasCountdown)
            {
                if (_playerCar.CStatus.Life <= 0)
                {
                    AddTask(PlayTaskType.Crashed);
                    _start = false;
                }
            }
            else
            {
                if (_playerCar.StateMgr.CurStateId != "CarRebirthState" && _playerCar.CStatus.Life <= 0)
                {
                    _playerCar.StateMgr.ChangeState("CarRebirthState");
                    AddTask(PlayTaskType.Rebirth);
                }
            }
        }

        // The stamp moves on even when the player car hasn't started, so that waiting time is
        // dropped rather than added later.
        _startTime = Time.realtimeSinceStartup;
    }
    #endregion

    #region 监听事件
    /// <summary>
    /// Counts a pass only while running, for a collider whose name begins with PassPoint, and at
    /// least 100 mileage units after the last counted pass.
    /// </summary>
    private void OnPlayerCar_RaycastHit(RaycastHit hit)
    {
        if (false == _start)
            return;

        Collider col = hit.collider;
        if (col == null)
            return;

        if (col.name.StartsWith("PassPoint") == false)
            return;
        
        if (Mathf.Abs(_playerCar.Info.Status.Mileage - _playerLastPassPointMileage) < 100f)
            return;
        _playerLastPassPointMileage = _playerCar.Info.Status.Mileage;

        _playerCar.CStatus.PassCount++;

        // Both indexes are clamped to the last list entry. The entry at PassCount − 1 adds its
        // Mileage, and the entry at PassCount decides the reward type. With 3 entries, the first
        // pass adds entry 0's mileage and uses entry 1's type; from the third pass on, both
        // indexes stay at 2.
        int lastPassID = _playerCar.CStatus.PassCount - 1 < _passPointInfoList.Count ? _playerCar.CStatus.PassCount - 1 : _passPointInfoList.Count - 1;
        _playerCar.CStatus.PassMileage += _passPointInfoList[lastPassID].Mileage;

        int passID =  _playerCar.CStatus.PassCount < _passPointInfoList.Count ? _playerCar.CStatus.PassCount : _passPointInfoList.Count - 1;
        PassPointInfo.PointType passType = _passPointInfoList[passID].Type;
        switch (passType)
        {
            case PassPointInfo.PointType.Null:
                break;

            case PassPointInfo.PointType.CheckPoint:
                // A check point adds the base countdown times that entry's ratio, and bumps the
                // car's CheckPoint count.
                _playerCar.CStatus.CountdownTime += _passCountDown * _passPointInfoList[passID].CountDownRadio;
                _playerCar.Info.Status.CheckPoint++;
                _playerCar.EventListener.OnArriveCheckPoint();
                break;

            case PassPointInfo.PointType.TerminalPoint:
                {
                    if (PlayerCarArriveTerminalHander != null)
                        PlayerCarArriveTerminalHander();
                    // Win or Behind depends on whether the match car has already flagged the
                    // terminal; either way timing stops.
                    if (CanAddTaskWin && ModeInfo.HasTerminal)
                    {
                        if (_matchArriveTerminalPoint == true)
                            AddTask(PlayTaskType.Behind);                        
                        else
                            AddTask(PlayTaskType.Win);
                        _start = false;
                    }
                }
                break;
        }

        // Because && binds tighter than ||, this reads as: no match car, or a match car with at
        // least as many passes and at least as much total mileage as the player. The gate is
        // removed only in that case.
        if (_matchCar != null && _matchCar.CStatus.PassCount >= _playerCar.CStatus.PassCount && _matchCar.CStatus.TotalMileage >= _playerCar.CStatus.TotalMileage
            || _matchCar == null)
        {
             _playerCar.AudioMgr.PlayAudio(_playerCar.Info.Setting.SFX.CheckPoint, true);
            // The hit collider's grandparent holds the two gate halves as children 0 and 1. Both
            // go back to the pool matching passType, and the parent is destroyed at once.
            Transform parent = hit.transform.parent.parent;
            GameObject go0 = parent.GetChild(0).gameObject;
            GameObject go1 = parent.GetChild(1).gameObject;
            switch (passType)
            {
                case PassPointInfo.PointType.Null:
                    AreaManager.Instance.ReturnPassPointNullToPool(go0);
                    AreaManager.Instance.ReturnPassPointNullToPool(go1);
                    break;
                case PassPointInfo.PointType.CheckPoint:
                    AreaManager.Instance.ReturnPassPointCheckToPool(go0);
                    AreaManager.Instance.ReturnPassPointCheckToPool(go1);
                    break;
                case PassPointInfo.PointType.TerminalPoint:
                    AreaManager.Instance.ReturnPassPointTerminalToPool(go0);
                    AreaManager.Instance.ReturnPassPointTerminalToPool(go1);
                    break;
            }
            GameObject.DestroyImmediate(parent.gameObject);
        }
    }

    /// <summary>
    /// Mirrors the player handler for the match car, with three differences: a terminal only sets
    /// the flag, no countdown expiry is checked, and the gate is removed when the player has at
    /// least as many passes and as much mileage.
    /// </summary>
    private void OnMatchCar_RaycastHit(RaycastHit hit)
    {
        if (false == _start)
            return;

        if (hit.collider.name.StartsWith("PassPoint") == false)
            return;

        if (Mathf.Abs(_matchCar.Info.Status.Mileage - _matchLastPassPointMileage) < 100f)
            return;
        _matchLastPassPointMileage = _matchCar.Info.Status.Mileage;

        _matchCar.CStatus.PassCount++;

        int lastPassID = _matchCar.CStatus.PassCount - 1 < _passPointInfoList.Count ? _matchCar.CStatus.PassCount - 1 : _passPointInfoList.Count - 1;
        _matchCar.CStatus.PassMileage += _passPointInfoList[lastPassID].Mileage;

        int passID = _matchCar.CStatus.PassCount < _passPointInfoList.Count ? _matchCar.CStatus.PassCount : _passPointInfoList.Count - 1;
        PassPointInfo.PointType passType = _passPointInfoList[passID].Type;
        switch (passType)  
        {
            case PassPointInfo.PointType.Null:
                break;
            
            case PassPointInfo.PointType.CheckPoint:
                _matchCar.CStatus.CountdownTime += _passCountDown * _passPointInfoList[passID].CountDownRadio;
                _matchCar.EventListener.OnArriveCheckPoint();
                break;
            
            case PassPointInfo.PointType.TerminalPoint:
                _matchArriveTerminalPoint = true;
                break;          
        }

        if (_playerCar.CStatus.PassCount >= _matchCar.CStatus.PassCount &&
            _playerCar.CStatus.TotalMileage >= _matchCar.CStatus.TotalMileage)
        {
            _matchCar.AudioMgr.PlayAudio(_matchCar.Info.Setting.SFX.CheckPoint, true);
            Transform parent = hit.transform.parent.parent;
            GameObject go0 = parent.GetChild(0).gameObject;
            GameObject go1 = parent.GetChild(1).gameObject;
            switch (passType)
            {
                case PassPointInfo.PointType.Null:
                    AreaManager.Instance.ReturnPassPointNullToPool(go0);
                    AreaManager.Instance.ReturnPassPointNullToPool(go1);
                    break;
                case PassPointInfo.PointType.CheckPoint:
                    AreaManager.Instance.ReturnPassPointCheckToPool(go0);
                    AreaManager.Instance.ReturnPassPointCheckToPool(go1);
                    break;
                case PassPointInfo.PointType.TerminalPoint:
                    AreaManager.Instance.ReturnPassPointTerminalToPool(go0);
                    AreaManager.Instance.ReturnPassPointTerminalToPool(go1);
                    break;
            }
            GameObject.DestroyImmediate(parent.gameObject);
        }
    }
    #endregion
}
