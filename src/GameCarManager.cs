using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 车辆管理：按 GUID 登记所有 GameCar（玩家、NPC、金币、路障）
/// </summary>
public class GameCarManager
{
    #region 单例
    private static GameCarManager _instance;
    public static GameCarManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameCarManager();
            }
            return _instance;
        }
    }
    #endregion

    public static string PlayerCarGUID = AreaManager.PlayerCarGUID;

    /// <summary>
    /// 超车与安全距离的额外米数
    /// </summary>
    public static float OverTakeDistMin = 5f;

    private Dictionary<string, GameCar> _cars = new Dictionary<string, GameCar>();

    /// <summary>
    /// The car is registered before its asynchronous creation completes, because GameCar looks
    /// itself up by GUID in its completion callback.
    /// </summary>
    public void CreateCar(string guid, GameCarSetting setting, GameCar.ControllerType type, Transform root, Vector3 position, Vector3 direction, Action<AsyncResult> onCompleted)
    {
        _cars[guid] = new GameCar(guid, setting, type, root, position, direction, onCompleted);
    }

    public GameCar GetCar(string guid)
    {
        GameCar car;
        if (guid != null && _cars.TryGetValue(guid, out car))
        {
            return car;
        }
        return null;
    }

    public List<string> GetCarList()
    {
        return new List<string>(_cars.Keys);
    }

    /// <summary>
    /// Callers pass the names of any child of a root, so an unknown GUID is ignored.
    /// </summary>
    public void DestoryCar(string guid)
    {
        GameCar car = GetCar(guid);
        if (car == null)
        {
            return;
        }
        if (car.GetCurController() != null)
        {
            car.Stop();
        }
        _cars.Remove(guid);
        car.Destory();
    }
}
