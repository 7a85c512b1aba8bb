/*
 * Keeps one shared list of collision rules, one per pair of started cars that are not of the AI4
 * controller type, and ticks every rule each frame. Removal is two-step: Remove queues a car GUID,
 * and Update later drops that car's rule after a short frame delay, handling one queued GUID at a
 * time. Init must run before Add, Remove or Update, because it creates both lists and sets the
 * flag that lets Update run.
 */
using System.Collections.Generic;
using UnityEngine;

public class RuleManager
{
	private static RuleManager _instance;
	//ca碰撞惩罚时长 根据BaseDuration + punish * f
	public float PunishDuration = 0.5f;
	//追尾减速比
	public float RearEndSpeedRadio = 0.45f;
	//对撞减速比
	public float HeadOnSpeedRadio = 0.3f;
	//侧撞减速比
	public float LateralSpeedRadio = 0.7f;


	bool _start = false;
	List<CollisionRule> _colRules;
	List<string> _waitForRemove;
	float delayTime;


	public static RuleManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RuleManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// 游戏开始前初始化数据
	/// </summary>
	public void Init()
	{
		_colRules = new List<CollisionRule>();
		_waitForRemove = new List<string>();
		_start = true;
	}

	/// <summary>
	/// 车辆碰撞后添加，在驶离后移除. 
	/// </summary>
	string addInfo="";
	public void Add(GameCar thisCar, GameCar otherCar)
	{
		if (thisCar != null && thisCar.IsStart && thisCar.CurCtrllerType != GameCar.ControllerType.AI4 &&
			otherCar != null && otherCar.IsStart && otherCar.CurCtrllerType != GameCar.ControllerType.AI4)
		{
			addInfo = "<==== RuleManager.Add thisCar : " + thisCar.GUID + " \t otherCar : " + otherCar.GUID + " ====>";
			for (int i = _colRules.Count - 1; i >= 0; i--)
			{
				addInfo += "_colRules[" + i + "].ThisCar : " + _colRules[i].ThisCar.GUID + " \t " + "_colRules[" + i + "].OtherCar : " + _colRules[i].OtherCar.GUID + "\n";
				// A pair already counts as recorded in either order, so A hitting B and B hitting
				// A share one rule.
				if ((thisCar == _colRules[i].ThisCar && otherCar == _colRules[i].OtherCar) || (thisCar == _colRules[i].OtherCar && otherCar == _colRules[i].ThisCar))
				{
					return;
				}
			}
			Debug.Log(addInfo);

			CollisionRule temp = new CollisionRule(thisCar, otherCar);
			_colRules.Add(temp);
		}
	}

	/// <summary>
	/// 移除
	/// </summary>
	/// <param name="thisCarGUID"></param>
	public void Remove(string thisCarGUID)
	{
		if (!_waitForRemove.Contains(thisCarGUID))
		{
			_waitForRemove.Add(thisCarGUID);
		}
	}

	/// <summary>
	/// 检查数据更新
	/// </summary>
	public void Update()
	{
		if (_start)
		{
			for (int i = 0; i < _colRules.Count; i++)
			{
				_colRules[i].Update();
			}

			//移除标记消失的
			if (_waitForRemove.Count > 0)
			{
				// This counts Update calls, not seconds. With one GUID queued, the rule is dropped
				// on the sixth call, and the counter then restarts for the next GUID.
				delayTime++;
				if (delayTime > 5)
				{
					for (int i = _colRules.Count - 1; i >= 0; i--)
					{
						// Rules are matched on ThisCar alone, and only the first match from the
						// end is removed. A GUID that matches no rule is still dequeued.
						if (_colRules[i].ThisCar.GUID == _waitForRemove[0])
						{
							_colRules.RemoveAt(i);
							break;
						}
					}
					delayTime = 0;
					_waitForRemove.RemoveAt(0);
				}
			}
		}
	}
}
