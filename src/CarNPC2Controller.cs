/*
 * Drives a traffic car that cuts into the player's lane once the player is within an interception
 * window, and otherwise runs at full throttle through the base logic. Start sizes the window from
 * the top-speed gap, so it must run before Update. Automatic overtaking into the reverse lanes is
 * disabled, with a 2 s cooldown.
 */
using System;
using UnityEngine;

public class CarNPC2Controller : CarController
{
	public float InterceptDist = 10f;

	private float _timeCd;

	public CarNPC2Controller(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.NPC2;
		CanEnterReverseLane = false;
		ChangeLaneCD = 2f;
		NpcAIChangeLaneTime = NPCCarManager.Instance.SpawnSetting.NpcAIChangeLaneTime;
	}

	public override void Start()
	{
		base.Start();
		// Example: player SpeedMax 200 and own 164 give 36/3.6 = 10, and times an
		// NpcAIChangeLaneTime of 2 that is 20. If this car is faster, the value is negative and
		// the window in Update is empty.
		InterceptDist = (_playerCar.Info.Setting.Attr.SpeedMax - _car.Info.Setting.Attr.SpeedMax) / 3.6f * NpcAIChangeLaneTime;
	}

	public override void Update()
	{
		_car.Info.RigInput.Motor = 1f;
		_car.Info.RigInput.Brake = 0f;
		float dist = _car.RequestDistance(GameCarManager.PlayerCarGUID);
		// Only a distance strictly between -InterceptDist and 0 triggers lane following.
		if (dist > 0f - InterceptDist && dist < 0f)
		{
			FollowPlayerLane();
		}
		base.Update();
	}

	private void FollowPlayerLane()
	{
		// Same 0.3 s pacing as the chase car: the timer is not cleared while the lanes match, so
		// the first mismatch after that acts immediately.
		if (!_isChangeLine)
		{
			_timeCd += UnityEngine.Time.deltaTime;
			if (_timeCd > 0.3f)
			{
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
