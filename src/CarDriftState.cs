/*
 * Runs a drift: Enter slows game time through the manager's bullet-time call and records the
 * speed, Update keeps the car moving, and Exit ends the drift and reports the speed change to
 * DriftResultHander.
 */
using UnityEngine;

public class CarDriftState : CarState {
	public const string ID = "CarDriftState";
	public float Length0LaneBulletDuration = 0.2f;
	public float Length3LaneBulletDuration = 0.2f;
	
	public float BulletTimeFadeDuration = 1f;

	private float _timeScale;
		
	private float _enterSpeed;
	
	public CarDriftState( GameCar car ) : base(car) {
	}
	
	public override void Enter() {
		base.Enter();
		
		_timeScale = 0.7f;
		_car.StateMgr.ToggerBulletTime(BulletTimeFadeDuration, _timeScale, 1f);
		
		_enterSpeed = _car.Info.Status.Speed;		
	}
	
	public override void Exit() {
		_car.ToggleDrift(false, false);
		
		if (_car.StateMgr.DriftResultHander != null)
		{
			// The value is positive when the car leaves the drift faster than it entered.
			_car.StateMgr.DriftResultHander(_car.Info.Status.Speed - _enterSpeed);
		}

		base.Exit();
	}	
		
	public override void Update() {
		base.Update();
		
		Move();
	}
}
