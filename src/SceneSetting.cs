/*
 * Scene-level controller over every VisibleObject beneath it and over the scene's render settings.
 * Refresh records each VisibleObject's current lightmap data and snapshots RenderSettings into
 * RSSave, and LoadRenderSettings restores that snapshot. CreateAllVisibleObjs and
 * DestoryAllVisibleObjs load or remove every VisibleObject's instance. Both reuse the list cached
 * by Refresh or by their own first lookup.
 */
using UnityEngine;

public class SceneSetting : MonoBehaviour
{
    public RenderSettingsSave RSSave = new RenderSettingsSave();
    public Transform LightsObj;

    /// <summary>
    /// Cached lookup. The create and destroy methods re-query only when it is null or empty, so
    /// VisibleObjects added later are missed until Refresh runs.
    /// </summary>
    private VisibleObject[] _visibleObjs;

    /// <summary>
    /// Meant to run while instances are present, since each VisibleObject records renderers only
    /// when it has a child.
    /// </summary>
    public void Refresh()
    {
        _visibleObjs = GetComponentsInChildren<VisibleObject>();
        for (int i = 0; i < _visibleObjs.Length; i++)
        {
            _visibleObjs[i].Refresh();
        }

        // Taken after the VisibleObjects refresh, so lightmap records and render settings describe
        // the same scene state.
        SaveRenderSettings();
    }

    //存储renderSettings
    public void SaveRenderSettings()
    {
        RSSave.ambientEquatorColor = RenderSettings.ambientEquatorColor;
        RSSave.ambientGroundColor = RenderSettings.ambientGroundColor;
        RSSave.ambientIntensity = RenderSettings.ambientIntensity;
        RSSave.ambientLight = RenderSettings.ambientLight;
        RSSave.ambientMode = RenderSettings.ambientMode;
        RSSave.ambientProbe = RenderSettings.ambientProbe;
        RSSave.ambientSkyColor = RenderSettings.ambientSkyColor;
        RSSave.customReflection = RenderSettings.customReflection;
        RSSave.defaultReflectionMode = RenderSettings.defaultReflectionMode;
        RSSave.defaultReflectionResolution = RenderSettings.defaultReflectionResolution;
        RSSave.flareFadeSpeed = RenderSettings.flareFadeSpeed;
        RSSave.flareStrength = RenderSettings.flareStrength;
        RSSave.fog = RenderSettings.fog;
        RSSave.fogColor = RenderSettings.fogColor;
        RSSave.fogDensity = RenderSettings.fogDensity;
        RSSave.fogEndDistance = RenderSettings.fogEndDistance;
        RSSave.fogMode = RenderSettings.fogMode;
        RSSave.fogStartDistance = RenderSettings.fogStartDistance;
        RSSave.haloStrength = RenderSettings.haloStrength;
        RSSave.reflectionBounces = RenderSettings.reflectionBounces;
        RSSave.reflectionIntensity = RenderSettings.reflectionIntensity;
        RSSave.skybox = RenderSettings.skybox;
    }

    //读取renderSettings
    public void LoadRenderSettings()
    {
        // Overwrites all 22 stored properties. Until SaveRenderSettings has run, these are the
        // RenderSettingsSave defaults, such as zero colours and a null skybox.
        RenderSettings.ambientEquatorColor = RSSave.ambientEquatorColor;
        RenderSettings.ambientGroundColor = RSSave.ambientGroundColor;
        RenderSettings.ambientIntensity = RSSave.ambientIntensity;
        RenderSettings.ambientLight = RSSave.ambientLight;
        RenderSettings.ambientMode = RSSave.ambientMode;
        RenderSettings.ambientProbe = RSSave.ambientProbe;
        RenderSettings.ambientSkyColor = RSSave.ambientSkyColor;
        RenderSettings.customReflection = RSSave.customReflection;
        RenderSettings.defaultReflectionMode = RSSave.defaultReflectionMode;
        RenderSettings.defaultReflectionResolution = RSSave.defaultReflectionResolution;
        RenderSettings.flareFadeSpeed = RSSave.flareFadeSpeed;
        RenderSettings.flareStrength = RSSave.flareStrength;
        RenderSettings.fog = RSSave.fog;
        RenderSettings.fogColor = RSSave.fogColor;
        RenderSettings.fogDensity = RSSave.fogDensity;
        RenderSettings.fogEndDistance = RSSave.fogEndDistance;
        RenderSettings.fogMode = RSSave.fogMode;
        RenderSettings.fogStartDistance = RSSave.fogStartDistance;
        RenderSettings.haloStrength = RSSave.haloStrength;
        RenderSettings.reflectionBounces = RSSave.reflectionBounces;
        RenderSettings.reflectionIntensity = RSSave.reflectionIntensity;
        RenderSettings.skybox = RSSave.skybox;
    }

    //创建资源
    public void CreateAllVisibleObjs(System.Action<GameObject> perGoCreated)
    {
        // Re-queries only when nothing is cached, then hands perGoCreated to each VisibleObject.
        // The callback runs right away for an instance already present, and otherwise when its
        // asynchronous load finishes with an object.
        if (_visibleObjs == null || _visibleObjs.Length == 0)
        {
            _visibleObjs = GetComponentsInChildren<VisibleObject>();
        }

        if (_visibleObjs == null)
        {
            Debug.Log("There is no VisibleObject");
            return;
        }

        for (int i = 0; i < _visibleObjs.Length; i++)
        {
            _visibleObjs[i].Create(perGoCreated);
        }
    }

    public void DestoryAllVisibleObjs()
    {
        // Removes each VisibleObject's first child through VisibleObject.Destroy, with the same
        // cache rules as creation.
        if (_visibleObjs == null || _visibleObjs.Length == 0)
        {
            _visibleObjs = GetComponentsInChildren<VisibleObject>();
        }

        if (_visibleObjs == null)
        {
            Debug.Log("There is no VisibleObject");
            return;
        }

        for (int i = 0; i < _visibleObjs.Length; i++)
        {
            _visibleObjs[i].Destroy();
        }
    }
}
