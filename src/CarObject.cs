/*
 * Builds and rebuilds the visual hierarchy of one car in Unity from loaded assets. After Init
 * supplies a Car and a completion callback, Start runs Assemble. Assemble ensures BodyMesh exists
 * with WheelMeshs, ChassisMesh and EffectRoot children, then reuses a body already under
 * ChassisMesh or loads one. For data names starting with Car, InitBody copies the body's D_ marker
 * points into EffectRoot anchors, clones wheels, applies paint and decal, measures the car, marks
 * it created and fires the callback. ChangeBody swaps in another body, waits one frame, then
 * UpdateBody repeats that rebuild and notifies the car's listener.
 */
#region
using System;
using UnityEngine;
using Object = UnityEngine.Object;
#endregion

/// <summary>
///   车辆结构管理
///   节点
/// </summary>
public class CarObject : MonoBehaviour
{
    public bool ShowInfo;

    /// <summary>
    /// Update, OnGUI and OnAnimatorMove below invoke these when set. Each is a single Action, so
    /// plain assignment replaces an earlier handler while += chains another one.
    /// </summary>
    public Action UpdateEventHander;
    public Action OnGUIEventHander;
    public Action AnimatorMoveEventHander;

    /// <summary>
    /// Start overwrites this with the component's own transform, so an inspector value does not
    /// survive. Assemble and the decal methods find BodyMesh under it.
    /// </summary>
    [Tooltip("车辆根节点(GUID命名)")] public Transform CarTransform;
    /// <summary>
    /// Set by InitBody and OnBodyCreate to the body's direct child named Body. ChangePaintColor and
    /// SetReflectionTexture expect a MeshRenderer on it, and UpdateEffectDummyPoints also needs a
    /// MeshFilter.
    /// </summary>
    [Tooltip("车身网格节点")] public Transform BodyMeshRenderObj;
    [Tooltip("车门网格节点")] public Transform DoorMeshRenderObj;
    public Transform SteerMeshRenderObj;
    /// <summary>
    /// Wheel holders rebuilt by CreateWheels in the order front-left, front-right, rear-left,
    /// rear-right. A slot stays null when the body has no matching D_Wheel point. OnBodyCreate
    /// destroys child 0 of each non-null slot.
    /// </summary>
    public Transform[] WheelObjs;
    /// <summary>
    /// The Dp_ transforms are anchors under EffectRoot that copy the body's same-named D_ points,
    /// so Dp_X follows D_X. CreateDummyPoint creates or removes them, and UpdateEffectDummyPoints
    /// moves them into place. Because they are not children of the body, the same objects are
    /// reused when the body is swapped. Dp_Name and Dp_OriginalPoint follow the Body child instead
    /// of a D_ point.
    /// </summary>
    public Transform Dp_Name;

    public Transform Dp_OriginalPoint;

    public Transform Dp_Seat_FL;
    public Transform Dp_Seat_FR;

    public Transform Dp_Light_FL;
    public Transform Dp_Light_FR;

    public Transform Dp_Light_RL;
    public Transform Dp_Light_RR;

    public Transform Dp_Wheel_FL;

    public Transform Dp_Wheel_FR;

    public Transform Dp_Wheel_RL;
    public Transform Dp_Wheel_RR;

    public Transform Dp_Tail_Gas_01;
    public Transform Dp_Tail_Gas_02;
    public Transform Dp_Tail_Gas_03;
    public Transform Dp_Tail_Gas_04;
    public Transform Dp_GasLight_01;

    public Transform Dp_Front;
    public Transform Dp_Rear;
    public Transform Dp_Left;
    public Transform Dp_Right;

    /// <summary>
    /// The current body instance, a child of _chassisMesh. Most methods read its direct children by
    /// name, so Assemble or OnBodyCreate must have set it before they run.
    /// </summary>
    private Transform _bodyTransform;

    private Car _car;

    /// <summary>
    /// Callback from Init. Each finishing path calls it if set and then clears it.
    /// </summary>
    private Action _onCompleted;
    /// <summary>
    /// _bodyMesh is the BodyMesh child of CarTransform. _wheelMeshs, _chassisMesh and _effectRoot
    /// are children of _bodyMesh, created on demand by Assemble.
    /// </summary>
    private Transform _topMeshRenderObj;
    private Transform _bodyMesh;
    private Transform _wheelMeshs;
    private Transform _chassisMesh;
    private Transform _effectRoot;

    /// <summary>
    /// Must run before Unity calls Start, which reads _car. The callback also fires after a failed
    /// body load, so it should check car.IsCreated.
    /// </summary>
    public void Init(Car car, Action onCompleted)
    {
        _car = car;
        _onCompleted = onCompleted;
    }

    public void ChangeBody(string dataName)
    {
        // Loads the named body asset. On success, OnBodyCreate replaces the current body.
        Root.Instance.AssetMgr.LoadBundleAsync(dataName
          , r =>
            {
                // The component travels as async state and is read back here. Unity's null check
                // also rejects a CarObject destroyed before the load finished. A failed load
                // leaves the current body untouched.
                var _this = r.AsyncState as CarObject;
                if (_this != null && r.Obj != null)
                {
                    _this.OnBodyCreate(r.Obj);
                }
            }, this);
    }

    /// <summary>
    /// Replaces the body in place. The old body and its wheel copies are destroyed, and the new
    /// instance is parented under ChassisMesh and aligned. The rest of the rebuild is deferred by
    /// one frame.
    /// </summary>
    public void OnBodyCreate(Object obj)
    {
        // 销毁车行组件
        Object.Destroy(_bodyTransform.gameObject);

        // 销毁车轮
        for (int i = 0; i < WheelObjs.Length; i++)
        {
            if (WheelObjs[i] == null)       // 上个车身缺少该车轮
                continue;
            // Each holder keeps its wheel copy as child 0. Removing it lets CreateWheels clone the
            // new body's template into the same holder.
            Transform wheel = WheelObjs[i].GetChild(0);
            Object.Destroy(wheel.gameObject);
        }

        var body = Object.Instantiate(obj) as GameObject;
        body.SetActive(true);
        // Assemble finds the body under ChassisMesh by name, so the instance keeps the asset name
        // without Unity's (Clone) suffix.
        body.name = body.name.Replace("(Clone)", "");
        _bodyTransform = body.transform;
        _bodyTransform.parent = _chassisMesh;
        // Worked example: with the body's D_Wheel_FL at local z 1.4, the body goes to local (0, 0,
        // -1.4). That wheel point then lands on ChassisMesh's origin along z. D_Wheel_FL must be a
        // direct child of the new body.
        _bodyTransform.localPosition = Vector3.forward *-1* body.transform.Find("D_Wheel_FL").localPosition.z;//中心点是前轮轮毂相对位置
        _bodyTransform.localEulerAngles = Vector3.zero;
        // Only the render references are refreshed here. Dummy points, wheels, paint and decal are
        // rebuilt by UpdateBody.
        BodyMeshRenderObj = _bodyTransform.Find("Body");
        DoorMeshRenderObj = _bodyTransform.Find("Door");
        SteerMeshRenderObj = _bodyTransform.Find("Steering");
        _topMeshRenderObj = _bodyTransform.Find("Top");

        // Object.Destroy takes effect only at the end of the frame, so the old body and wheel
        // copies are still in the hierarchy at this point. Waiting one frame lets UpdateBody's
        // Find calls see only the new body's children. The component is passed as the callback
        // parameter.
        Utility.Instance.WaitForFrames(1, ar => ((CarObject) ar.Param).UpdateBody(), this);
     
    }

    /// <summary>
    /// Routes the paint by material name. On Body, Door and Lod01_Body, materials whose name
    /// contains _out get _PaintColor, and those containing _Body_D get _Color; a material matching
    /// both gets both. On Top and Lod01_Top, only _top materials get _PaintColor. Reading
    /// .materials gives each renderer its own material instances, so other renderers that share the
    /// asset keep their color.
    /// </summary>
    public void ChangePaintColor(Color PaintColor)
    {
        if (BodyMeshRenderObj != null)
        {
            var materials = BodyMeshRenderObj.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_out"))
                {
                    materials[i].SetColor("_PaintColor", PaintColor);
                }
                if (materials[i].name.Contains("_Body_D"))
                {
                    materials[i].SetColor("_Color", PaintColor);
                }
               
            }
        }
   
        if (DoorMeshRenderObj != null)
        {
            var materials = DoorMeshRenderObj.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_out"))
                {
                    materials[i].SetColor("_PaintColor", PaintColor);
                }
                if (materials[i].name.Contains("_Body_D"))
                {
                    materials[i].SetColor("_Color", PaintColor);
                }
            }
        }

        if (_topMeshRenderObj != null)
        {
            var materials = _topMeshRenderObj.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_top"))
                {
                    materials[i].SetColor("_PaintColor", PaintColor);
                }
               
            }
        }

        // The LOD parts are looked up on every call rather than cached, and a missing part is
        // simply skipped. This line needs _bodyTransform to be set.
        Transform lod01Body = _bodyTransform.Find("Lod01_Body");
        if (lod01Body != null)
        {
            var materials = lod01Body.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_out"))
                {
                    materials[i].SetColor("_PaintColor", PaintColor);
                }
                if (materials[i].name.Contains("_Body_D"))
                {
                    materials[i].SetColor("_Color", PaintColor);
                }
               
            }
        }
        Transform _Lod01_TopMeshRenderObj = _bodyTransform.Find("Lod01_Top");
        if (_Lod01_TopMeshRenderObj != null)
        {
            var materials = _Lod01_TopMeshRenderObj.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_top"))
                {
                    materials[i].SetColor("_PaintColor", PaintColor);
                }
               
            }
        }


    }

    /// <summary>
    /// A null or empty name clears _Decal on every _out material under BodyMesh, wheels included.
    /// Otherwise the texture is loaded and InitPaintDecal applies it.
    /// </summary>
    public void CreatePaintDecal(string dataName)
    {
        //车身贴图为空
        if (string.IsNullOrEmpty(dataName))
        {
            // BodyMesh is created by Assemble, so this only works after Start.
            // GetComponentsInChildren without includeInactive skips inactive objects such as the
            // hidden wheel templates.
            foreach (var r in CarTransform.Find("BodyMesh").gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                var materials = r.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i].name.Contains("_out"))
                    {
                        materials[i].SetTexture("_Decal", null);
                    }
                }
            }
        }
        else
            Root.Instance.AssetMgr.LoadBundleAsync(dataName, r => { (r.AsyncState as CarObject).InitPaintDecal(r.Obj); }, this);
    }


    /// <summary>
    ///   设置反射贴图
    /// </summary>
    public void SetReflectionTexture(Texture tex)
    {
        //主体
        if (BodyMeshRenderObj != null)
        {
            // Every material on Body and Door gets the texture, with no name filter as in the
            // paint code. Top is still filtered by _top, and the Lod01 parts are not touched.
            foreach (var m in BodyMeshRenderObj.GetComponent<MeshRenderer>().materials)
            {
                m.SetTexture("_ReflectionTex", tex);
            }
        }

        //车门
        if (DoorMeshRenderObj != null)
        {
            foreach (var m in DoorMeshRenderObj.GetComponent<MeshRenderer>().materials)
            {
                m.SetTexture("_ReflectionTex", tex);
            }
        }

        //上部
        if (_topMeshRenderObj != null)
        {
            var materials = _topMeshRenderObj.GetComponent<MeshRenderer>().materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_top"))
                {
                    materials[i].SetTexture("_ReflectionTex", tex);
                }
            }
        }
    }

    /// <summary>
    /// Builds the fixed skeleton: BodyMesh, and under it WheelMeshs, ChassisMesh and EffectRoot.
    /// Any of these already present is reused. Each newly created node is zeroed locally, so it
    /// coincides with its parent. After that, the body is either taken from ChassisMesh or loaded.
    /// </summary>
    private void Assemble()
    {
        _bodyMesh = CarTransform.Find("BodyMesh");
        if (_bodyMesh == null)
        {
            _bodyMesh = new GameObject("BodyMesh").transform;
            _bodyMesh.parent = CarTransform;
            _bodyMesh.localPosition = Vector3.zero;
            _bodyMesh.localEulerAngles = Vector3.zero;
        }
        _wheelMeshs = _bodyMesh.Find("WheelMeshs");
        if (_wheelMeshs == null)
        {
            _wheelMeshs = new GameObject("WheelMeshs").transform;
            _wheelMeshs.parent = _bodyMesh;
            _wheelMeshs.localPosition = Vector3.zero;
            _wheelMeshs.localEulerAngles = Vector3.zero;
        }
        _chassisMesh = _bodyMesh.Find("ChassisMesh");
        if (_chassisMesh == null)
        {
            _chassisMesh = new GameObject("ChassisMesh").transform;
            _chassisMesh.parent = _bodyMesh;
            _chassisMesh.localPosition = Vector3.zero;
            _chassisMesh.localEulerAngles = Vector3.zero;
        }
        _effectRoot = _bodyMesh.Find("EffectRoot");
        if (_effectRoot == null)
        {
            _effectRoot = new GameObject("EffectRoot").transform;
            _effectRoot.parent = _bodyMesh;
            _effectRoot.localPosition = Vector3.zero;
            _effectRoot.localEulerAngles = Vector3.zero;
        }

        // Worked example: X/Y/Name gives Name. With no slash, LastIndexOf returns -1, so the start
        // index is 0 and the whole string is kept.
        var carObjName = _car.Info.Setting.CarDataName.Substring(_car.Info.Setting.CarDataName.LastIndexOf('/') + 1);

        // A body already under ChassisMesh with that name is used as is, and the load is skipped.
        _bodyTransform = _chassisMesh.Find(carObjName);

        if (_bodyTransform != null)
        {
            // This tests the full data name, not carObjName. Only names beginning with Car get
            // dummy points, wheels, paint and measurements; any other body is only marked created.
            if (_car.Info.Setting.CarDataName.StartsWith("Car"))
            {
                InitBody();
            }
            else
            {
                // IsCreated is set before the callback so the callback can read it. Clearing the
                // field keeps a later completion from calling it again.
                _car.IsCreated = true;
                if (_onCompleted != null)
                    _onCompleted();
                _onCompleted = null;
            }
        }
        else
        {
            // Load path: the result arrives in OnAssembleCreate, with this component passed as
            // state.
            Root.Instance.AssetMgr.LoadBundleAsync(_car.Info.Setting.CarDataName
              , r => { (r.AsyncState as CarObject).OnAssembleCreate(r.Obj); }, this);
        }
    }

    public void OnAssembleCreate(Object obj)
    {
        if (obj != null)
        {
            // 同一帧内，上一个此方法还没执行完，又调用了替换车身方法就会产生车辆销毁而无法销毁的情况，这里处理防止错误发生
            if (_chassisMesh == null || _chassisMesh.childCount > 0)
            {
                // Returning here leaves IsCreated and the completion callback untouched.
                return;
            }
            var body = Object.Instantiate(obj) as GameObject;
            body.SetActive(true);
            body.name = body.name.Replace("(Clone)", "");
            _bodyTransform = body.transform;
            _bodyTransform.parent = _chassisMesh;
            // Every body is zeroed first. Only Car bodies are then shifted back by the front-left
            // wheel offset, the same way OnBodyCreate does it.
            _bodyTransform.localPosition = Vector3.zero;
            _bodyTransform.localEulerAngles = Vector3.zero;

            if (_car.Info.Setting.CarDataName.StartsWith("Car"))
            {
                _bodyTransform.localPosition = Vector3.forward *-1* body.transform.Find("D_Wheel_FL").localPosition.z;//中心点是前轮轮毂相对位置
                InitBody();
            }
            else
            {
                _car.IsCreated = true;
                if (_onCompleted != null)
                    _onCompleted();
                _onCompleted = null;
            }
        }
        else
        {
            // A failed load still fires the completion callback, but with IsCreated false. The
            // callback has to tell success from failure by that flag.
            Debug.LogWarning("Create car : " + _car.GUID + "\t " + _car.Info.Setting.CarDataName + " body failed !");
            _car.IsCreated = false;
            if (_onCompleted != null)
                _onCompleted();
            _onCompleted = null;
        }
    }

    /// <summary>
    /// First-time setup of a Car body; UpdateBody repeats most of it after a swap. Seats are
    /// handled here, and CreateDummyPoint handles every other D_ point. Every name is a
    /// direct-child lookup, because Transform.Find without a slash does not search deeper.
    /// </summary>
    private void InitBody()
    {
        BodyMeshRenderObj = _bodyTransform.Find("Body");
        DoorMeshRenderObj = _bodyTransform.Find("Door");
        SteerMeshRenderObj = _bodyTransform.Find("Steering");
        _topMeshRenderObj = _bodyTransform.Find("Top");

        var d_seat_FL = _bodyTransform.Find("D_Seat_FL");
        if (d_seat_FL != null)
        {
            Dp_Seat_FL = _effectRoot.Find("D_Seat_FL");
            if (Dp_Seat_FL == null)
            {
                Dp_Seat_FL = Utility.Instance.CreateGameObject(_effectRoot, "D_Seat_FL").transform;
            }
            Dp_Seat_FL.position = d_seat_FL.position;
            // LookRotation of the point's forward keeps its facing but rebuilds "up" from world
            // up, so any roll on the source point is lost. Every Dp_ anchor below is placed the
            // same way.
            Dp_Seat_FL.rotation = Quaternion.LookRotation(d_seat_FL.forward);
        }
        var d_seat_FR = _bodyTransform.Find("D_Seat_FR");
        if (d_seat_FR != null)
        {
            Dp_Seat_FR = _effectRoot.Find("D_Seat_FR");
            if (Dp_Seat_FR == null)
            {
                Dp_Seat_FR = Utility.Instance.CreateGameObject(_effectRoot, "D_Seat_FR").transform;
            }
            Dp_Seat_FR.position = d_seat_FR.position;
            Dp_Seat_FR.rotation = Quaternion.LookRotation(d_seat_FR.forward);
        }

        // Order matters. Paint and decal come first, then wheels, then dummy points. The last step
        // of CreateDummyPoint positions the light anchors that the length measurement below reads.
        ChangePaintColor(_car.Info.Setting.PaintColor);
        CreatePaintDecal(_car.Info.Setting.PaintDecalDataName);
        CreateWheels();
        CreateDummyPoint();

        if (Dp_Light_FL != null && Dp_Light_RL != null)
        {
            // Measured along world z, not along the car's own axis. Example: front-left light at z
            // 2.1 and rear-left light at z -2.0 give BodyLength 4.1; with D_Wheel_FL at z 1.3,
            // FrontLength is 0.8. BodyMeshRenderObj's parent is the body root, since Body is a
            // direct child.
            _car.Info.Status.BodyLength = Dp_Light_FL.position.z - Dp_Light_RL.position.z;
            _car.Info.Status.FrontLength = Dp_Light_FL.position.z - BodyMeshRenderObj.transform.parent.Find("D_Wheel_FL").position.z;
        }

        _car.IsCreated = true;
        if (_onCompleted != null)
            _onCompleted();
        _onCompleted = null;
    }

    /// <summary>
    /// Runs one frame after OnBodyCreate. It moves the seat anchors to the new body's D_Seat
    /// points; an anchor the new body lacks keeps its old place. It then repeats InitBody's rebuild
    /// and tells the car's listener the change is done.
    /// </summary>
    private void UpdateBody()
    {
        if (Dp_Seat_FL != null && _bodyTransform.Find("D_Seat_FL") != null)
        {
            Dp_Seat_FL.position = _bodyTransform.Find("D_Seat_FL").position;
            Dp_Seat_FL.rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Seat_FL").forward);
        }
        if (Dp_Seat_FR != null && _bodyTransform.Find("D_Seat_FR") != null)
        {
            Dp_Seat_FR.position = _bodyTransform.Find("D_Seat_FR").position;
            Dp_Seat_FR.rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Seat_FR").forward);
        }

        ChangePaintColor(_car.Info.Setting.PaintColor);
        CreatePaintDecal(_car.Info.Setting.PaintDecalDataName);
        CreateWheels();
        CreateDummyPoint();
        //需要重新刷新火焰，销毁，重建
        _car.ReCreateFxVentFire();
        // UpdateEffectDummyPoints has already run at the end of CreateDummyPoint. This second pass
        // comes after the car rebuilds its fire effects.
        UpdateEffectDummyPoints();

        if (Dp_Front != null && Dp_Rear != null)
        {
            // Uses the D_Front and D_Rear anchors, not the lights used by InitBody. FrontLength is
            // measured from ChassisMesh, where OnBodyCreate's offset puts the front-left wheel
            // point along z when the body is unscaled.
            _car.Info.Status.BodyLength = Dp_Front.position.z - Dp_Rear.position.z;
            _car.Info.Status.FrontLength = Dp_Front.position.z - _chassisMesh.position.z;
        }

        _car.EventListener.OnChangeBodyCompleted();
    }

    /// <summary>
    /// Moves each existing Dp_ anchor onto the body's same-named D_ child. If the body lacks that
    /// point, the anchor is destroyed and its field set to null; this is how CreateDummyPoint's
    /// removals reach the fields. Needs BodyMeshRenderObj with a MeshFilter and a D_Wheel_FL on the
    /// body.
    /// </summary>
    private void UpdateEffectDummyPoints()
    {
        // The mesh bounds are in the mesh's local space. Worked example: center (0, 0.7, 0.3),
        // height 1.4 and wheel z 1.3 give pos (0, 0.7, -1.0).
        var bounds = BodyMeshRenderObj.GetComponent<MeshFilter>().sharedMesh.bounds;
        var z = Mathf.Abs(BodyMeshRenderObj.transform.parent.Find("D_Wheel_FL").localPosition.z);
        var pos = bounds.center + Vector3.forward *-1* z;
        if (Dp_OriginalPoint != null)
        {
            var bodyTransform = _bodyTransform.Find("Body");
            if (bodyTransform != null)
            {
                Dp_OriginalPoint.position = bodyTransform.position;
                Dp_OriginalPoint.rotation = Quaternion.LookRotation(bodyTransform.forward);
            }
            else
            {
                Object.Destroy(Dp_OriginalPoint.gameObject);
                Dp_OriginalPoint = null;
            }
        }
        if (Dp_Name != null)
        {
            var bodyTransform = _bodyTransform.Find("Body");
            if (bodyTransform != null)
            {
                // Continuing the example, the name anchor sits at y = 0.7 + 1.4 × 0.7 = 1.68 and z
                // = -1.0, which is 70% of the mesh height above the bounds center. Its x is taken
                // from Dp_OriginalPoint, placed just above.
                Dp_Name.position = new Vector3(Dp_OriginalPoint.position.x, pos.y + bounds.size.y * 0.7f, pos.z);
                Dp_Name.rotation = Quaternion.LookRotation(bodyTransform.forward);
            }
            else
            {
                Object.Destroy(Dp_Name.gameObject);
                Dp_Name = null;
            }
        }

        if (Dp_Light_FL != null)
        {
            Transform d_Light_FL = _bodyTransform.Find("D_Light_FL");
            if (d_Light_FL != null)
            {
                Dp_Light_FL.position = d_Light_FL.position;
                Dp_Light_FL.rotation = Quaternion.LookRotation(d_Light_FL.forward);
            }
            else
            {
                Object.Destroy(Dp_Light_FL.gameObject);
                Dp_Light_FL = null;
            }
        }
        if (Dp_Light_FR != null)
        {
            Transform d_Light_FR = _bodyTransform.Find("D_Light_FR");
            if (d_Light_FR != null)
            {
                Dp_Light_FR.position = d_Light_FR.position;
                Dp_Light_FR.rotation = Quaternion.LookRotation(d_Light_FR.forward);
            }
            else
            {
                Object.Destroy(Dp_Light_FR.gameObject);
                Dp_Light_FR = null;
            }
        }
        if (Dp_Light_RL != null)
        {
            Transform d_Light_RL = _bodyTransform.Find("D_Light_RL");
            if (d_Light_RL != null)
            {
                Dp_Light_RL.position = d_Light_RL.position;
                Dp_Light_RL.rotation = Quaternion.LookRotation(d_Light_RL.forward);
            }
            else
            {
                Object.Destroy(Dp_Light_RL.gameObject);
                Dp_Light_RL = null;
            }
        }
        if (Dp_Light_RR != null)
        {
            Transform d_Light_RR = _bodyTransform.Find("D_Light_RR");
            if (d_Light_RR != null)
            {
                Dp_Light_RR.position = d_Light_RR.position;
                Dp_Light_RR.rotation = Quaternion.LookRotation(d_Light_RR.forward);
            }
            else
            {
                Object.Destroy(Dp_Light_RR.gameObject);
                Dp_Light_RR = null;
            }
        }

        if (Dp_Wheel_FL != null)
        {
            Transform d_Wheel_FL = _bodyTransform.Find("D_Wheel_FL");
            if (d_Wheel_FL != null)
            {
                Dp_Wheel_FL.position = d_Wheel_FL.position;
                Dp_Wheel_FL.rotation = Quaternion.LookRotation(d_Wheel_FL.forward);
            }
            else
            {
                Object.Destroy(Dp_Wheel_FL.gameObject);
                Dp_Wheel_FL = null;
            }
        }
        if (Dp_Wheel_FR != null)
        {

            Transform d_Wheel_FR = _bodyTransform.Find("D_Wheel_FR");
            if (d_Wheel_FR != null)
            {
                Dp_Wheel_FR.position = d_Wheel_FR.position;
                Dp_Wheel_FR.rotation = Quaternion.LookRotation(d_Wheel_FR.forward);
            }
            else
            {
                Object.Destroy(Dp_Wheel_FR.gameObject);
                Dp_Wheel_FR = null;
            }
        }
        if (Dp_Wheel_RL != null)
        {
            Transform d_Wheel_RL = _bodyTransform.Find("D_Wheel_RL");
            if (d_Wheel_RL != null)
            {
                Dp_Wheel_RL.position = d_Wheel_RL.position;
                Dp_Wheel_RL.rotation = Quaternion.LookRotation(d_Wheel_RL.forward);
            }
            else
            {
                Object.Destroy(Dp_Wheel_RL.gameObject);
                Dp_Wheel_RL = null;
            }
        }
        // The bare if (Dp_Wheel_RR) form uses Unity's Object truth test. It is false for null and
        // for destroyed objects, so it matches the != null tests above.
        if (Dp_Wheel_RR)
        {
            Transform d_Wheel_RR = _bodyTransform.Find("D_Wheel_RR");
            if (d_Wheel_RR != null)
            {
                Dp_Wheel_RR.position = d_Wheel_RR.position;
                Dp_Wheel_RR.rotation = Quaternion.LookRotation(d_Wheel_RR.forward);
            }
            else
            {
                Object.Destroy(Dp_Wheel_RR.gameObject);
                Dp_Wheel_RR = null;
            }
        }

        if (Dp_Tail_Gas_01)
        {
            Transform d_Tail_Gas_01 = _bodyTransform.Find("D_Tail_Gas_01");
            if (d_Tail_Gas_01 != null)
            {
                Dp_Tail_Gas_01.position = d_Tail_Gas_01.position;
                Dp_Tail_Gas_01.rotation = Quaternion.LookRotation(d_Tail_Gas_01.forward);
            }
            else
            {
                Object.Destroy(Dp_Tail_Gas_01.gameObject);
                Dp_Tail_Gas_01 = null;
            }
        }
        if (Dp_Tail_Gas_02)
        {
            Transform d_Tail_Gas_02 = _bodyTransform.Find("D_Tail_Gas_02");
            if (d_Tail_Gas_02 != null)
            {
                Dp_Tail_Gas_02.position = d_Tail_Gas_02.position;
                Dp_Tail_Gas_02.rotation = Quaternion.LookRotation(d_Tail_Gas_02.forward);
            }
            else
            {
                Object.Destroy(Dp_Tail_Gas_02.gameObject);
                Dp_Tail_Gas_02 = null;
            }
        }
        if (Dp_Tail_Gas_03)
        {
            Transform d_Tail_Gas_03 = _bodyTransform.Find("D_Tail_Gas_03");
            if (d_Tail_Gas_03 != null)
            {
                Dp_Tail_Gas_03.position = d_Tail_Gas_03.position;
                Dp_Tail_Gas_03.rotation = Quaternion.LookRotation(d_Tail_Gas_03.forward);
            }
            else
            {
                Object.Destroy(Dp_Tail_Gas_03.gameObject);
                Dp_Tail_Gas_03 = null;
            }
        }
        if (Dp_Tail_Gas_04)
        {
            Transform d_Tail_Gas_04 = _bodyTransform.Find("D_Tail_Gas_04");
            if (d_Tail_Gas_04 != null)
            {
                Dp_Tail_Gas_04.position = d_Tail_Gas_04.position;
                Dp_Tail_Gas_04.rotation = Quaternion.LookRotation(d_Tail_Gas_04.forward);
            }
            else
            {
                Object.Destroy(Dp_Tail_Gas_04.gameObject);
                Dp_Tail_Gas_04 = null;
            }
        }

        if (Dp_GasLight_01)
        {
            Transform d_GasLight_01 = _bodyTransform.Find("D_GasLight_01");
            if (d_GasLight_01 != null)
            {
                Dp_GasLight_01.position = d_GasLight_01.position;
                Dp_GasLight_01.rotation = Quaternion.LookRotation(d_GasLight_01.forward);
            }
            else
            {
                Object.Destroy(Dp_GasLight_01.gameObject);
                Dp_GasLight_01 = null;
            }
        }

        if (Dp_Front)
        {
            Transform d_Front = _bodyTransform.Find("D_Front");
            if (d_Front != null)
            {
                Dp_Front.position = d_Front.position;
                Dp_Front.rotation = Quaternion.LookRotation(d_Front.forward);
            }
            else
            {
                Object.Destroy(Dp_Front.gameObject);
                Dp_Front = null;
            }
        }
        
        if (Dp_Rear)
        {
            Transform d_Rear = _bodyTransform.Find("D_Rear");
            if (d_Rear != null)
            {
                Dp_Rear.position = d_Rear.position;
                Dp_Rear.rotation = Quaternion.LookRotation(d_Rear.forward);
            }
            else
            {
                Object.Destroy(Dp_Rear.gameObject);
                Dp_Rear = null;
            }
        }
        
        if (Dp_Left)
        {
            Transform d_Left = _bodyTransform.Find("D_Left");
            if (d_Left != null)
            {
                Dp_Left.position = d_Left.position;
                Dp_Left.rotation = Quaternion.LookRotation(d_Left.forward);
            }
            else
            {
                Object.Destroy(Dp_Left.gameObject);
                Dp_Left = null;
            }
        }
        if (Dp_Right)
        {
            Transform d_Right = _bodyTransform.Find("D_Right");
            if (d_Right != null)
            {
                Dp_Right.position = d_Right.position;
                Dp_Right.rotation = Quaternion.LookRotation(d_Right.forward);
            }
            else
            {
                Object.Destroy(Dp_Right.gameObject);
                Dp_Right = null;
            }
        }
    
        
    }

    /// <summary>
    /// Makes the set of EffectRoot anchors match the body's D_ points. For each point present, it
    /// reuses or creates a same-named EffectRoot child and stores it in the field. For each point
    /// missing, it destroys the EffectRoot child but leaves the field. Positions are set only by
    /// the final call below.
    /// </summary>
    private void CreateDummyPoint()
    {
        if (_bodyTransform.Find("Body") != null)
        {
            // The name and origin anchors depend on the body having a Body child, not on any D_
            // point.
            Dp_Name = _effectRoot.Find("D_Name");
            if (Dp_Name == null)
            {
                Dp_Name = Utility.Instance.CreateGameObject(_effectRoot, "D_Name").transform;
            }
            Dp_OriginalPoint = _effectRoot.Find("D_OriginalPoint");
            if (Dp_OriginalPoint == null)
            {
                Dp_OriginalPoint = Utility.Instance.CreateGameObject(_effectRoot, "D_OriginalPoint").transform;
            }
        }
        else
        {
            Transform dpName = _effectRoot.Find("D_Name");
            if (dpName != null)
            {
                // Destroy is deferred to the end of the frame, so a field still holding this
                // object stays non-null during the UpdateEffectDummyPoints call at the end. That
                // call finds no source point and nulls it.
                Object.Destroy(dpName.gameObject);
            }

            Transform dpOriginalPoint = _effectRoot.Find("D_OriginalPoint");
            if (dpOriginalPoint != null)
            {
                Object.Destroy(dpOriginalPoint.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Light_FL") != null)
        {
            Dp_Light_FL = _effectRoot.Find("D_Light_FL");
            if (Dp_Light_FL == null)
            {
                Dp_Light_FL = Utility.Instance.CreateGameObject(_effectRoot, "D_Light_FL").transform;
            }
        }
        else
        {
            Transform dpLightFL = _effectRoot.Find("D_Light_FL");
            if (dpLightFL != null)
            {
                Object.Destroy(dpLightFL.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Light_FR") != null)
        {
            Dp_Light_FR = _effectRoot.Find("D_Light_FR");
            if (Dp_Light_FR == null)
            {
                Dp_Light_FR = Utility.Instance.CreateGameObject(_effectRoot, "D_Light_FR").transform;
            }
        }
        else
        {
            Transform dpLightFR = _effectRoot.Find("D_Light_FR");
            if (dpLightFR != null)
            {
                Object.Destroy(dpLightFR.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Light_RL") != null)
        {
            Dp_Light_RL = _effectRoot.Find("D_Light_RL");
            if (Dp_Light_RL == null)
            {
                Dp_Light_RL = Utility.Instance.CreateGameObject(_effectRoot, "D_Light_RL").transform;
            }
        }
        else
        {
            Transform dpLightRL = _effectRoot.Find("D_Light_RL");
            if (dpLightRL != null)
            {
                Object.Destroy(dpLightRL.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Light_RR") != null)
        {
            Dp_Light_RR = _effectRoot.Find("D_Light_RR");
            if (Dp_Light_RR == null)
            {
                Dp_Light_RR = Utility.Instance.CreateGameObject(_effectRoot, "D_Light_RR").transform;
            }
        }
        else
        {
            Transform dpLightRR = _effectRoot.Find("D_Light_RR");
            if (dpLightRR != null)
            {
                Object.Destroy(dpLightRR.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Wheel_FL") != null)
        {
            Dp_Wheel_FL = _effectRoot.Find("D_Wheel_FL");
            if (Dp_Wheel_FL == null)
            {
                Dp_Wheel_FL = Utility.Instance.CreateGameObject(_effectRoot, "D_Wheel_FL").transform;
            }
        }
        else
        {
            Transform dpWheelFL = _effectRoot.Find("D_Wheel_FL");
            if (dpWheelFL != null)
            {
                Object.Destroy(dpWheelFL.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Wheel_FR") != null)
        {
            Dp_Wheel_FR = _effectRoot.Find("D_Wheel_FR");
            if (Dp_Wheel_FR == null)
            {
                Dp_Wheel_FR = Utility.Instance.CreateGameObject(_effectRoot, "D_Wheel_FR").transform;
            }
        }
        else
        {
            Transform dpWheelFR = _effectRoot.Find("D_Wheel_FR");
            if (dpWheelFR != null)
            {
                Object.Destroy(dpWheelFR.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Wheel_RL") != null)
        {
            Dp_Wheel_RL = _effectRoot.Find("D_Wheel_RL");
            if (Dp_Wheel_RL == null)
            {
                Dp_Wheel_RL = Utility.Instance.CreateGameObject(_effectRoot, "D_Wheel_RL").transform;
            }
        }
        else
        {
            Transform dpWheelRL = _effectRoot.Find("D_Wheel_RL");
            if (dpWheelRL != null)
            {
                Object.Destroy(dpWheelRL.gameObject);
            }
        }

        if (_bodyTransform.Find("D_Wheel_RR") != null)
        {
            Dp_Wheel_RR = _effectRoot.Find("D_Wheel_RR");
            if (Dp_Wheel_RR == null)
            {
                Dp_Wheel_RR = Utility.Instance.CreateGameObject(_effectRoot, "D_Wheel_RR").transform;
            }
        }
        else
        {
            Transform dpWheelRR = _effectRoot.Find("D_Wheel_RR");
            if (dpWheelRR != null)
            {
                Object.Destroy(dpWheelRR.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Tail_Gas_01") != null)
        {
            Dp_Tail_Gas_01 = _effectRoot.Find("D_Tail_Gas_01");
            if (Dp_Tail_Gas_01 == null)
            {
                Dp_Tail_Gas_01 = Utility.Instance.CreateGameObject(_effectRoot, "D_Tail_Gas_01").transform;
            }
        }
        else
        {
            Transform dpTail_Gas_01 = _effectRoot.Find("D_Tail_Gas_01");
            if (dpTail_Gas_01 != null)
            {
                Object.Destroy(dpTail_Gas_01.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Tail_Gas_02") != null)
        {
            Dp_Tail_Gas_02 = _effectRoot.Find("D_Tail_Gas_02");
            if (Dp_Tail_Gas_02 == null)
            {
                Dp_Tail_Gas_02 = Utility.Instance.CreateGameObject(_effectRoot, "D_Tail_Gas_02").transform;
            }
        }
        else
        {
            Transform dpTail_Gas_02 = _effectRoot.Find("D_Tail_Gas_02");
            if (dpTail_Gas_02 != null)
            {
                Object.Destroy(dpTail_Gas_02.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Tail_Gas_03") != null)
        {
            Dp_Tail_Gas_03 = _effectRoot.Find("D_Tail_Gas_03");
            if (Dp_Tail_Gas_03 == null)
            {
                Dp_Tail_Gas_03 = Utility.Instance.CreateGameObject(_effectRoot, "D_Tail_Gas_03").transform;
            }
        }
        else
        {
            Transform dpTail_Gas_03 = _effectRoot.Find("D_Tail_Gas_03");
            if (dpTail_Gas_03 != null)
            {
                Object.Destroy(dpTail_Gas_03.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Tail_Gas_04") != null)
        {
            Dp_Tail_Gas_04 = _effectRoot.Find("D_Tail_Gas_04");
            if (Dp_Tail_Gas_04 == null)
            {
                Dp_Tail_Gas_04 = Utility.Instance.CreateGameObject(_effectRoot, "D_Tail_Gas_04").transform;
            }
        }
        else
        {
            Transform dpTail_Gas_04 = _effectRoot.Find("D_Tail_Gas_04");
            if (dpTail_Gas_04 != null)
            {
                Object.Destroy(dpTail_Gas_04.gameObject);
            }
        }
        if (_bodyTransform.Find("D_GasLight_01") != null)
        {
            Dp_GasLight_01 = _effectRoot.Find("D_GasLight_01");
            if (Dp_GasLight_01 == null)
            {
                Dp_GasLight_01 = Utility.Instance.CreateGameObject(_effectRoot, "D_GasLight_01").transform;
            }
        }
        else
        {
            Transform dpGasLight_01 = _effectRoot.Find("D_GasLight_01");
            if (dpGasLight_01 != null)
            {
                Object.Destroy(dpGasLight_01.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Front") != null)
        {
            Dp_Front = _effectRoot.Find("D_Front");
            if (Dp_Front == null)
            {
                Dp_Front = Utility.Instance.CreateGameObject(_effectRoot, "D_Front").transform;
            }
        }
        else
        {
            Transform dp_Front = _effectRoot.Find("D_Front");
            if (dp_Front != null)
            {
                Object.Destroy(dp_Front.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Rear") != null)
        {
            Dp_Rear = _effectRoot.Find("D_Rear");
            if (Dp_Rear == null)
            {
                Dp_Rear = Utility.Instance.CreateGameObject(_effectRoot, "D_Rear").transform;
            }
        }
        else
        {
            Transform dp_Rear = _effectRoot.Find("D_Rear");
            if (dp_Rear != null)
            {
                Object.Destroy(dp_Rear.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Left") != null)
        {
            Dp_Left = _effectRoot.Find("D_Left");
            if (Dp_Left == null)
            {
                Dp_Left = Utility.Instance.CreateGameObject(_effectRoot, "D_Left").transform;
            }
        }
        else
        {
            Transform dp_Left = _effectRoot.Find("D_Left");
            if (dp_Left != null)
            {
                Object.Destroy(dp_Left.gameObject);
            }
        }
        if (_bodyTransform.Find("D_Right") != null)
        {
            Dp_Right = _effectRoot.Find("D_Right");
            if (Dp_Right == null)
            {
                Dp_Right = Utility.Instance.CreateGameObject(_effectRoot, "D_Right").transform;
            }
        }
        else
        {
            Transform dp_Right = _effectRoot.Find("D_Right");
            if (dp_Right != null)
            {
                Object.Destroy(dp_Right.gameObject);
            }
        }
        // Positions the anchors found or created above and clears the fields of those removed.
        UpdateEffectDummyPoints();
    }

    /// <summary>
    /// Clones the body's wheel template onto four holders placed at the D_Wheel points. Front
    /// holders sit under SteerLeft and SteerRight pivots at the front wheel points; rear holders
    /// sit directly under WheelMeshs. A holder that already has a child named Wheel gets no new
    /// copy.
    /// </summary>
    private void CreateWheels()
    {
        Transform wheel = _bodyTransform.Find("Wheel");
        Transform wheel1 = _bodyTransform.Find("Wheel1");
        // Rear wheels use Wheel1 when the body has one, otherwise the same template as the front.
        // Example: a body with only Wheel gives four copies of it.
        if (wheel1 == null)
        {
            wheel1 = wheel;
        }

        // A fresh array on every call, so slots for wheel points the body lacks stay null even if
        // a holder remains from an earlier body.
        WheelObjs = new Transform[4];
        if (wheel != null)
        {
            if (_bodyTransform.Find("D_Wheel_FL") != null)
            {
                Transform steerLeft = _wheelMeshs.Find("SteerLeft");
                if (steerLeft == null)
                {
                    steerLeft = new GameObject("SteerLeft").transform;
                    steerLeft.parent = _wheelMeshs;
                }
                steerLeft.position = _bodyTransform.Find("D_Wheel_FL").position;
                steerLeft.rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Wheel_FL").forward);
                WheelObjs[0] = steerLeft.Find("FrontLeft");
                if (WheelObjs[0] == null)
                {
                    WheelObjs[0] = Utility.Instance.CreateGameObject(steerLeft, "FrontLeft").transform;
                }
                if (WheelObjs[0].Find("Wheel") == null)
                {
                    var w1 = Object.Instantiate(wheel.gameObject) as GameObject;
                    w1.name = w1.name.Replace("(Clone)", "");
                    w1.transform.parent = WheelObjs[0];
                    w1.transform.localPosition = Vector3.zero;
                    w1.transform.localRotation = Quaternion.identity;
                }
            }

            if (_bodyTransform.Find("D_Wheel_FR") != null)
            {
                Transform steerRight = _wheelMeshs.Find("SteerRight");
                if (steerRight == null)
                {
                    steerRight = new GameObject("SteerRight").transform;
                    steerRight.parent = _wheelMeshs;
                }
                steerRight.position = _bodyTransform.Find("D_Wheel_FR").position;
                steerRight.rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Wheel_FR").forward);
                WheelObjs[1] = steerRight.Find("FrontRight");
                if (WheelObjs[1] == null)
                {
                    WheelObjs[1] = Utility.Instance.CreateGameObject(steerRight, "FrontRight").transform;
                }
                if (WheelObjs[1].Find("Wheel") == null)
                {
                    var w2 = Object.Instantiate(wheel.gameObject) as GameObject;
                    w2.name = w2.name.Replace("(Clone)", "");
                    w2.transform.parent = WheelObjs[1];
                    w2.transform.localPosition = Vector3.zero;
                    // Right-side copies are turned 180° about y relative to the left-side ones, so
                    // one template serves both sides.
                    w2.transform.localEulerAngles = new Vector3(0, 180, 0);
                }
            }

            if (_bodyTransform.Find("D_Wheel_RL") != null)
            {
                WheelObjs[2] = _wheelMeshs.Find("RearLeft");
                if (WheelObjs[2] == null)
                {
                    WheelObjs[2] = new GameObject("RearLeft").transform;
                    WheelObjs[2].parent = _wheelMeshs;
                }
                WheelObjs[2].position = _bodyTransform.Find("D_Wheel_RL").position;
                WheelObjs[2].rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Wheel_RL").forward);

                if (WheelObjs[2].Find("Wheel") == null)
                {
                    var w3 = Object.Instantiate(wheel1.gameObject) as GameObject;
                    w3.name = w3.name.Replace("(Clone)", "");
                    w3.transform.parent = WheelObjs[2];
                    w3.transform.localPosition = Vector3.zero;
                    w3.transform.localRotation = Quaternion.identity;
                }
            }

            if (_bodyTransform.Find("D_Wheel_RR") != null)
            {
                WheelObjs[3] = _wheelMeshs.Find("RearRight");
                if (WheelObjs[3] == null)
                {
                    WheelObjs[3] = new GameObject("RearRight").transform;
                    WheelObjs[3].parent = _wheelMeshs;
                }
                WheelObjs[3].position = _bodyTransform.Find("D_Wheel_RR").position;
                WheelObjs[3].rotation = Quaternion.LookRotation(_bodyTransform.Find("D_Wheel_RR").forward);

                if (WheelObjs[3].Find("Wheel") == null)
                {
                    var w4 = Object.Instantiate(wheel1.gameObject) as GameObject;
                    w4.name = w4.name.Replace("(Clone)", "");
                    w4.transform.parent = WheelObjs[3];
                    w4.transform.localPosition = Vector3.zero;
                    w4.transform.localEulerAngles = new Vector3(0, 180, 0);
                }

            }

            // Templates are hidden only after copying. Instantiate copies the active state, so
            // hiding them first would make the wheels inactive too. Once hidden, the decal
            // methods' GetComponentsInChildren skips them.
            wheel.gameObject.SetActive(false);
            if (wheel1 != wheel)
            {
                wheel1.gameObject.SetActive(false);
            }
        }
        else
        {
            // Without a Wheel template, no holders are made and all four slots stay null.
            Logger.Error("There is no wheel", "");
        }
    }

    private void InitPaintDecal(Object obj)
    {
        // A null load result leaves the decals as they are. A loaded object that is not a
        // Texture2D becomes null through the as cast, so it clears the decal like an empty name
        // does.
        if (obj == null)
        {
            return;
        }
        var tex = obj as Texture2D;
        foreach (var r in CarTransform.Find("BodyMesh").gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            var materials = r.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains("_out"))
                {
                    materials[i].SetTexture("_Decal", tex);
                }
            }
        }
    }

    private void Start()
    {
        // Unity calls Start once before the first Update, and _car from Init is needed here.
        // Assembly starts only when the car has Info with a non-empty CarDataName. Otherwise
        // errors are logged and the completion callback is never called.
        CarTransform = transform;
        if (_car.Info != null && !string.IsNullOrEmpty(_car.Info.Setting.CarDataName))
        {
            Assemble();
        }
        else
        {
            Logger.Error(String.Format("CarData is undefined! {0}", _car.Info != null ? _car.Info.Setting.CarDataName : null), "");
            if (_car.Info != null)
            {
                Logger.Error(_car.Info.Setting.CarDataName, "");
            }
        }
    }

    private void Update()
    {
        // These forwarding hooks do nothing when no handler is set.
        if (UpdateEventHander != null)
            UpdateEventHander();
    }

    private void OnGUI()
    {
        if (OnGUIEventHander != null)
            OnGUIEventHander();
    }

    private void OnAnimatorMove()
    {
        // If an Animator sits on this GameObject, Unity leaves root motion to this method once it
        // is defined. So with no handler set, root motion is not applied.
        if (AnimatorMoveEventHander != null)
            AnimatorMoveEventHander();
    }

    /// <summary>
    /// Receives animation events set on clips. It forwards the clip name to _car.Animator and
    /// ignores the event when that is null.
    /// </summary>
    public void OnAnimEvent(string clipName)
    {
        if (_car.Animator != null)
        {
            _car.Animator.OnAnimEvent(clipName);
        }
    }
}
