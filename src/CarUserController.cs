/*
 * Drives the player car: on desktop editors and the Windows player it maps keys to the car's
 * triggers, and the base Update then executes them. The whole frame, including the base step, is
 * skipped while the car is punished. The constructor sets the car's minimum speed to the NPC
 * traffic's top speed.
 */
using UnityEngine;

public class CarUserController : CarController
{
	public CarUserController(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.User;
		_car.Info.Setting.Attr.SpeedMin = NPCCarManager.Instance.SpawnSetting.NpcTrafficSpeedMax;
	}

	public override void Update()
	{
		if (!(_car.StateMgr.PunishTime > 0f))
		{
			if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
				{
					// NOS fires directly here, whereas the skill is only flagged and runs later in
					// this frame in base.Update.
					_car.TriggerNOS();
				}
				if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
				{
					_car.Info.RigInput.TriggerSkill = true;
				}
				// Press and release are both forwarded so TriggerLeft can tell them apart; if both
				// happen in one frame, only the press is seen.
				if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
				{
					_car.TriggerLeft(down: true);
				}
				else if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.LeftArrow))
				{
					_car.TriggerLeft(down: false);
				}
				if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
				{
					_car.TriggerRight(down: true);
				}
				else if (Input.GetKeyUp(KeyCode.D) || Input.GetKeyUp(KeyCode.RightArrow))
				{
					_car.TriggerRight(down: false);
				}
			}
			base.Update();
		}
	}
}
