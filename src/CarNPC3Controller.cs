/*
 * Drives a traffic car that signals and then swerves one lane as the player approaches, either on
 * any one-way road or in lanes 2 and above on a two-way road. The window is the top-speed gap
 * (converted with /3.6) times NpcAIChangeLaneTime. The turn light comes on at twice that window,
 * and the lane change is requested at the window itself, using the direction chosen when the light
 * came on.
 */
using System;
using UnityEngine;

public class CarNPC3Controller : CarController
{
	public bool _isopenLight;

	public CarNPC3Controller(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.NPC3;
		CanEnterReverseLane = false;
		ChangeLaneCD = 2f;
		NpcAIChangeLaneTime = NPCCarManager.Instance.SpawnSetting.NpcAIChangeLaneTime;
	}

	public override void Update()
	{
		if (!(_playerCar == null) && !(_car.StateMgr.PunishTime > 0f) && (NPCCarManager.Instance.SpawnSetting.OneWay || _car.Info.Status.LaneIndex >= 2))
		{
			// The first activation marks the car and clears the light flag so that signalling can
			// happen once.
			if (!_isHitMe)
			{
				_isHitMe = true;
				_isopenLight = false;
			}
			if (_car.Info.Setting.Attr.SpeedMin > 0f)
			{
				_car.Info.Setting.Attr.SpeedMin = 0f;
			}
			_car.Info.RigInput.Motor = 1f;
			_car.Info.RigInput.Brake = 0f;
			_car.Info.Status.InfiniteLimit = false;
			// Example: top speeds of 200 and 164 with NpcAIChangeLaneTime 2 give a window of 20,
			// so the light comes on once the distance exceeds -40 and the change follows past -20.
			if (_car.RequestDistance(GameCarManager.PlayerCarGUID) > 0f - (_playerCar.Info.Setting.Attr.SpeedMax - _car.Info.Setting.Attr.SpeedMax) / 3.6f * NpcAIChangeLaneTime * 2f && !_isopenLight)
			{
				if (_car.Info.Status.LaneIndex == 0)
				{
					_car.StateMgr.Direction = 1;
					_car.ToggleRightTurnLight(light: true);
					_car.ToggleLeftTurnLight(light: false);
				}
				else if (_car.Info.Status.LaneIndex == 3)
				{
					_car.StateMgr.Direction = -1;
					_car.ToggleRightTurnLight(light: false);
					_car.ToggleLeftTurnLight(light: true);
				}
				else if (!NPCCarManager.Instance.SpawnSetting.OneWay)
				{
					_car.StateMgr.Direction = 1;
					_car.ToggleRightTurnLight(light: true);
					_car.ToggleLeftTurnLight(light: false);
				}
				else if (UnityEngine.Random.Range(-1, 1) < 0)
				{
					_car.StateMgr.Direction = -1;
					_car.ToggleLeftTurnLight(light: true);
					_car.ToggleRightTurnLight(light: false);
				}
				else
				{
					_car.StateMgr.Direction = 1;
					_car.ToggleLeftTurnLight(light: false);
					_car.ToggleRightTurnLight(light: true);
				}
				_isopenLight = true;
			}
			// _isChangeLine is not cleared in this class, so the change is requested only once
			// until Reset runs.
			if (_car.RequestDistance(GameCarManager.PlayerCarGUID) > 0f - (_playerCar.Info.Setting.Attr.SpeedMax - _car.Info.Setting.Attr.SpeedMax) / 3.6f * NpcAIChangeLaneTime && !_isChangeLine)
			{
				_car.StateMgr.CurChangeLaneStatus.Continuous = false;
				_car.StateMgr.CurChangeLaneStatus.Passivity = false;
				_car.StateMgr.ChangeState("CarChangeLaneState");
				_isChangeLine = true;
			}
			base.Update();
		}
	}
}
