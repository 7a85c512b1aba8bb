/*
 * Holds the base steering and pacing logic for one GameCar. Update turns queued input triggers
 * into lane changes, NOS and skills, then re-applies a fixed speed cap when LimiteMode is on.
 * Subclasses call their helpers (CheckChangeLane, LimitField, the FollowPlayer variants) before
 * base.Update, so pacing is written to the car's InfiniteLimit fields first and LimiteMode can
 * override it last. Start must run before those helpers because it fetches the player car they
 * read, and _isReady gates only the input handling.
 */
using System;
using UnityEngine;

public class CarController
{
	public GameCar.ControllerType Type = GameCar.ControllerType.MAX;

	/// <summary>
	/// Scales the computed safe following distance in CheckChangeLane; 0.6 makes the car react at
	/// 60 % of it.
	/// </summary>
	public float ChangeDistMinRadio = 0.6f;

	public float ChangeLaneCD = 0.5f;

	public float LeadingDist = 80f;

	public float LaggingDist = 30f;

	public float FollowPlayerDist = 5f;

	public float FollowCD = 1f;

	/// <summary>
	/// Remaining seconds during which FollowPlayerWithCD keeps _followLimiteSpeed fixed.
	/// </summary>
	private float _followTime;

	private float _followLimiteSpeed;

	public bool AvoidPlayer = true;

	/// <summary>
	/// Last lane-merge margin computed in CheckChangeLane from the speed difference times handling.
	/// </summary>
	protected float _avoidPlayerDistance;

	public bool CanEnterReverseLane = true;

	public bool LimiteMode;

	public float LimitModeSpeed;

	protected bool _isReady;

	protected GameCar _car;

	protected GameCar _playerCar;

	/// <summary>
	/// Cooldown left before automatic lane changes are allowed again; it counts down only while
	/// _canChangeLane is false.
	/// </summary>
	private float _changeLaneTime;

	private bool _canChangeLane = true;

	/// <summary>
	/// Set when TurnLeft or TurnRight starts a change; CheckChangeLane waits for the car to return
	/// to CarRunState before starting the cooldown.
	/// </summary>
	private bool _startChangeLane;

	public float NpcAIChangeLaneTime;

	public bool _isHitMe;

	public bool _isChangeLine;

	/// <summary>
	/// Reset runs first and touches no car data, so field defaults exist before _car is assigned.
	/// The initial _changeLaneTime is not counted down until the first completed change, because
	/// _canChangeLane starts true.
	/// </summary>
	public CarController(GameCar car)
	{
		Reset();
		_car = car;
		_changeLaneTime = ChangeLaneCD + _car.Info.Setting.Attr.Handling;
	}

	public void StartSkill()
	{
		if (_car.IsControlled)
		{
			// Skills are refused while drifting or rolling over; a null state id lets the skill
			// through.
			string curStateId = _car.StateMgr.CurStateId;
			if (curStateId != null && (curStateId == "CarDriftState" || curStateId == "CarOverRollState"))
			{
				return;
			}
			_car.SkillMgr.StartSkill(_car.Info.Setting.Attr.SkillID);
		}
	}

	public void StartNOS()
	{
		// NOS needs its cooldown to have elapsed (PlayDeltaTime past NOSCD), in addition to the
		// same state check as skills.
		if (_car.IsControlled && _car.CurNOS != null && _car.CurNOS.PlayDeltaTime > _car.CurNOS.NOSCD)
		{
			string curStateId = _car.StateMgr.CurStateId;
			if (curStateId != null && (curStateId == "CarDriftState" || curStateId == "CarOverRollState"))
			{
				return;
			}
			_car.SkillMgr.StartSkill(SkillNOS.ID);
		}
	}

	public virtual void Start()
	{
		_playerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
		_isReady = true;
	}

	/// <summary>
	/// Reset restores the base defaults, which also overwrites values set by subclass constructors,
	/// such as a ChangeLaneCD of 2 or CanEnterReverseLane being false.
	/// </summary>
	public virtual void Stop()
	{
		Reset();
		_isReady = false;
	}

	/// <summary>
	/// Pause and Continue only gate input handling in Update; the LimiteMode cap and subclass logic
	/// still run.
	/// </summary>
	public virtual void Pause()
	{
		_isReady = false;
	}

	public virtual void Continue()
	{
		_isReady = true;
	}

	private void Reset()
	{
		ChangeDistMinRadio = 0.6f;
		ChangeLaneCD = 0.5f;
		LeadingDist = 80f;
		LaggingDist = 30f;
		FollowPlayerDist = 5f;
		FollowCD = 1f;
		_followTime = 0f;
		_followLimiteSpeed = 0f;
		AvoidPlayer = true;
		_avoidPlayerDistance = 0f;
		CanEnterReverseLane = true;
		LimiteMode = false;
		LimitModeSpeed = 0f;
		_isReady = false;
		_changeLaneTime = 0f;
		_canChangeLane = true;
		_startChangeLane = false;
		NpcAIChangeLaneTime = 0f;
		_isHitMe = false;
		_isChangeLine = false;
	}

	public void TurnLeft()
	{
		if (_car.IsControlled)
		{
			string curStateId = _car.StateMgr.CurStateId;
			// Only a running or already lane-changing car may turn, and a result of -1 from
			// Sense.TryChangeLane is treated as refusal. The previous change's remaining duration
			// and animation value are zeroed so the new change starts fresh.
			if ((curStateId == "CarRunState" || curStateId == "CarChangeLaneState") && _car.Sense.TryChangeLane(-1) != -1)
			{
				_car.StateMgr.Direction = -1;
				_car.StateMgr.LastChangeLaneRemainDur = 0f;
				_car.StateMgr.LastChangeLaneAnimTurnValue = 0f;
				_car.StateMgr.CurChangeLaneStatus.Continuous = false;
				_car.StateMgr.ChangeState("CarChangeLaneState");
				_startChangeLane = true;
			}
		}
	}

	public void TurnRight()
	{
		if (_car.IsControlled)
		{
			string curStateId = _car.StateMgr.CurStateId;
			if ((curStateId == "CarRunState" || curStateId == "CarChangeLaneState") && _car.Sense.TryChangeLane(1) != -1)
			{
				_car.StateMgr.Direction = 1;
				_car.StateMgr.LastChangeLaneRemainDur = 0f;
				_car.StateMgr.LastChangeLaneAnimTurnValue = 0f;
				_car.StateMgr.CurChangeLaneStatus.Continuous = false;
				_car.StateMgr.ChangeState("CarChangeLaneState");
				_startChangeLane = true;
			}
		}
	}

	/// <summary>
	/// Turning the mode off zeroes the cap and disables InfiniteLimit, dropping any cap the follow
	/// helpers set until they run again.
	/// </summary>
	public void ToggleLimiteMode(bool on, float speed = 0f)
	{
		if (on)
		{
			LimiteMode = true;
			LimitModeSpeed = speed;
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = speed;
		}
		else
		{
			LimiteMode = false;
			LimitModeSpeed = 0f;
			_car.Info.Status.InfiniteLimit = false;
			_car.Info.Status.InfiniteLimitSpeed = 0f;
		}
	}

	/// <summary>
	/// Automatic overtaking works in stages. It waits for a started change to finish, ticks the
	/// cooldown, and measures the gap to the car ahead in this lane. It then picks a reachable
	/// neighbour lane whose leading car is no closer, and turns unless it must brake for the leader
	/// or would cut in just ahead of the player.
	/// </summary>
	protected void CheckChangeLane()
	{
		if (_startChangeLane)
		{
			if (_car.StateMgr.CurStateId == "CarRunState")
			{
				_startChangeLane = false;
				_canChangeLane = false;
				_changeLaneTime = ChangeLaneCD;
			}
			return;
		}
		if (!_canChangeLane)
		{
			if (_changeLaneTime > 0f)
			{
				_changeLaneTime -= Time.deltaTime;
			}
			else
			{
				_canChangeLane = true;
			}
		}
		GameCar frontCar = _car.RequestFrontCar(_car.Info.Status.LaneIndex, 0f);
		if (!(frontCar != null))
		{
			return;
		}
		float frontDist = _car.RequestDistance(frontCar.GUID);
		// Example: speeds of 100 and 64 give a difference of 36, and 36/3.6 = 10. With Handling 2
		// that is 10*2*0.5 = 10, plus a body length of 4 gives 14, which the next line scales by
		// 0.6 to 8.4.
		float safeDist = Mathf.Abs(_car.Info.Status.Speed - frontCar.Info.Status.Speed) / 3.6f * _car.Info.Setting.Attr.Handling * 0.5f + frontCar.Info.Status.BodyLength;
		safeDist *= ChangeDistMinRadio;
		bool turnLeft = false;
		bool turnRight = false;
		// Nothing happens unless the leader is closer than the safe distance plus the manager's
		// overtake margin.
		if (!(frontDist < safeDist + GameCarManager.OverTakeDistMin))
		{
			return;
		}
		if (!_startChangeLane & _canChangeLane)
		{
			int targetLane = -1;
			// Lanes run from 0 to 3. In this branch both neighbours are probed, and a random one
			// is taken only if both accept. In the branch below, a random side is chosen first and
			// only that side is tried, so the car may stay put.
			if (CanEnterReverseLane)
			{
				if (_car.Info.Status.LaneIndex == 0)
				{
					if (_car.Sense.TryChangeLane(1) != -1)
					{
						targetLane = 1;
					}
				}
				else if (_car.Info.Status.LaneIndex == 3)
				{
					if (_car.Sense.TryChangeLane(-1) != -1)
					{
						targetLane = 2;
					}
				}
				else if (_car.Info.Status.LaneIndex == 1)
				{
					bool canLeft = _car.Sense.TryChangeLane(-1) != -1;
					bool canRight = _car.Sense.TryChangeLane(1) != -1;
					if (canLeft && canRight)
					{
						targetLane = ((UnityEngine.Random.Range(0, 2) != 0) ? 2 : 0);
					}
					else if (canLeft && !canRight)
					{
						targetLane = 0;
					}
					else if (canRight && !canLeft)
					{
						targetLane = 2;
					}
				}
				else if (_car.Info.Status.LaneIndex == 2)
				{
					bool canLeft = _car.Sense.TryChangeLane(-1) != -1;
					bool canRight = _car.Sense.TryChangeLane(1) != -1;
					if (canLeft && canRight)
					{
						targetLane = ((UnityEngine.Random.Range(0, 2) != 0) ? 3 : 1);
					}
					else if (canLeft && !canRight)
					{
						targetLane = 1;
					}
					else if (canRight && !canLeft)
					{
						targetLane = 3;
					}
				}
			}
			else
			{
				switch (_car.Info.Status.LaneIndex)
				{
				case 0:
					if (_car.Sense.TryChangeLane(1) != -1)
					{
						targetLane = _car.Info.Status.LaneIndex + 1;
					}
					break;
				case 1:
				case 2:
					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						if (_car.Sense.TryChangeLane(1) != -1)
						{
							targetLane = _car.Info.Status.LaneIndex + 1;
						}
					}
					else if (_car.Sense.TryChangeLane(-1) != -1)
					{
						targetLane = _car.Info.Status.LaneIndex - 1;
					}
					break;
				case 3:
					if (_car.Sense.TryChangeLane(-1) != -1)
					{
						targetLane = _car.Info.Status.LaneIndex - 1;
					}
					break;
				}
			}
			// A target lane is used only if it has no leader, or its leader is at least as far
			// away as the current one.
			bool laneClear = false;
			GameCar targetFrontCar = _car.RequestFrontCar(targetLane, 0f);
			if (targetFrontCar != null)
			{
				if (_car.RequestDistance(targetFrontCar.GUID) >= frontDist)
				{
					laneClear = true;
				}
			}
			else
			{
				laneClear = true;
			}
			if (laneClear && targetLane != -1)
			{
				if (targetLane > _car.Info.Status.LaneIndex)
				{
					turnLeft = false;
					turnRight = true;
					_car.RequestFrontCar(_car.Info.Status.LaneIndex, 0f);
				}
				else
				{
					turnLeft = true;
					turnRight = false;
				}
			}
		}
		bool isAvoiding = false;
		// Within the bare safe distance the car brakes to 90 % of the leader's speed and skips
		// turning this frame.
		if (AvoidPlayer && frontDist <= safeDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = frontCar.Info.Status.Speed * 0.9f;
			isAvoiding = true;
		}
		if (isAvoiding || !(turnLeft | turnRight))
		{
			return;
		}
		int nextLane = -1;
		if (turnLeft && turnRight)
		{
			int pick = UnityEngine.Random.Range(0, 2);
			if (pick == 0)
			{
				nextLane = _car.Info.Status.LaneIndex - 1;
			}
			else if (pick == 1)
			{
				nextLane = _car.Info.Status.LaneIndex + 1;
			}
		}
		else if (turnLeft && !turnRight)
		{
			nextLane = _car.Info.Status.LaneIndex - 1;
		}
		else if (turnRight && !turnLeft)
		{
			nextLane = _car.Info.Status.LaneIndex + 1;
		}
		// Merging into the player's lane is skipped when the player's distance lies in [-margin,
		// 0). Example: a speed difference of 20 and Handling 1.5 give a margin of 30, so any
		// distance from -30 up to just below 0 blocks the turn.
		if (AvoidPlayer && nextLane == _playerCar.Info.Status.LaneIndex)
		{
			_avoidPlayerDistance = Mathf.Abs(_playerCar.Info.Status.Speed - _car.Info.Status.Speed) * _car.Info.Setting.Attr.Handling;
			float playerDist = _car.RequestDistance(_playerCar.GUID);
			if (playerDist >= _avoidPlayerDistance * -1f && playerDist < 0f)
			{
				return;
			}
		}
		if (nextLane != -1)
		{
			if (nextLane < _car.Info.Status.LaneIndex)
			{
				TurnLeft();
			}
			else if (nextLane > _car.Info.Status.LaneIndex)
			{
				TurnRight();
			}
		}
	}

	protected void CheckNOS()
	{
		_car.TriggerNOS();
	}

	/// <summary>
	/// Keeps the car within a window around the player. A distance below -LeadingDist caps speed at
	/// 80 % of the player's, and one above LaggingDist caps it at 120 %. Inside the window the cap
	/// is left as it was.
	/// </summary>
	protected void LimitField()
	{
		float dist = _car.RequestDistance(GameCarManager.PlayerCarGUID);
		if (dist < -LeadingDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 0.8f;
		}
		else if (dist > LaggingDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 1.2f;
		}
	}

	/// <summary>
	/// A distance above LaggingDist lifts the cap to 120 % of the car's own top speed; otherwise
	/// the cap is dropped. A running follow timer then overrides both.
	/// </summary>
	protected void FollowPlayerWithCD()
	{
		float dist = _car.RequestDistance(GameCarManager.PlayerCarGUID);
		if (dist > LaggingDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _car.Info.Setting.Attr.SpeedMax * 1.2f;
		}
		else
		{
			_car.Info.Status.InfiniteLimit = false;
		}
		if (_followTime > 0f)
		{
			_followTime -= Time.deltaTime;
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _followLimiteSpeed;
		}
		else if (!(dist >= 0f - FollowPlayerDist) && !(_playerCar.Info.Status.Speed > _car.Info.Setting.Attr.SpeedMax))
		{
			_followLimiteSpeed = _playerCar.Info.Status.Speed;
			if (Mathf.Abs(dist) >= 0f)
			{
				_followLimiteSpeed += dist;
			}
			_followTime = FollowCD;
		}
	}

	/// <summary>
	/// Example with FollowPlayerDist 5, when the lag is within LaggingDist and this car can outrun
	/// the player: a distance under 4 caps at 80 % of player speed, over 6 at 120 %, and 4 to 6 at
	/// player speed plus 3. If the player is at least as fast as this car's top speed, the cap is
	/// that top speed.
	/// </summary>
	protected virtual void FollowPlayer()
	{
		float dist = _car.RequestDistance(GameCarManager.PlayerCarGUID);
		if (dist > LaggingDist)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 1.2f;
		}
		else if (_car.Info.Setting.Attr.SpeedMax > _playerCar.Info.Status.Speed)
		{
			float minDist = FollowPlayerDist - 1f;
			float maxDist = FollowPlayerDist + 1f;
			if (dist < minDist)
			{
				_car.Info.Status.InfiniteLimit = true;
				_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 0.8f;
			}
			else if (dist > maxDist)
			{
				_car.Info.Status.InfiniteLimit = true;
				_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed * 1.2f;
			}
			else
			{
				_car.Info.Status.InfiniteLimit = true;
				_car.Info.Status.InfiniteLimitSpeed = _playerCar.Info.Status.Speed + 3f;
			}
		}
		else
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = _car.Info.Setting.Attr.SpeedMax;
		}
	}

	public virtual void Update()
	{
		if (_isReady)
		{
			// Each trigger is cleared after use, so one press produces one action; the NOS trigger
			// is consumed even when NOS is already playing.
			if (_car.Info.RigInput.TriggerLeft)
			{
				TurnLeft();
				_car.Info.RigInput.TriggerLeft = false;
			}
			if (_car.Info.RigInput.TriggerRight)
			{
				TurnRight();
				_car.Info.RigInput.TriggerRight = false;
			}
			if (_car.Info.RigInput.TriggerNOS)
			{
				if (_car.CurNOS != null && !_car.CurNOS.IsPlaying)
				{
					StartNOS();
				}
				_car.Info.RigInput.TriggerNOS = false;
			}
			if (_car.Info.RigInput.TriggerSkill)
			{
				StartSkill();
				_car.Info.RigInput.TriggerSkill = false;
			}
		}
		// Runs even when not ready and after subclass pacing, so an active LimiteMode always wins
		// unless the car is being punished.
		if (_car.StateMgr.PunishTime <= 0f && LimiteMode)
		{
			_car.Info.Status.InfiniteLimit = true;
			_car.Info.Status.InfiniteLimitSpeed = LimitModeSpeed;
		}
	}
}
