/*
 * Brings the car to a halt over StopTime seconds by capping its speed with InfiniteLimitSpeed,
 * lowered at a constant rate from the entry speed. OnGameOver fires once when the time runs out,
 * and Exit lifts the cap.
 */
using UnityEngine;

public class CarOverStopState : CarState {
	public const string ID = "CarOverStopState";
	
	public float StopTime = 3f;
	private float _brakeAccel;
	private float _stopDeltaTime;
	
	private bool _stop = false;
	
	public CarOverStopState( GameCar car ) : base(car) {}
	
	public override void Enter() {
		base.Enter();
		
		// The deceleration is constant; for example, an entry speed of 90 over 3 s lowers the cap
		// by 30 per second.
		_brakeAccel = _car.Info.Status.Speed / StopTime;
		_stopDeltaTime = StopTime;
		
		_car.Info.Status.InfiniteLimitSpeed = _car.Info.Status.Speed;
	}
	
	public override void Exit() {
		base.Exit();
		
		_stop = false;
		_car.Info.Status.InfiniteLimit = false;
		_car.Info.Status.InfiniteLimitSpeed = 0f;
	}
	
	public override void Update() {
		base.Update();
		
		if (_stopDeltaTime > 0f)
		{
			_stopDeltaTime -= Time.deltaTime;
		}
		
		if (_stopDeltaTime <= 0f && !_stop)
		{
			_car.Info.Status.InfiniteLimit = false;
			_car.Info.Status.InfiniteLimitSpeed = 0f;
			_stop = true;
			
			_car.EventListener.OnGameOver();
		}

		// The limit is set every frame, so it is back on even on the frame the timer cleared it.
		_car.Info.Status.InfiniteLimit = true;
		
		_car.Info.Status.InfiniteLimitSpeed -= _brakeAccel * Time.deltaTime;
		if (_car.Info.Status.InfiniteLimitSpeed < 0f)
		{
			_car.Info.Status.InfiniteLimitSpeed = 0f;
		}
		
		Move();
	}
}
