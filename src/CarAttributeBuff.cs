/*
 * Holds temporary additions and flags layered over CarAttribute. CarMotion adds the acceleration
 * and top-speed bonuses, and IgnoreCol turns off collision sensing and out-of-raceway reports.
 */
using UnityEngine;

public class CarAttributeBuff
{
	public float AccelerationAddtion;
	public float SpeedMaxAddtion;
	public float HandlingAddtion;
	public bool IgnoreCol;
	public bool Invincible;
	public float WeightAddtion;

	public CarAttributeBuff()
	{
	}

	public CarAttributeBuff(CarAttributeBuff attributeBuff)
	{
		AccelerationAddtion= attributeBuff.AccelerationAddtion;
		SpeedMaxAddtion= attributeBuff.SpeedMaxAddtion;
		WeightAddtion= attributeBuff.WeightAddtion;
		HandlingAddtion = attributeBuff.HandlingAddtion;
		IgnoreCol = attributeBuff.IgnoreCol;
        Invincible = attributeBuff.Invincible;
	}
}
