/*
 * Holds one car's running state, which CarMotion updates and CarSense reads. Reset restores the
 * race-start values and zeroes AttrBuff in place, so code holding that object sees the cleared
 * buffs.
 */
using UnityEngine;

public class CarStatus
{
    public float BodyLength;
    public float FrontLength;

    public float Acceleration = 0;
    public float Speed = 0; //车速
	public bool  Reverse = false;
    public float Mileage = 0;    //跑道距离
	
	public float HorizontalPosition; // -1 ~ 1 
    public int LaneIndex = 2;
    public Vector2 PressPosition = Vector2.zero;
	public int CheckPoint = 0;
    public RacewayObject CurRacewayObj = null;
    public float CurRacewayMileage = 0; //当前跑道距离
    public int CurRacewayMileageIndex = 0; //路程

	public int CurCombo = 0;
	public float CurComboCDTime = 0;

	/// <summary>
	/// A timed limit: CarMotion counts CurLimitTime down and holds Speed at CurLimitSpeed until it
	/// reaches zero.
	/// </summary>
	public float CurLimitSpeed = 0;
	public float CurLimitTime = 0;
	
	public bool  InfiniteLimit = false;
	public float InfiniteLimitSpeed = 0;

	public float SpeedBeforeLimit = 0;

    public CarAttributeBuff AttrBuff = new CarAttributeBuff();
    public bool  Press = false;

    /// <summary>
    /// Leaves BodyLength, FrontLength, HorizontalPosition, PressPosition and Press as they were.
    /// </summary>
    public void Reset()
    {
		AttrBuff.AccelerationAddtion = 0f;
		AttrBuff.SpeedMaxAddtion     = 0f;
		AttrBuff.HandlingAddtion      = 0f;
		AttrBuff.IgnoreCol           = false;
		AttrBuff.Invincible          = false;
		AttrBuff.WeightAddtion       = 0f;
        Acceleration = 0;
        Speed = 0;
		Reverse = false;
        Mileage = 0;
        LaneIndex = 2;
		CheckPoint = 0;
        CurRacewayObj = null;
        CurRacewayMileage = 0;
        CurRacewayMileageIndex = 0;
		CurCombo = 0;
		CurComboCDTime = 0;
		CurLimitTime = 0;
		CurLimitSpeed = 0;
		InfiniteLimit = false;
		InfiniteLimitSpeed = 0;
		SpeedBeforeLimit = 0;
    }
}
