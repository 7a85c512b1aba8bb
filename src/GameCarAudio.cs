/*
 * Plays a car's engine and NOS sounds through the car's AudioMgr, using the data names in its
 * setting's SFX. The constructor creates the engine audio on the car's object and adds its
 * AudioSource to the car's AudioSourceList from the creation callback. It then stops the audio, so
 * it stays silent until StartEngine. Pause, Continue and Update reach the engine through GetSource
 * and do nothing while it yields null.
 */
using UnityEngine;

/// <summary>
/// 车辆声音：引擎声随车速变调，NOS 声随喷射播放，都经由车的 AudioMgr
/// </summary>
public class GameCarAudio
{
    private GameCar _car;

    public GameCarAudio(GameCar car)
    {
        _car = car;
        if (!string.IsNullOrEmpty(_car.Info.Setting.SFX.DriveDataName))
        {
            _car.AudioMgr.CreateAudio(_car.Info.Setting.SFX.DriveDataName, _car.CarObj.gameObject, ar =>
            {
                // The car comes back as the callback's parameter and is read from ar.Param, not
                // from _car.
                var gameCar = (GameCar)ar.Param;
                gameCar.AudioSourceList.Add(gameCar.AudioMgr.GetAudio(ar.AssetPath).Source);
            }, _car);
            _car.AudioMgr.StopAudio(_car.Info.Setting.SFX.DriveDataName);
        }
    }

    public void StartEngine()
    {
        _car.AudioMgr.PlayAudio(_car.Info.Setting.SFX.DriveDataName, true);
    }

    public void Stop()
    {
        _car.AudioMgr.StopAudio(_car.Info.Setting.SFX.DriveDataName);
        StopNOS();
    }

    public void Pause()
    {
        AudioSource engine = GetSource(_car.Info.Setting.SFX.DriveDataName);
        if (engine != null)
        {
            engine.Pause();
        }
    }

    public void Continue()
    {
        AudioSource engine = GetSource(_car.Info.Setting.SFX.DriveDataName);
        if (engine != null)
        {
            engine.UnPause();
        }
    }

    /// <summary>
    /// 引擎声音高：静止 0.5，最高速 1.5
    /// </summary>
    public void Update()
    {
        AudioSource engine = GetSource(_car.Info.Setting.SFX.DriveDataName);
        if (engine != null && _car.Info.Setting.Attr.SpeedMax > 0)
        {
            // The SpeedMax > 0 guard keeps a zero maximum out of the division. Example: Speed 50
            // with SpeedMax 100 gives 0.5 + 0.5 = 1.0.
            engine.pitch = 0.5f + _car.Info.Status.Speed / _car.Info.Setting.Attr.SpeedMax;
        }
    }

    public void StartNOS(int level)
    {
        _car.AudioMgr.PlayAudio(_car.Info.Setting.SFX.NOSDataName, false);
    }

    public void StopNOS()
    {
        _car.AudioMgr.StopAudio(_car.Info.Setting.SFX.NOSDataName);
    }

    private AudioSource GetSource(string dataName)
    {
        AudioManager.Audio audio = _car.AudioMgr.GetAudio(dataName);
        return audio != null ? audio.Source : null;
    }
}
