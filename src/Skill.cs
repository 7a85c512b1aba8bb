/*
 * Gives each car timed skills. The base class runs two countdowns from Unity's frame time, a
 * cooldown and a play time, and three subclasses add visual effects and car attribute changes
 * while play time runs. A skill starts only when its cooldown is zero. When play time runs out,
 * OnPlayEnd clears IsOn and restarts the cooldown. Subclasses hook the car's event listener in
 * their constructors so extra effects show only during play, and they undo their buffs and
 * material swaps in OnPlayEnd.
 */
using System;
using UnityEngine;

/// <summary>
/// 技能
/// </summary>
public class Skill
{
	/// <summary>
	/// Set by StartPlay and cleared by StopPlay or OnPlayEnd. Update counts play time down only
	/// while this is true.
	/// </summary>
	public bool IsOn;
	/// <summary>
	/// Both handlers receive the remaining seconds after each change, and either may be null.
	/// </summary>
	public Action<float> CDTimeChangedHander;
	public float CDDeltaTime;
	public Action<float> PlayTimeChangedHander;
	public float PlayDeltaTime;

	protected GameCar _car;

	public bool IsCDing
	{
		get { return CDDeltaTime > 0; }
	}

	public bool IsPlaying
	{
		get { return PlayDeltaTime > 0; }
	}

	public float CDDuration = 3f;
	public float PlayDuration = 5f;

	public Skill(GameCar car)
	{
		_car = car;
	}

	/// <summary>
	/// Resets both timers without touching IsOn. Turning the skill on starts a full cooldown, so a
	/// freshly enabled skill cannot play for CDDuration seconds.
	/// </summary>
	public void Toggle(bool on)
	{
		CDDeltaTime = 0;
		PlayDeltaTime = 0;

		if (on)
		{
			StartCD();
		}
	}

	public virtual void StartPlay()
	{
		if (CDDeltaTime <= 0)
		{
			PlayDeltaTime = PlayDuration;
			IsOn = true;
		}
	}

	/// <summary>
	/// This does not run OnPlayEnd, so no cooldown starts and no subclass clean-up happens; none of
	/// the three subclasses overrides it.
	/// </summary>
	public virtual void StopPlay()
	{
		PlayDeltaTime = 0;
		IsOn = false;
	}

	public virtual void Update()
	{
		if (CDDeltaTime > 0)
		{
			float dt = CDDeltaTime - Time.deltaTime;
			// When Time.deltaTime is zero, as with a time scale of zero, nothing changes and the
			// handler is not called.
			if (dt != CDDeltaTime)
			{
				CDDeltaTime = dt;
				// The value is clamped so listeners never see a negative cooldown; for example,
				// 0.01 left minus a 0.016 frame reports 0.
				if (CDDeltaTime <= 0)
				{
					CDDeltaTime = 0;
				}
				if (CDTimeChangedHander != null)
				{
					CDTimeChangedHander(CDDeltaTime);
				}
			}
		}

		if (IsOn)
		{
			if (PlayDeltaTime > 0)
			{
				// Play time may drop below zero and is reported as it is. For example, 0.01 left
				// and a 0.016 frame reports -0.006, and the skill then ends on the next Update.
				PlayDeltaTime -= Time.deltaTime;
				if (PlayTimeChangedHander != null)
				{
					PlayTimeChangedHander(PlayDeltaTime);
				}
			}
			else
			{
				// Normal end of play, reached on the first Update after play time is at or below
				// zero.
				PlayDeltaTime = 0;
				OnPlayEnd();
			}
		}
	}

	/// <summary>
	/// Overrides must call the base so that IsOn is cleared; otherwise the else branch in Update
	/// would run OnPlayEnd again every frame.
	/// </summary>
	protected virtual void OnPlayEnd()
	{
		IsOn = false;
		StartCD();
	}

	void StartCD()
	{
		CDDeltaTime = CDDuration;
	}
}


/// <summary>
/// 换道
/// </summary>
public class Skill01 : Skill
{
	public const string ID = "Skill01";
	Effect _fxCarBuff;
	Effect _fxLeftSkill;
	Effect _fxRightSkill;
	string _fxCarBuffDataName = "Effect/FX_CarBuff";
	/// <summary>
	/// Colour pushed into the buff effect's first child material. Skill02 uses the same effect
	/// asset with a different colour.
	/// </summary>
	Color _fxCarBuffColor = new Color(0f, 200/255f, 196/255f, 1);
	string _fxLeftDataName = "Effect/FX_Skill01_Left";
	string _fxRightDataName = "Effect/FX_Skill01_Right";

	public Skill01(GameCar car) : base(car)
	{
		car.EventListener.ChangeLaneEnterHander += OnChangeLaneEnter;
		car.EventListener.ChangeLaneExitHander += OnChangeLaneExit;
		var bindTransList = new System.Collections.Generic.List<Transform>();
		bindTransList.Add(_car.CarObj.Dp_OriginalPoint);
		// The callback reads the first spawned object, so it relies on FxObjects being filled when
		// it runs. A first child with no MeshRenderer just keeps its colour.
		_fxCarBuff = new Effect(_fxCarBuffDataName, bindTransList, -1, () =>
		{
			MeshRenderer fx_FloorQueenRenderer = _fxCarBuff.FxObjects[0].transform.GetChild(0).GetComponent<MeshRenderer>();
			if (fx_FloorQueenRenderer != null)
			{
				fx_FloorQueenRenderer.material.SetColor("_Color", _fxCarBuffColor);
			}
		});
		_fxLeftSkill = new Effect(_fxLeftDataName, bindTransList, -1, null);
		_fxRightSkill = new Effect(_fxRightDataName, bindTransList, -1, null);
	}

	public override void StartPlay()
	{
		// This repeats the cooldown check so the longer duration, effect and handling change apply
		// only when the base will actually start. The addition is the gap between 0.167 and the
		// car's set Handling: a Handling of 0.12 gives 0.047, and one above 0.167 gives a negative
		// addition.
		if (CDDeltaTime <= 0)
		{
			PlayDuration = 10f;
			base.StartPlay();
			_fxCarBuff.Play();

			//在 10s 内 抓地操控灵敏度 提升至 0.167
			_car.Info.Status.AttrBuff.HandlingAddtion = 0.167f - _car.Info.Setting.Attr.Handling;
		}
	}

	protected override void OnPlayEnd()
	{
		base.OnPlayEnd();
		_fxCarBuff.Stop();
		// a lane change still running keeps its effect until now
		_fxLeftSkill.Stop();
		_fxRightSkill.Stop();

		_car.Info.Status.AttrBuff.HandlingAddtion = 0;
	}

	void OnChangeLaneEnter(bool bLeft)
	{
		// Lane-change effects follow only lane changes that happen while play time remains.
		if (PlayDeltaTime > 0)
		{
			if (bLeft)
			{
				_fxLeftSkill.Play();
			}
			else
			{
				_fxRightSkill.Play();
			}
		}
	}

	void OnChangeLaneExit(bool bLeft)
	{
		if (PlayDeltaTime > 0)
		{
			if (bLeft)
			{
				_fxLeftSkill.Stop();
			}
			else
			{
				_fxRightSkill.Stop();
			}
		}
	}
}


/// <summary>
/// nos
/// </summary>
public class Skill02 : Skill
{
	public const string ID = "Skill02";
	Effect _fxCarBuff;
	Effect _fxSkill;
	string _fxCarBuffDataName = "Effect/FX_CarBuff";
	Color _fxCarBuffColor = new Color(1f, 140/255f, 0f, 1);
	string _fxDataName = "Effect/FX_Skill02";

	public Skill02(GameCar car) : base(car)
	{
		// NOS effects show only for boosts during play time; the level argument is not used.
		car.EventListener.NOSEnterHander += OnNOSEnter;
		car.EventListener.NOSExitHander += OnNOSExit;
		var bindTransList = new System.Collections.Generic.List<Transform>();
		bindTransList.Add(car.CarObj.Dp_OriginalPoint);
		_fxCarBuff = new Effect(_fxCarBuffDataName, bindTransList, -1, () =>
		{
			MeshRenderer fx_FloorQueenRenderer = _fxCarBuff.FxObjects[0].transform.GetChild(0).GetComponent<MeshRenderer>();
			if (fx_FloorQueenRenderer != null)
			{
				fx_FloorQueenRenderer.material.SetColor("_Color", _fxCarBuffColor);
			}
		});
		_fxSkill = new Effect(_fxDataName, bindTransList, -1, null);
	}

	public override void StartPlay()
	{
		if (CDDeltaTime <= 0)
		{
			base.StartPlay();
			_fxCarBuff.Play();
		}
	}

	protected override void OnPlayEnd()
	{
		base.OnPlayEnd();
		_fxCarBuff.Stop();
	}

	void OnNOSEnter(int level)
	{
		if (PlayDeltaTime > 0)
		{
			_fxSkill.Play();
		}
		
	}
	void OnNOSExit(int level)
	{
		if (PlayDeltaTime > 0)
		{
			_fxSkill.Stop();
		}
	}
}


public class Skill03 : Skill
{
	public const string ID = "Skill03";
	Effect _fxSkill;
	/// <summary>
	/// Single material taken from the effect's ReplaceMaterial child; every slot of every
	/// replacement array points to it.
	/// </summary>
	Material _replaceMat;
	MeshRenderer _carBodyRenderer;
	MatInfo _carBodyMatInfo;
	MeshRenderer _carDoorRenderer;
	Material[] _carDoorMats;
	Material[] _carDoorReplaceMats;
	MeshRenderer _carSteerRenderer;
	Material[] _carSteerMats;
	Material[] _carSteerReplaceMats;
	MeshRenderer[] _carWheelRenderers;
	Material[] _carWheelMats;
	Material[] _carWheelReplaceMats;

	SkinnedMeshRenderer[] _cha_Seat_FL_Renderers;
	MatInfo[] _cha_Seat_FL_MatInfos;
	SkinnedMeshRenderer[] _cha_Seat_FR_Renderers;
	MatInfo[] _cha_Seat_FR_MatInfos;

	string _fxDataName = "Effect/FX_Skill03";

	public Skill03(GameCar car) : base(car)
	{
		car.EventListener.ChangeBodyCompletedHander += OnChangeBodyCompleted;
		var bindTransList = new System.Collections.Generic.List<Transform>();
		bindTransList.Add(car.CarObj.Dp_OriginalPoint);
		// Once the effect object exists, its material is cached and all material arrays are built.
		// StartPlay uses _carBodyRenderer, which is set only here or by a body change, so it
		// depends on one of these having run first.
		_fxSkill = new Effect(_fxDataName, bindTransList, -1, ()=>
		{
			MeshRenderer fx_ReplaceMatRenderer = _fxSkill.FxObjects[0].transform.Find("ReplaceMaterial").GetComponent<MeshRenderer>();
			if (fx_ReplaceMatRenderer != null)
			{
				_replaceMat = fx_ReplaceMatRenderer.material;
			}
			if (_replaceMat != null)
			{
                OnChangeBodyCompleted();
            }
			else
			{
				Debug.LogWarning("Skill03 : not find replaceMat");
			}
		});
	}

	public override void StartPlay()
	{
		if (CDDeltaTime <= 0)
		{
			base.StartPlay();
			_fxSkill.Play();
			_carBodyRenderer.materials = _carBodyMatInfo.ReplaceMats;
			if (_carDoorRenderer != null)
			{
				_carDoorRenderer.materials = _carDoorReplaceMats;
			}
			if (_carSteerRenderer != null)
			{
				_carSteerRenderer.materials = _carSteerReplaceMats;
			}
			// Wheel renderers are looked up again if missing, since a destroyed Unity object
			// compares equal to null.
			if (_carWheelRenderers == null || _carWheelRenderers[0] == null)
			{
				InitWheelMatInfo();
			}
			if (_carWheelRenderers != null && _carWheelRenderers[0] != null)
			{
				for (int i = 0; i < _carWheelRenderers.Length; i++)
				{
					_carWheelRenderers[i].materials = _carWheelReplaceMats;
				}
			}
			// The seat arrays stay null while a seat point had no child at init time, so they are
			// looked up again on each use until both exist.
			if (_cha_Seat_FL_Renderers == null || _cha_Seat_FR_Renderers == null)
			{
				InitChaMatInfo();
			}
			if (_cha_Seat_FL_Renderers != null && _cha_Seat_FR_Renderers != null)
			{
				for (int i = 0; i < _cha_Seat_FL_Renderers.Length; i++)
				{
					_cha_Seat_FL_Renderers[i].materials = _cha_Seat_FL_MatInfos[i].ReplaceMats;
				}
				for (int i = 0; i < _cha_Seat_FR_Renderers.Length; i++)
				{
					_cha_Seat_FR_Renderers[i].materials = _cha_Seat_FR_MatInfos[i].ReplaceMats;
				}
			}

			_car.Info.Status.AttrBuff.IgnoreCol = true;
		}
	}

	protected override void OnPlayEnd()
	{
		base.OnPlayEnd();
		_fxSkill.Stop();
		_carBodyRenderer.materials = _carBodyMatInfo.OriginalMats;
		if (_carDoorRenderer != null)
		{
			_carDoorRenderer.materials = _carDoorMats;
		}
		if (_carSteerRenderer != null)
		{
			_carSteerRenderer.materials = _carSteerMats;
		}
		if (_carWheelRenderers == null || _carWheelRenderers[0] == null)
		{
			InitWheelMatInfo();
		}
		if (_carWheelRenderers != null && _carWheelRenderers[0] != null)
		{
			for (int i = 0; i < _carWheelRenderers.Length; i++)
			{
				_carWheelRenderers[i].materials = _carWheelMats;
			}
		}
		if (_cha_Seat_FL_Renderers == null || _cha_Seat_FR_Renderers == null)
		{
			InitChaMatInfo();
		}
		if (_cha_Seat_FL_Renderers != null && _cha_Seat_FR_Renderers != null)
		{
			for (int i = 0; i < _cha_Seat_FL_Renderers.Length; i++)
			{
				_cha_Seat_FL_Renderers[i].materials = _cha_Seat_FL_MatInfos[i].OriginalMats;
			}
			for (int i = 0; i < _cha_Seat_FR_Renderers.Length; i++)
			{
				_cha_Seat_FR_Renderers[i].materials = _cha_Seat_FR_MatInfos[i].OriginalMats;
			}
		}
		_car.Info.Status.AttrBuff.IgnoreCol = false;
	}

	/// <summary>
	/// Caches originals from whatever materials the renderers hold at call time, so it must run
	/// while the normal materials are on. If it ran during play, it would store the replacement as
	/// the original.
	/// </summary>
	void OnChangeBodyCompleted()
	{
		_carBodyRenderer = _car.CarObj.BodyMeshRenderObj.GetComponent<MeshRenderer>();
		_carBodyMatInfo.OriginalMats = _carBodyRenderer.materials;
		_carBodyMatInfo.ReplaceMats = new Material[_carBodyMatInfo.OriginalMats.Length];
		for (int i = 0, count = _carBodyMatInfo.ReplaceMats.Length; i < count; i++)
		{
			_carBodyMatInfo.ReplaceMats[i] = _replaceMat;
		}

		// Door and steering are optional siblings of the body mesh. When they are absent, their
		// renderers stay null and both swaps skip them.
		Transform doorTrans = _car.CarObj.BodyMeshRenderObj.parent.Find("Door");
		if (doorTrans != null)
		{
			_carDoorRenderer = doorTrans.GetComponent<MeshRenderer>();
			if (_carDoorRenderer != null)
			{
				_carDoorMats = _carDoorRenderer.materials;
				_carDoorReplaceMats = new Material[_carDoorMats.Length];
				for (int i = 0, count = _carDoorReplaceMats.Length; i < count; i++)
				{
					_carDoorReplaceMats[i] = _replaceMat;
				}
			}
		}
		if (_car.CarObj.BodyMeshRenderObj.parent.Find("Steering") != null)
		{
			_carSteerRenderer = _car.CarObj.BodyMeshRenderObj.parent.Find("Steering").GetComponent<MeshRenderer>();
			if (_carSteerRenderer != null)
			{
				_carSteerMats = _carSteerRenderer.materials;
				_carSteerReplaceMats = new Material[_carSteerMats.Length];
				for (int i = 0, count = _carSteerReplaceMats.Length; i < count; i++)
				{
					_carSteerReplaceMats[i] = _replaceMat;
				}
			}
		}

		InitWheelMatInfo();
		InitChaMatInfo();
	}

	void InitWheelMatInfo()
	{
		// Only the first wheel's materials are cached, and both swaps give those arrays to every
		// wheel, so restoring gives all wheels wheel 0's materials.
		_carWheelRenderers = new MeshRenderer[_car.CarObj.WheelObjs.Length];
		for (int i = 0; i < _carWheelRenderers.Length; i++)
		{
			_carWheelRenderers[i] = _car.CarObj.WheelObjs[i].GetComponentInChildren<MeshRenderer>();
		}
		if (_carWheelRenderers[0] != null)
		{
			_carWheelMats = _carWheelRenderers[0].materials;
			_carWheelReplaceMats = new Material[_carWheelMats.Length];
			for (int i = 0, count = _carWheelReplaceMats.Length; i < count; i++)
			{
				_carWheelReplaceMats[i] = _replaceMat;
			}
		}
	}

	void InitChaMatInfo()
	{
		if (_car.CarObj.Dp_Seat_FL.childCount != 0)
		{
			// Uses only the first child of the seat point, and every skinned renderer under it,
			// each with its own original array.
			_cha_Seat_FL_Renderers = _car.CarObj.Dp_Seat_FL.GetChild(0).GetComponentsInChildren<SkinnedMeshRenderer>();
			if (_cha_Seat_FL_Renderers != null)
			{
				_cha_Seat_FL_MatInfos = new MatInfo[_cha_Seat_FL_Renderers.Length];
				for (int i = 0; i < _cha_Seat_FL_MatInfos.Length; i++)
				{
					_cha_Seat_FL_MatInfos[i].OriginalMats = _cha_Seat_FL_Renderers[i].materials;
					_cha_Seat_FL_MatInfos[i].ReplaceMats = new Material[_cha_Seat_FL_MatInfos[i].OriginalMats.Length];
					for (int j = 0, count = _cha_Seat_FL_MatInfos[i].ReplaceMats.Length; j < count; j++)
					{
						_cha_Seat_FL_MatInfos[i].ReplaceMats[j] = _replaceMat;
					}
				}
			}
		}
		if (_car.CarObj.Dp_Seat_FR.childCount != 0)
		{
			_cha_Seat_FR_Renderers = _car.CarObj.Dp_Seat_FR.GetChild(0).GetComponentsInChildren<SkinnedMeshRenderer>();
			if (_cha_Seat_FR_Renderers != null)
			{
				_cha_Seat_FR_MatInfos = new MatInfo[_cha_Seat_FR_Renderers.Length];
				for (int i = 0; i < _cha_Seat_FR_MatInfos.Length; i++)
				{
					_cha_Seat_FR_MatInfos[i].OriginalMats = _cha_Seat_FR_Renderers[i].materials;
					_cha_Seat_FR_MatInfos[i].ReplaceMats = new Material[_cha_Seat_FR_MatInfos[i].OriginalMats.Length];
					for (int j = 0, count = _cha_Seat_FR_MatInfos[i].ReplaceMats.Length; j < count; j++)
					{
						_cha_Seat_FR_MatInfos[i].ReplaceMats[j] = _replaceMat;
					}
				}
			}
		}
	}
}
