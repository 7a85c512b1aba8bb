/*
 * An AI car that chases the player's lane and speed. Each frame it may start a lane change toward
 * the player's lane, at least 0.3 s after the previous one. While StartKill is off it is capped at
 * the player's speed, or 1.2 times that when farther than LaggingDist. Once StartKill is set, the
 * cap becomes 1.5 times the player's speed and its handling drops to half the player's.
 */
using UnityEngine;

public class CarAI3Controller : CarController
{
    public bool StartKill;
    /// <summary>
    /// Handling read at construction. It is restored on every frame with StartKill off, so the
    /// reduced handling from a kill phase does not remain.
    /// </summary>
    private float _defaultHanding;
    private bool _isOff;
    private float _timeCd;

    public CarAI3Controller(GameCar car) : base(car)
    {
        Type = GameCar.ControllerType.AI3;
        LaggingDist = 50;
        FollowPlayerDist = 8;
        _defaultHanding = _car.Info.Setting.Attr.Handling;
    }

    public override void Update()
    {
        if (_playerCar == null || _car.StateMgr.PunishTime > 0)
            return;

        //免疫减速带
        if (_car.Info.Setting.Attr.SpeedMin > 0)
        {
            _car.Info.Setting.Attr.SpeedMin = 0;
        }

        _car.Info.RigInput.Motor = 1;
        _car.Info.RigInput.Brake = 0;
        _car.Info.Status.InfiniteLimit = false;

        FollowPlayerLine();
        if (!StartKill)
        {
            _car.Info.Setting.Attr.Handling = _defaultHanding;
            FollowPlayer();
        }
        else
        {
            _car.Info.Status.InfiniteLimit = true;
            // Example: with the player at 100, the cap is 150, and handling is set to half the
            // player's, whatever this car's own default is.
            _car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed*1.5f;
            _car.Info.Setting.Attr.Handling = _playerCar.Info.Setting.Attr.Handling*0.5f;
        }
        base.Update();
    }

    protected override void FollowPlayer()
    {
        // Past LaggingDist (50) the cap is 1.2 times player speed, for example 120 for a player at
        // 100, so the car can close the gap. Within it, the cap equals the player's speed.
        if (_car.RequestDistance(GameCarManager.PlayerCarGUID) > LaggingDist)
        {
            _car.Info.Status.InfiniteLimit = true;
            _car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed*1.2f;
            return;
        }
        else
        {
            _car.Info.Status.InfiniteLimit = true;
            _car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed;
        }
    }

    public void FollowPlayerLine()
    {
        if (!_isChangeLine)
        {
            // The timer grows only while no lane change is pending and resets after each one. When
            // the car is in the player's lane, it keeps counting and acts as soon as the lanes
            // differ.
            _timeCd += Time.deltaTime;
            if (_timeCd > 0.3f)
            {
                // Direction +1 moves toward a higher lane index and -1 toward a lower one, the
                // side the player is on.
                if (_car.Info.Status.LaneIndex < _playerCar.Info.Status.LaneIndex)
                {
                    _car.StateMgr.Direction = 1;
                    _isChangeLine = true;
                }
                else if (_car.Info.Status.LaneIndex > _playerCar.Info.Status.LaneIndex)
                {
                    _car.StateMgr.Direction = -1;
                    _isChangeLine = true;
                }
            }
            
        }
        if (_isChangeLine)
        {
            _car.StateMgr.CurChangeLaneStatus.Continuous = false;
            _car.StateMgr.CurChangeLaneStatus.Passivity = false;
            _car.StateMgr.ChangeState("CarChangeLaneState");
            _isChangeLine = false;
            _timeCd = 0f;
        }


    }


}
