/*
 * Drives a traffic car that holds full throttle with no brake, leaving lane changes and speed caps
 * to the base input handling.
 */
using System;
using UnityEngine;

public class CarNPC1Controller : CarController
{
	public CarNPC1Controller(GameCar car)
		: base(car)
	{
		base.Type = GameCar.ControllerType.NPC1;
	}

	public override void Update()
	{
		_car.Info.RigInput.Motor = 1f;
		_car.Info.RigInput.Brake = 0f;
		base.Update();
	}
}
