/*
 * Holds one car's per-frame input. Reset leaves Motor at 1, so the car keeps accelerating until
 * something changes it.
 */
using UnityEngine;

public class CarRigInput
{     
    public float Motor;   // 加速
	public float Brake;   // 减速 倒车

    public bool TriggerLeft;    //左转弯
    public bool TriggerRight;   //右转弯
    public bool TriggerNOS;     //加速
    public bool TriggerSkill;   //技能

    public void Reset()
    {
		Motor = 1f;
		Brake = 0;

        TriggerLeft = false;
        TriggerRight = false;
        TriggerNOS = false;
		TriggerSkill = false;
    }
}
