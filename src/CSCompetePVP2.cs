/*
 * Runs a race to the next pass gate. The match car is held in limit mode at 1.3 times the player's
 * SpeedMax until PlayerCar.RequestDistance reports at least 3, and is then freed. Collisions are
 * not ignored during this gate. The first car to hit a PassPoint collider while the other flag is
 * still false decides the result. The match car is then passed back to NPC traffic rather than
 * destroyed.
 */
using UnityEngine;

public class CSCompetePVP2 : CSCompete
{
    public CSCompetePVP2(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition) : base(id, type, matchCar, startPassPoint, successCondition, failCondition)
    {

    }

    public override void Update()
    {
        if (MatchCar == null || MatchCar.GetCurController() == null)
        {
            return;
        }

        if (!_start)
        {
            if (!MatchCar.GetCurController().LimiteMode)
            {
                // Example: a player SpeedMax of 100 caps the match car at 130 until the gate
                // opens.
                MatchCar.GetCurController().ToggleLimiteMode(true, PlayerCar.Info.Setting.Attr.SpeedMax * 1.3f);
            }
            
            var delta = PlayerCar.RequestDistance(MatchCar.GUID);
            if (delta >= 3)
            {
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
            // Limit mode is switched off on the first Update after the gate opens; later frames
            // find it already off.
            if (MatchCar.GetCurController().LimiteMode)
            {
                MatchCar.GetCurController().ToggleLimiteMode(false);
            }
        }
    }

    public override void RemoveMatchCar()
    {
        if (MatchCar == null)
        {
            return;
        }

        // The car changes controller to NPC1, takes the traffic SpeedMax, loses invincibility and
        // InfiniteLimit, and joins NPCCarManager.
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

        // A gate hit recorded before _start leaves its flag set, so it still decides this test
        // later.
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
