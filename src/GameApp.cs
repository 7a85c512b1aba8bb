/*
 * Unity singleton that starts the game's systems and drives them each frame. Awake publishes the
 * instance, Start calls Init (Utility, then a new Script, then Root, whose callback initialises
 * the script), and Update ticks Root and then the script. CheckData starts a coroutine download of
 * a platform zip when the local asset file is absent, and the coroutine calls the stored handler
 * when it finishes.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

public class GameApp : MonoBehaviour
{
    static GameApp _instance;
    /// <summary>
    /// Set by CheckData and read by LoadStreamingAssets, which calls it only if the download
    /// succeeds.
    /// </summary>
    private System.Action _checkDataCompletedHander;

    public enum Platform
    {
        /// <summary>
        /// Later members count up from here, so iOS is 2 and Windows is 3.
        /// </summary>
        Android = 1,
        iOS,
        Windows,
    }

    public enum Channel
    {
        /// <summary>
        /// Later members count up from here, so AppStore is 1001 and VR_HTC_Vive is 1004.
        /// </summary>
        GooglePlay = 1000,
        AppStore,
        PCNormal,
        VR_Mojing,
        VR_HTC_Vive,
    }

    public Platform CurPlatform = Platform.Android;
    public Channel CurChannel = Channel.GooglePlay;
    public string Server;
    public static GameApp Instance
    {
        get
        {
            return _instance;
        }
    }

    public int FrameRate
    {
        get
        {
            return Application.targetFrameRate;
        }

        set
        {
            Application.targetFrameRate = value;
        }
    }

    public void SetScript(Script script)
    {
        Root.Instance.LuaScript = script;
    }

    void Awake()
    {
        _instance = this;
        // Keeps this object, and so the Instance reference, alive across scene loads.
        DontDestroyOnLoad(this);

        // Lets Update keep running while the application is unfocused.
        Application.runInBackground = true;
    }

    // Use this for initialization
    void Start()
    {
        // First call comes after 0.5 seconds, then every 0.1 seconds; the method is found by name,
        // so renaming OnTimeUpdate stops the calls silently.
        InvokeRepeating("OnTimeUpdate", 0.5f, 0.1f);
        Init();
    }

    void Update()
    {
        Root.Instance.Update();

        if (Root.Instance.LuaScript != null)
        {
            
            Root.Instance.LuaScript.Update();
        }
    }

    void OnDestroy()
    {

    }

    void Init()
    {

        Utility.Instance.Init(this.transform);
        // The script must be set before Root.Init so that the completion callback finds it
        // non-null.
        SetScript(new Script());
        Root.Instance.Init(this.gameObject, () =>
        {
            if (Root.Instance.LuaScript != null)
            {
                Root.Instance.LuaScript.Init(()=> {

                });
            }

        });
    }

    void OnTimeUpdate()
    {
    }


    void OnGUI()
    {

    }

    bool CheckData(System.Action onCompleted)
    {

        string zipDir = Application.persistentDataPath + "/data_" + Utility.Instance.GetPlatformFolder(Application.platform) + "/asset/";
        Debug.Log("assetDir" + zipDir);
        string zipFile = zipDir + "asset";

        // A missing folder or a missing asset file both trigger the download.
        if (!Directory.Exists(zipDir) || !File.Exists(zipFile))
        {
            Debug.Log("assetDir is null, need to unpack zip");
            StartCoroutine(LoadStreamingAssets());
            // This assignment still runs before the handler is read, because the coroutine first
            // yields on the request.
            _checkDataCompletedHander = onCompleted;
            return false;
        }

        return true;
    }

    IEnumerator LoadStreamingAssets()
    {

        string zipName = "data_" + Utility.Instance.GetPlatformFolder(Application.platform) + ".zip";
        string zipUrl = Utility.Instance.AppUrl + zipName;
        string zipFile = Utility.Instance.CachePath + zipName;

        Debug.Log("zipUrl : " + zipUrl);
        Debug.Log("zipFile : " + zipFile);
		byte[] data = null;
        WWW www = new WWW(zipUrl);

        yield return www;
        if (www.error != null)
        {
            Debug.Log("Warning error: loadStreamingAssets");
            // On error the handler is never called.
            yield break;
        }

        data = www.bytes;

        if (data != null)
        {
            using (FileStream fs = new FileStream(zipFile, FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
                fs.Close();
            }

            yield return new WaitForEndOfFrame();

            File.Delete(zipFile);
            yield return new WaitForEndOfFrame();

            Debug.Log("LoadStreamingAssets Completed !");
            if (_checkDataCompletedHander != null)
                _checkDataCompletedHander();
        }

    }

    void CheckAssetBundles()
    {

    }

    void CheckScripts()
    {
    }
}
