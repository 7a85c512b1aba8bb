using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Base for one head-to-head challenge between the player car and MatchCar. Subclasses decide when
/// it starts and how it ends.
/// </summary>
public class CSCompete
{
    /// <summary>
    /// CSCompete Index
    /// </summary>
    public int ID;
    /// <summary>
    /// CSCompete Type
    /// </summary>
    public CSCompeteManager.CSCompeteType CType = CSCompeteManager.CSCompeteType.MAX;
    /// <summary>
    /// Player GameCar
    /// </summary>
    public GameCar PlayerCar;
    /// <summary>
    /// Match GameCar
    /// </summary>
    public GameCar MatchCar;
    /// <summary>
    /// CheckPoint 生成點
    /// </summary>
    public int StartPassPoint;
    /// <summary>
    /// 大於多少距離 : PVP、AI1
    /// 到達目的地 : AI2
    /// 追捕距離 : AI3
    /// </summary>
    public int SuccessCondition;
    /// <summary>
    /// 小於多少距離 : PVP、AI1
    /// 停留在目的地 : AI2
    /// 逃離距離     : AI3
    /// </summary>
    public int FailCondition;
    /// <summary>
    /// 停留時間     ： AI2、AI3
    /// </summary>
    public float CaptureTime;

    /// <summary>
    /// 玩家到達目的地 : AI2、AI3
    /// </summary>
    protected bool _playerArriveCP;
    /// <summary>
    /// Match到達目的地 : AI2、AI3
    /// </summary>
    protected bool _matchArriveCP;

    protected bool _shutDown;
    protected bool _start;

    public CSCompete(int id, CSCompeteManager.CSCompeteType type, GameCar matchCar, int startPassPoint, int successCondition, int failCondition)
    {
        ID = id;
        CType = type;
        // The player car is looked up here, so it must exist before a compete is built.
        PlayerCar = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
        MatchCar = matchCar;
        // AI1 never listens for raycast hits. Clearup uses the same test, so subscriptions and
        // removals stay paired.
        if (CType != CSCompeteManager.CSCompeteType.AI1)
        {
            PlayerCar.EventListener.RaycastHitHander += OnPlayerRaycastHit;
            if (MatchCar != null)
            {
                MatchCar.EventListener.RaycastHitHander += OnMatchRaycastHit;
            }
        }
        StartPassPoint = startPassPoint;
        SuccessCondition = successCondition;
        FailCondition = failCondition;

        _playerArriveCP = false;
        _matchArriveCP = false;
        _shutDown = false;
        _start = false;
    }

    /// <summary>
    /// Destroys the match car by GUID but keeps the MatchCar reference. The PVP types override this
    /// to return the car to traffic.
    /// </summary>
    public virtual void RemoveMatchCar()
    {
        if (MatchCar == null)
        {
            return;
        }

        GameCarManager.Instance.DestoryCar(MatchCar.GUID);
    }

    protected void Clearup()
    {
        if (CType != CSCompeteManager.CSCompeteType.AI1)
        {
            PlayerCar.EventListener.RaycastHitHander -= OnPlayerRaycastHit;
            MatchCar.EventListener.RaycastHitHander -= OnMatchRaycastHit;
        }
    }

    public virtual void Update(){}

    /// <summary>
    /// Checkpoint hooks; the subclasses read _playerArriveCP and _matchArriveCP in them.
    /// </summary>
    protected virtual void OnPlayerArriveCP(){}
    protected virtual void OnMatchArriveCP(){}

    /// <summary>
    /// A pass gate is a collider whose name starts with "PassPoint", as PlayManager recognises it.
    /// </summary>
    private void OnPlayerRaycastHit(RaycastHit hit)
    {
        Debug.Log("OnPlayerRaycastHit   :  " + hit.transform.name);
        if (hit.collider.name.StartsWith("PassPoint"))
        {
            _playerArriveCP = true;
            OnPlayerArriveCP();
        }
    }

    private void OnMatchRaycastHit(RaycastHit hit)
    {
        if (hit.collider.name.StartsWith("PassPoint"))
        {
            _matchArriveCP = true;
            OnMatchArriveCP();
        }
    }
}
