/*
 * Names a car's driving, skid, NOS, hit and checkpoint sound data. The copy constructor copies all
 * seven strings.
 */
using UnityEngine;

public class CarSoundEffect
{
	public string DriveDataName = "";
	public string SkidDataName = "";
	public string NOSDataName = "";
	
	public string HitSide = "";
	public string HitRear = "";
	public string HitFront = "";
	public string CheckPoint = "";

	public CarSoundEffect()
	{
	}

	public CarSoundEffect(CarSoundEffect sfx)
	{
		DriveDataName = sfx.DriveDataName;
		SkidDataName = sfx.SkidDataName;
		NOSDataName = sfx.NOSDataName;
		HitSide = sfx.HitSide;
		HitRear = sfx.HitRear;
		HitFront = sfx.HitFront;
		CheckPoint = sfx.CheckPoint;
	}
}
