/*
 * Senses collisions and picks lane-change targets for one car. Each Update sweeps a thin capsule
 * between the car box's front corners, from where they were on the last sweep along the body's
 * forward axis, so contacts between frames are not missed. It then filters the hits and reports
 * scenery and cars separately through the car's EventListener. TryChangeLane works on its own: it
 * measures lane spacing one sample ahead, using the CurRacewayMileageIndex that CarMotion keeps,
 * and returns a lane index or -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarSense
{
	Car _car;

	BoxCollider _collider;

	Vector3 _last_Left_Position = Vector3.zero;
	Vector3 _last_Right_Position = Vector3.zero;

	//换道相关，

	//两车轮印水平距离的最小值 ,如果小于此值，换道会显示压在线上的错误
	float _spaceMin = 4;

	//两车轮印水平距离的最大值, 如果大于此值， 会显示离车道错误距离的距离
	float _spaceMax = 36;

	/// <summary>
	/// Transform hash codes already reported. They are cleared only when a report ends with no hits
	/// left after dropping the car itself and GR_Area_Col.
	/// </summary>
	List<int> _lastHithashCodes = new List<int>(); 
	List<RaycastHit> _hitList = new List<RaycastHit>(); 

	public CarSense(Car car)
	{
		_car = car;
		GetCollider();
	}

	/// <summary>
	/// Looks for the BoxCollider on the parent of BodyMeshRenderObj. If either transform is
	/// missing, it leaves _collider null without logging, and CollisionDetection retries later.
	/// </summary>
	private void GetCollider()
	{
		if(_car.CarObj.BodyMeshRenderObj == null || _car.CarObj.BodyMeshRenderObj.parent == null)
			return;
		
		_collider = _car.CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>();
		
		if(_collider == null)
		{

			Debug.LogError(_car.Info.Setting.CarDataName + " has no BoxCollider");
		}
	}

	public void Update()
	{
		CollisionDetection();
	}

	/// <summary>
	/// Returns the lane to move to, or -1. A direction of -1 scans toward lane 0 and 1 toward the
	/// last lane; any other value gives -1.
	/// </summary>
	public int TryChangeLane(int direction)
	{
		if(_car.Info.Status.CurRacewayObj == null)
			return -1;
		
		if(_car.Info.Status.LaneIndex < 0 || _car.Info.Status.LaneIndex > 3)
			return -1;
		
		if(_car.Info.Status.CurRacewayMileageIndex + 1 >= _car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints.Length)
			return -1;
		
		//若向左换道，但已经时最左车道
		if(direction == -1 && _car.Info.Status.LaneIndex == 0)
			return -1;
		
		//若向右换道，但已经时最右车道
		if(direction == 1 && _car.Info.Status.LaneIndex == _car.Info.Status.CurRacewayObj.Lanes.Count-1)
			return -1;
		
		Vector3 p0 = Vector3.zero;
		Vector3 p1 = Vector3.zero;
		float dist = 0f;
		int need_index = _car.Info.Status.LaneIndex;
		// Lanes are scanned outward, and the first whose next sample point lies within squared
		// distance 4 to 36 of the current lane's point is taken. For example, from lane 2 moving
		// left, lane 1 at 1.5 units (2.25) is skipped and lane 0 at 4.5 units (20.25) is chosen.
		if(direction == -1)
		{
			for(int i= _car.Info.Status.LaneIndex-1;i >= 0; --i)
			{
				if(_car == null || _car.Info.Status.CurRacewayObj == null || _car.Info.Status.LaneIndex >= _car.Info.Status.CurRacewayObj.Lanes.Count || _car.Info.Status.CurRacewayMileageIndex+1 >= _car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints.Length)
					continue;

				p0 = _car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex+1].PointObj.position;
				p1 = _car.Info.Status.CurRacewayObj.Lanes[i].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex+1].PointObj.position;
				dist = (p0 - p1).sqrMagnitude;

				if(dist >= _spaceMin && dist <= _spaceMax)
				{
					need_index = i;
					break;
				}
			}
		}
		else if(direction == 1)
		{
			for(int i= _car.Info.Status.LaneIndex+1;i < _car.Info.Status.CurRacewayObj.Lanes.Count;++i)
			{
				p0 = _car.Info.Status.CurRacewayObj.Lanes[_car.Info.Status.LaneIndex].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex+1].PointObj.position;
				p1 = _car.Info.Status.CurRacewayObj.Lanes[i].LaneSamplePoints[_car.Info.Status.CurRacewayMileageIndex+1].PointObj.position;
				dist = (p0 - p1).sqrMagnitude;

				if(dist >= _spaceMin && dist <= _spaceMax)
				{
					need_index = i;
					break;
				}
			}
		}
		
		// A Terrain hit on the line between the two points, cast from one unit above the current
		// lane's point, cancels the change.
		if(need_index != _car.Info.Status.LaneIndex)
		{
			RaycastHit hit;
			int layer = 1 << LayerMask.NameToLayer("Terrain");
			if (Physics.Raycast(p0 + Vector3.up, p1 - p0, out hit, Mathf.Sqrt(dist), layer)) {
				need_index = _car.Info.Status.LaneIndex;
			}
		}
		
		if(need_index != _car.Info.Status.LaneIndex)
		{
			return need_index;
		}
		
		return  -1;
	}

	private void CollisionDetection()
	{
		if(_car.Info.Status.AttrBuff.IgnoreCol)
			return;

		if(_collider == null)
			GetCollider();

		if(_collider == null)
			return;

		Vector3 _car_center = _car.CarObj.BodyMeshRenderObj.parent.TransformPoint(_collider.center);
		
		// These are the box's front corners: half its width to each side and half its length
		// forward of its centre, along the car transform's axes.
		Vector3 _car_center_left_forward = _car_center + _car.CarObj.CarTransform.right * -_collider.size.x * 0.5f + _car.CarObj.CarTransform.forward * _collider.size.z * 0.5f;
		Vector3 _car_center_right_forward = _car_center + _car.CarObj.CarTransform.right * _collider.size.x * 0.5f + _car.CarObj.CarTransform.forward * _collider.size.z * 0.5f;

		if(_last_Left_Position == Vector3.zero || _last_Right_Position == Vector3.zero)
		{
			_last_Left_Position = _car_center_left_forward;
			_last_Right_Position = _car_center_right_forward;
		}

		// No sweep runs unless both corners moved, so a still frame keeps the hit memory as it
		// was.
		if(_last_Left_Position != _car_center_left_forward && _last_Right_Position != _car_center_right_forward)
        {
			// A jump of more than 50 units (squared 2500) is treated as a teleport: the corners
			// are reset and no hits are reported.
			if((_last_Left_Position - _car_center_left_forward).sqrMagnitude > 2500f)
			{
				_last_Left_Position = _car_center_left_forward;
				_last_Right_Position = _car_center_right_forward;
				return;
			}

			List<RaycastHit> hitList = new List<RaycastHit>();
			
			string[] layerNames = new string[]{"MarkPoint", "Car", "NpcCar"};
			//先把上一帧到当前帧的碰撞找出来， 防止漏检
			float length = (_last_Left_Position - _car_center_left_forward).magnitude * 0.6f;

	        // The capsule spans the two corners from the last sweep, has radius 0.1, and travels
	        // along the body's forward axis for 60% of the left corner's movement.
	        RaycastHit[] hitInfos = Physics.CapsuleCastAll(_last_Left_Position, 
	                                                 _last_Right_Position, 
	                                                 0.1f, 
	                                                 _car.CarObj.BodyMeshRenderObj.forward, 
	                                                 length, 
	                                                 LayerMask.GetMask(layerNames));

			// Several hits on the same collider are reduced to the first one returned.
			for(int i=0;i < hitInfos.Length;++i)
			{
				bool hasSame = false;
				for(int k = 0; k < hitList.Count;++k)
				{
					if(hitInfos[i].collider == hitList[k].collider)
					{
						hasSame = true;
						break;
					}
				}
				if(!hasSame)
				{
					hitList.Add(hitInfos[i]);
				}
			}
			HitSomething(hitList);

			_last_Left_Position = _car_center_left_forward;
			_last_Right_Position = _car_center_right_forward;
        }
	}

	private void HitSomething(List<RaycastHit> hitList)
	{
		if(hitList == null || hitList.Count == 0)
		{
			_lastHithashCodes.Clear();
			return;
		}

		_hitList.Clear();
		for(int i=0;i < hitList.Count;++i)
		{
			// A Car or NpcCar hit whose transform's great-grandparent is named with this car's
			// GUID is the car's own body, so it is skipped.
			if(hitList[i].transform.gameObject.layer == LayerMask.NameToLayer("Car") || hitList[i].transform.gameObject.layer == LayerMask.NameToLayer("NpcCar"))
			{
				//自己碰到自己
				if(hitList[i].transform.parent.parent.parent.name == _car.GUID)
				{
					continue;
				}
			}

			if(hitList[i].transform.name == "GR_Area_Col")
				continue;

			_hitList.Add(hitList[i]);
		}

		if(_hitList.Count == 0)
		{
			_lastHithashCodes.Clear();
			return;
		}
        
		//_lastHit里面有的  现在的这个list里要去掉
		//比如碰撞点有A  B  C ,  下一帧碰撞点仍然有A B C, 那么只会保留A B C中最近的点
		//现在有A B C  并且其他碰撞点中的最近点是A， 那么就保留B C

		for(int i= _hitList.Count -1;i >= 0;--i)
		{
			// Hits seen on the previous report are dropped, so a lasting contact is reported once.
			// For example, hits A, then A and B, then none, report A, then only B, then clear the
			// memory.
			int id = _hitList[i].transform.GetHashCode();
			if(_lastHithashCodes.Contains(id))
			{
				_hitList.Remove(_hitList[i]);
			}
		}

		// Surviving hits join the memory before dispatch. Any remaining car hits are then sent
		// together in one call.
		if(_hitList.Count > 0)
		{
			for(int i=0; i < _hitList.Count;++i)
			{
				_lastHithashCodes.Add(_hitList[i].transform.GetHashCode());
			}
			//被碰到的如果是场景 处理逻辑： 直接把所有的都反给车子并去除此碰撞点
			for(int i= _hitList.Count -1;i >= 0;--i)
			{
				RaycastHit hit = _hitList[i];
				//发送事件， 车子会去相应反弹等操作
				if(hit.transform.gameObject.layer != LayerMask.NameToLayer("Car") && hit.transform.gameObject.layer != LayerMask.NameToLayer("NpcCar"))
				{
					_car.EventListener.OnRaycastHit(hit);
					_hitList.Remove(hit);
				}
			}

			if(_hitList.Count > 0)
			{
				_car.EventListener.OnRaycastHitCar(_hitList);
			}
		}
	}
}
