/*
 * Runs a pursuit in which the match car, with its alarm light switched on, builds CaptureTime
 * while it is within CaptureDist of the player. Update starts the compete at once, then grows or
 * drains CaptureTime each frame. At FailCondition seconds the match car enters a rush with a
 * lifted speed cap; 0.4 seconds later the capture is counted and the timer resets, with no result
 * reported. Outside the rush, the match car's SpeedMax tracks the player's. The player wins by
 * reaching a PassPoint gate while CaptureTime is below FailCondition.
 */
using UnityEngine;

public class CSCompeteAI3 : CSCompete
{
    public float CaptureDist = 10;

    private float _CaptureSqrtDist;

    private float _AISpeedMax;

    private int _CaptureIndex;

    public CSCompeteAI3(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition) : base(id, type, matchCar, startPassPoint, successCondition, failCondition)
    {
        // Squared once here so Update can compare against sqrMagnitude without taking a root.
        // Changing CaptureDist later does not update this value; the default of 10 gives 100.
        _CaptureSqrtDist = CaptureDist * CaptureDist;
        var light = MatchCar.CarObj.BodyMeshRenderObj.parent.Find("D_Light_TOP/FX_AlarmLight");
        if (light != null)
        {
            light.gameObject.SetActive(true);
        }
    }

    public override void Update()
    {
        if(MatchCar == null || MatchCar.GetCurController() == null)
        {
            return;
        }

        // No start gate: the chase starts on the first Update that finds the match car.
        if (!_start)
        {
            if (CSCompeteManager.Instance.CSCompeteAddHander != null)
            {
                CSCompeteManager.Instance.CSCompeteAddHander(ID, CType);
            }
            _start = true;
        }

        if (_shutDown)
        {
            return;
        }

        var sqrtDist = (PlayerCar.CarObj.transform.position - MatchCar.CarObj.transform.position).sqrMagnitude;

        //開始進場最速
        if (CaptureTime >= FailCondition)
        {
            if (!MatchCar.GetCurController()._isHitMe)
            {
                _AISpeedMax = MatchCar.Info.Setting.Attr.SpeedMax;
                MatchCar.Info.Setting.Attr.SpeedMax = 999;
            }
            MatchCar.Info.Status.Speed = PlayerCar.Info.Status.Speed * 1.4f;
            MatchCar.GetCurController()._isHitMe = true;
            CaptureTime += Time.deltaTime;
        }
        else
        {
            if (sqrtDist <= _CaptureSqrtDist)
            {
                CaptureTime += Time.deltaTime;
            }
            else
            {
                CaptureTime -= Time.deltaTime;
            }
        }

        //倒數離開
        if (CaptureTime - 0.4f >= FailCondition)
        {
            _CaptureIndex++;
            Debug.Log("CSCompete ID : " + ID + "\t Player Failed !");
            MatchCar.Info.Setting.Attr.SpeedMax = _AISpeedMax - 10; 

            MatchCar.GetCurController()._isHitMe = false;
            CaptureTime = 0;
        }
        else if(CaptureTime <= 0)
        {
            CaptureTime = 0;
        }

        if (!MatchCar.GetCurController()._isHitMe)
        {
            // Example: a player SpeedMax of 100 at CheckPoint 3 gives 130, which is above the 120
            // limit, so it is set to 119. At CheckPoint 1 it stays at 110.
            MatchCar.Info.Setting.Attr.SpeedMax = PlayerCar.Info.Setting.Attr.SpeedMax + PlayerCar.Info.Status.CheckPoint * 10 - _CaptureIndex * 0;

            if ((MatchCar.Info.Setting.Attr.SpeedMax) > (PlayerCar.Info.Setting.Attr.SpeedMax * 1.2f))
            {
                MatchCar.Info.Setting.Attr.SpeedMax = PlayerCar.Info.Setting.Attr.SpeedMax * 1.19f;
            }
        }
    }

    protected override void OnPlayerArriveCP()
    {
        if (!_start || _shutDown)
        {
            return;
        }

        if (_playerArriveCP && CaptureTime < FailCondition)
        {
            _shutDown = true;
            Debug.Log("CSCompete ID : " + ID + "\t Player Victory !");
            RemoveMatchCar();
            var light = MatchCar.CarObj.BodyMeshRenderObj.parent.Find("D_Light_TOP/FX_AlarmLight");
            if (light != null)
            {
                light.gameObject.SetActive(false);
            }
            CSCompeteManager.Instance.Remove(ID);
            if (CSCompeteManager.Instance.CSCompeteResultHander != null)
            {
                CSCompeteManager.Instance.CSCompeteResultHander(ID, true);
            }
        }
    }
}
