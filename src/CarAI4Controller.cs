/*
 * Drives a chase car that shadows the player. Each frame, unless the car is being punished, it
 * forces full throttle and copies the player's handling. It then sets a speed cap relative to the
 * player's speed and steers toward the player's lane, before running the shared input handling in
 * the base. Arrest chooses between two bands: the tighter NearDist band speeds up to 1.2x beyond
 * it, and the looser FarDist band hangs back at 0.8x inside it.
 */
using System;
using UnityEngine;

public class CarAI4Controller : CarController
{
	public bool Arrest;

	public float FarDist = 20f;

	public float NearDist = 10f;

	private float _dist;

	private float _timeCd;

	public CarAI4Controller(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.AI4;
	}

	public override void Update()
	{
		if (!(_playerCar == null) && !(_car.StateMgr.PunishTime > 0f))
		{
			if (_car.Info.Setting.Attr.SpeedMin > 0f)
			{
				_car.Info.Setting.Attr.SpeedMin = 0f;
			}
			_car.Info.RigInput.Motor = 1f;
			_car.Info.RigInput.Brake = 0f;
			// Cleared here so the follow methods below decide the cap fresh each frame; both of
			// them set it back to true in every branch.
			_car.Info.Status.InfiniteLimit = false;
			_car.Info.Setting.Attr.Handling = _playerCar.Info.Setting.Attr.Handling;
			if (Arrest)
			{
				FollowPlayerNear();
			}
			else
			{
				FollowPlayerFar();
			}
			FollowPlayerLane();
			base.Update();
		}
	}

	private void FollowPlayerNear()
	{
		if (_car.RequestDistance(GameCarManager.PlayerCarGUID) > NearDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 1.2f;
			return;
		}
		_car.Info.Status.InfiniteLimit = true;
		_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed;
	}

	private void FollowPlayerFar()
	{
		if (_car.RequestDistance(GameCarManager.PlayerCarGUID) < FarDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 0.8f;
			return;
		}
		_car.Info.Status.InfiniteLimit = true;
		_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed;
	}

	private void FollowPlayerLane()
	{
		if (!_isChangeLine)
		{
			// The 0.3 s timer only grows while no change is pending and is not cleared while the
			// lanes already match, so after a long stretch in the player's lane the next mismatch
			// triggers a change on the very next frame.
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
		// The change is requested in the same frame it is decided, and the flag and timer reset at
		// once, so changes requested here are more than 0.3 s apart.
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
