/*
 * Holds a car's base driving numbers. CarMotion reads Acceleration, BrakeAccel, SpeedMin, SpeedMax
 * and WheelDiameter from it on each move, and the copy constructor duplicates every field so each
 * CarSetting owns a separate instance.
 */
using UnityEngine;

public class CarAttribute
{
	public float SpeedMin = 0;
    public float Acceleration = 15;
    public float SpeedMax = 100;
    public float Handling = 0.6f;
	public float BrakeHandling = 0.3f;
    public float BrakeAccel = 100;
	public string SkillID = "";

	public float WheelDiameter = 0.7f; //车轮直径

	public CarAttribute()
	{
	}

	public CarAttribute(CarAttribute attribute)
	{
		SpeedMin = attribute.SpeedMin;
		Acceleration= attribute.Acceleration;
		SpeedMax= attribute.SpeedMax;
		Handling			= attribute.Handling;
		BrakeHandling = attribute.BrakeHandling;
		BrakeAccel = attribute.BrakeAccel;
		SkillID = attribute.SkillID;
		WheelDiameter = attribute.WheelDiameter;
	}
}
