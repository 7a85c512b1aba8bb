/*
 * Default driving state: Enter clears the lane-change Direction and DriftReadyDist, and Update
 * only moves the car.
 */
using UnityEngine;

public class CarRunState : CarState {
	public const string ID = "CarRunState";
	
	public CarRunState( GameCar car ) : base(car) {
	}
	
	public override void Enter() {
		base.Enter();
		
		_car.StateMgr.Direction = 0;
		_car.StateMgr.DriftReadyDist = 0f;
	}
	
	public override void Update() {
		base.Update();
		
		Move();
	}
}
