/*
 * Loads audio clips by data name and plays or stops them through an AudioSource added to a host
 * object. CreateAudio stores an Audio record at once and gives it a Source when the asynchronous
 * load finishes. PlayAudio and StopAudio set the record's Playing and Loop flags and touch the
 * Source only if it exists, so a request made before loading is carried out by the load callback.
 * Names never passed to CreateAudio are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Result of CreateAudio: Param is the caller's state, AssetPath the audio's data name.
/// </summary>
public class CreateAudioResult : AsyncResult
{
    public string AssetPath;
}

/// <summary>
/// 声音管理：按数据名加载音频，在宿主物体上建音源，播放与停止。
/// 播放或停止可以在音频加载完成前调用，加载完成后照此执行。
/// </summary>
public class AudioManager
{
    public class Audio
    {
        public string DataName;
        public AudioSource Source;
        public bool Playing;
        public bool Loop;
    }

    private GameObject _root;
    /// <summary>
    /// Keyed by data name. A second CreateAudio with the same name replaces the record, so
    /// GetAudio, PlayAudio and StopAudio then reach only the newest one.
    /// </summary>
    private Dictionary<string, Audio> _audios = new Dictionary<string, Audio>();

    public AudioManager()
    {
    }

    /// <summary>
    /// The game's own audio, hosted on the root object unless CreateAudio names a host.
    /// </summary>
    public AudioManager(GameObject root)
    {
        _root = root;
    }

    public void CreateAudio(string dataName, GameObject host, Action<CreateAudioResult> onCreated, object state)
    {
        Audio audio = new Audio();
        audio.DataName = dataName;
        _audios[dataName] = audio;
        if (host == null)
        {
            host = _root;
        }

        // The record is passed as the load's state object and cast back in the callback; host is
        // captured here, after the fallback to the root object.
        Root.Instance.AssetMgr.LoadBundleAsync(dataName, (LoadObjectResult lor) =>
        {
            Audio loaded = (Audio)lor.AsyncState;
            // A missing clip or a null host leaves the record without a Source, so later play and
            // stop calls only change its flags, and onCreated is not called.
            if (lor.Obj == null || host == null)
            {
                Debug.LogWarning("AudioManager.CreateAudio : " + loaded.DataName + " failed !");
                return;
            }
            loaded.Source = host.AddComponent<AudioSource>();
            loaded.Source.clip = lor.Obj as AudioClip;
            loaded.Source.loop = loaded.Loop;
            if (loaded.Playing)
            {
                loaded.Source.Play();
            }
            if (onCreated != null)
            {
                CreateAudioResult result = new CreateAudioResult();
                result.Param = state;
                result.AssetPath = loaded.DataName;
                onCreated(result);
            }
        }, audio);
    }

    public Audio GetAudio(string dataName)
    {
        Audio audio;
        if (!string.IsNullOrEmpty(dataName) && _audios.TryGetValue(dataName, out audio))
        {
            return audio;
        }
        return null;
    }

    public void PlayAudio(string dataName, bool loop)
    {
        Audio audio = GetAudio(dataName);
        if (audio == null)
        {
            return;
        }
        audio.Playing = true;
        audio.Loop = loop;
        if (audio.Source != null)
        {
            audio.Source.loop = loop;
            audio.Source.Play();
        }
    }

    public void StopAudio(string dataName)
    {
        Audio audio = GetAudio(dataName);
        if (audio == null)
        {
            return;
        }
        audio.Playing = false;
        if (audio.Source != null)
        {
            audio.Source.Stop();
        }
    }
}
