/*
 * Base class for every car state, holding the GameCar and shared timing. Enter stamps the start
 * time that Update turns into _deltaTime. Update also drains the combo cooldown, paused while
 * drifting, and PunishTime. Move, called by subclasses, either plays an active lane change from
 * CurChangeLaneStatus or moves the car along the raceway.
 */
using UnityEngine;

public class CarState {
	protected GameCar _car;
	protected bool _executing;
	protected float _startTime;
	protected float _deltaTime;
    private float _desiredAnimTurnOffset;
    /// <summary>
    /// Each frame the animator turn value moves this fraction of the way to its target, so 0.5
    /// closes half the gap per call.
    /// </summary>
    private float Delay = 0.5f;
	
	public CarState( GameCar car ) {
		_car = car;
	}
	
	public virtual void Enter() {
		_executing = true;
		_startTime = Time.time;
		_deltaTime = 0f;
	}
	
	public virtual void Exit() {
		_executing = false;
	}
	
	public virtual void TimeUpdate() {
	}
	
	public virtual void Update() {
		_deltaTime = Time.time - _startTime;
		
		// combo cd running
		if (_car.StateMgr.CurStateId != CarDriftState.ID && _car.Info.Status.CurComboCDTime > 0f)
		{
			// The cooldown is clamped at 0. When it reaches 0, the combo resets, the NOS level
			// returns to 1 and listeners get a zero combo. The change event fires only when the
			// value actually changed.
			float delta = _car.Info.Status.CurComboCDTime - Time.deltaTime;
			if (delta <= 0f)
			{
				delta = 0f;
			}
			if (_car.Info.Status.CurComboCDTime != delta)
			{
				_car.Info.Status.CurComboCDTime = delta; 
				
				if (_car.Info.Status.CurComboCDTime <= 0f)
				{
					_car.Info.Status.CurCombo = 0;
					_car.Info.Status.CurComboCDTime = 0f;
					_car.CurrentNOSLevel = 1;
					
					_car.EventListener.OnComboChanged(0, 0);
				}
				
				// combo 數值改變，通知外部
				_car.EventListener.OnComboCDChanged(_car.Info.Status.CurCombo, _car.Info.Status.CurComboCDTime);
			}
		}
		
		// dazzled
		if (_car.StateMgr.PunishTime > 0f)
		{
			_car.StateMgr.PunishTime -= Time.deltaTime;
			if (_car.StateMgr.PunishTime < 0f)
			{
				_car.StateMgr.PunishTime = 0f;
			}
		}
	}
	
	public virtual void LateUpdate() {
	}
	
	public virtual void FixedUpdate() {
	}
	
	protected void Move() {
		// While IsStart is false the car does not move in any state.
		if (!_car.IsStart) {
			return;
		}
		
		if (_car.StateMgr.CurChangeLaneStatus.Start)
		{
			if (_car.StateMgr.CurChangeLaneStatus.DeltaTime >= 0f)
			{
				// anime turn offset
				_car.StateMgr.CurChangeLaneStatus.DeltaTime -= Time.deltaTime;
				// DeltaTime counts down from ChangedDuration, and stage 1 plays while it is above
				// Stage2_Duration. For example, Stage1 0.4, Stage2 0.4 and DeltaTime 0.6 give a
				// fraction of 1 - 0.2/0.4 = 0.5.
				if (_car.StateMgr.CurChangeLaneStatus.DeltaTime > _car.StateMgr.CurChangeLaneStatus.Stage2_Duration)
				{
					_car.StateMgr.CurChangeLaneStatus.AnimTurnOffset = Mathf.Lerp(
						_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueFrom,
						_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo,
						1f - ((_car.StateMgr.CurChangeLaneStatus.DeltaTime - _car.StateMgr.CurChangeLaneStatus.Stage2_Duration) / _car.StateMgr.CurChangeLaneStatus.Stage1_Duration)
					);
				}
				else
				{
					_car.StateMgr.CurChangeLaneStatus.AnimTurnOffset = Mathf.Lerp(
						_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueFrom,
						_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueTo,
						1f - (_car.StateMgr.CurChangeLaneStatus.DeltaTime / _car.StateMgr.CurChangeLaneStatus.Stage2_Duration)
					);
				}
				
                // The animator target is double the offset and is eased toward from its current
                // value by Delay. It is not applied for passive changes.
                _desiredAnimTurnOffset = _car.StateMgr.CurChangeLaneStatus.AnimTurnOffset * 2f;
                float param = Mathf.Lerp(_car.Animator.GetParamValue("TurnOffset"), _desiredAnimTurnOffset, Delay);
				if (!_car.StateMgr.CurChangeLaneStatus.Passivity) {
					_car.Animator.Turn(param);
				}
				
				// move position
				_car.StateMgr.CurChangeLaneStatus.DeltaOffsetDist = Mathf.Lerp(
					_car.StateMgr.CurChangeLaneStatus.OffsetDist,
					0f,
					Mathf.InverseLerp(
						_car.StateMgr.CurChangeLaneStatus.ChangedDuration,
						0f,
						_car.StateMgr.CurChangeLaneStatus.DeltaTime
					)
				);
				_car.Motion.ChangeLane(_car.StateMgr.CurChangeLaneStatus.OffsetDir * _car.StateMgr.CurChangeLaneStatus.DeltaOffsetDist);
				
				// turn light & track
				_car.Info.Status.HorizontalPosition = Mathf.Lerp(
					_car.StateMgr.LastLaneIndex,
					_car.Info.Status.LaneIndex,
					Mathf.InverseLerp(
						_car.StateMgr.CurChangeLaneStatus.ChangedDuration,
						0f,
						_car.StateMgr.CurChangeLaneStatus.DeltaTime
					)
				);
			}
			else
			{
				// When the countdown is done, the stage data is cleared so the next change starts
				// fresh. The car returns to running only if the lane-change state is still
				// current.
				_car.StateMgr.CurChangeLaneStatus.Start = false;
				_car.StateMgr.CurChangeLaneStatus.DeltaTime = 0f;
				
				// reset animator
				_car.Animator.Turn(0f);
				
				// reset lane variables
				_car.StateMgr.CurChangeLaneStatus.Stage1_Duration = 0f;
				_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueFrom = 0f;
				_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo = 0f;
				_car.StateMgr.CurChangeLaneStatus.Stage2_Duration = 0f;
				_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueFrom = 0f;
				_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueTo = 0f;
				_car.StateMgr.CurChangeLaneStatus.Continuous = false;
				
				// change state
				if (_car.StateMgr.CurStateId == CarChangeLaneState.ID) {
					_car.StateMgr.ChangeState(CarRunState.ID);
				}
				
				// reset global motion
				_car.Motion.MoveAlongRaceway();
			}
		}
		else
		{
			_car.Motion.MoveAlongRaceway();
		}
	}
	
	private void KillCar(GameCar car, GameCar byCar, int deathType = -1) {
		// 排除碰撞
		car.ToggleCollision(false);
		
		// 同步速度
		car.Info.Status.CurLimitSpeed = byCar.Info.Status.CurLimitSpeed;
		car.Info.Status.CurLimitTime = 1f;
		
		// 擦撞的車子轉180度
		if (car.Info.Status.Reverse != byCar.Info.Status.Reverse) {
			car.Info.Status.Speed *= -1f;
		}
		
		car.StateMgr.ChangeState(CarOverRollState.ID);
	}
}
