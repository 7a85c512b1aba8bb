/// <summary>
/// NPC车辆生成配置
/// </summary>
public class NPCCarSpawnSetting
{
    /// <summary>
    /// Each field is copied one by one, so the receiving object keeps its own identity. A caller
    /// holding a reference to it therefore sees the new values, and a null setting throws at the
    /// first read.
    /// </summary>
    public bool OneWay = true;                  //单行道，否则左侧两车道逆行
    public float Interval = 50f;                //米
    public float ReverseInterval = 80f;         //米
    public float NpcTrafficSpeedMax = 60f;      //km/h
    public float NpcAISpeedMax = 80f;           //km/h
    public float NpcAIChangeLaneTime = 1f;      //秒
    public float ReverseSpeedMax = 60f;         //km/h

    public void Clone(NPCCarSpawnSetting setting)
    {
        OneWay = setting.OneWay;
        Interval = setting.Interval;
        ReverseInterval = setting.ReverseInterval;
        NpcTrafficSpeedMax = setting.NpcTrafficSpeedMax;
        NpcAISpeedMax = setting.NpcAISpeedMax;
        NpcAIChangeLaneTime = setting.NpcAIChangeLaneTime;
        ReverseSpeedMax = setting.ReverseSpeedMax;
    }
}
