using UnityEngine;

/// <summary>
/// 位置点
/// </summary>
public class PassPointInfo
{
    public enum PointType
    {
        Null,
        CheckPoint,
        TerminalPoint
    }

    /// <summary>
    /// 点ID
    /// </summary>
    public int ID;

    /// <summary>
    /// 类型
    /// </summary>
    public PointType Type;
    /// <summary>
    /// 里程
    /// </summary>
    public float Mileage;
    /// <summary>
    /// 提前读秒比例
    /// </summary>
    public float CountDownRadio = 0f;
}
