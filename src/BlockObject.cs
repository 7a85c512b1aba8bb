/*
 * Binds one block to the objects beneath it when Init is called: the parent's SceneSetting, the
 * RacewayObject on the "Raceway" child, which is given this block and then initialised, an
 * "EndPoint" child, an optional "SceneHide" object and up to two cameras found under "Cameras".
 * The other methods act on those cached references, switching a camera on for a lane, showing or
 * hiding the SceneHide object, and setting a reflection texture on the block's static scene
 * materials.
 */
using UnityEngine;

using UnityStandardAssets.Cameras;

/// <summary>
/// 地图结构
/// Area
///   -Scene
///   -Block_0
///   -Block_1
///   -Block_2
///   -Block_3
/// Block_0
///   -Raceway
///   -Scene
/// 
/// </summary>

public class BlockObject : MonoBehaviour
{
    public bool IsInit = false;

    public Transform ThisTransform;

    public SceneSetting ParentSceneSetting;

    public RacewayObject RacewayObj;

    public Transform EndPoint;
    public GameObject SceneHideObj;

    Transform _cctv1Obj;
    LookatTarget _cctv1;

    Transform _cctv2Obj;
    LookatTarget _cctv2;

    public void Init()
    {
        ThisTransform = transform;

        ParentSceneSetting = ThisTransform.parent.GetComponent<SceneSetting>();

        // The Raceway child is required: unlike SceneHide and the cameras it is not checked, so a
        // missing one throws here. The raceway gets its ParentBlock before its own Init runs.
        RacewayObj = ThisTransform.Find("Raceway").GetComponent<RacewayObject>();
        RacewayObj.ParentBlock = this;
        RacewayObj.Init();

        EndPoint = ThisTransform.Find("EndPoint");

        var sHObj = ThisTransform.Find("SceneHide");
        if (sHObj != null)
        {
            SceneHideObj = sHObj.gameObject;
        }
        _cctv1Obj = ThisTransform.Find("Cameras/CctvCamera01");
        if (_cctv1Obj != null)
        {
            _cctv1 = _cctv1Obj.GetComponent<LookatTarget>();
        }
        _cctv2Obj = ThisTransform.Find("Cameras/CctvCamera02");
        if (_cctv2Obj != null)
        {
            _cctv2 = _cctv2Obj.GetComponent<LookatTarget>();
        }

        IsInit = true;
    }

    public void ToggleCCTVCamera(int laneIndex, bool on, Transform target)
    {
        if (on)
        {
            if (target == null)
            {
                Debug.LogWarning("ToggleCCTVCamera no target!");
            }
        }

        // Lanes 0 and 1 use the first camera, lanes 2 and 3 the second; any other lane changes
        // nothing. The target is passed on even when null.
        switch (laneIndex)
        {
            case 0:
            case 1:
                if (_cctv1Obj != null && _cctv1 != null)
                {
                    _cctv1Obj.gameObject.SetActive(on);
                    _cctv1.SetTarget(target);
                }
                break;
            case 2:
            case 3:
                if (_cctv2Obj != null && _cctv2 != null)
                {
                    _cctv2Obj.gameObject.SetActive(on);
                    _cctv2.SetTarget(target);
                }
                break;
        }
    }

    public void ToggleSceneHide(bool on)
    {
        if (SceneHideObj != null)
        {
            // SetActive is called only when the state actually changes.
            if (!SceneHideObj.activeSelf)
            {
                if (on)
                {
                    SceneHideObj.SetActive(on);
                }
            }
            else
            {
                if (!on)
                {
                    SceneHideObj.SetActive(false);
                }
            }
        }
    }

    public void SetReflectTexture(Texture refTex)
    {
        // Reads ThisTransform, which Init sets. Only materials whose shader name contains
        // "RealtimeReflectionInWaterFlow" get the texture, and GetComponentsInChildren without
        // arguments skips inactive objects.
        var staticObj = ThisTransform.Find("Scene/Static");
        if (staticObj != null)
        {
            var meshes = staticObj.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshes.Length; ++i)
            {
                var materials = meshes[i].materials;

                for (int j = 0; j < materials.Length; ++j)
                {
                    var material = materials[j];

                    if (material.shader.name.Contains("RealtimeReflectionInWaterFlow"))
                    {
                        material.SetTexture("_ReflectionTex", refTex);
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }
}
