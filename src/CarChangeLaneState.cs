/*
 * Drives one lane change for a GameCar. Enter asks the car's sensing for a target lane and drops
 * back to the run state when there is none. Otherwise it may schedule an overtake combo reward,
 * then fills the state manager's shared CurChangeLaneStatus with stage timings, animation turn
 * values and the sideways offset to the new lane. The inherited Move reads that status every frame
 * to blend the steering and slide the car across. Update leaves for the run state once
 * ChangedDuration has passed, and Exit switches off the turn light and skidmarks that Enter turned
 * on.
 */
using UnityEngine;

public class CarChangeLaneState : CarState {
	public const string ID = "CarChangeLaneState";
	
	/// <summary>
	/// Holds the car's IsPassivity as it was at the end of Enter; Exit clears the flag only if it
	/// still has that same value.
	/// </summary>
	private bool EnterPassivity;
	/// <summary>
	/// True when the manager's Direction is -1; it picks which turn light is lit and later switched
	/// off, and it is passed to the enter and exit events.
	/// </summary>
	private bool _turnLeft = true;
	
	public CarChangeLaneState( GameCar car ) : base(car) {}
	
	public override void Enter() {
		base.Enter();
		
		// A result of -1 means no lane is available in the requested Direction; any other value is
		// the target lane index.
		int index = _car.Sense.TryChangeLane(_car.StateMgr.Direction);
		
		if (index == -1) {
			_car.StateMgr.ChangeState("CarRunState");
			return;
		}

		// Overtake credit is only checked when the car sits within 0.4 of its lane centre. For
		// example, HorizontalPosition 1.7 in lane 2 is 0.3 away and passes.
		if (Mathf.Abs(_car.Info.Status.HorizontalPosition - _car.Info.Status.LaneIndex) < 0.4f)
		{
			GameCar frontCar;
			frontCar = _car.RequestFrontCar(_car.Info.Status.LaneIndex,0f);
			// A front car counts only if it is not rolling, stopped or heading to a hit point, is
			// parented under NPC_Runtime, and its GUID is not already in OverTakeMemory.
			if (frontCar != null && frontCar.StateMgr.CurStateId != CarOverRollState.ID && frontCar.StateMgr.CurStateId != CarOverStopState.ID && frontCar.StateMgr.CurStateId != CarGoToHitPointState.ID && frontCar.CarObj.transform.parent.name == "NPC_Runtime" && !_car.StateMgr.OverTakeMemory.Contains(frontCar.GUID))
			{
				float minDist = Mathf.Max(frontCar.Info.Status.BodyLength + _car.Info.Status.BodyLength, 15f);
				// The speed gap is converted from km/h to m/s by dividing by 3.6, multiplied by
				// the Handling time, added to minDist and scaled by 0.6. For example, speeds 120
				// and 84 give 10 m/s; with Handling 0.5 and minDist 15 this is (5 + 15) × 0.6 =
				// 12.
				float addDist = (Mathf.Abs(_car.Info.Status.Speed - frontCar.Info.Status.Speed) / 3.6f * _car.Info.Setting.Attr.Handling + minDist) * 0.6f;

				if (_car.RequestDistance(frontCar.GUID) <= addDist + GameCarManager.OverTakeDistMin)
				{
					// The reward is delayed by the Handling time and applied in the callback to
					// the car passed in as the parameter.
					Utility.Instance.WaitForTime(_car.Info.Setting.Attr.Handling, (ar) =>
					{
						GameCar car = (GameCar)ar.Param;
						if (car != null)
						{
							car.Info.Status.CurCombo++;
							
							// The NOS level follows the combo count but is clamped to the range 1
							// to GCSetting.NOSLevel; for example, combo 6 with a maximum of 4
							// gives level 4.
							car.CurrentNOSLevel = car.Info.Status.CurCombo;
							if (car.CurrentNOSLevel > car.GCSetting.NOSLevel)
							{
								car.CurrentNOSLevel = car.GCSetting.NOSLevel;
							}
							else if (car.CurrentNOSLevel < 1)
							{
								car.CurrentNOSLevel = 1;
							}
							
							// Each level from 1 to 4 adds 0.5 s of combo cooldown, from 2 s up to
							// 3.5 s, and any other level falls back to 2 s. The result is loaded
							// into CurComboCDTime, which CarState.Update counts down.
							switch (car.CurrentNOSLevel)
							{
							case 1:
								car.ComboCDDuration = 2f;
								break;
							case 2:
								car.ComboCDDuration = 2.5f;
								break;
							case 3:
								car.ComboCDDuration = 3f;
								break;
							case 4:
								car.ComboCDDuration = 3.5f;
								break;
							default:
								car.ComboCDDuration = 2f;
								break;
							}
							
							car.Info.Status.CurComboCDTime = car.ComboCDDuration;
							


							car.CStatus.Overtakes++;
							if (car.CStatus.MaxCombo < car.Info.Status.CurCombo)
							{
								car.CStatus.MaxCombo = car.Info.Status.CurCombo;
							}

							car.EventListener.OnComboChanged(car.CurrentNOSLevel, car.Info.Status.CurCombo);

							// OverTakeMemory works as a first-in, first-out list of recently
							// passed cars, capped at OverTakeMemoryMax + 1 entries. A car whose
							// GUID is in it cannot earn credit again.
							if (car.StateMgr.OverTakeMemory.Count > car.StateMgr.OverTakeMemoryMax)
							{
								car.StateMgr.OverTakeMemory.Dequeue();
							}
							car.StateMgr.OverTakeMemory.Enqueue(frontCar.GUID);
						}
					}, _car);
				}

			}
		}


		
		
		_turnLeft = _car.StateMgr.Direction == -1;
		_car.EventListener.OnChangeLaneEnter(_turnLeft);
		
		// Turn lights are only shown when the change is not flagged as passive in
		// CurChangeLaneStatus.
		if (!_car.StateMgr.CurChangeLaneStatus.Passivity)
		{
			if (_turnLeft)
			{
				_car.ToggleLeftTurnLight(true);
			}
			else
			{
				_car.ToggleRightTurnLight(true);
			}
		}

		// Stage 1 starts from the steering value the previous lane change left behind, so a change
		// started mid-turn blends on without a jump. Stage 2 always ends at 0.
		_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueFrom = _car.StateMgr.LastChangeLaneAnimTurnValue;
		_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueTo = 0f;

		// The base duration is BrakeHandling while brake input is above 0.1, otherwise Handling;
		// the handling buff is added on top.
		float time = (_car.Info.RigInput.Brake > 0.1f) ? _car.Info.Setting.Attr.BrakeHandling : _car.Info.Setting.Attr.Handling;
		// With no time left over from a previous change, half of the total goes to stage 1, which
		// steers toward halfway between Direction and 0. For example, time 0.8, buff 0 and
		// Direction -1 give 0.4 s for stage 1 and a target of -0.5.
		if (_car.StateMgr.LastChangeLaneRemainDur <= 0.01f)
		{
			_car.StateMgr.CurChangeLaneStatus.ChangedDuration = time + _car.Info.Status.AttrBuff.HandlingAddtion;
			_car.StateMgr.CurChangeLaneStatus.Stage1_Duration = _car.StateMgr.CurChangeLaneStatus.ChangedDuration * 0.5f;
			_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo = Mathf.Lerp(_car.StateMgr.Direction, 0f, _car.StateMgr.CurChangeLaneStatus.Stage1_Duration / (time + _car.Info.Status.AttrBuff.HandlingAddtion));
			_car.StateMgr.CurChangeLaneStatus.Stage2_Duration = (time + _car.Info.Status.AttrBuff.HandlingAddtion) - _car.StateMgr.CurChangeLaneStatus.Stage1_Duration;
		}
		else
		{
			// When heading back into the lane just left, the leftover time is taken off the total
			// and 30% of the rest goes to stage 1. For example, total 1.0 and remain 0.4 give
			// ChangedDuration 0.6, stage 1 lasting 0.18 s, and a target of Lerp(Direction, 0,
			// 0.58).
			if (index == _car.StateMgr.LastLaneIndex)
			{
				_car.StateMgr.CurChangeLaneStatus.ChangedDuration = time + _car.Info.Status.AttrBuff.HandlingAddtion - _car.StateMgr.LastChangeLaneRemainDur;
				_car.StateMgr.CurChangeLaneStatus.Stage1_Duration = _car.StateMgr.CurChangeLaneStatus.ChangedDuration * 0.3f;
				_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo = Mathf.Lerp(_car.StateMgr.Direction, 0f, (_car.StateMgr.LastChangeLaneRemainDur + _car.StateMgr.CurChangeLaneStatus.Stage1_Duration) / (time + _car.Info.Status.AttrBuff.HandlingAddtion));
				_car.StateMgr.CurChangeLaneStatus.Stage2_Duration = (time + _car.Info.Status.AttrBuff.HandlingAddtion) - _car.StateMgr.CurChangeLaneStatus.Stage1_Duration;
			}
			else
			{
				// When carrying on to a further lane, the leftover time is added. Stage 1 spends
				// it holding full Direction, then stage 2 takes the normal duration to straighten
				// out.
				_car.StateMgr.CurChangeLaneStatus.ChangedDuration = time + _car.Info.Status.AttrBuff.HandlingAddtion + _car.StateMgr.LastChangeLaneRemainDur;
				_car.StateMgr.CurChangeLaneStatus.Stage1_Duration = _car.StateMgr.LastChangeLaneRemainDur;
				_car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo = _car.StateMgr.Direction;
				_car.StateMgr.CurChangeLaneStatus.Stage2_Duration = time + _car.Info.Status.AttrBuff.HandlingAddtion;
			}
		}
		// Stage 2 picks up exactly where stage 1 ends, so the blend in Move stays continuous.
		_car.StateMgr.CurChangeLaneStatus.Stage2_AnimValueFrom = _car.StateMgr.CurChangeLaneStatus.Stage1_AnimValueTo;

		// LastLaneIndex must be saved before LaneIndex changes, because Move interpolates
		// HorizontalPosition between the two and the next lane change compares against it.
		_car.StateMgr.LastLaneIndex = _car.Info.Status.LaneIndex;
		_car.Info.Status.LaneIndex = index;

		Vector3 carNode = new Vector3(_car.CarObj.CarTransform.position.x, 0f, _car.CarObj.CarTransform.position.z);

		// Maps the car's mileage on MileageRuler to the matching distance on the target lane,
		// using its fraction between the same two sample points. This needs CurRacewayMileageIndex
		// + 1 to be a valid sample.
		float curLaneMileage = Mathf.Lerp(
			_car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex].Distance,
			_car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex + 1].Distance,
			Mathf.InverseLerp(
				_car.Info.Status.CurRacewayObj.MileageRuler.LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex].Distance,
				_car.Info.Status.CurRacewayObj.MileageRuler.LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex + 1].Distance,
				_car.Info.Status.CurRacewayMileage));
		SamplePoint curLaneSample = _car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].BezierCurveObj.GetBezierPoint(curLaneMileage);
		Vector3 trackNode = new Vector3(curLaneSample.Position.x, 0f, curLaneSample.Position.z);

		// This is the flattened offset from the target lane point to the car; Move shrinks
		// OffsetDist to 0 over ChangedDuration so the car slides onto the new lane.
		_car.StateMgr.CurChangeLaneStatus.OffsetDir = (carNode - trackNode).normalized;
		_car.StateMgr.CurChangeLaneStatus.OffsetDist = (carNode - trackNode).magnitude;
		_car.StateMgr.CurChangeLaneStatus.Start = true;

		// DeltaTime is the countdown that Move consumes while Start is set.
		_car.StateMgr.CurChangeLaneStatus.DeltaTime = _car.StateMgr.CurChangeLaneStatus.ChangedDuration;

		_car.ToggleTyreSkidmark(true);
		
		EnterPassivity = _car.IsPassivity;
	}
	
	public override void Exit() {
		if (_turnLeft)
		{
			_car.ToggleLeftTurnLight(false);
		}
		else
		{
			_car.ToggleRightTurnLight(false);
		}
		_car.EventListener.OnChangeLaneExit(_turnLeft);
		_car.StateMgr.CurChangeLaneStatus.Passivity = false;
		_car.ToggleTyreSkidmark(false);
		
		// IsPassivity is cleared only if nothing changed it while this state ran.
		if (EnterPassivity == _car.IsPassivity)
		{
			_car.IsPassivity = false;
		}

		base.Exit();
	}
	
	public override void Update() {
		base.Update();
		
		// Leaves for the run state once the time since Enter reaches ChangedDuration; Move still
		// runs on this frame.
		if( _deltaTime >= _car.StateMgr.CurChangeLaneStatus.ChangedDuration )
		{
			_car.StateMgr.ChangeState("CarRunState");
		}		
		
		// Move
		Move();
	}
}
