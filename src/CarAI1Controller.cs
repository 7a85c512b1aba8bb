/*
 * Drives an AI car that always runs at full throttle, ignores minimum speed and the speed cap. It
 * sets LeadingDist and LaggingDist to 300, and each frame runs the base class's lane check and
 * LimitField.
 */
using UnityEngine;

public class CarAI1Controller : CarController
{
    public CarAI1Controller(GameCar car) : base(car)
    {
        Type = GameCar.ControllerType.AI1;
        LeadingDist = 300;
        LaggingDist = 300;

    }

    public override void Update()
    {
        // While there is no player car or a punishment time is running, it returns without calling
        // even base.Update.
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
        LimitField();
        base.Update();
    }


}
