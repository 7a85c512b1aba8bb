/*
 * Wraps the base car with race gameplay: controller choice, drive states, skills, audio, race
 * statistics and lane and track queries against the other cars held by GameCarManager. The
 * constructor hands a converted CarSetting to base.Create, and the controllers, rule, audio,
 * states and skills are built only in its completion callback, so Start, Stop, Pause and Continue
 * must not run before onCompleted fires. While the car is started, OnObjectUpdate drives the
 * active controller, the state manager and the skill manager each frame. TriggerLeft, TriggerRight
 * and TriggerNOS either set rig input flags or switch drifting on and off, depending on the drive
 * state. Distances between cars are signed mileages along a chain of raceway segments, resolved
 * across at most one segment boundary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameCar : Car
{
    public enum HitCarPart
    {
        Front,
        Rear,
        Left,
        Right,
        MAX
    }
	/// <summary>
	/// Order matters: the constructor gives the NOS skill and the car's own skill to User and every
	/// value declared after it, while the NPC values get neither. MAX has no entry in the
	/// controller dictionary.
	/// </summary>
	public enum ControllerType
	{
		NPC1,
		NPC2,
		NPC3,
		User,
        AI1,
        AI2,
        AI3,
        AI4,
        PVP,
        PVP2,
		MAX
	}

    /// <summary>
    /// Per-race statistics; Reset zeroes them and restores Life and a countdown of 100, and
    /// OnObjectUpdate copies the base mileage into TotalMileage while the car is started.
    /// </summary>
    public class CSCompeteStatus
    {
        public float TotalMileage;
        public float TotalTime;
        public int Overtakes;
        public int MaxCombo;
        public int CrashCars;
        public int Pickups;
        public float CountdownTime;
        public float PassMileage;
        public int PassCount;
        public float Life;
    }

	public CarStateManager StateMgr = new CarStateManager();
    public SkillManager SkillMgr = new SkillManager();
    public GameCarSetting GCSetting;
	/// <summary>
	/// Stays MAX until the constructor assigns it; a car still at MAX has no controller in
	/// _controllers, so Start, Stop, Pause and Continue would fail on the dictionary lookup.
	/// </summary>
	public ControllerType CurCtrllerType = ControllerType.MAX;
	public SkillNOS CurNOS;
    public GameCarAudio GCAudio;
    public CSCompeteStatus CStatus = new CSCompeteStatus();
	/// <summary>
	/// One controller per ControllerType except MAX, all built up front in the creation callback,
	/// so switching controllers only means changing CurCtrllerType. Null until that callback runs.
	/// </summary>
	public Dictionary<ControllerType, CarController> _controllers;

    public float ComboCDDuration = 2;
	public bool IsControlled = false;

	public int CurrentNOSLevel = 1;

	public CarRule _rule;
	/// <summary>
	/// True between ToggleDrift(true) and ToggleDrift(false); the trigger methods read it so a
	/// release only ends a drift that was started and a second press does not restart one.
	/// </summary>
	private bool _inDrift;
	/// <summary>
	/// Countdown in seconds that OnObjectUpdate lowers until it reaches zero or just below; nothing
	/// in this class sets it.
	/// </summary>
	public float TriggerLeftCD = 0;
	public float TriggerRightCD = 0;
    /// <summary>
    /// Local z of the body mesh's parent, recorded once the car has been created.
    /// </summary>
    public float PosZ = 0;
    public bool IsPassivity = false;
	private AsyncResult _ar;

	public GameCar(string guid, GameCarSetting setting, ControllerType ctrllerType, Transform root, Vector3 position, Vector3 direction, Action<AsyncResult> onCompleted)
	{
        GCSetting = new GameCarSetting(setting);
		CurCtrllerType = ctrllerType;
		// Handed to onCompleted on both the failure and the success path of the creation callback.
		_ar = new AsyncResult(0, guid);

		CarSetting carSetting = new CarSetting();
		carSetting.CarDataName = setting.DataName;
		carSetting.AnimCtrllerDataName = "Car/Anim/Car_AnimCtrller";
        carSetting.LayerName = setting.LayerName;
        carSetting.PaintColor = setting.PaintColor;
        carSetting.FX = new CarEffect(setting.FX);
        carSetting.SFX = new CarSoundEffect(setting.SFX);
		carSetting.Attr.SpeedMax = setting.SpeedMax;
		carSetting.Attr.Acceleration = setting.Acceleration;
		// Handling is stored divided by 100 here, and the callback and UpdateGSetting apply the
		// same scaling, so all three places must change together.
		carSetting.Attr.Handling = setting.Handling/100;
		carSetting.Attr.BrakeAccel = setting.BrakeAccel;
		carSetting.Attr.SkillID = setting.SkillID;
		base.Create(guid, carSetting, root, position, direction, new Action(delegate
        {
            // Checks the manager's registered car for this guid; if it is missing or not created,
            // the car gets no controllers or states, only its collider is disabled, and the caller
            // is still notified.
            GameCar gameCar = GameCarManager.Instance.GetCar(guid);

            if (gameCar == null || !gameCar.IsCreated)
            {
				if (CarObj != null && CarObj.BodyMeshRenderObj != null)
				{
					var bc = CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>();
					bc.enabled = false;
				}
				
				if (onCompleted != null)
				{
					onCompleted(_ar);
				}
                return;
            }
			
			// Copies the registered car's controller type onto this instance before the
			// controllers are built.
			Enter(gameCar.CurCtrllerType);

            _controllers = new Dictionary<ControllerType, CarController>();
            _controllers[ControllerType.NPC1] = new CarNPC1Controller(this);
            _controllers[ControllerType.NPC2] = new CarNPC2Controller(this);
            _controllers[ControllerType.NPC3] = new CarNPC3Controller(this);
            _controllers[ControllerType.User] = new CarUserController(this);
            _controllers[ControllerType.AI1] = new CarAI1Controller(this);
            _controllers[ControllerType.AI2] = new CarAI2Controller(this);
            _controllers[ControllerType.AI3] = new CarAI3Controller(this);
            _controllers[ControllerType.AI4] = new CarAI4Controller(this);
            _controllers[ControllerType.PVP] = new CarPVPController(this);
            _controllers[ControllerType.PVP2] = new CarPVP2Controller(this);
            _rule = new CarRule(this);
            GCAudio = new GameCarAudio(this);

            gameCar.StateMgr.AddState("CarOverStopState", new CarOverStopState(this));
            gameCar.StateMgr.AddState("CarOverRollState", new CarOverRollState(this));
            gameCar.StateMgr.AddState("CarRunState", new CarRunState(this));
            gameCar.StateMgr.AddState("CarChangeLaneState", new CarChangeLaneState(this));
            gameCar.StateMgr.AddState("CarDriftState", new CarDriftState(this));
            gameCar.StateMgr.AddState("CarRebirthState", new CarRebirthState(this));
            // States must be added before ChangeState can select one by its id.
            gameCar.StateMgr.ChangeState("CarRunState");

            if (gameCar.CurCtrllerType >= ControllerType.User)
            {
                gameCar.SkillMgr.AddSkill(SkillNOS.ID, new SkillNOS(this));
                gameCar.SkillMgr.ToggleSkill(SkillNOS.ID,true);
                gameCar.CurNOS = gameCar.SkillMgr.GetSkill(SkillNOS.ID) as SkillNOS;
                // Only these three ids add an extra skill; any other SkillID leaves NOS as the
                // only skill added here.
                switch (gameCar.Info.Setting.Attr.SkillID)
                {
                    case "Skill01":
                        gameCar.SkillMgr.AddSkill("Skill01", new Skill01(this));
                        break;
                    case "Skill02":
                        gameCar.SkillMgr.AddSkill("Skill02", new Skill02(this));
                        break;
                    case "Skill03":
                        gameCar.SkillMgr.AddSkill("Skill03", new Skill03(this));
                        break;
                }
                gameCar.SkillMgr.ToggleSkill(Info.Setting.Attr.SkillID, true);
                // Starts NOS with no play time, so TriggerNOS leaves the NOS flag off until
                // PlayDeltaTime becomes positive.
                gameCar.CurNOS.PlayDeltaTime = 0;
            }

            if (gameCar.CarObj.BodyMeshRenderObj != null)
            {
                PosZ = gameCar.CarObj.BodyMeshRenderObj.parent.localPosition.z;
            }

            // Reapplies the game settings to the attributes that base.Create set up, with the same
            // scaling as UpdateGSetting; the int cast drops any fraction of Life, so 2.5 becomes
            // 2.
            gameCar.Info.Setting.Attr.Acceleration = GCSetting.Acceleration;
            gameCar.Info.Setting.Attr.BrakeAccel = GCSetting.BrakeAccel;
			gameCar.Info.Setting.Attr.Handling = GCSetting.Handling/100;
			gameCar.Info.Setting.Attr.SpeedMax = GCSetting.SpeedMax;
            gameCar.CStatus.Life = (int)GCSetting.Life;
			
			// The collider stays off until Start turns it on one frame after the car starts.
			if (gameCar.CarObj.BodyMeshRenderObj != null)
			{
				CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>().enabled = false;
			}
			
			if (onCompleted != null)
			{
				onCompleted(_ar);
			}
        }));
	}

    /// <summary>
    /// Copies new game settings in and pushes them into the live attributes; Life is also reset to
    /// the setting's value, so calling this mid-race restores it.
    /// </summary>
    public void UpdateGSetting(GameCarSetting setting)
    {
        GCSetting.Copy(setting);
        Info.Setting.Attr.Acceleration = GCSetting.Acceleration;
        Info.Setting.Attr.BrakeAccel = GCSetting.BrakeAccel;
        Info.Setting.Attr.Handling = GCSetting.Handling/100;
        Info.Setting.Attr.SpeedMax = GCSetting.SpeedMax;
        CStatus.Life = (int)GCSetting.Life;
    }

    public void Enter(ControllerType ctrllerType)
	{
	    CurCtrllerType = ctrllerType;
	}

	/// <summary>
	/// Requires the creation callback to have completed, since it uses GCAudio and _controllers
	/// directly. Clears the speed limit fields, then runs one OnObjectUpdate right away before the
	/// controller starts.
	/// </summary>
	public override void Start()
	{
		base.Start();

		Info.Status.CurLimitTime = 0;
		Info.Status.CurLimitSpeed = 0;
		Info.Status.InfiniteLimit = false;
		Info.Status.InfiniteLimitSpeed = 0;

		GCAudio.StartEngine();
		OnObjectUpdate();
	    StateMgr.ChangeState("CarRunState");
		_controllers[CurCtrllerType].Start();

		// Enables the collider one frame later; the car is passed as the wait's parameter and cast
		// back, and the null checks cover a body that is gone by then.
		Utility.Instance.WaitForFrames(1, delegate(AsyncResult ar) {
			GameCar car = (GameCar)ar.Param;
			if (car.CarObj != null && car.CarObj.BodyMeshRenderObj != null)
			{
				car.CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>().enabled = true;
			}
		}, this);

	}

    /// <summary>
    /// Disables the collider again, so a stopped car does not collide until the next Start.
    /// </summary>
    public override void Stop()
    {
		base.Stop();

        GCAudio.Stop();
	    _controllers[CurCtrllerType].Stop();
		
			
        if (CarObj.BodyMeshRenderObj != null)
        {
            CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>().enabled = false;
        }
    }

    public void Pause()
    {
        GCAudio.Pause();
 	    _controllers[CurCtrllerType].Pause();
    }

    public void Continue()
    {
        GCAudio.Continue();
        _controllers[CurCtrllerType].Continue();
    }

	/// <summary>
	/// Null-safe form of the lookup used by Start, Stop, Pause and Continue; returns null before
	/// the creation callback or while the type is MAX.
	/// </summary>
	public CarController GetCurController()
	{
		if (_controllers != null && _controllers.ContainsKey(CurCtrllerType))
		{
			return _controllers[CurCtrllerType];
		}
		return null;
	}

    public override void Reset()
    {
        base.Reset();

        // Must come before StateMgr.Reset, because ToggleDrift does nothing unless the current
        // state is CarDriftState.
        if (_inDrift)
            ToggleDrift(false);

        StateMgr.Reset();

        // Sets IsStart only for this call so OnObjectUpdate also runs the controller, state and
        // skill updates, then clears it so the car stays stopped.
        IsStart = true;
        OnObjectUpdate();
        IsStart = false;

        if (CurNOS != null)
        {
            CurNOS.StopWork();
        }

        CStatus.TotalMileage = 0;
        CStatus.TotalTime = 0;
        CStatus.Overtakes = 0;
        CStatus.MaxCombo = 0;
        CStatus.CrashCars = 0;
        CStatus.Pickups = 0;
        CStatus.CountdownTime = 100.0f;
        CStatus.PassMileage = 0;
        CStatus.PassCount = 0;
        CStatus.Life = (int)GCSetting.Life;

        if (GCAudio != null)
        {
            GCAudio.Stop();
        }
    }

	/// <summary>
	/// Finds the nearest car ahead in lanes 0 to 3, counting cars already in the lane and cars
	/// changing into it from an adjacent lane. This car, unstarted cars and cars ignoring collision
	/// are skipped. A candidate must be nearer than every earlier one and no further behind than
	/// the overlap bound below; with no candidate it returns null.
	/// </summary>
	public GameCar RequestFrontCar(int laneIndex, float distanceFrom = 0)
	{
		if (laneIndex < 0 || laneIndex > 3)
        {
            return null;
        }

		GameCar frontCar = null;
		// Starting bound: the 10000 that RequestDistance returns for unrelated segments can never
		// win, because the comparison is strict.
		var distance = (float)10000;
		var carList = GameCarManager.Instance.GetCarList();
		for (var i = 0; i < carList.Count; i++)
		{
			var otherCar = GameCarManager.Instance.GetCar(carList[i]);
			if (otherCar != null && otherCar.GUID != GUID && otherCar.IsStart && !otherCar.Info.Status.AttrBuff.IgnoreCol)
			{
				if (otherCar.Info.Status.LaneIndex == laneIndex)
				{
					var carDistance = RequestDistance(otherCar.GUID);
                    // The lower bound allows overlap: with BodyLength 4, FrontLength 1, the other
                    // car's FrontLength 1 and distanceFrom 0, it is -(4 - 1) - 1 = -4, so a car
                    // whose reference point is up to 4 behind still counts as in front.
                    if (carDistance >= -(Info.Status.BodyLength - Info.Status.FrontLength) - otherCar.Info.Status.FrontLength +distanceFrom && carDistance < distance)
					{
						frontCar = otherCar;
						distance = carDistance;
					}
				}

				// A car in CarChangeLaneState whose last lane is laneIndex - 1 and whose Direction
				// is 1 counts as entering this lane; the next check does the same for laneIndex +
				// 1 with Direction -1.
				if (laneIndex > 0 && otherCar.StateMgr.LastLaneIndex == laneIndex - 1 &&
					otherCar.StateMgr.CurStateId == "CarChangeLaneState" && otherCar.StateMgr.Direction == 1)
			    {
					var carDistance = RequestDistance(otherCar.GUID);
                    if (carDistance >= -(Info.Status.BodyLength - Info.Status.FrontLength) - otherCar.Info.Status.FrontLength + distanceFrom && carDistance < distance)
					{
						frontCar = otherCar;
						distance = carDistance;
					}
			    }
				
			    if (laneIndex < 3 && otherCar.StateMgr.LastLaneIndex == laneIndex + 1 && 
					otherCar.StateMgr.CurStateId == "CarChangeLaneState" && otherCar.StateMgr.Direction == -1)
			    {
					var carDistance = RequestDistance(otherCar.GUID);
                    if (carDistance >= -(Info.Status.BodyLength - Info.Status.FrontLength) - otherCar.Info.Status.FrontLength + distanceFrom && carDistance < distance)
					{
						frontCar = otherCar;
						distance = carDistance;
					}
			    }
			}
		}

		return frontCar;
	}

	public float RequestDistance(string guid)
	{
		var otherCar = GameCarManager.Instance.GetCar(guid);
		return RequestDistance(otherCar);
	}

	/// <summary>
	/// Signed mileage from this car to the other, positive when the other is ahead. Only the same,
	/// next and previous segments are resolved; anything else, or a null car or segment, gives
	/// 10000. Example: on a segment of TotalMileage 100, this car at 80 and the other at 15 on the
	/// next segment gives 15 + (100 - 80) = 35.
	/// </summary>
	public float RequestDistance(GameCar car)
	{
		var distance = (float)10000;
		if (car != null && car.Info.Status.CurRacewayObj != null && Info.Status.CurRacewayObj != null)
		{
			if (car.Info.Status.CurRacewayObj == Info.Status.CurRacewayObj)
			{
				distance = car.Info.Status.CurRacewayMileage - Info.Status.CurRacewayMileage;
			}
			else if (car.Info.Status.CurRacewayObj == Info.Status.CurRacewayObj.NextRacewayObject)
			{
				distance = car.Info.Status.CurRacewayMileage + (Info.Status.CurRacewayObj.TotalMileage - Info.Status.CurRacewayMileage);
			}
			else if (car.Info.Status.CurRacewayObj == Info.Status.CurRacewayObj.LastRacewayObject)
			{
				// Example: the other car at 90 on a previous segment of TotalMileage 100 and this
				// car at 5 give -(100 - 90 + 5) = -15.
				distance = -(car.Info.Status.CurRacewayObj.TotalMileage - car.Info.Status.CurRacewayMileage + Info.Status.CurRacewayMileage);
			}
		}

		return distance;
	}

	/// <summary>
	/// Same calculation as the car overload, for any segment position instead of another car.
	/// </summary>
	public float RequestDistance(RacewayObject curRacewayObj, float curRacewayMileage)
	{
		var distance = (float)10000;
		if (curRacewayObj != null && Info.Status.CurRacewayObj != null)
		{
			if (curRacewayObj == Info.Status.CurRacewayObj)
			{
				distance = curRacewayMileage - Info.Status.CurRacewayMileage;
			}
			else if (curRacewayObj == Info.Status.CurRacewayObj.NextRacewayObject)
			{
				distance = curRacewayMileage + (Info.Status.CurRacewayObj.TotalMileage - Info.Status.CurRacewayMileage);
			}
			else if (curRacewayObj == Info.Status.CurRacewayObj.LastRacewayObject)
			{
				distance = -(curRacewayObj.TotalMileage - curRacewayMileage + Info.Status.CurRacewayMileage);
			}
		}

		return distance;
	}

	/// <summary>
	/// Inverse of RequestDistance: turns a signed offset from this car into a segment and a mileage
	/// on it, crossing at most one boundary. If the offset runs past a missing neighbour, the
	/// outputs stay null and 0. Any non-zero offset needs CurRacewayObj to be set.
	/// </summary>
	public void RequestRaceway(float distance, out RacewayObject racewayObj, out float racewayMileage)
	{
		racewayObj = null;
		racewayMileage = 0;
		if (distance < 0)
		{
			if (distance >= -Info.Status.CurRacewayMileage)
			{
				racewayObj = Info.Status.CurRacewayObj;
				racewayMileage = Info.Status.CurRacewayMileage + distance;
				return;
			}

			if (Info.Status.CurRacewayObj.LastRacewayObject != null)
			{
				racewayObj = Info.Status.CurRacewayObj.LastRacewayObject;
				// Example: this car at 10, offset -30 and a previous segment of TotalMileage 100
				// give 10 - 30 + 100 = 80.
				racewayMileage = Info.Status.CurRacewayMileage + distance + racewayObj.TotalMileage;
				return;
			}
		}
		else if (distance > 0)
		{
			if (distance <= Info.Status.CurRacewayObj.TotalMileage - Info.Status.CurRacewayMileage)
			{
				racewayObj = Info.Status.CurRacewayObj;
				racewayMileage = Info.Status.CurRacewayMileage + distance;
				return;
			}

			if (Info.Status.CurRacewayObj.NextRacewayObject != null)
			{
				racewayObj = Info.Status.CurRacewayObj.NextRacewayObject;
				// Example: a segment of TotalMileage 100, this car at 80 and offset 35 give 35 -
				// (100 - 80) = 15 on the next segment.
				racewayMileage = distance - (Info.Status.CurRacewayObj.TotalMileage - Info.Status.CurRacewayMileage);
				return;
			}
		}
		else
		{
			racewayObj = Info.Status.CurRacewayObj;
			racewayMileage = Info.Status.CurRacewayMileage;
		}
	}

	/// <summary>
	/// Lists the GUIDs of cars in the lane whose signed distance falls in the window; unlike
	/// RequestFrontCar it does not skip this car, unstarted cars or cars ignoring collision, and an
	/// invalid lane gives an empty list.
	/// </summary>
	public List<string> CheckCar(int laneIndex, float distanceFrom, float distanceTo)
	{
		var list = new List<string>();
		if (laneIndex < 0 || laneIndex > 3)
        {
            return list;
        }
		
		var carList = GameCarManager.Instance.GetCarList();
		for (var i = 0; i < carList.Count; i++)
		{
			var otherCar = GameCarManager.Instance.GetCar(carList[i]);
			if (otherCar.Info.Status.LaneIndex == laneIndex)
			{
				var carDistance = RequestDistance(otherCar.GUID);
                // The lower edge is widened by 1.1 times this car's body length: with distanceFrom
                // 5 and BodyLength 4, a car at 0.6 or more qualifies. This car itself has distance
                // 0, so it is listed whenever distanceFrom is at most 4.4 and distanceTo is at
                // least 0.
                if (carDistance + Info.Status.BodyLength * 1.1f >= distanceFrom && carDistance <= distanceTo)
				{
					list.Add(otherCar.GUID);
				}
			}
		}

		return list;
	}

    /// <summary>
    /// In Normal driving the trigger only mirrors into the rig input. In the two drift states a
    /// press starts a drift only when the state manager's Direction is -1 and none is running, and
    /// a release ends a running drift; only DriftPrefect allows a Perfect result. Other drive
    /// states ignore the input, and in drift states the rig flag keeps its last value.
    /// </summary>
    public void TriggerLeft(bool down)
    {
	    switch (StateMgr.CurDriveState)
	    {
			case CarStateManager.DriveState.Normal:
				if (down)
				{
					Info.RigInput.TriggerLeft = true;
				}
				else
				{
					Info.RigInput.TriggerLeft = false;
				}
				break;
			case CarStateManager.DriveState.DriftPrefect:
				if (((StateMgr.Direction == -1 && down && !_inDrift) 
				      || (!down && _inDrift)))
			    {
					ToggleDrift(down, true);
				}
				break;
			case CarStateManager.DriveState.DriftSlow: 
				if (((StateMgr.Direction == -1 && down && !_inDrift)
					 || (!down && _inDrift)))
				{
					ToggleDrift(down);
				}
				break;
	    }
    }

    /// <summary>
    /// Mirror of TriggerLeft, with Direction 1 required to start a drift.
    /// </summary>
    public void TriggerRight(bool down)
    {
        switch (StateMgr.CurDriveState)
        {
			case CarStateManager.DriveState.Normal:
				if (down)
				{
					Info.RigInput.TriggerRight = true;
				}
				else
				{
					Info.RigInput.TriggerRight = false;
				}
                break;
			case CarStateManager.DriveState.DriftPrefect:
				if (((StateMgr.Direction == 1 && down && !_inDrift)
                  || (!down && _inDrift)))
                {
					ToggleDrift(down, true);
                }
				break;
			case CarStateManager.DriveState.DriftSlow:
                if (((StateMgr.Direction == 1 && down && !_inDrift)
                  || (!down && _inDrift)))
                {
					ToggleDrift(down);
				}
				break;
        }
    }

    /// <summary>
    /// Only Normal driving sets the flag, and only while CurNOS.PlayDeltaTime is positive; CurNOS
    /// is set only for User and later controller types, so NPC cars must not call this.
    /// </summary>
    public void TriggerNOS()
    {
		switch (StateMgr.CurDriveState)
		{
			case CarStateManager.DriveState.Normal:
				if (CurNOS.PlayDeltaTime > 0)
				{
					Info.RigInput.TriggerNOS = true;
				}
				else
				{
					Info.RigInput.TriggerNOS = false;
				}
				break;
		}
    }

	/// <summary>
	/// Does nothing outside CarDriftState. Turning on scores the drift, sets InfiniteLimit, records
	/// the current speed in InfiniteLimitSpeed and starts smoke, trail, skidmarks, the drift
	/// animation and looping skid audio. Turning off reverses these but leaves InfiniteLimitSpeed
	/// as it was. ToggleDriftHander, if set, is told about both edges.
	/// </summary>
	public void ToggleDrift(bool on, bool prefect = false)
    {
	    if (StateMgr.CurStateId != "CarDriftState")
        {
            return;
        }

		if (on)
        {
			// Perfect needs both the caller's flag and the state manager's readiness, and it
			// clears the readiness, so one ready window yields at most one Perfect.
			if (StateMgr.IsReadyForPerfect && prefect)
			{
				StateMgr.DriftResult = TurnResult.Perfect;
				StateMgr.IsReadyForPerfect = false;
			}
			else
			{
				StateMgr.DriftResult = TurnResult.Good;
			}

            Info.Status.InfiniteLimit = true;
            Info.Status.InfiniteLimitSpeed = Info.Status.Speed;

            if (Effects.ContainsKey(Info.Setting.FX.TyreSmokeDataName))
                Effects[Info.Setting.FX.TyreSmokeDataName].Play();
            if (Effects.ContainsKey(Info.Setting.FX.BrakeLightTrialDataName))
                Effects[Info.Setting.FX.BrakeLightTrialDataName].Play();
			base.ToggleTyreSkidmark(true);
			Animator.DriftEnter(StateMgr.Direction, StateMgr.DriftResult);
            AudioMgr.PlayAudio(Info.Setting.SFX.SkidDataName, true);
            _inDrift = true;
			if (StateMgr.ToggleDriftHander != null)
			{
				StateMgr.ToggleDriftHander(StateMgr.Direction, true);
			}
        }
        else
        {
            Info.Status.InfiniteLimit = false;

            if (Effects.ContainsKey(Info.Setting.FX.TyreSmokeDataName))
                Effects[Info.Setting.FX.TyreSmokeDataName].Stop();
            if (Effects.ContainsKey(Info.Setting.FX.BrakeLightTrialDataName))
                Effects[Info.Setting.FX.BrakeLightTrialDataName].Stop();
			base.ToggleTyreSkidmark(false);
			Animator.DriftExit();
            AudioMgr.StopAudio(Info.Setting.SFX.SkidDataName);
            _inDrift = false;
			if (StateMgr.ToggleDriftHander != null)
			{
				StateMgr.ToggleDriftHander(StateMgr.Direction, false);
			}
        }
    }

    /// <summary>
    /// Applies to every audio source in AudioSourceList.
    /// </summary>
    public void ToggleAudioMute(bool mute)
    {
		for (var i = 0; i < AudioSourceList.Count; i++)
        {
			AudioSourceList[i].mute = mute;
        }
    }

	public void SetAudioVolume(float volume)
	{
		for (var i = 0; i < AudioSourceList.Count; i++)
		{
			AudioSourceList[i].volume = volume;
		}
	}

    /// <summary>
    /// Controller, state and skill updates run only while started; audio and the base update run
    /// every frame. The rule checks whether it can start on every fifth frame until its Start flag
    /// is set.
    /// </summary>
    protected override void OnObjectUpdate()
    {
        if (IsStart)
        {
            CStatus.TotalMileage = Info.Status.Mileage;

			if (_controllers != null && _controllers.ContainsKey(CurCtrllerType))
			{
				_controllers[CurCtrllerType].Update();
			}

			StateMgr.Update();
            SkillMgr.Update();
        }

        if (GCAudio != null)
        {
            GCAudio.Update();
        }

        base.OnObjectUpdate();

        if (Time.frameCount % 5 == 0 && _rule != null && !_rule.Start)
        {
            _rule.CheckIfCanStart();
        }

		// Cooldowns may end slightly below zero; the greater-than-zero test stops them there.
		if (TriggerLeftCD > 0)
		{
			TriggerLeftCD -= Time.deltaTime;
		}

		if (TriggerRightCD > 0)
		{
			TriggerRightCD -= Time.deltaTime;
		}
    }

	/// <summary>
	/// Debug overlay drawn only while CarObj.ShowInfo is set: a 500 by 720 box centred horizontally
	/// and 30 from the top, with the settings, attributes, buffs, input and status text inside it.
	/// </summary>
	protected override void OnObjectGUI()
	{
		if (CarObj.ShowInfo)
		{
			var width = (float)500;//字体框
			var height = (float)720;
			var left = (Screen.width - width)/2;
			var top = (float)30;
			GUI.Box(new Rect(left, top, width, height), "GUID : " + GUID +
				"\n CtrllerType : " + CurCtrllerType.ToString() +
				"\n State : " + StateMgr.CurStateId +
				"\n IsStart : " + IsStart);

			var str = " [UI] Max Life : \t\t\t" + GCSetting.Life +
					"\n [UI] SpeedMax : \t\t\t\t" + GCSetting.SpeedMax +
					"\n [UI] Acceleration : \t\t\t" + GCSetting.Acceleration +
					"\n [UI] Handling : \t\t\t" + GCSetting.Handling +
					"\n [UI] NOS Level : \t\t\t" + GCSetting.NOSLevel +
					"\n [UI] NOS Duration : \t\t\t" + GCSetting.NOSDuration;

			str += "\n\n TriggerLeftCD : " + TriggerLeftCD + "\n\n";
			
			str += "\n\n [Attribute] Acceleration : \t\t" + Info.Setting.Attr.Acceleration +
                    "\n [Attribute] SpeedMax : \t\t" + Info.Setting.Attr.SpeedMax +
                    "\n [Attribute] SpeedMin : \t\t" + Info.Setting.Attr.SpeedMin +
					"\n [Attribute] Handling : \t\t\t" + Info.Setting.Attr.Handling + 
					"\n\n [AttributeBuff] AccelerationAddtion : \t" + Info.Status.AttrBuff.AccelerationAddtion +
					"\n [AttributeBuff] SpeedMaxAddtion : \t" + Info.Status.AttrBuff.SpeedMaxAddtion +
					"\n [AttributeBuff] HandlingAddtion : \t" + Info.Status.AttrBuff.HandlingAddtion +
					"\n [AttributeBuff] IgnoreCol : \t\t" + Info.Status.AttrBuff.IgnoreCol +
					"\n [AttributeBuff] Invincible : \t\t" + Info.Status.AttrBuff.Invincible;

			str += "\n\n [RigInput] Motor : \t\t\t" + Info.RigInput.Motor +
					"\n [RigInput] Brake : \t\t\t" + Info.RigInput.Brake +
					"\n\n [Status] BodyLength : \t\t" + Info.Status.BodyLength +
					"\n [Status] Acceleration : \t\t\t" + Info.Status.Acceleration +
					"\n [Status] Speed : \t\t\t" + Info.Status.Speed +
					"\n [Status] Reverse : \t\t\t" + Info.Status.Reverse +
					"\n [Status] Mileage : \t\t\t" + Info.Status.Mileage +
					"\n [Status] LaneIndex : \t\t\t" + Info.Status.LaneIndex +
					"\n [Status] HorizontalPosition : \t\t" + Info.Status.HorizontalPosition +
					"\n [Status] PassCount : \t\t" + Info.Status.CheckPoint +
					"\n [Status] CurRacewayObj : \t\t" + Info.Status.CurRacewayObj;
			// The segment area and mileage are shown only when a segment is assigned, since the
			// segment's parent name is read.
			if (Info.Status.CurRacewayObj != null)
			{
				str += "\n [Status] CurRacewayArea : \t\t" + Info.Status.CurRacewayObj.transform.parent.name +
					   "\n [Status] CurRacewayMileage : \t\t" + Info.Status.CurRacewayMileage +
					   "\n [Status] CurRacewayMileageIndex : \t" + Info.Status.CurRacewayMileageIndex;
			}

			str += "\n [Status] InfiniteLimit : \t\t" + Info.Status.InfiniteLimit +
					"\n [Status] InfiniteLimitSpeed : \t\t" + Info.Status.InfiniteLimitSpeed +
					"\n [Status] CurLimitTime : \t\t" + Info.Status.CurLimitTime +
					"\n [Status] CurLimitSpeed : \t\t" + Info.Status.CurLimitSpeed;

			str += "\n [Status] CurCombo : \t\t\t" + Info.Status.CurCombo +
					"\n [Status] CurComboCDTime : \t\t" + Info.Status.CurComboCDTime;

			if (CurNOS != null)
			{
				var nos = CurNOS.IsOn ? "On" : "Off";
                str += "\n [NOS] NOS : \t\t\t" + nos +
						"\n [NOS] CDDeltaTime : \t\t" + CurNOS.CDDeltaTime +
						"\n [NOS] PlayDeltaTime : \t\t" + CurNOS.PlayDeltaTime;
			}

			GUI.Label(new Rect(left + 30, top + 30, width - 60, height - 30), str);//字体位置 
		}
	}
}
