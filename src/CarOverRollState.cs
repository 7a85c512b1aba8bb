/*
 * Plays the car's crash. Enter marks the current controller as hit and disables the body's box
 * collider. It then picks a crash style from the manager's flags in a fixed order, the first set
 * flag winning: roll up, front, back, left, right. Roll up and roll back are animations that clear
 * their flags. The other three add a unit-mass Rigidbody to the body, push it with random force
 * and torque, and hide the wheels and effects. Update hides the whole body mesh 0.6 s after entry.
 */
using UnityEngine;

public class CarOverRollState : CarState
{
	public const string ID = "CarOverRollState";
	
	public CarOverRollState(GameCar car) : base(car)
	{
	}
	
	public override void Enter ()
	{
		base.Enter();
		
		_car.GetCurController()._isHitMe = true;
		
		Transform body = _car.CarObj.BodyMeshRenderObj.parent;
		body.GetComponent<BoxCollider>().enabled = false;
		
		if(_car.StateMgr.RollUp)
		{
			_car.Animator.RollUp(true);
			_car.StateMgr.RollUp = false;
			return;
		}
		
		if(_car.StateMgr.RollFront)
		{
			Transform mesh = _car.CarObj.BodyMeshRenderObj.parent;
			mesh.gameObject.AddComponent<Rigidbody>();
			mesh.GetComponent<Rigidbody>().mass = 1f;
			
			// Random.Range with integer arguments excludes the upper bound, so the upward push is
			// 200 to 299.
			mesh.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(200, 300));
			mesh.GetComponent<Rigidbody>().AddTorque(Vector3.one * Random.Range(-50, -150));
			
			_car.CarObj.transform.Find("BodyMesh/WheelMeshs").gameObject.SetActive(false);
			_car.CarObj.transform.Find("BodyMesh/EffectRoot").gameObject.SetActive(false);
			return;
		}
		
		if(_car.StateMgr.RollBack)
		{
			// The roll-back variant is 1 or 2, because the integer upper bound is excluded.
			_car.Animator.RollBack(Random.Range(1,3));
			_car.StateMgr.RollBack = false;
			return;
		}
		
		if(_car.StateMgr.RollFreedomLeft)
		{
			Transform mesh = _car.CarObj.BodyMeshRenderObj.parent;
			mesh.gameObject.AddComponent<Rigidbody>();
			mesh.GetComponent<Rigidbody>().mass = 1f;
			mesh.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(200, 300));
			// The left and right styles differ only in the signs of the sideways push along
			// (1,0,1) and of the torque.
			mesh.GetComponent<Rigidbody>().AddForce(new Vector3(1f, 0f, 1f) * Random.Range(-150, -300));
			mesh.GetComponent<Rigidbody>().AddTorque(Vector3.one * Random.Range(50, 150));	
			
			_car.CarObj.transform.Find("BodyMesh/WheelMeshs").gameObject.SetActive(false);
			_car.CarObj.transform.Find("BodyMesh/EffectRoot").gameObject.SetActive(false);
			return;
		}
		
		if(_car.StateMgr.RollFreedomRight)
		{
			Transform mesh = _car.CarObj.BodyMeshRenderObj.parent;
			mesh.gameObject.AddComponent<Rigidbody>();
			mesh.GetComponent<Rigidbody>().mass = 1f;
			
			mesh.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(200, 300));
			mesh.GetComponent<Rigidbody>().AddForce(new Vector3(1f, 0f, 1f) * Random.Range(150, 300));
			mesh.GetComponent<Rigidbody>().AddTorque(Vector3.one * Random.Range(-50, -150));	
			
			_car.CarObj.transform.Find("BodyMesh/WheelMeshs").gameObject.SetActive(false);
			_car.CarObj.transform.Find("BodyMesh/EffectRoot").gameObject.SetActive(false);
			return;
		}
	}
	
	public override void Exit() {
		base.Exit();
	}
	
	public override void Update() {
		base.Update();
		
		// After 0.6 s the body is hidden and IsStart is cleared, which makes Move return at once,
		// so the car stops moving.
		if (Time.time - _startTime > 0.6f)
		{
			_car.StateMgr.RollFront = false;
			_car.IsStart = false;
			_car.CarObj.transform.Find("BodyMesh").gameObject.SetActive(false);
		}
		Move();
	}
}
