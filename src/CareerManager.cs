/*
 * Tracks one career mission for the player's car and reports its progress and result. Init stores
 * the mission and car, hooks the car's combo, NOS-hit and coin events and PlayManager's
 * terminal-arrival event, and turns off PlayManager.CanAddTaskWin. Each hooked event compares the
 * car's matching CStatus counter with Goal. When a goal is reached, the handler sets the
 * completion flag, decides the bonus from the remaining countdown, and calls TriggerMissionResult.
 * Start or ReStart resets the flags before a run, and UnInit removes the hooks from the same car
 * that Init received.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class CareerManager
{
    /// <summary>
    /// Goal is an inclusive target for the counter chosen by Type, tested with &gt;=. Bonus is a
    /// minimum remaining CountdownTime, also tested with &gt;=.
    /// </summary>
    public class MissionInfo
    {
        public enum MType
        {
            ReachFinishLine = 1,
            OvertakeCars,
            ReachMaxCombo,
            CrashedCars,
            CollectCoins,
        }
        public PlayManager.SettlementType Type;
        public int Goal;
        public float Countdown;
        public int Reward;
        public float Bonus;
        public int BonusReward;
    }

    private static CareerManager _instance;

    public bool IsBonusDlgShow;
    public Action ShowBonusDlgHander;
    public Action<int> MissionProgressChangedHander;
    public Action<bool, bool> MissionResultHander;

    private int _careerID;

    private MissionInfo _missionInfo;

    private bool _missionCompleted;
    private bool _bonusCompleted;

    public bool IsInit;

    private float _currentCountdown;

    /// <summary>
    /// The single instance is created on first access and kept for the life of the program.
    /// </summary>
    public static CareerManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new CareerManager();
            return _instance;
        }
    }

    private GameCar _playerCar;

    /// <summary>
    /// Each call adds the handlers again, so calling Init twice without UnInit makes every event
    /// fire twice here. UnInit detaches from _playerCar, so the car must not be replaced in
    /// between.
    /// </summary>
    public void Init(int careerID, MissionInfo missionInfo, GameCar playerCar)
    {
        _careerID = careerID;
        _missionInfo = missionInfo;

        _playerCar = playerCar;
        _playerCar.EventListener.ComboChangedHander += OnPlayerCar_ComboChanged;
        _playerCar.StateMgr.NosHitOtherHander += OnPlayerCar_NOSHitCar;
        _playerCar.StateMgr.PickUpCoinHander += OnPlayerCar_PickUpCoin;

        PlayManager.Instance.PlayerCarArriveTerminalHander += OnPlayerCar_ArriveTerminal;

        // With this off, the Win task is added by TriggerMissionResult, and only when the mission
        // is completed.
        PlayManager.Instance.CanAddTaskWin = false;

        IsInit = true;
    }

    public void UnInit()
    {
        _playerCar.EventListener.ComboChangedHander -= OnPlayerCar_ComboChanged;
        _playerCar.StateMgr.NosHitOtherHander -= OnPlayerCar_NOSHitCar;
        _playerCar.StateMgr.PickUpCoinHander -= OnPlayerCar_PickUpCoin;

        PlayManager.Instance.PlayerCarArriveTerminalHander -= OnPlayerCar_ArriveTerminal;
    }

    /// <summary>
    /// Start and ReStart make the same reset, so both flags are false until a handler meets its
    /// goal.
    /// </summary>
    public void Start()
    {
        _missionCompleted = false;
        _bonusCompleted = false;

        _currentCountdown = 0f;
    }

    public void ReStart()
    {
        _missionCompleted = false;
        _bonusCompleted = false;

        _currentCountdown = 0f;
    }

    public void Pause()
    {
    }

    public void Continue()
    {
    }

    public void Update()
    {
    }

    /// <summary>
    /// Listeners always get both flags, even when the mission is not completed. The Win task is
    /// queued only when _missionCompleted is true.
    /// </summary>
    public void TriggerMissionResult()
    {
        if (MissionResultHander != null)
            MissionResultHander(_missionCompleted, _bonusCompleted);

        if(_missionCompleted)
             PlayManager.Instance.AddTask(PlayManager.PlayTaskType.Win);
    }

    /// <summary>
    /// Reaching the terminal completes the mission whatever its Type. For example, CountdownTime
    /// 12.5 and Bonus 10 give a bonus, but the bonus is false whenever PlayManager.HasFailed is
    /// set.
    /// </summary>
    private void OnPlayerCar_ArriveTerminal()
    {
        _missionCompleted = true;
        if (!PlayManager.Instance.HasFailed)
            _bonusCompleted = _playerCar.CStatus.CountdownTime >= _missionInfo.Bonus ? true : false;
        else
            _bonusCompleted = false;
        TriggerMissionResult();
    }

    /// <summary>
    /// A combo of 0 is a reset and is ignored. Progress comes from the CStatus counters, not from
    /// the combo arguments. Mission types other than the two cases below do nothing here.
    /// </summary>
    private void OnPlayerCar_ComboChanged(int comboLevel, int combo)
    {
        if (combo == 0)
            return;

        switch (_missionInfo.Type)
        {
            case PlayManager.SettlementType.OvertakeCars:
                {
                    if (MissionProgressChangedHander != null)
                        MissionProgressChangedHander(_playerCar.CStatus.Overtakes);
                    // For example, Goal 20 completes on the event where Overtakes reaches 20.
                    if (_playerCar.CStatus.Overtakes >= _missionInfo.Goal)
                    {
                        _missionCompleted = true;
                        if(!PlayManager.Instance.HasFailed)
                            _bonusCompleted = _playerCar.CStatus.CountdownTime >= _missionInfo.Bonus ? true : false;
                        else
                            _bonusCompleted = false;
                        TriggerMissionResult();
                    }
                    break;
                }
            case PlayManager.SettlementType.MaxCombo:
                {
                    if (MissionProgressChangedHander != null)
                        MissionProgressChangedHander(_playerCar.CStatus.MaxCombo);
                    if (_playerCar.CStatus.MaxCombo >= _missionInfo.Goal)
                    {
                        _missionCompleted = true;
                        if(!PlayManager.Instance.HasFailed)
                            _bonusCompleted = _playerCar.CStatus.CountdownTime >= _missionInfo.Bonus ? true : false;
                        else
                            _bonusCompleted = false;
                        TriggerMissionResult();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Only NOS hits on the Left or Right part count. Progress and the goal test use
    /// CStatus.CrashCars, not the car that was hit.
    /// </summary>
    private void OnPlayerCar_NOSHitCar(GameCar car, GameCar.HitCarPart part)
    {
        if (_missionInfo.Type == PlayManager.SettlementType.CrashedCars)
        {
            if (part == GameCar.HitCarPart.Left || part == GameCar.HitCarPart.Right)
            {
                if (MissionProgressChangedHander != null)
                    MissionProgressChangedHander(_playerCar.CStatus.CrashCars);
                if (_playerCar.CStatus.CrashCars >= _missionInfo.Goal)
                {
                    _missionCompleted = true;
                    if(!PlayManager.Instance.HasFailed)
                        _bonusCompleted = _playerCar.CStatus.CountdownTime >= _missionInfo.Bonus ? true : false;
                    else
                        _bonusCompleted = false;
                    TriggerMissionResult();
                }
            }
        }
    }

    /// <summary>
    /// Each coin pickup reports CStatus.Pickups as progress. The mission completes once that count
    /// reaches Goal.
    /// </summary>
    private void OnPlayerCar_PickUpCoin()
    {
        if (_missionInfo.Type == PlayManager.SettlementType.CollectCoins)
        {
            if (MissionProgressChangedHander != null)
                MissionProgressChangedHander(_playerCar.CStatus.Pickups);
            if (_playerCar.CStatus.Pickups >= _missionInfo.Goal)
            {
                _missionCompleted = true;
                if(!PlayManager.Instance.HasFailed)
                    _bonusCompleted = _playerCar.CStatus.CountdownTime >= _missionInfo.Bonus ? true : false;
                else
                    _bonusCompleted = false;
                TriggerMissionResult();
            }
        }
    }
}
