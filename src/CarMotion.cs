/*
 * Moves a car along a chain of raceway segments by setting its pose directly, not through physics
 * forces. A move call updates Status.Speed from input, buffs and speed limits, and turns it into a
 * distance for this frame. It then advances the mileage on the current segment, crossing into the
 * next or previous segment past an end. Finally it samples the lane point there and writes
 * position, facing and wheel spin to the car object. Nothing moves while Status.CurRacewayObj is
 * null.
 */
using UnityEngine;
using System;

public class CarMotion
{
	Car _car;

	float _downRayLength = 15f;
	Vector3 _endDirectin = Vector3.zero;

	float _speedRadio = 0.7f;
	/// <summary>
	/// Set once a timed or infinite limit has held the speed, so the saved pre-limit speed can be
	/// restored afterwards.
	/// </summary>
	bool _limitting = false;

	Vector3 _castPosOffset = new Vector3(0f, 1f, 0f);
	
	public CarMotion(Car car)
	{
		_car = car;
	}

	public void MoveAlongRaceway()
    {
		try {
			if (_car.Info.Status.CurRacewayObj == null)
				return;

			CalSpeed();

	        // Worked example: with Speed 100 and deltaTime 0.02, 100 / 3.6 * 0.02 * 0.7 ≈ 0.389
	        // units along the lane this frame.
	        float distance = _car.Info.Status.Speed / 3.6f * Time.deltaTime * _speedRadio;
	        SamplePoint point = CalCurvePoint(distance);
			if (point == null)
				return;

	        Vector3 position = point.Position;
			Vector3 direction = _car.Info.Status.Reverse ? -point.Direction : point.Direction;
	
			UpdatePosition(position, direction);
			UpdateWheelMesh();
		} catch (Exception e) {
			//游戏结束会走此流程，先屏蔽，不然会显示警告报错
			Debug.LogWarning("CarMotion.UpdatePosition e : " + e.ToString());
		}
	}

	/// <summary>
	/// Does the same per-frame move as MoveAlongRaceway, but shifts the sampled lane point by
	/// offset, so the car can slide sideways while the mileage keeps advancing.
	/// </summary>
	public void ChangeLane(Vector3 offset)
	{
		try {
			if (_car.Info.Status.CurRacewayObj == null)
				return;
			
			CalSpeed();
			
			float distance = _car.Info.Status.Speed / 3.6f * Time.deltaTime * _speedRadio;
			SamplePoint point = CalCurvePoint(distance);
			if (point == null)
				return;
			
			Vector3 position = point.Position;
			Vector3 direction = _car.Info.Status.Reverse ? -point.Direction : point.Direction;
			
			UpdatePosition(position + offset, direction);
			UpdateWheelMesh();
		} catch (Exception e) {
			//游戏结束会走此流程，先屏蔽，不然会显示警告报错
			Debug.LogWarning("CarMotion.ChangeLane e : " + e.ToString());
		}
	}

	private void CalSpeed()
	{
		// A timed limit wins over everything. While time remains, Speed is pinned to CurLimitSpeed
		// and input is ignored. In the frame the time runs out, the listener is told and Speed is
		// left as it was.
		if (_car.Info.Status.CurLimitTime > 0) 
		{
			_car.Info.Status.CurLimitTime -= Time.deltaTime;
			if(_car.Info.Status.CurLimitTime <= 0)
			{
				_car.Info.Status.CurLimitTime = 0;
				_car.EventListener.OnAfterLimitSpeed();
			}
			else
			{
				_car.Info.Status.Speed = _car.Info.Status.CurLimitSpeed;
			}
			_limitting = true;
			return;
		}

		if(_car.Info.Status.InfiniteLimit)
		{
			_car.Info.Status.Speed = _car.Info.Status.InfiniteLimitSpeed;
			_limitting = true;
			return;
		}

		// After a limit ends, a saved nonzero SpeedBeforeLimit is restored once and then zeroed so
		// it is not applied again.
		if(_limitting && _car.Info.Status.SpeedBeforeLimit != 0)
		{
			_car.Info.Status.Speed = _car.Info.Status.SpeedBeforeLimit;
			_car.Info.Status.SpeedBeforeLimit = 0;
		}

		float acceleration = 0;
		// While braking, the acceleration buff is left out. For example, Motor 1 and Brake 1 with
		// default attributes give 15 - 100 = -85 per second.
		if (_car.Info.RigInput.Brake > 0) 
		{
			acceleration = _car.Info.RigInput.Motor * _car.Info.Setting.Attr.Acceleration  - _car.Info.RigInput.Brake * _car.Info.Setting.Attr.BrakeAccel;
		}
		else {
			acceleration = _car.Info.RigInput.Motor * (_car.Info.Setting.Attr.Acceleration + _car.Info.Status.AttrBuff.AccelerationAddtion) - _car.Info.RigInput.Brake * _car.Info.Setting.Attr.BrakeAccel;
		}

		_car.Info.Status.Acceleration = acceleration;
		
		_car.Info.Status.Speed += _car.Info.Status.Acceleration * Time.deltaTime;
		
		// The clamp comes after integration, holding Speed between SpeedMin and SpeedMax plus the
		// buff's SpeedMaxAddtion.
		if (_car.Info.Status.Speed < _car.Info.Setting.Attr.SpeedMin)
		{
			_car.Info.Status.Speed = _car.Info.Setting.Attr.SpeedMin;
		}
		
		float speedMax = _car.Info.Setting.Attr.SpeedMax + _car.Info.Status.AttrBuff.SpeedMaxAddtion;
		if (_car.Info.Status.Speed > speedMax)
		{
			_car.Info.Status.Speed = speedMax;
		}
	}

	//计算每个点
	private SamplePoint CalCurvePoint(float distance)
	{
		_car.Info.Status.Mileage += distance;

		if(!_car.Info.Status.Reverse)
        {
            _car.Info.Status.CurRacewayMileage += distance;
        }
        else
        {
            _car.Info.Status.CurRacewayMileage -= distance;
        }

        // Only one boundary is crossed per call. On a 50-unit segment, 49.8 + 0.4 = 50.2 becomes
        // 0.2 on NextRacewayObject, and the area manager is told unless IgnoreCol is set.
        if(_car.Info.Status.CurRacewayMileage >= _car.Info.Status.CurRacewayObj.TotalMileage)
        {
		    if(!_car.Info.Status.AttrBuff.IgnoreCol)
		    {
			    AreaManager.Instance.OnOutOfRaceway(_car.GUID, _car.Info.Status.CurRacewayObj);
		    }
		
		    _car.Info.Status.CurRacewayMileage -= _car.Info.Status.CurRacewayObj.TotalMileage;
			_car.Info.Status.CurRacewayObj = _car.Info.Status.CurRacewayObj.NextRacewayObject;
	    }
        else if(_car.Info.Status.CurRacewayMileage <= 0)
        {
			if(!_car.Info.Status.AttrBuff.IgnoreCol)
			{
				AreaManager.Instance.OnOutOfRaceway(_car.GUID, _car.Info.Status.CurRacewayObj);
			}
        
			_car.Info.Status.CurRacewayMileage += _car.Info.Status.CurRacewayObj.LastRacewayObject.TotalMileage;   
			_car.Info.Status.CurRacewayObj = _car.Info.Status.CurRacewayObj.LastRacewayObject;
        }

	    if(_car.Info.Status.CurRacewayObj == null)
		    return null;

		// One less than the next sample point index, clamped at 0. CarSense's TryChangeLane reads
		// the sample one past this index.
		_car.Info.Status.CurRacewayMileageIndex = _car.Info.Status.CurRacewayObj.MileageRuler.GetNextSamplePointIndex(_car.Info.Status.CurRacewayMileage) - 1;
		if(_car.Info.Status.CurRacewayMileageIndex < 0)
			_car.Info.Status.CurRacewayMileageIndex = 0;
		SamplePoint point = _car.Info.Status.CurRacewayObj.GetPoint(_car.Info.Status.LaneIndex, _car.Info.Status.CurRacewayMileage);
		// Near the segment end, the direction sampled on the second-to-last span is stored and
		// then reused for the last span.
		if(_car.Info.Status.CurRacewayMileageIndex + 1 == _car.Info.Status.CurRacewayObj.MileageRuler.LaneSamplePoints.Length - 2)
		{
			_endDirectin = point.Direction;
		}
		else if(_car.Info.Status.CurRacewayMileageIndex + 1 == _car.Info.Status.CurRacewayObj.MileageRuler.LaneSamplePoints.Length - 1)
		{
			point.Direction = _endDirectin;
		}
		
		return point;
	}

	private Vector3 OnTheWay(Vector3 curvePt)
	{
		int layer = 1 << LayerMask.NameToLayer("Terrain");
		RaycastHit hit;
		Vector3 wayPt = Vector3.zero;
		if (Physics.Raycast(curvePt, -Vector3.up, out hit, _downRayLength, layer)) {
			wayPt = hit.point;
		}
		
		return wayPt;
	}

	private void UpdatePosition(Vector3 position, Vector3 direction, bool physic = false)
	{
		if (physic)
		{
			_car.RigidbodyCom.MovePosition(position);
			if(direction != Vector3.zero)
			{
				_car.RigidbodyCom.MoveRotation(Quaternion.LookRotation(direction));
			}
		}
		else
		{
			_car.CarObj.transform.position = position;
			if(direction != Vector3.zero)
			{
				_car.CarObj.transform.rotation = Quaternion.LookRotation(direction);
			}
		}
	}

	private void UpdateWheelMesh()
	{
		if(_car.CarObj.WheelObjs == null)
			return;

		// Degrees per frame are distance over wheel circumference times 360. For example, Speed
		// 36, deltaTime 0.02 and diameter 0.7 give 0.2 / 2.199 * 360 ≈ 32.7.
		float delta = _car.Info.Status.Speed / 3.6f * Time.deltaTime / (Mathf.PI * _car.Info.Setting.Attr.WheelDiameter) * 360f;
		for(int i=0;i < _car.CarObj.WheelObjs.Length;++i)
		{
			if(_car.CarObj.WheelObjs[i] != null)
			{
				_car.CarObj.WheelObjs[i].transform.Rotate(Vector3.right, delta, Space.Self);
			}
		}
	}
}
