/*
 * Holds one car's paint, layer, effect settings and tuning numbers, with defaults from the field
 * initializers. Copy takes every field from another setting and builds new CarEffect and
 * CarSoundEffect instances from the source's, so two settings never hold the same FX or SFX
 * object.
 */
using UnityEngine;

/// <summary>
/// 车辆配置：一辆车的调校数值，GameCar 构造时转成 CarSetting
/// </summary>
public class GameCarSetting
{
    public string DataName = "";
    public string LayerName = "";
    public Color PaintColor = Color.black;

    public CarEffect FX;
    public CarSoundEffect SFX;

    public float SpeedMax = 100;        //km/h
    public float Acceleration = 15;
    public float Handling = 0.6f;       //换道用时（秒）
    public float BrakeAccel = 100;
    public float Life = 3;
    public int NOSLevel = 1;
    public float NOSDuration = 5;       //NOS满条（秒）
    public string SkillID = "";

    public GameCarSetting()
    {
        FX = new CarEffect();
        SFX = new CarSoundEffect();
    }

    /// <summary>
    /// Bypasses the parameterless constructor, so FX and SFX come only from Copy; a null argument
    /// throws there.
    /// </summary>
    public GameCarSetting(GameCarSetting setting)
    {
        Copy(setting);
    }

    public void Copy(GameCarSetting setting)
    {
        DataName = setting.DataName;
        LayerName = setting.LayerName;
        PaintColor = setting.PaintColor;

        FX = new CarEffect(setting.FX);
        SFX = new CarSoundEffect(setting.SFX);

        SpeedMax = setting.SpeedMax;
        Acceleration = setting.Acceleration;
        Handling = setting.Handling;
        BrakeAccel = setting.BrakeAccel;
        Life = setting.Life;
        NOSLevel = setting.NOSLevel;
        NOSDuration = setting.NOSDuration;
        SkillID = setting.SkillID;
    }
}
