/*
 * Lightmap index and scale-offset saved for one renderer, keyed by its path.
 */
using System;
using UnityEngine;

[Serializable]
public class RendererInfo
{
    public string Name = "";
    public int LightmapIndex;
    public Vector4 LightmapScaleOffset = Vector4.zero;
}
