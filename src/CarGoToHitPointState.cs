/*
 * Carries the car in a straight line from where it is to its lane's hit point on the current
 * raceway, at its current speed. On arrival it plays the crash dip and fires ArriveHitPointHander.
 * After DelayDuration the car is respawned at the raceway's _DriftEnd mark, or at mileage 0 if
 * there is none, and returned to the run state unless it is now stopped or rolling.
 */
using UnityEngine;

public class CarGoToHitPointState : CarState {
	public const string ID = "CarGoToHitPointState";
	private float _totalDistance;
	private float _distance;
	private bool _startDelay;
	private float _delayTime;
	
	public float DelayDuration = 0.5f;
	
	private Vector3 _fromPos = Vector3.zero;
	private Vector3 _fromDir = Vector3.forward;
	
	private Vector3 _toPos = Vector3.zero;
	private Vector3 _toDir = Vector3.forward;
	
	
	public CarGoToHitPointState( GameCar car ) : base(car) {}
	
	public override void Enter() {
		base.Enter();
		
		_fromPos = _car.CarObj.CarTransform.position;
		_fromDir = _car.CarObj.CarTransform.forward;
		
		Transform hitPoint = _car.Info.Status.CurRacewayObj.HitPoints[_car.Info.Status.LaneIndex];
		_toPos = hitPoint.position;
		_toDir = hitPoint.forward;
		
		_totalDistance = (_fromPos - _toPos).magnitude;
		_distance = 0f;
		
		_startDelay = false;
		_delayTime = 0f;
	}

	public override void Update() {
		base.Update();
		
		if (!_startDelay)
		{
			// Speed is converted from km/h to m/s; the distance travelled over the straight-line
			// total is the interpolation fraction. For example, 30 m/s over 60 m reaches 0.99 just
			// under 2 s.
			_distance += _car.Info.Status.Speed / 3.6f * Time.deltaTime;
			
			
			float percent = _distance / _totalDistance;
			Vector3 pos = Vector3.Lerp(_fromPos, _toPos, percent);
			Vector3 dir = Vector3.Lerp(_fromDir, _toDir, percent);
			
			_car.CarObj.transform.position = pos;
			_car.CarObj.transform.rotation = Quaternion.LookRotation(dir);

			
			// rotate wheels
			float wheelRotate = _car.Info.Status.Speed / 3.6f * Time.deltaTime / ( Mathf.PI * _car.Info.Setting.Attr.WheelDiameter ) * 360f;
			// The wheel angle is this frame's distance divided by the wheel circumference, times
			// 360 degrees.
			for (int i = 0; i < _car.CarObj.WheelObjs.Length; i++)
			{
				_car.CarObj.WheelObjs[i].transform.Rotate( Vector3.right, wheelRotate, Space.Self );
			}
			
			
			// Once 0.99 is reached, _startDelay switches Update to the countdown branch.
			if (percent >= 0.99f)
			{
				_car.Animator.DipCrash();
				
				if (_car.StateMgr.ArriveHitPointHander != null)
				{
					_car.StateMgr.ArriveHitPointHander();
				}
				
				_delayTime = DelayDuration;
				_startDelay = true;
			}
		}
		else
		{
			_delayTime -= Time.deltaTime;
			if (_delayTime <= 0f)
			{
				_car.EventListener.OnReSpawn();

				_car.Info.Status.InfiniteLimit = false;
				MarkPointObject driftEnd = _car.Info.Status.CurRacewayObj.GetMarkPoint("_DriftEnd");
				if (driftEnd != null)
				{
					_car.Info.Status.CurRacewayMileage = driftEnd.Mileage;
				}
				else
				{
					Debug.LogWarning("There is no _DriftEnd in " + _car.Info.Status.CurRacewayObj.transform.parent.name);
					_car.Info.Status.CurRacewayMileage = 0f;
				}
				
				// A stop or roll state that is now current is left in place rather than replaced
				// by running.
				if (_car.StateMgr.CurStateId != CarOverStopState.ID && _car.StateMgr.CurStateId != CarOverRollState.ID)
				{
					_car.StateMgr.ChangeState(CarRunState.ID);
				}
				_delayTime = 0f;
				_startDelay = false;
			}
		}
	}
}
