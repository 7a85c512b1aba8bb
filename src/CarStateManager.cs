using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Holds the car's drive flags and lane-change data, runs a string-keyed state machine, and drives
/// Time.timeScale for the slow-motion and freeze effects.
/// </summary>
public class CarStateManager
{
    public enum DriveState
    {
        Normal,
        DriftReady,
        DriftPrefect,
        DriftSlow,
    }

    public class ChangeLaneStatus
    {
        /// <summary>
        /// 是否開始執行切換車道
        /// </summary>
        public bool Start;
        /// <summary>
        /// 經過時間 : 讀條用
        /// </summary>
        public float DeltaTime;

        /// <summary>
        /// 原車道到目標車道的位移向量
        /// </summary>
        public UnityEngine.Vector3 OffsetDir = UnityEngine.Vector3.right;
        /// <summary>
        /// 動畫偏移
        /// </summary>
        public float AnimTurnOffset;
        /// <summary>
        /// 是否換線中重複連續買入[加強版]
        /// </summary>
        public bool Continuous;
        /// <summary>
        /// 花費時間 幫助 DeltaTime 進行讀條用
        /// </summary>
        public float Stage1_Duration;
        /// <summary>
        /// 從原來
        /// </summary>
        public float Stage1_AnimValueFrom;
        public float Stage1_AnimValueTo;
        /// <summary>
        /// 花費時間 幫助 DeltaTime 進行讀條用
        /// </summary>
        public float Stage2_Duration;
        /// <summary>
        /// 從原來
        /// </summary>
        public float Stage2_AnimValueFrom;
        public float Stage2_AnimValueTo;
        /// <summary>
        /// 真實總耗時 Stage1_Duration + Stage2_Duration
        /// </summary>
        public float ChangedDuration;
        /// <summary>
        /// 換車道的總偏移距離 -目標- - 來源 - OffsetDist
        /// </summary>
        public float OffsetDist;
        /// <summary>
        /// 換車道總偏移向量 -目標- - 來源 - DeltaOffsetDist
        /// </summary>
        public float DeltaOffsetDist;
        /// <summary>
        /// 被動換車道
        /// </summary>
        public bool Passivity;
    }

    /// <summary>
    /// 汽車自身狀態觸發輪胎本身的漂移 : 1.ps1 2.ps2 3.ps3 4.鬼步 5.合體技
    /// N2O加速給予的輪胎漂移 : 1.紅 2.紫 3.金
    /// </summary>
    public Action ArriveHitPointHander;
    public Action<int> DriftEnterHander;
    public Action<int> DriftExitHander;
    /// <summary>
    /// 碰撞結果發生時
    /// </summary>
    public Action<float> DriftResultHander;
    /// <summary>
    /// 碰撞到別人時
    /// </summary>
    public Action<GameCar, GameCar.HitCarPart> HitOtherCarHander;
    /// <summary>
    /// 噴射撞到別人時
    /// </summary>
    public Action<GameCar, GameCar.HitCarPart> NosHitOtherHander;
    public Action<int, bool> ToggleDriftHander;
    public Action RebirthStateEnterHander;
    public Action RebirthStateExitHander;
    public Action PickUpCoinHander;

    /// <summary>
    /// 改變車道結果
    /// </summary>
    public Car.TurnResult DriftResult = Car.TurnResult.Bad;

    /// <summary>
    /// 紀錄上個車道
    /// </summary>
    public int LastLaneIndex = -1;
    /// <summary>
    /// 條軌變窄結束後車道的切換狀態
    /// </summary>
    public ChangeLaneStatus CurChangeLaneStatus = new ChangeLaneStatus();
    /// <summary>
    /// 目前再傳送帶上的狀態
    /// </summary>
    public DriveState CurDriveState = DriveState.Normal;
    /// <summary>
    /// 玩家是否有按下漂移鈕 補償設計 : 漂移類的BUFF 發生時會重置 true之後再按才是真的noPerfectShot
    /// </summary>
    public bool IsReadyForPerfect;
    /// <summary>
    /// 改變車道的方向 : 1 往右 : -1 往左
    /// </summary>
    public int Direction;
    /// <summary>
    /// 漂移準備的距離
    /// </summary>
    public float DriftReadyDist;
    /// <summary>
    /// 目前正在漂移進入準備
    /// </summary>
    public bool DriftInReady;
    /// <summary>
    /// 目前正在漂移 並且是 Perfect
    /// </summary>
    public bool DriftInPrefect;
    /// <summary>
    /// 玩家按下漂移鈕後結束弱弱的漂移動畫
    /// </summary>
    public bool DriftInSlow;
    /// <summary>
    /// 距離上次變換車道剩下的時間
    /// </summary>
    public float LastChangeLaneRemainDur;
    /// <summary>
    /// 上次變換車道的動畫旋轉值
    /// </summary>
    public float LastChangeLaneAnimTurnValue;
    /// <summary>
    /// 飛天
    /// </summary>
    public bool RollUp;
    /// <summary>
    /// 飛前滾翻
    /// </summary>
    public bool RollFront;
    /// <summary>
    /// 飛後滾翻
    /// </summary>
    public bool RollBack;
    /// <summary>
    /// 左換邊
    /// </summary>
    public bool RollFreedomLeft;
    /// <summary>
    /// 右換邊
    /// </summary>
    public bool RollFreedomRight;
    /// <summary>
    /// 到達終點 並且 為 FeverReady
    /// </summary>
    public bool IsComboReady;
    /// <summary>
    /// 懲罰時間
    /// </summary>
    public float PunishTime;

    public string CurStateId;
    public string LastStateId;
    /// <summary>
    /// 透過狀態機控制汽車狀態
    /// </summary>
    public CarState CurState;
    public Queue<string> OverTakeMemory = new Queue<string>();
    public int OverTakeMemoryMax = 3;

    private bool _btStart;
    private float _btEndScale = 1;
    private float _btStartScale;
    private float _btDuration;
    private float _btCDTime;
    private float _StopDuration;
    private bool IsStop;
    private Dictionary<string, CarState> _states = new Dictionary<string, CarState>();

    /// <summary>
    /// Goes back to Normal and switches to "CarRunState". The switch only happens if that id was
    /// registered with AddState; otherwise the current state stays.
    /// </summary>
    public void Reset()
    {
        CurDriveState = DriveState.Normal;
        ChangeState("CarRunState");
    }

    /// <summary>
    /// 加入改變狀態
    /// </summary>
    /// <param name="stateId"></param>
    /// <param name="state"></param>
    public void AddState(string stateId, CarState state)
    {
        // Empty ids, null states and ids already registered are ignored, so the first registration
        // of an id wins.
        if (string.IsNullOrEmpty(stateId) || state == null || _states.ContainsKey(stateId))
        {
            return;
        }
        _states[stateId] = state;
    }
    /// <summary>
    /// 改變狀態
    /// </summary>
    /// <param name="stateId"></param>
    public void ChangeState(string stateId)
    {
        // An unknown id changes nothing: the current state keeps running and LastStateId is
        // untouched.
        if (_states.ContainsKey(stateId) == true && _states[stateId] != null)
        {
            // The old state's Exit runs before the new state's Enter. Asking for the current id
            // again still runs Exit then Enter, and LastStateId then equals CurStateId.
            LastStateId = CurStateId;
            if (CurState != null)
            {
                CurState.Exit();
            }
            CurState = _states[stateId];
            CurStateId = stateId;
            if (CurState != null)
            {
                CurState.Enter();
            }
        }
    }


    /// <summary>
    /// 瞬間慢動作 :
    /// PS : 開始結束平滑用
    /// </summary>
    public void ToggerBulletTime(float btDuration, float btStartScale, float btEndScale = 1f)
    {
        _btStartScale = btStartScale;
        _btEndScale = btEndScale;
        _btDuration = btDuration;
        _btCDTime = _btDuration;
        _btStart = true;
    }

    /// <summary>
    /// 瞬間停止時間 :
    /// PS : 可以有開始結束平滑
    /// </summary>
    public void ToggerStopTime(float stopDuration)
    {
        // _btCDTime is left as it is, so with no ramp pending the freeze starts on the next
        // Update.
        IsStop = true;
        _StopDuration = stopDuration;
        _btStart = true;
    }

    public void Update()
    {
        // The state machine updates before the time-scale logic, so a state sees the scale left by
        // the previous frame.
        if (CurState != null)
        {
            CurState.Update();
        }

        // Neither effect advances while the game sits at scale 0. This also keeps the freeze
        // branch from dividing by a zero Time.timeScale.
        if (_btStart && Time.timeScale != 0)
        {
            if (_btCDTime > 0)
            {
                _btCDTime -= Time.deltaTime;
                // Lerp clamps t to 0..1, and t is elapsed scaled seconds, so the ramp reaches
                // btEndScale within one second at most. Example: start 0.2, end 1 and 0.5 s
                // elapsed give 0.6.
                Time.timeScale = Mathf.Lerp(_btStartScale, _btEndScale, _btDuration - _btCDTime);
            }
            else
            {
                if (_StopDuration > 0)
                {
                    // Dividing by the scale turns scaled frame time back into real time, so
                    // stopDuration counts real seconds. A real 16 ms frame at scale 0.1 has
                    // deltaTime 0.0016 and is counted as 0.016.
                    _StopDuration -= Time.deltaTime / Time.timeScale;
                    //模擬時間凍結效果 0.1 代表凍結時間
                    Time.timeScale = 0.1f;
                    // Returning early holds the freeze until stopDuration has run out.
                    return;
                }

                if (IsStop)
                {
                    Time.timeScale = 1;
                    if (Time.timeScale >= 1)
                    {
                        Time.timeScale = 1;
                        IsStop = false;
                        _btStartScale = 0;
                        _btDuration = 0;
                        _btCDTime = 0;
                        _btStart = false;
                    }
                }
                else
                {
                    // Bullet time ends at btEndScale, which need not be 1. The ramp fields are
                    // cleared so the next call starts fresh.
                    Time.timeScale = _btEndScale;
                    _btStartScale = 0;
                    _btDuration = 0;
                    _btCDTime = 0;
                    _btStart = false;
                }
            }
        }

    }

}
