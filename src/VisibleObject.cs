/*
 * Loads a scene object's content on demand. Create loads the asset named by DataName through
 * Root.Instance.AssetMgr.LoadBundleAsync, instantiates it as this object's child and reapplies
 * lightmap settings, while Destroy removes that child. Refresh records each renderer's lightmap
 * index and scale-offset from the current child, keyed by path below this object, and OnCreate
 * matches fresh renderers to those records by the same path. The first child is treated as the
 * instance throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VisibleObject : MonoBehaviour
{
    /// <summary>
    /// Asset name passed to the loader. Created also expects it to end with the instance's name.
    /// </summary>
    [SerializeField]
    public string DataName = "Level/Prefab";

    [SerializeField]
    public List<RendererInfo> RendererInfos = new List<RendererInfo>();

    private Transform _transform;
    private bool _created;
    /// <summary>
    /// True while a load is outstanding. The load callback clears it whatever the result.
    /// </summary>
    private bool _loading;
    private System.Action<GameObject> _onCompleted;

    /// <summary>
    /// Derives state from the hierarchy, not only from the flag. A first child whose name DataName
    /// ends with, such as Prefab under Level/Prefab, counts as created, and no children counts as
    /// not created.
    /// </summary>
    public bool Created
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            if (_created == false && _transform.childCount > 0 && DataName.EndsWith(_transform.GetChild(0).name))
            {
                _created = true;
            }
            if (_created == true && _transform.childCount <= 0)
            {
                _created = false;
            }

            return _created;
        }
    }

    public void Create(System.Action<GameObject> onCompleted)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        _onCompleted = onCompleted;

        // Any existing child counts as the instance, whatever its name, so no load is made and the
        // callback gets that child at once.
        if (_transform.childCount > 0)
        {
            if (onCompleted != null)
            {
                onCompleted(_transform.GetChild(0).gameObject);
            }

            return;
        }

        // One load at a time: a Create while it runs only replaces the callback.
        if (_loading)
        {
            return;
        }
        _loading = true;

        // The component passes itself as the async state and reads it back from lor.AsyncState. If
        // the loaded object is null, OnCreate does not run and the stored callback is never
        // called.
        Root.Instance.AssetMgr.LoadBundleAsync(DataName, (LoadObjectResult lor) =>
        {
            _loading = false;
            VisibleObject vo = (VisibleObject)lor.AsyncState;
            if (vo != null && lor.Obj != null)
            {
                vo.OnCreate(lor.Obj);
            }

        }, this);
    }

    public void OnCreate(UnityEngine.Object obj)
    {
        GameObject go = GameObject.Instantiate(obj) as GameObject;
        // Strips the (Clone) suffix that Instantiate appends, so Prefab(Clone) becomes Prefab and
        // both Created's name check and the saved paths match.
        go.name = go.name.Substring(0, go.name.LastIndexOf("(Clone)"));

        go.transform.parent = _transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();

        //更新关照贴图信息
        for (int i = 0; i < renderers.Length; i++)
        {
            // The path includes the instance's own name, as in Prefab/Body/Wheel, matching the
            // keys Refresh stores.
            string goFullName = GetGameObjectFullName(renderers[i].gameObject, _transform);

            RendererInfo info = null;
            for (int j = 0; j < RendererInfos.Count; j++)
            {
                if (RendererInfos[j].Name == goFullName)
                {
                    info = RendererInfos[j];
                    break;
                }
            }

            // The first entry with an equal path wins. Renderers with no saved entry keep their
            // existing lightmap values.
            if (info != null)
            {
                renderers[i].lightmapIndex = info.LightmapIndex;
                renderers[i].lightmapScaleOffset = info.LightmapScaleOffset;
            }
        }

        _created = true;

        if (_onCompleted != null)
        {
            _onCompleted(go);
        }
    }

    public void Destroy()
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        // Only the first child is destroyed, immediately, so Created and a later Create see an
        // empty object at once.
        if (_transform.childCount > 0)
        {
            GameObject.DestroyImmediate(_transform.GetChild(0).gameObject);
        }

        _created = false;
    }

    /// <summary>
    /// 刷新信息
    /// </summary>
    public void Refresh()
    {
        if (_transform == null)
        {
            _transform = transform;
        }
        // With no child, the old RendererInfos are kept, so refreshing an unloaded object does not
        // wipe its saved data.
        if (_transform.childCount > 0)
        {
            RendererInfos.Clear();
            Renderer[] renderers = _transform.GetChild(0).gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                RendererInfo info = new RendererInfo();
                info.Name = GetGameObjectFullName(renderers[i].gameObject, _transform);//由渲染gameobject获取到相对VisibleObject gameobject的路径了，用于后面Create时候赋值(原代码子物体不带父物体name信息)
                info.LightmapIndex = renderers[i].lightmapIndex;
                info.LightmapScaleOffset = renderers[i].lightmapScaleOffset;

                RendererInfos.Add(info);
            }
        }
    }

    void Start()
    {
        _created = false;
        _transform = transform;
    }

    void Update()
    {

    }

    //获取被渲染的完整路径名称
    public string GetGameObjectFullName(GameObject obj)
    {
        // Builds the scene path up to the top-level object, as in Root/Level/Prefab. Each step
        // prepends /name, and the leading slash is cut at the end.
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }

        path = path.Substring(1);

        return path;
    }

    //获取被渲染的完整路径名称
    public string GetGameObjectFullName(GameObject obj, Transform root)
    {
        // Stops below root, leaving root's own name out. obj must lie under root, or the walk runs
        // past the top and throws.
        string path = "/" + obj.name;
        while (obj.transform.parent != root)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }

        path = path.Substring(1);

        return path;
    }
}
