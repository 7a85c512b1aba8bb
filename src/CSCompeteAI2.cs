/*
 * Runs a race to the next pass gate. The start gate is the same as in the distance duel, but the
 * outcome comes from raycast hits on colliders named PassPoint rather than from distance. The base
 * class sets _playerArriveCP or _matchArriveCP before calling the overrides here, so the first car
 * to arrive while the other flag is still false decides the result. Either outcome sets _shutDown,
 * destroys the match car, queues removal and reports through CSCompeteResultHander.
 */
using UnityEngine;

public class CSCompeteAI2 : CSCompete
{
    public CSCompeteAI2(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition) : base(id, type, matchCar, startPassPoint, successCondition, failCondition)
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
            if (!MatchCar.GetCurController().LimiteMode)
            {
                MatchCar.GetCurController().ToggleLimiteMode(true, PlayerCar.Info.Setting.Attr.SpeedMax * 1.6f);
            }

            MatchCar.Info.Status.AttrBuff.IgnoreCol = true;
            var delta = PlayerCar.RequestDistance(MatchCar.GUID);
            // The gate opens once PlayerCar.RequestDistance(MatchCar.GUID) is at least 3. Until
            // then the match car ignores collisions and stays capped at 1.6 times the player's
            // SpeedMax.
            if (delta >= 3)
            {
                MatchCar.Info.Status.InfiniteLimit = false;
                MatchCar.Info.Status.InfiniteLimitSpeed = 0;
                MatchCar.Info.Status.AttrBuff.IgnoreCol = false;
                if (CSCompeteManager.Instance.CSCompeteAddHander != null)
                {
                    CSCompeteManager.Instance.CSCompeteAddHander(ID, CType);
                }
                _start = true;
            }
        }
        else
        {
            if (MatchCar.GetCurController().LimiteMode)
            {
                MatchCar.GetCurController().ToggleLimiteMode(false);
            }
        }
    }

    protected override void OnPlayerArriveCP()
    {
        if (!_start || _shutDown)
        {
            return;
        }

        // The flags are never reset, so a gate hit recorded before _start still counts. If the
        // match car hit a gate earlier, this test fails and the player cannot win here.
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
