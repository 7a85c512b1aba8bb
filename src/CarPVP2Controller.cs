/*
 * Drives a rival car that runs flat out, overtakes traffic and fires NOS automatically, while
 * LimitField keeps it within a randomly sized window around the player. The cap is cleared each
 * frame before CheckChangeLane and LimitField may set it, so leftover caps do not carry over.
 */
using System;
using UnityEngine;

public class CarPVP2Controller : CarController
{
	public CarPVP2Controller(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.PVP2;
		// Integer Random.Range excludes the upper bound, so LeadingDist is 120 to 149 and
		// LaggingDist is 20 to 29.
		LeadingDist = UnityEngine.Random.Range(120, 150);
		LaggingDist = UnityEngine.Random.Range(20, 30);
		ChangeLaneCD = 2f;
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
			_car.Info.Status.InfiniteLimit = false;
			CheckChangeLane();
			CheckNOS();
			LimitField();
			base.Update();
		}
	}
}
