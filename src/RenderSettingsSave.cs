/*
 * Serializable snapshot of Unity's global RenderSettings, with one field per property of matching
 * name and type. SceneSetting.SaveRenderSettings fills it and LoadRenderSettings writes every
 * field back. Being serializable, it is saved with the SceneSetting component that holds it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class RenderSettingsSave
{
    public Color ambientEquatorColor;
    public Color ambientGroundColor;
    public float ambientIntensity;
    public Color ambientLight;
    public AmbientMode ambientMode;
    public SphericalHarmonicsL2 ambientProbe;
    public Color ambientSkyColor;
    public Cubemap customReflection;
    public DefaultReflectionMode defaultReflectionMode;
    public int defaultReflectionResolution;
    public float flareFadeSpeed;
    public float flareStrength;
    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public float fogEndDistance;
    public FogMode fogMode;
    public float fogStartDistance;
    public float haloStrength;
    public int reflectionBounces;
    public float reflectionIntensity;
    public Material skybox;
}
