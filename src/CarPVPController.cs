/*
 * Drives a rival like the PVP2 car, but with a wider lead window, no lane cooldown and no braking
 * or merge checks around the player. Unlike PVP2 it does not clear InfiniteLimit each frame, so a
 * cap set earlier stays until LimitField or another step overwrites it.
 */
using System;
using UnityEngine;

public class CarPVPController : CarController
{
	public CarPVPController(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.PVP;
		// LeadingDist is an integer from 140 to 159.
		LeadingDist = UnityEngine.Random.Range(140, 160);
		LaggingDist = 100f;
		AvoidPlayer = false;
		ChangeLaneCD = 0f;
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
			CheckChangeLane();
			CheckNOS();
			LimitField();
			base.Update();
		}
	}
}
