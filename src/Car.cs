/*
 * Builds and runs one racing car. Create places or reuses a GameObject named by GUID under a root
 * and attaches a CarObject. Once CarObject.Init calls back, it hooks per-frame updates and may
 * build lights, particle effects, sounds and an animator controller. Finish then makes the motion,
 * sense and animator helpers and reports completion a frame later. Shared state lives in Info (a
 * copied setting, rig input and status) and in the Effects dictionary keyed by FX data names,
 * which the Toggle methods use to play or stop effects. Start and Stop set motor and brake input
 * and gate OnObjectUpdate, which runs sensing, skidmark idling and the timed body change started
 * by StartChangeBody.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Car
{
    /// <summary>
    /// Name of the GameObject that Create looks for under the root, or gives to the one it makes.
    /// </summary>
    public string GUID;

    /// <summary>
    /// Create gives this its own copy of the passed CarSetting, so later edits to the caller's
    /// setting do not reach this car.
    /// </summary>
    public CarInfo Info;
    public CarObject CarObj;
    /// <summary>
    /// Made in Finish only when the setting has HasAnim; otherwise it stays null, and Start checks
    /// for that.
    /// </summary>
    public CarAnimator Animator;
    /// <summary>
    /// Motion and Sense are made in Finish; until then OnObjectUpdate skips Sense because it is
    /// null.
    /// </summary>
    public CarMotion Motion;
    public CarSense Sense;

    // external
    public Rigidbody RigidbodyCom;
    public CarEventListener EventListener = new CarEventListener();
    public AudioManager AudioMgr = new AudioManager();
    public List<AudioSource> AudioSourceList = new List<AudioSource>();

    /// <summary>
    /// Null until CreateEffect runs, so every effect method returns early on null. Keys are FX data
    /// names, except the turn lights, which are stored under the turn-light name with "Left" or
    /// "Right" appended.
    /// </summary>
    public Dictionary<string, Effect> Effects;
    /// <summary>
    /// Set only when a skidmark data name is configured; ToggleTyreSkidmark and OnObjectUpdate skip
    /// it when null.
    /// </summary>
    public FxTyreSkidmark Effect_TyreSkidmark;
    public enum TurnResult:int
    {
        Bad = 0,
        Good,
        Perfect,
        /// <summary>
        /// MAX takes the value 3, the count of the values before it.
        /// </summary>
        MAX,
    }


    /// <summary>
    /// Set by Start and cleared by Stop; while false, OnObjectUpdate does nothing, which also
    /// pauses the body-change timeline.
    /// </summary>
    public bool IsStart;
    public bool IsCreated;
    /// <summary>
    /// Stored by Create and invoked by Finish one frame after the helpers are built, or by Create's
    /// catch block on failure.
    /// </summary>
    public Action _onCompleted;
    #region FX Car Change
    /// <summary>
    /// Seconds added up from Time.deltaTime since StartChangeBody, checked against the three step
    /// thresholds below.
    /// </summary>
    private float _fxChangeCarDeltaTime;
    
    private float _fxChangeCar_Step1 = 0.67f;
    /// <summary>
    /// The step flags start true, so FxChangeCarUpdate returns at once until StartChangeBody clears
    /// all three.
    /// </summary>
    private bool _step1 = true;
    private float _fxChangeCar_Step2 = 0.9f;
    private bool _step2 = true;
    /// <summary>
    /// Passed to CarObj.ChangeBody at step two; an empty name skips the swap while the effect still
    /// plays and stops.
    /// </summary>
    private string _changeToCar = "";
    private bool _step3 = true;
    /// <summary>
    /// Seconds after StartChangeBody at which the change effect is stopped, the third and last
    /// step.
    /// </summary>
    private float _fxDuration = 5;
    #endregion

    public void Create(string guid, CarSetting setting, Transform root, Vector3 position, Vector3 direction, Action onCompleted)
    {
        try
        {
            GUID = guid;

            Info = new CarInfo();
            Info.Setting = new CarSetting(setting);

            _onCompleted = onCompleted;

            // Reset runs on the fresh CarInfo before any scene object exists, so rig input and
            // status start cleared.
            Reset();

            Transform tsCar = null;
            // An existing child named GUID is reused; otherwise a new GameObject is made. If root
            // is null, the object sits at the scene root and the position below acts as world
            // space.
            if (root != null && root.childCount > 0 && root.Find(GUID) != null)
                tsCar = root.Find(GUID);
            else
                tsCar = new GameObject(GUID).transform;

            tsCar.parent = root;
            tsCar.transform.localPosition = position;
            tsCar.transform.localRotation = Quaternion.LookRotation(direction);

            // CarObject is fetched before adding, so a reused object does not get a second
            // component.
            if (tsCar.GetComponent<CarObject>() != null)
                CarObj = tsCar.GetComponent<CarObject>();
            else
                CarObj = tsCar.gameObject.AddComponent<CarObject>();
            // Everything from here on runs in CarObject's Init callback, so whether the car
            // completes depends on CarObj calling it.
            CarObj.Init(this, () => 
                {
                    CarObj.UpdateEventHander += OnObjectUpdate;
                    CarObj.OnGUIEventHander += OnObjectGUI;
                    // Physics, effects, sounds and the animator are set up only when IsCreated is
                    // true and the car data name starts with "Car"; otherwise Finish runs without
                    // them and Effects stays null.
                    if (!IsCreated || !Info.Setting.CarDataName.StartsWith("Car"))
                    {
                        Finish();
                    }
                    else
                    {
                        if (Info.Setting.HasPhysic)
                            CreatePhysic();
                        CreateEffect();
                        CreateSoundEffect();

                        if (Info.Setting.HasAnim)
                        {
                            // The Animator component is added if missing. A controller is loaded
                            // only when none is assigned; an assigned one goes straight to Finish.
                            var am = CarObj.GetComponent<UnityEngine.Animator>();
                            if (am == null)
                                am = CarObj.gameObject.AddComponent<UnityEngine.Animator>();
                            if (am.runtimeAnimatorController == null)
                            {
                                new CreateAnimCtrllerTask(Info.Setting.AnimCtrllerDataName, am, () => 
                                    {
                                        // After the controller arrives, Finish waits one more
                                        // frame; the car is recovered from ar.Param, which holds
                                        // this instance.
                                        Utility.Instance.WaitForFrames(1, ar => 
                                            {
                                                ((Car)ar.Param).Finish();
                                            }, this);
                                    });
                            }
                            else
                                Finish();
                        }
                        else
                            Finish();
                    }
                });
        }
        catch (Exception e)
        {
            // Exceptions thrown inside the Init callback reach this block only if Init runs the
            // callback before it returns.
            UnityEngine.Debug.LogWarning("Car.Create e : " + e);
            // IsCreated stays false, so the caller sees the failure
            if (onCompleted != null)
                onCompleted();
        }
    }

    /// <summary>
    /// Clears rig input and status. Create calls it before building the object, so it relies on
    /// Info being set.
    /// </summary>
    public virtual void Reset()
    {
        Info.RigInput.Reset();
        Info.Status.Reset();
    }
    public virtual void Start()
    {
        IsStart = true;

        // Only one light is played at start: the front light when the status is reversed,
        // otherwise the brake light.
        if(Effects != null)
        {
            if (Info.Status.Reverse)
            {
                if (Effects.ContainsKey(Info.Setting.FX.FrontLightDataName))
                    Effects[Info.Setting.FX.FrontLightDataName].Play();
            }
            else
            {
                if (Effects.ContainsKey(Info.Setting.FX.BrakeLightDataName))
                    Effects[Info.Setting.FX.BrakeLightDataName].Play();
            }
        }


        // The car's horizontal position starts at its lane index.
        Info.Status.HorizontalPosition = Info.Status.LaneIndex;

        // Full motor and no brake; Stop sets these back to 0 and 1.
        Info.RigInput.Motor = 1f;
        Info.RigInput.Brake = 0f;
        
        // Clears the animator pose: no turn, drift exited, and all roll values reset.
        if (Animator!=null)
        {
            Animator.Turn(0);
            Animator.DriftExit();
			Animator.RollUp(false);
			Animator.RollFront(0);
			Animator.RollBack(0);
        }
    }
    public virtual void Stop()
    {
        IsStart = false;
        Info.RigInput.Motor = 0f;
        Info.RigInput.Brake = 1f;
    }
    /// <summary>
    /// Unity removes the object at the end of the frame; the references this Car holds, such as
    /// CarObj and Effects, are left set.
    /// </summary>
    public void Destory()
    {
        if (CarObj != null)
            UnityEngine.Object.Destroy(CarObj.gameObject);	
    }
    public void ToggleCollision(bool on)
    {
        // The BoxCollider is expected on the parent of the body mesh object. IgnoreCol holds the
        // inverse, so the status matches the collider state.
        CarObj.BodyMeshRenderObj.parent.GetComponent<BoxCollider>().enabled = on;
        Info.Status.AttrBuff.IgnoreCol = !on;
    }
    public void ToggleBuffInvincible(bool on)
    {
        // The buff flag is set even when no effects exist; only the visual part depends on
        // Effects.
        Info.Status.AttrBuff.Invincible = on;

        if (Effects == null)
            return;

        if (on)
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.InvincibleDataName) && Effects.ContainsKey(Info.Setting.FX.InvincibleDataName))
                Effects[Info.Setting.FX.InvincibleDataName].Play();
        }
        else
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.InvincibleDataName) && Effects.ContainsKey(Info.Setting.FX.InvincibleDataName))
                Effects[Info.Setting.FX.InvincibleDataName].Stop();
        }
    }
    public void ToggleCCTVCamera(bool on)
    {
        if(Info.Status.CurRacewayObj != null)
        {
            var followTrans = on ? CarObj.CarTransform : null;

            // Skipped when the status has no current raceway object. When on, the block gets the
            // car's transform to follow; when off, it gets null.
            Info.Status.CurRacewayObj.ParentBlock.ToggleCCTVCamera(Info.Status.LaneIndex, on, followTrans);
        }
    }
    public void ToggleFrontLight(bool on)
    {
        if (Effects == null)
            return;

        if (on)
        {
            // Front-light play and stop act only on a key that CreateEffect registered; a missing
            // entry is ignored.
            if (!string.IsNullOrEmpty(Info.Setting.FX.FrontLightDataName) && Effects.ContainsKey(Info.Setting.FX.FrontLightDataName))
                Effects[Info.Setting.FX.FrontLightDataName].Play();
        }
        else
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.FrontLightDataName) && Effects.ContainsKey(Info.Setting.FX.FrontLightDataName))
                Effects[Info.Setting.FX.FrontLightDataName].Stop();
        }
    }
    public void ToggleBrakeLight(bool on)
    {
        if (Effects == null)
            return;

        if (on)
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.BrakeLightDataName) && Effects.ContainsKey(Info.Setting.FX.BrakeLightDataName))
                Effects[Info.Setting.FX.BrakeLightDataName].Play();
        }
        else
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.BrakeLightDataName) && Effects.ContainsKey(Info.Setting.FX.BrakeLightDataName))
                Effects[Info.Setting.FX.BrakeLightDataName].Stop();
        }
    }
    public void ToggleLeftTurnLight(bool light)
    {
        if (Effects == null)
            return;

        if (light)
        {
            // The key matches the suffixed one from CreateEffect: a turn-light name "Blink" gives
            // the key "BlinkLeft".
            if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName + "Left") && Effects.ContainsKey(Info.Setting.FX.TurnLightDataName + "Left"))
                Effects[Info.Setting.FX.TurnLightDataName + "Left"].Play();
        }
        else
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName + "Left") && Effects.ContainsKey(Info.Setting.FX.TurnLightDataName + "Left"))
                Effects[Info.Setting.FX.TurnLightDataName + "Left"].Stop();
        }
    }
    public void ToggleRightTurnLight(bool light)
    {
        if (Effects == null)
            return;

        if (light)
        {
            // Same lookup with "Right", which CreateEffect attached to the rear-right light point.
            if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName + "Right") && Effects.ContainsKey(Info.Setting.FX.TurnLightDataName + "Right"))
                Effects[Info.Setting.FX.TurnLightDataName + "Right"].Play();
        }
        else
        {
            if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName + "Right") && Effects.ContainsKey(Info.Setting.FX.TurnLightDataName + "Right"))
                Effects[Info.Setting.FX.TurnLightDataName + "Right"].Stop();
        }
    }
    public void ToggleTyreSkidmark(bool on)
    {
        if (Effect_TyreSkidmark != null)
            Effect_TyreSkidmark.Switch(on);
    }


    public void StartChangeBody(string dataName)
    {
        _changeToCar = dataName;
        // reset && start
        _fxChangeCarDeltaTime = 0;
        // Clearing all three flags restarts the timeline from zero, even if a previous change was
        // still running.
        _step1 = _step2 = _step3 = false;
        
        if (Effects != null)
        {
            // The change effect must be registered. Without that key, OnObjectUpdate never
            // advances the timeline, so the body swap never happens.
            if (Effects.ContainsKey(Info.Setting.FX.CarChangeDataName))
                Effects[Info.Setting.FX.CarChangeDataName].Play();
        }
    }


    public void ReCreateFxVentFire()
    {
        // Returns when effects are not built yet or no vent-fire name is set.
        if(Effects == null || string.IsNullOrEmpty(Info.Setting.FX.VentFireDataName))
            return;

        if(Effects.ContainsKey(Info.Setting.FX.VentFireDataName))
        {
            // The old effect is destroyed and its key removed now, and the new one is added a
            // frame later, so lookups during that frame find no entry.
            Effects[Info.Setting.FX.VentFireDataName].Destory();
            Effects[Info.Setting.FX.VentFireDataName] = null;
            Effects.Remove(Info.Setting.FX.VentFireDataName);
        }

        Utility.Instance.WaitForFrames(1, ar =>
            {
                var car = (Car)ar.Param;

                if (!string.IsNullOrEmpty(Info.Setting.FX.VentFireDataName))
                {
                    var l = new List<Transform>();

                    // Null tail-gas points are skipped, so the effect gets between zero and four
                    // transforms.
                    if (CarObj.Dp_Tail_Gas_01 != null)
                        l.Add(CarObj.Dp_Tail_Gas_01);
                    if (CarObj.Dp_Tail_Gas_02 != null)
                        l.Add(CarObj.Dp_Tail_Gas_02);
                    if (CarObj.Dp_Tail_Gas_03 != null)
                        l.Add(CarObj.Dp_Tail_Gas_03);
                    if (CarObj.Dp_Tail_Gas_04 != null)
                        l.Add(CarObj.Dp_Tail_Gas_04);

                    var fx = new Effect(Info.Setting.FX.VentFireDataName, l, -1);
                    car.Effects[Info.Setting.FX.VentFireDataName] = fx;
                }
            }, this);
    }

    /// <summary>
    /// Needs a MeshFilter on the body mesh object and children named D_Wheel_FL and D_Wheel_RL
    /// under its parent; otherwise Find returns null and the access throws.
    /// </summary>
    private void CreatePhysic()
    {
        Mesh bodyMesh = CarObj.BodyMeshRenderObj.GetComponent<MeshFilter>().mesh;
        Bounds bounds = bodyMesh.bounds;
        float distanceFlZ = Mathf.Abs(CarObj.BodyMeshRenderObj.transform.parent.Find("D_Wheel_FL").localPosition.z);
        float distanceRlZ = Mathf.Abs(CarObj.BodyMeshRenderObj.transform.parent.Find("D_Wheel_RL").localPosition.z);
    }

    private void Finish()
    {
        try
        {
            // Helpers are built only after setup, since each takes this car and may read what
            // Create prepared.
            if (Info.Setting.HasAnim)
                Animator = new CarAnimator(this);
            Motion = new CarMotion(this);
            Sense = new CarSense(this);

            // An unknown layer name makes NameToLayer return -1, which is still passed on.
            if (!string.IsNullOrEmpty(Info.Setting.LayerName))
                Utility.Instance.SetLayer(CarObj.CarTransform.gameObject, LayerMask.NameToLayer(Info.Setting.LayerName));
            

            Utility.Instance.WaitForFrames(1, ar =>
            {
                var car = (Car)ar.Param;

                if (car._onCompleted != null)
                    car._onCompleted();
            }, this);
        }
        catch (Exception e)
        {
            // If anything above throws, the warning is logged and _onCompleted is not reached.
            UnityEngine.Debug.LogWarning("Car.Finish e : " + e);
        }
    }

    /// <summary>
    /// Holds the animator and the completion handler while the controller bundle loads. The task
    /// passes itself as the async state, so the loader's callback can find it again.
    /// </summary>
    private class CreateAnimCtrllerTask
    {
        private Action _completedHander;
        private UnityEngine.Animator _animCom;
        public CreateAnimCtrllerTask(string dataName, UnityEngine.Animator animCom, Action onCompleted)
        {
            _animCom = animCom;
            _completedHander = onCompleted;

            Root.Instance.AssetMgr.LoadBundleAsync(dataName, lor =>
                {
                    ((Car.CreateAnimCtrllerTask)lor.AsyncState).OnAnimCtrllerCreate(lor.Obj);
                }, this);
                
        }
        public void OnAnimCtrllerCreate(UnityEngine.Object obj)
        {
            // A null load result or a missing animator leaves the controller as it was, but the
            // handler still runs, so Finish is still called.
            if(obj != null && _animCom != null)
                _animCom.runtimeAnimatorController = (RuntimeAnimatorController)obj;
            if(_completedHander != null)
                _completedHander.Invoke();
        }
    }

    private void CreateEffect()
    {
        // Rebuilt from scratch on each call, which drops any earlier entries.
        Effects = new Dictionary<string, Effect>();

        if (!string.IsNullOrEmpty(Info.Setting.FX.FrontLightDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Light_FL);
            l.Add(CarObj.Dp_Light_FR);

            var fx = new Effect(Info.Setting.FX.FrontLightDataName, l, -1);
            Effects[Info.Setting.FX.FrontLightDataName] = fx;
        }

        if (!string.IsNullOrEmpty(Info.Setting.FX.BrakeLightDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Light_RL);
            l.Add(CarObj.Dp_Light_RR);

            var fx = new Effect(Info.Setting.FX.BrakeLightDataName, l, -1);
            Effects[Info.Setting.FX.BrakeLightDataName] = fx;
        }

        // The brake light and this one use the same rear light points. If both data names are
        // equal, this assignment replaces the brake-light entry.
        if (!string.IsNullOrEmpty(Info.Setting.FX.BrakeLightTrialDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Light_RL);
            l.Add(CarObj.Dp_Light_RR);

            var fx = new Effect(Info.Setting.FX.BrakeLightTrialDataName, l, -1);
            Effects[Info.Setting.FX.BrakeLightTrialDataName] = fx;
        }

        // Both turn lights load the same data name, the left at the rear-left point and the right
        // at the rear-right point, under suffixed keys.
        if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Light_RL);

            var fx = new Effect(Info.Setting.FX.TurnLightDataName, l, -1);
            Effects[Info.Setting.FX.TurnLightDataName + "Left"] = fx;
        }

        if (!string.IsNullOrEmpty(Info.Setting.FX.TurnLightDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Light_RR);

            var fx = new Effect(Info.Setting.FX.TurnLightDataName, l, -1);
            Effects[Info.Setting.FX.TurnLightDataName + "Right"] = fx;
        }

        if (!string.IsNullOrEmpty(Info.Setting.FX.TyreSkidmarksDataName))
        {
            // Skidmarks use their own type, set up from the wheel objects and wheel diameter, and
            // are not stored in Effects.
            Effect_TyreSkidmark = new FxTyreSkidmark();
            Effect_TyreSkidmark.Init(Info.Setting.FX.TyreSkidmarksDataName, null, CarObj.WheelObjs, Info.Setting.Attr.WheelDiameter);
        }

        if (!string.IsNullOrEmpty(Info.Setting.FX.TyreSmokeDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Wheel_FL);
            l.Add(CarObj.Dp_Wheel_FR);
            l.Add(CarObj.Dp_Wheel_RL);
            l.Add(CarObj.Dp_Wheel_RR);

            var fx = new Effect(Info.Setting.FX.TyreSmokeDataName, l, -1);
            Effects[Info.Setting.FX.TyreSmokeDataName] = fx;
        }


        if (!string.IsNullOrEmpty(Info.Setting.FX.InvincibleDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_Front);

            var fx = new Effect(Info.Setting.FX.InvincibleDataName, l, -1);
            Effects[Info.Setting.FX.InvincibleDataName] = fx;
        }

        if (!string.IsNullOrEmpty(Info.Setting.FX.CarChangeDataName))
        {
            var l = new List<Transform>();
            l.Add(CarObj.Dp_OriginalPoint);

            var fx = new Effect(Info.Setting.FX.CarChangeDataName, l, -1);
            Effects[Info.Setting.FX.CarChangeDataName] = fx;
        }

        // Vent fire is built last through ReCreateFxVentFire, so it enters Effects a frame after
        // the rest.
        ReCreateFxVentFire();
    }

    private void CreateSoundEffect()
    {
        if (!string.IsNullOrEmpty(Info.Setting.SFX.SkidDataName))
        {
            
            // Each clip is created on Dp_OriginalPoint, and its AudioSource is added to
            // AudioSourceList when the create callback runs.
            AudioMgr.CreateAudio(Info.Setting.SFX.SkidDataName, CarObj.Dp_OriginalPoint.gameObject, ar => 
                {
                    var car = (Car)ar.Param;

                    car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
                }, this);

            // The skid sound is stopped right after creation, so it stays silent until something
            // plays it.
            AudioMgr.StopAudio(Info.Setting.SFX.SkidDataName);
        }

        if (!string.IsNullOrEmpty(Info.Setting.SFX.NOSDataName))
        {
            AudioMgr.CreateAudio(Info.Setting.SFX.NOSDataName, CarObj.Dp_OriginalPoint.gameObject, ar =>
            {
                var car = (Car)ar.Param;

                car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
            }, this);
        }

        if (!string.IsNullOrEmpty(Info.Setting.SFX.HitSide))
        {
            AudioMgr.CreateAudio(Info.Setting.SFX.HitSide, CarObj.Dp_OriginalPoint.gameObject, ar =>
            {
                var car = (Car)ar.Param;

                car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
            }, this);
        }

        if (!string.IsNullOrEmpty(Info.Setting.SFX.HitRear))
        {
            AudioMgr.CreateAudio(Info.Setting.SFX.HitRear, CarObj.Dp_OriginalPoint.gameObject, ar =>
            {
                var car = (Car)ar.Param;

                car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
            }, this);
        }

        if (!string.IsNullOrEmpty(Info.Setting.SFX.HitFront))
        {
            AudioMgr.CreateAudio(Info.Setting.SFX.HitFront, CarObj.Dp_OriginalPoint.gameObject, ar =>
            {
                var car = (Car)ar.Param;

                car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
            }, this);
        }

        if (!string.IsNullOrEmpty(Info.Setting.SFX.CheckPoint))
        {
            AudioMgr.CreateAudio(Info.Setting.SFX.CheckPoint, CarObj.Dp_OriginalPoint.gameObject, ar =>
                {
                    var car = (Car)ar.Param;

                    car.AudioSourceList.Add(car.AudioMgr.GetAudio(ar.AssetPath).Source);
                }, this);
        }
    }

    private void FxChangeCarUpdate()
    {
        // Returns when all three steps are done, which is also the state before StartChangeBody.
        if (_step1 && _step2 && _step3)
            return;

        // At 60 fps each call adds about 0.0167 s, so step one fires near frame 41 (0.67 s), step
        // two near frame 54 (0.9 s) and step three at about frame 300 (5 s). A long frame can pass
        // several thresholds, and those steps then run in order in the same call.
        _fxChangeCarDeltaTime += Time.deltaTime;
        if (!_step1 && _fxChangeCarDeltaTime >= _fxChangeCar_Step1)
        {
            _step1 = true;
            // Step one hides the body mesh's grandparent and the sibling "WheelMeshs" object one
            // level further up.
            CarObj.BodyMeshRenderObj.parent.parent.gameObject.SetActive(false);
            CarObj.BodyMeshRenderObj.parent.parent.parent.Find("WheelMeshs").gameObject.SetActive(false);
        }
            

        if (!_step2 && _fxChangeCarDeltaTime >= _fxChangeCar_Step2)
        {
            _step2 = true;
            // Step two swaps the body to the stored data name.
            if (!string.IsNullOrEmpty(_changeToCar))
                CarObj.ChangeBody(_changeToCar);
        }
            

        if (!_step3 && _fxChangeCarDeltaTime >= _fxDuration)
        {
            // Step three stops the change effect, which leaves all flags true and ends the
            // timeline.
            _step3 = true;
            if (Effects != null)
            {
                if (Effects.ContainsKey(Info.Setting.FX.CarChangeDataName))
                    Effects[Info.Setting.FX.CarChangeDataName].Stop();
            }
        }
    }

    protected virtual void OnObjectUpdate()
    {
        // All per-frame work is gated by IsStart.
        if (IsStart)
        {
            if (Sense != null)
                Sense.Update();

            //local FX
            if (Effect_TyreSkidmark != null)
                Effect_TyreSkidmark.OnIdle();
            if (Effects != null)
            {
                // The body-change timeline advances only when the change effect key exists.
                if (Effects.ContainsKey(Info.Setting.FX.CarChangeDataName))
                    FxChangeCarUpdate();
            }
        }
    }

    /// <summary>
    /// Hooked to CarObj's GUI event by Create; it does nothing here and is virtual so subclasses
    /// can override it.
    /// </summary>
    protected virtual void OnObjectGUI()
    {

    }
}
