/*
 * Handles a revive. Enter saves the raceway position, turns on collision ignore, slows
 * Time.timeScale to 0.15 and fires RebirthStateEnterHander. Update counts RebirthDuration in real
 * time, then restores life and the saved position, clears the limits, sets RebirthCarSpeed and
 * switches to running. Exit restores collision and time scale and fires the exit handler.
 */
using UnityEngine;

public class CarRebirthState : CarState {
	public const string ID = "CarRebirthState";
	
	public float RebirthDuration = 3f;
	public float RebirthCarSpeed = 80f;
	
	public RacewayObject CurRacewayObj;
	public float CurRacewayMileage;
	public int CurRacewayMileageIndex;
	
	private float _currentTime;
	private float _rebirthDeltaTime;
	private int _step;
	
	public CarRebirthState( GameCar car ) : base(car) {}
	
	public override void Enter() {
		base.Enter();
		
		// Real time is used because timeScale is lowered; scaled time would stretch 3 s to 20 s.
		_currentTime = Time.realtimeSinceStartup;
		_rebirthDeltaTime = RebirthDuration;
		_step = 1;
		
		// keep recent position
		CurRacewayObj = _car.Info.Status.CurRacewayObj;
		CurRacewayMileage = _car.Info.Status.CurRacewayMileage;
		CurRacewayMileageIndex = _car.Info.Status.CurRacewayMileageIndex;
		
		// ignore collision
		_car.Info.Status.AttrBuff.IgnoreCol = true;
		
		// bullet time
		Time.timeScale = 0.15f;
		
		// enter rebirth state event
		if (_car.StateMgr.RebirthStateEnterHander != null)
		{
			_car.StateMgr.RebirthStateEnterHander();
		}
	}

	public override void Exit() {
		base.Exit();
		
		// reset collision ignore
		_car.Info.Status.AttrBuff.IgnoreCol = false;
		Time.timeScale = 1f;

		if (_car.StateMgr.RebirthStateExitHander != null)
		{
			_car.StateMgr.RebirthStateExitHander();
		}
	}
	
	public override void Update() {		
		base.Update();
		
		if (_step == 1)
		{
			if (_rebirthDeltaTime > 0f)
			{
				float delta = Time.realtimeSinceStartup - _currentTime;
				_currentTime = Time.realtimeSinceStartup;
				_rebirthDeltaTime -= delta;
				if (_rebirthDeltaTime <= 0f)
				{
					// reset attributes
					_car.CStatus.Life = _car.GCSetting.Life;
					
					_car.Info.Status.CurRacewayObj = CurRacewayObj;
					_car.Info.Status.CurRacewayMileage = CurRacewayMileage;
					_car.Info.Status.CurRacewayMileageIndex = CurRacewayMileageIndex;
					
					_car.Info.Status.CurLimitTime = 0f;
					_car.Info.Status.InfiniteLimit = false;
					_car.Info.Status.InfiniteLimitSpeed = 0f;
					
					_car.Info.Status.Speed = RebirthCarSpeed;
					
					// Step 2 stops this reset block from running again.
					_step = 2;
					
					// change state
					_car.StateMgr.ChangeState(CarRunState.ID);
				}
			}
		}
		
		Move();
	}
}
