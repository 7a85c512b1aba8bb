/*
 * Runs a distance duel against a match car. The match car is held back until it is at least 3
 * apart from the player, then the duel is decided every fifth frame by distance alone. Until that
 * gate opens, Update keeps the match car in limit mode and ignoring collisions; afterwards limit
 * mode is turned off. A win or a loss sets _shutDown, unhooks the listeners, destroys the match
 * car, queues removal in CSCompeteManager and reports through CSCompeteResultHander.
 */
using UnityEngine;

public class CSCompeteAI1 : CSCompete
{
    public CSCompeteAI1(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition) : base(id, type, matchCar, startPassPoint, successCondition, failCondition)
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
                // The cap passed is 1.6 times the player's SpeedMax, e.g. 160 for a player
                // SpeedMax of 100.
                MatchCar.GetCurController().ToggleLimiteMode(true, PlayerCar.Info.Setting.Attr.SpeedMax * 1.6f);
            }

            var delta = PlayerCar.RequestDistance(MatchCar.GUID);

            MatchCar.Info.Status.AttrBuff.IgnoreCol = true;
            // Collision stays ignored every frame until this test passes. CSCompeteAddHander fires
            // only once, because _start keeps this branch from running again.
            if (delta >= 3)
            {
                MatchCar.Info.Status.AttrBuff.IgnoreCol = false;
                MatchCar.Info.Status.InfiniteLimit = false;
                MatchCar.Info.Status.InfiniteLimitSpeed = 0;  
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

        if (!_start || _shutDown)
        {
            return;
        }

        // Checked only when Time.frameCount is a multiple of 5. With SuccessCondition 100 and
        // FailCondition 50, a delta of 120 wins, -60 loses and -30 keeps the duel going.
        if ((Time.frameCount % 5) == 0)
        {
            var delta = MatchCar.RequestDistance(PlayerCar.GUID);
            if (delta >= SuccessCondition)
            {
                Debug.Log("CSCompete ID : " + ID + "\t Player Victory !");
                _shutDown = true;
                Clearup();
                RemoveMatchCar();
                CSCompeteManager.Instance.Remove(ID);
                if (CSCompeteManager.Instance.CSCompeteResultHander != null)
                {
                    CSCompeteManager.Instance.CSCompeteResultHander(ID, true);
                }
            }
            else if (delta <= FailCondition * -1)
            {
                Debug.Log("CSCompete ID : " + ID + "\t Player Failed !");
                _shutDown = true;
                Clearup();
                RemoveMatchCar();
                CSCompeteManager.Instance.Remove(ID);
                if (CSCompeteManager.Instance.CSCompeteResultHander != null)
                {
                    CSCompeteManager.Instance.CSCompeteResultHander(ID, false);
                }
            }
        }
    }
}
