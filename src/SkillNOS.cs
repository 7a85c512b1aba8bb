/*
 * Drives a car's nitro boost: a charge bar kept in PlayDeltaTime, the vent effect and light at the
 * tail-gas points, and the speed and acceleration buffs on the car's status. After StartWork,
 * Update counts the cooldown down, fills the bar while idle and drains it while playing. StartPlay
 * spends whatever charge has built up; when it runs out, OnPlayEnd clears IsPlaying and calls
 * StopPlay, which removes the buffs, effects, audio and light and empties the bar. The boost level
 * comes from the current combo and picks both the effect colour and the speed bonus.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillNOS : Skill
{
    public static string ID = "SkillNOS";

    private Effect _fxVentNOS;
    /// <summary>
    /// This is the point light taken out of the vent effect and parented to Dp_GasLight_01;
    /// StartPlay colours and shows it, and StopPlay hides it.
    /// </summary>
    private GameObject _nosLightGb;
    #region GC设置
    private string _fxVentNOSDataName = "Effect/FX_VentNOS";
    /// <summary>
    /// The top boost level with its own colour; level 5 shares the level 4 speed bonus.
    /// </summary>
    private const int NOSLEVEL = 5;
    /// <summary>
    /// Fractions of the base SpeedMax added during a boost, chosen by level in StartPlay.
    /// </summary>
    public float NOSAddition_Level1 = 0.2f;
    public float NOSAddition_Level2 = 0.25f;
    public float NOSAddition_Level3 = 0.3f;
    public float NOSAddition_Level4 = 0.35f;
    #endregion

    public bool IsPlaying;

    /// <summary>
    /// Effect tint for boost levels 1 to 5; any other level keeps white.
    /// </summary>
    private Color _comboLevel1FxClr = new Color(0f / 255f, 81f / 255f, 201f / 255f, 255f / 255f);
    private Color _comboLevel2FxClr = new Color(19f / 255f, 111f / 255f, 120f / 255f, 255f / 255f);
    private Color _comboLevel3FxClr = new Color(130f / 255f, 80f / 255f, 0f / 255f, 255f / 255f);
    private Color _comboLevel4FxClr = new Color(180f / 255f, 30f / 255f, 0f / 255f, 255f / 255f);
    private Color _comboLevel5FxClr = new Color(160f / 255f, 0f / 255f, 255f / 255f, 255f / 255f);



    private float _nosDurationMin;
    private float _nosCD;

    public float NOSDurationMin = 0.5f;
    public float NOSCD = 2.5f;
    public bool CanExitNOS = true;
    public bool CanEnterNOS = true;
    /// <summary>
    /// NOS回复时间（秒）
    /// </summary>
    public float FillNOSTime = 10.0f;
    public SkillNOS(GameCar car)
        : base(car)
    {
        // Building the effect in the constructor means it exists before the first StartPlay;
        // PlayDeltaTime 0 means the bar starts empty.
        ReCreateFxNos();
        PlayDeltaTime = 0.0f;
        _startWork = false;
    }

    public void ReCreateFxNos()
    {
        if (string.IsNullOrEmpty(_fxVentNOSDataName))
        {
            return;
        }
        if (_fxVentNOS != null)
        {
            #region 销毁NOSLight
            // The load callback moved the light out of the effect into Dp_GasLight_01, so
            // destroying the effect alone would leave the old light behind.
            Transform light01 = _car.CarObj.Dp_GasLight_01.Find("Point light");
            if (light01 != null) { Object.Destroy(light01.gameObject); }
            _fxVentNOS.Destory();
            _fxVentNOS = null;
            #endregion
        }
        #region 创建新NOSFx
        // Collects whichever of the four tail-gas points the car model has; missing points are
        // skipped.
        List<Transform> trans = new List<Transform>();
        if (_car.CarObj.Dp_Tail_Gas_01 != null)
        {
            trans.Add(_car.CarObj.Dp_Tail_Gas_01);
        }
        if (_car.CarObj.Dp_Tail_Gas_02 != null)
        {
            trans.Add(_car.CarObj.Dp_Tail_Gas_02);
        }
        if (_car.CarObj.Dp_Tail_Gas_03 != null)
        {
            trans.Add(_car.CarObj.Dp_Tail_Gas_03);
        }
        if (_car.CarObj.Dp_Tail_Gas_04 != null)
        {
            trans.Add(_car.CarObj.Dp_Tail_Gas_04);
        }
        _fxVentNOS = new Effect(_fxVentNOSDataName, trans, -1, () =>
        {
            // Runs when the effect is ready; only the first effect object's light is moved, so one
            // light serves all the vents.
            if (_fxVentNOS.FxObjects.Length > 0 && _fxVentNOS.FxObjects[0] != null)
            {
                Transform light01NosFx = _fxVentNOS.FxObjects[0].transform.Find("Point light");
                if (light01NosFx != null)
                { 
                    // A zero local position and rotation with unit scale put the light exactly on
                    // the gas-light point.
                    light01NosFx.parent = _car.CarObj.Dp_GasLight_01;
                    light01NosFx.transform.localPosition = Vector3.zero;
                    light01NosFx.transform.localEulerAngles = Vector3.zero;
                    light01NosFx.transform.localScale = Vector3.one;
                    _nosLightGb = light01NosFx.gameObject;
                }
            }
        });
        #endregion
    }


    private bool _startWork;
    /// <summary>
    /// Until this is called, Update returns at once, so no cooldown, refill or drain happens.
    /// </summary>
    public void StartWork()
    {
        _startWork = true;
    }
    public void StopWork()
    {
        // StopPlay runs before the flag is cleared, which removes any active boost.
        StopPlay();
        _startWork = false;
    }
    public override void StartPlay()
    {
        IsPlaying = true;
        _nosDurationMin = NOSDurationMin;
        _nosCD = NOSCD;
        // The level is the current combo clamped to 1 through GCSetting.NOSLevel: combo 7 with
        // NOSLevel 5 gives 5, and combo 0 gives 1.
        _car.CurrentNOSLevel = _car.Info.Status.CurCombo;
        if (_car.CurrentNOSLevel > _car.GCSetting.NOSLevel)
        {
            _car.CurrentNOSLevel = _car.GCSetting.NOSLevel;
        }
        else if (_car.CurrentNOSLevel < 1)
        {
            _car.CurrentNOSLevel = 1;
        }
        #region Attr de/buff
        //设置最大速度增幅
        _car.Info.Status.AttrBuff.AccelerationAddtion = _car.Info.Setting.Attr.Acceleration * 1.5f;
        // The acceleration bonus is 1.5 times the base, so base 10 adds 15. The speed bonus is
        // reset here and set by level further down, and a level above 5 matches no case there, so
        // it keeps 0.
        _car.Info.Status.AttrBuff.SpeedMaxAddtion = 0f;
        #endregion
        #region GC设置
        Color fxColor = Color.white;
        switch (_car.CurrentNOSLevel)
        {
            case 1:
                fxColor = _comboLevel1FxClr;
                break;
            case 2:
                fxColor = _comboLevel2FxClr;
                break;
            case 3:
                fxColor = _comboLevel3FxClr;
                break;
            case 4:
                fxColor = _comboLevel4FxClr;
                break;
            case NOSLEVEL:
                fxColor = _comboLevel5FxClr;
                break;
        }
        // Only the direct children of each effect object are tinted; deeper descendants are not
        // touched.
        if (_fxVentNOS != null && _fxVentNOS.FxObjects != null)
        {
            for (int i = 0; i < _fxVentNOS.FxObjects.Length; i++)
            {
                GameObject fxObjMain = _fxVentNOS.FxObjects[i];
                for (int j = 0; j < fxObjMain.transform.childCount; j++)//根节点下一级
                {
                    //喷气流部分材质修改
                    ParticleSystemRenderer renderer = fxObjMain.transform.GetChild(j).GetComponent<ParticleSystemRenderer>();
                    if (renderer != null)
                    {
                        // Renderer.materials returns this renderer's own instanced copies, whose
                        // names carry an instance suffix, so names are matched with Contains
                        // rather than equality.
                        Material[] mats = renderer.materials;
                        for (int m = 0; m < mats.Length; m++)
                        {
                            if (mats[m].name.Contains("FX_VentNOS"))
                            {
                                // Particle materials take the tint in _TintColor, while the trail
                                // materials below use _Color.
                                mats[m].SetColor("_TintColor", fxColor);
                            }
                        }
                    }
                    //留迹部分材质修改
                    TrailRenderer trail = fxObjMain.transform.GetChild(j).GetComponent<TrailRenderer>();
                    if (trail != null)
                    {
                        Material[] mats = trail.materials;
                        for (int m = 0; m < mats.Length; m++)
                        {
                            if (mats[m].name.Contains("FX_VentNOS"))
                            {
                                mats[m].SetColor("_Color", fxColor);
                            }
                        }
                    }
                }
            }
            _fxVentNOS.Play();
        }
        if (_nosLightGb != null)
        {
            _nosLightGb.GetComponent<Light>().color = fxColor;
            _nosLightGb.SetActive(true);
        }

        // The brake-light trail plays only when the car's Effects holds an entry under that name.
        if (_car.Effects.ContainsKey(_car.Info.Setting.FX.BrakeLightTrialDataName))
        {
            _car.Effects[_car.Info.Setting.FX.BrakeLightTrialDataName].Play();
        }
        #endregion
        #region Attr de/buff
        switch (_car.CurrentNOSLevel)
        {
            case 1:
                // Example: SpeedMax 200 at level 3 adds 200 * 0.3 = 60.
                _car.Info.Status.AttrBuff.SpeedMaxAddtion = _car.Info.Setting.Attr.SpeedMax * NOSAddition_Level1;
                break;
            case 2:
                _car.Info.Status.AttrBuff.SpeedMaxAddtion = _car.Info.Setting.Attr.SpeedMax * NOSAddition_Level2;
                break;
            case 3:
                _car.Info.Status.AttrBuff.SpeedMaxAddtion = _car.Info.Setting.Attr.SpeedMax * NOSAddition_Level3;
                break;
            case 4:
            // Levels 4 and 5 share NOSAddition_Level4.
            case NOSLEVEL:
                _car.Info.Status.AttrBuff.SpeedMaxAddtion = _car.Info.Setting.Attr.SpeedMax * NOSAddition_Level4;
                break;
       }

        #endregion
        // Audio and listeners receive the clamped level, not the raw combo.
        _car.GCAudio.StartNOS(_car.CurrentNOSLevel);

        _car.EventListener.OnNOSEnter(_car.CurrentNOSLevel);
    }

 
    public override void StopPlay()
    {


        #region GC设置
        // Each named car effect is stopped only if the car has an entry for it.
        if (_car.Effects.ContainsKey(_car.Info.Setting.FX.VentFireDataName))
        {
            _car.Effects[_car.Info.Setting.FX.VentFireDataName].Stop();
        }

        if (_car.Effects.ContainsKey(_car.Info.Setting.FX.BrakeLightTrialDataName))
        {
            _car.Effects[_car.Info.Setting.FX.BrakeLightTrialDataName].Stop();
        }
        #endregion
        #region Attr de/buff
        _car.Info.Status.AttrBuff.AccelerationAddtion = 0;
        _car.Info.Status.AttrBuff.SpeedMaxAddtion = 0;
        #endregion
        #region GC设置
        _fxVentNOS.Stop();

        if (_nosLightGb != null)
        {
            _nosLightGb.SetActive(false);
        }
        _car.GCAudio.StopNOS();
        #endregion

        _car.EventListener.OnNOSExit(_car.CurrentNOSLevel);

        // Stopping empties the bar, so stopping early discards the remaining charge, and the
        // refill starts again from 0.
        PlayDeltaTime = 0;
        _nosCD = NOSCD;
    }
    protected override void OnPlayEnd()
    {
        // IsPlaying is cleared first, so the next Update takes the refill path instead of calling
        // OnPlayEnd again.
        IsPlaying = false;
        base.OnPlayEnd();
        StopPlay();
    }

    public override void Update()
    {
        if (!_startWork)
        {
            return;
        }
        #region CD计算
        if (CDDeltaTime > 0.0f)
        {
            float cdTimeTempo = CDDeltaTime - Time.deltaTime;
            // Equal values mean the frame delta was 0, for example with Time.timeScale at 0, so
            // the handler is not called for an unchanged time.
            if (cdTimeTempo != CDDeltaTime)
            {
                CDDeltaTime = cdTimeTempo;
                if (CDDeltaTime <= 0.0f)
                {
                    CDDeltaTime = 0.0f;
                }
                if (CDTimeChangedHander != null)
                {
                    CDTimeChangedHander(CDDeltaTime);
                }
            }
        }
        #endregion

        #region 播放计算
        if (IsPlaying)
        {
            if (PlayDeltaTime > 0.0f)
            {
                // The last decrement can leave a small negative value, which the handler receives;
                // the next frame sees it at or below 0, sets it to 0 and ends play.
                PlayDeltaTime -= Time.deltaTime;
                if (PlayTimeChangedHander != null)
                {
                    PlayTimeChangedHander(PlayDeltaTime);
                }
            }
            else
            {
                PlayDeltaTime = 0.0f;
                _nosCD = NOSCD;
                OnPlayEnd();
            }
        }
        else
        {
            //回复NOS，不超过满条
            PlayDeltaTime += Time.deltaTime * 3.3f / FillNOSTime;
            // The refill rate is 3.3 / FillNOSTime per second: with FillNOSTime 10 the bar gains
            // 0.33 each second and reaches a NOSDuration of 3.3 in 10 seconds, then drains at 1
            // per second while playing.
            if (PlayDeltaTime > _car.GCSetting.NOSDuration)
            {
                PlayDeltaTime = _car.GCSetting.NOSDuration;
            }
        }
        #endregion
    }
}
