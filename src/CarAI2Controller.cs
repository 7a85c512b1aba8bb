/*
 * The same full-throttle AI as CarAI1, with distances of 80 ahead and 30 behind and AvoidPlayer
 * off. Each frame CheckNOS runs between the lane check and LimitField.
 */
using UnityEngine;

public class CarAI2Controller : CarController
{
    public CarAI2Controller(GameCar car) : base(car)
    {
        Type = GameCar.ControllerType.AI2;
        LeadingDist = 80;
        LaggingDist = 30;
        AvoidPlayer = false;
    }

    public override void Update()
    {
        if (_playerCar == null || _car.StateMgr.PunishTime > 0)
            return;

        //免疫减速带
        if (_car.Info.Setting.Attr.SpeedMin > 0)
        {
            _car.Info.Setting.Attr.SpeedMin = 0;
        }

        _car.Info.RigInput.Motor = 1;
        _car.Info.RigInput.Brake = 0;
        _car.Info.Status.InfiniteLimit = false;

        CheckChangeLane();
        CheckNOS();
        LimitField();
        base.Update();
    }


}
