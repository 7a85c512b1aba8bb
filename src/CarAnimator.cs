/*
 * Drives a car's Animator from gameplay events: turning sets a float and poses a steering mesh,
 * drifts and rolls set bools or integers, and dips fire triggers. The constructor looks up the
 * Animator on the car object once. If that lookup finds none, the public calls return without
 * effect or return false or 0; otherwise the setters fetch the component again before writing to
 * it. The static hashes are full-path state hashes, and IsPlaying compares them with layer 0's
 * current state.
 */
using UnityEngine;

public class CarAnimator
{
	private Car _car;

	private Animator AnimatorCom;

	/// <summary>
	/// These hash the full path in the form layer, state machine, state, the same form as
	/// AnimatorStateInfo.fullPathHash, so a hash of the short state name would never match in
	/// IsPlaying.
	/// </summary>
	public static int AnimClip_DriftLeftEnter = Animator.StringToHash("Base Layer.DriftLeft.DriftLeftEnter");

	public static int AnimClip_DriftLeftStay = Animator.StringToHash("Base Layer.DriftLeft.DriftLeftStay");

	public static int AnimClip_DriftLeftExit = Animator.StringToHash("Base Layer.DriftLeft.DriftLeftExit");

	public static int AnimClip_DriftRightEnter = Animator.StringToHash("Base Layer.DriftRight.DriftRightEnter");

	public static int AnimClip_DriftRightStay = Animator.StringToHash("Base Layer.DriftRight.DriftRightStay");

	public static int AnimClip_DriftRightExit = Animator.StringToHash("Base Layer.DriftRight.DriftRightExit");

	public static int AnimClip_RollUp = Animator.StringToHash("Base Layer.Roll.RollUp");

	public static int AnimClip_RollLeftFront = Animator.StringToHash("Base Layer.Roll.RollLeftFront");

	public static int AnimClip_RollRightFront = Animator.StringToHash("Base Layer.Roll.RollRightFront");

	public static int AnimClip_RollLeftBack = Animator.StringToHash("Base Layer.Roll.RollLeftBack");

	public static int AnimClip_RollRightBack = Animator.StringToHash("Base Layer.Roll.RollRightBack");

	public static int AnimClip_Base = Animator.StringToHash("Base Layer.Base");

	public static int AnimClip_Idle = Animator.StringToHash("Base Layer.Base.Idle");

	public static int AnimClip_DipLeft = Animator.StringToHash("Base Layer.Base.DipLeft");

	public static int AnimClip_DipRight = Animator.StringToHash("Base Layer.Base.DipRight");

	public static int AnimClip_DipFront = Animator.StringToHash("Base Layer.Base.DipFront");

	public static int AnimClip_DipRear = Animator.StringToHash("Base Layer.Base.DipRear");

	public static int AnimClip_DipBigCrash = Animator.StringToHash("Base Layer.Base.DipBigCrash");

	public float SteerAngleMax = 120f;

	public CarAnimator(Car car)
	{
		this._car = car;
		// A null car or car object leaves AnimatorCom null, which makes the methods below do
		// nothing.
		if (this._car == null || this._car.CarObj == null)
		{
			return;
		}
		this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		if (this.AnimatorCom == null)
		{
			return;
		}
		// Unscaled time keeps these animations running at real speed when Time.timeScale is
		// lowered or set to zero.
		this.AnimatorCom.updateMode = AnimatorUpdateMode.UnscaledTime;
	}

	public void OnAnimEvent(string clipName)
	{
	}

	public bool IsPlaying(int animClip)
	{
		if (this.AnimatorCom == null)
		{
			return false;
		}
		// Only the base layer and its current state are checked, so during a transition this still
		// reports the state being left.
		return animClip == this.AnimatorCom.GetCurrentAnimatorStateInfo(0).fullPathHash;
	}

	public void SetSpeed(float speed)
	{
		// The component is fetched again only when one was found before, so a car built without an
		// Animator never gains one here. The same guard opens each setter below.
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.speed = speed;
	}

	public float GetParamValue(string paramName)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return 0f;
		}
		return this.AnimatorCom.GetFloat(paramName);
	}

	public void Turn(float offset)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// The steering mesh pose is rebuilt from the car's rotation on each call rather than added
		// up: 20 degrees about x, then offset × -240 degrees about z. An offset of 0.5 gives -120
		// and -0.25 gives 60.
		this.AnimatorCom.SetFloat("TurnOffset", offset);
		if (this._car.CarObj.SteerMeshRenderObj != null)
		{
			this._car.CarObj.SteerMeshRenderObj.transform.rotation = this._car.CarObj.CarTransform.rotation * Quaternion.Euler(20f, 0f, offset * 40f * -6f);
		}
	}

	public void DriftEnter(int direction, Car.TurnResult result)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// Direction -1 is left and 1 is right. A Good result sets the bool ending in 2 and a
		// Perfect result sets the plain one; any other result or direction sets nothing.
		if (direction == -1)
		{
			if (result == Car.TurnResult.Good)
			{
				this.AnimatorCom.SetBool("DriftLeft2", true);
			}
			else if (result == Car.TurnResult.Perfect)
			{
				this.AnimatorCom.SetBool("DriftLeft", true);
			}
		}
		else if (direction == 1)
		{
			if (result == Car.TurnResult.Good)
			{
				this.AnimatorCom.SetBool("DriftRight2", true);
			}
			else if (result == Car.TurnResult.Perfect)
			{
				this.AnimatorCom.SetBool("DriftRight", true);
			}
		}
	}

	public void DriftExit()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// All four drift bools are cleared whichever one was set, so a later DriftEnter in either
		// direction starts from a clean state.
		this.AnimatorCom.SetBool("DriftLeft", false);
		this.AnimatorCom.SetBool("DriftLeft2", false);
		this.AnimatorCom.SetBool("DriftRight", false);
		this.AnimatorCom.SetBool("DriftRight2", false);
	}

	public void RollUp(bool on)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// This is a bool, so the roll-up state holds until RollUp(false) is called, unlike the dip
		// triggers below.
		this.AnimatorCom.SetBool("RollUp", on);
	}

	public void RollFront(int type)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// The integer is passed through unchecked; the animator's transitions decide which value
		// leads to which roll state.
		this.AnimatorCom.SetInteger("RollFront", type);
	}

	public void RollBack(int type)
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetInteger("RollBack", type);
	}

	public void DipFront()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		// A trigger stays set until a transition consumes it, so repeated calls before that fire
		// the dip only once.
		this.AnimatorCom.SetTrigger("DipFront");
	}

	public void DipRear()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipRear");
	}

	public void DipLeft()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipLeft");
	}

	public void DipRight()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipRight");
	}

	public void DipLeftPlayer()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipLeftPlayer");
	}

	public void DipRightPlayer()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipRightPlayer");
	}

	public void DipCrash()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipCrash");
	}

	public void DipBigCrash()
	{
		if (this.AnimatorCom != null)
		{
			this.AnimatorCom = this._car.CarObj.GetComponent<Animator>();
		}
		if (this.AnimatorCom == null)
		{
			return;
		}
		this.AnimatorCom.SetTrigger("DipBigCrash");
	}

	private void OnAnimatorMove()
	{
		AnimatorStateInfo currentAnimatorStateInfo = this.AnimatorCom.GetCurrentAnimatorStateInfo(0);
	}
}
