/*
 * Runs a race to the next pass gate against another car. It starts on the first Update that finds
 * the match car's controller, with no distance gate or speed limit. The first car whose raycast
 * hits a PassPoint collider while the other flag is still false decides the result. When the race
 * ends, the match car is handed to NPC traffic instead of being destroyed.
 */
using UnityEngine;

public class CSCompetePVP : CSCompete
{
    public CSCompetePVP(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition) : base(id, type, matchCar, startPassPoint, successCondition, failCondition)
    {

    }

    public override void Update()
    {
        if(MatchCar == null || MatchCar.GetCurController() == null)
        {
            return;
        }

        if (!_start)
        {
            // Cleared once at start, in the same step that fires CSCompeteAddHander.
            MatchCar.Info.Status.InfiniteLimit = false;
            MatchCar.Info.Status.InfiniteLimitSpeed = 0;
            if (CSCompeteManager.Instance.CSCompeteAddHander != null)
            {
                CSCompeteManager.Instance.CSCompeteAddHander(ID, CType);
            }
            _start = true;
        }
    }

    public override void RemoveMatchCar()
    {
        if (MatchCar == null)
        {
            return;
        }

        // Switches the car to the NPC1 controller, resets its SpeedMax to the traffic maximum and
        // clears invincibility and InfiniteLimit. It then registers the car with NPCCarManager so
        // it stays in the scene as traffic.
        MatchCar.Enter(GameCar.ControllerType.NPC1);
        MatchCar.Info.Setting.Attr.SpeedMax = NPCCarManager.Instance.SpawnSetting.NpcTrafficSpeedMax;
        MatchCar.Info.Status.AttrBuff.Invincible = false;
        MatchCar.Info.Status.InfiniteLimit = false;
        NPCCarManager.Instance.AddNPC(MatchCar, true);
    }

    protected override void OnPlayerArriveCP()
    {
        if (!_start || _shutDown)
        {
            return;
        }

        if (_playerArriveCP && !_matchArriveCP)
        {
            _shutDown = true;
            Debug.Log("CSCompete ID : " + ID + "\t Player Victory !");
            RemoveMatchCar();
            CSCompeteManager.Instance.Remove(ID);
            if (CSCompeteManager.Instance.CSCompeteResultHander != null)
            {
                CSCompeteManager.Instance.CSCompeteResultHander(ID, true);
            }
        }
    }

    protected override void OnMatchArriveCP()
    {
        if (!_start || _shutDown)
        {
            return;
        }

        if (!_playerArriveCP && _matchArriveCP)
        {
            _shutDown = true;
            Debug.Log("CSCompete ID : " + ID + "\t Player Failed !");
            RemoveMatchCar();
            CSCompeteManager.Instance.Remove(ID);
            if (CSCompeteManager.Instance.CSCompeteResultHander != null)
            {
                CSCompeteManager.Instance.CSCompeteResultHander(ID, false);
            }
        }
    }
}
