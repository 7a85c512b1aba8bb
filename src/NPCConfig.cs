/*
 * NPC car spawning numbers, plus a preset setting and car data names; CarPresetSetting starts
 * null.
 */
using UnityEngine;

public class NPCConfig
{
    public float SpawnDistance = 100;
    public float DestroyDistance = 15;
    public int CountMax = 5;
    public float SpawnIntervalDuration = 1;

    public CarSetting CarPresetSetting;
    public string[] CarDataNames;
}
