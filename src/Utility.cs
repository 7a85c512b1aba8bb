/*
 * A lazily created shared helper that does several jobs: it builds platform-specific paths and
 * URLs for bundled and cached data, reads, writes, copies and byte-inverts files, saves objects to
 * PlayerPrefs, and runs time and frame countdowns. The path properties derive from
 * Application.streamingAssetsPath or persistentDataPath plus a folder name from GetPlatformFolder,
 * with editor runs pointing two levels up into a Build or Data folder. Countdowns queued through
 * WaitForTime and WaitForFrames sit in two lists that only OnUtilityUpdate advances. Init hooks
 * that handler to a scene object's update event, so Init must run before any countdown can
 * progress.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public class Utility
{
    private static Utility _instance;
    /// <summary>
    /// Created on first access and kept for the rest of the run; the path properties below also
    /// call back into this same instance.
    /// </summary>
    public static Utility Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Utility();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Pending countdowns; WaitForTime and WaitForFrames add entries, and OnUtilityUpdate drops
    /// each one once IsOver reports true.
    /// </summary>
    private List<CountDownTime> _countDownTimeList = new List<CountDownTime>();
    private List<CountDownFrame> _countDownFrameList = new List<CountDownFrame>();
    public String AssetBundleDir = "asset";
    /// <summary>
    /// Set by Init so the update hook is added only once.
    /// </summary>
    private bool _isReady = false;

    /// <summary>
    /// StreamingAssets folder with a trailing slash, the base for every App* path below.
    /// </summary>
    public string AppPath
    {
        get
        {
            return Application.streamingAssetsPath + "/";
        }
    }

    public string AppUrl
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.IPhonePlayer:
                    return "file://" + AppPath;
                case RuntimePlatform.Android:
                    return AppPath;
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// In the editor this resolves two folders above StreamingAssets into Build/&lt;platform&gt;/;
    /// in a player it is StreamingAssets/data_&lt;platform&gt;/, for example data_android/ on
    /// Android. When GetPlatformFolder returns null, the null concatenates as empty, giving data_/.
    /// </summary>
    public string AppDataPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppPath + "../../Build/" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
            else
            {
                return AppPath + "data_" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
        }
    }

    /// <summary>
    /// Editor runs read scripts from Data/script two levels above StreamingAssets, not from the
    /// Build folder that AppDataPath uses.
    /// </summary>
    public string AppDataScriptPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppPath + "../../Data/script/";
            }

            return AppPath + "data_" + Instance.GetPlatformFolder(Application.platform) + "/script/";
        }
    }

    /// <summary>
    /// Same layout as AppDataPath but built on AppUrl, so it carries whatever prefix AppUrl gives
    /// for the platform.
    /// </summary>
    public string AppDataUrl
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppUrl + "../../Build/" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
            else
            {
                return AppUrl + "data_" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
        }
    }

    /// <summary>
    /// In the editor this points at Build/script/ with no platform folder, unlike
    /// AppDataScriptPath, which uses Data/script/.
    /// </summary>
    public string AppDataScriptUrl
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppUrl + "../../Build/script/";
            }

            return AppUrl + "data_" + Instance.GetPlatformFolder(Application.platform) + "/script/";
        }
    }

    /// <summary>
    /// Writable persistent data folder with a trailing slash.
    /// </summary>
    public string CachePath
    {
        get
        {
            return Application.persistentDataPath + "/";
        }
    }

    public string CacheUrl
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return "file://" + CachePath;
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// In the editor this is the same Build folder as AppDataPath, so cache and bundled data
    /// resolve to one place; players use data_&lt;platform&gt;/ under the persistent data folder.
    /// </summary>
    public string CacheDataPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppPath + "../../Build/" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
            else
            {
                return CachePath + "data_" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
        }
    }

    /// <summary>
    /// URL form of CacheDataPath; in the editor it uses the AppUrl-based Build folder rather than
    /// the cache.
    /// </summary>
    public string CacheDataUrl
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppUrl + "../../Build/" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
            else
            {
                return CacheUrl + "data_" + Instance.GetPlatformFolder(Application.platform) + "/";
            }
        }
    }

    /// <summary>
    /// Editor runs use the shared Build/script/ folder; players keep scripts under the cache's
    /// data_&lt;platform&gt;/script/.
    /// </summary>
    public string CacheDataScriptPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                return AppPath + "../../Build/script/";
            }
            else
            {
                return CachePath + "data_" + Instance.GetPlatformFolder(Application.platform) + "/script/";
            }
        }
    }

    /// <summary>
    /// Hooks OnUtilityUpdate to the per-frame update event of a GameObject named Utility and
    /// parents that object under root. An existing Utility object is reused if GameObject.Find
    /// locates one. Later calls do nothing, even with a different root.
    /// </summary>
    public void Init(Transform root)
    {
        if (!_isReady)
        {
            GameObject obj = GameObject.Find("Utility");
            if (obj == null)
            {
                obj = new GameObject("Utility");
            }
            obj.transform.parent = root;
            ObjectEventListener.Get(obj).UpdateEventHander += OnUtilityUpdate;
            _isReady = true;
        }
    }

    /// <summary>
    /// Maps a platform to the folder name used in every data path; platforms not listed return
    /// null.
    /// </summary>
    public String GetPlatformFolder(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer:
            case RuntimePlatform.WindowsEditor:
                return "windows";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer:
                return "osx";
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            default:
                return null;
        }
    }

    /// <summary>
    /// Starts a time countdown immediately and keeps it until it reports IsOver; the callback and
    /// state go to CountDownTime, which decides when they are used.
    /// </summary>
    public void WaitForTime(float time, Action<AsyncResult> callback, object state)
    {
        CountDownTime countDown = new CountDownTime(time, callback, state);
        countDown.Start();
        _countDownTimeList.Add(countDown);
    }

    /// <summary>
    /// Frame-based counterpart of WaitForTime, tracked in its own list.
    /// </summary>
    public void WaitForFrames(int frameCount, Action<AsyncResult> callback, object state)
    {
        CountDownFrame countDown = new CountDownFrame(frameCount, callback, state);
        countDown.Start();
        _countDownFrameList.Add(countDown);
    }

    /// <summary>
    /// Applies layer to obj and, recursing depth first, to every descendant; an object with no
    /// children ends that branch.
    /// </summary>
    public void SetLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        if (obj.transform.childCount == 0)
        {
            return;
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject childObj = obj.transform.GetChild(i).gameObject;
            childObj.layer = layer;
            SetLayer(childObj, layer);
        }
    }

    /// <summary>
    /// Returns null when the file does not exist and an empty list for an existing empty file, so
    /// callers can tell the two apart. The encoding name goes to Encoding.GetEncoding and is ASCII
    /// by default.
    /// </summary>
    public List<String> ReadFile(String filePath, String encoding = "ASCII")
    {
        if (File.Exists(filePath))
        {
            List<String> list = new List<String>();
            using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding(encoding)))
            {
                while (!sr.EndOfStream)
                {
                    list.Add(sr.ReadLine());
                }
            }
            return list;
        }
        return null;
    }

    public void WriteFile(String filePath, List<String> list, String encoding = "ASCII")
    {
        // Opens with append set to false, so an existing file is overwritten; each string is
        // followed by a line terminator, the last one included.
        using (StreamWriter sr = new StreamWriter(filePath, false, Encoding.GetEncoding(encoding)))
        {
            foreach (String s in list)
            {
                sr.WriteLine(s);
            }
        }
    }

    /// <summary>
    /// Turns backslashes into slashes and appends .ab if it is missing. The asset name is the text
    /// between the last slash and the last dot, and the bundle name is the whole path lowercased.
    /// For Models\Car the path becomes Models/Car.ab, with the last slash at 6 and the last dot at
    /// 10, so Substring(7, 3) gives Car and the bundle name is models/car.ab.
    /// </summary>
    public void GetAssetBundleName(String dataName, out String bundleName, out String assetName)
    {
        bundleName = "";
        assetName = "";

        dataName = dataName.Replace('\\', '/');
        if (!dataName.EndsWith(".ab"))
        {
            dataName += ".ab";
        }

        int firstIndex = dataName.LastIndexOf('/');
        int lastIndex = dataName.LastIndexOf('.');
        assetName = dataName.Substring(dataName.LastIndexOf('/') + 1, lastIndex - firstIndex - 1).Trim();
        bundleName = dataName.ToLower().Trim();
    }

    public GameObject CreateGameObject(Transform parent, String name)
    {
        // Inside the object initializer, parent is assigned before the local position, rotation
        // and scale, so those are reset relative to the new parent.
        return new GameObject(name) { transform = { parent = parent, localPosition = Vector3.zero, localEulerAngles = Vector3.zero, localScale = Vector3.one } };
    }

    /// <summary>
    /// Returns null when origin is null; otherwise the clone is renamed, parented and given an
    /// identity local transform, with the parent set first so the reset is relative to it.
    /// </summary>
    public GameObject CloneGameObject(Transform parent, GameObject origin, String name)
    {
        GameObject obj = null;
        if (origin != null)
        {
            obj = GameObject.Instantiate(origin) as GameObject;
            obj.name = name;
            obj.transform.parent = parent;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.localScale = Vector3.one;
        }
        return obj;
    }

    /// <summary>
    /// Creates the destination directory if needed and reads the whole source into one buffer sized
    /// from FileInfo.Length. It then writes that buffer with FileMode.Create, replacing any
    /// existing file.
    /// </summary>
    public void CopyFile(String from, String to)
    {
        String dir = Path.GetDirectoryName(to);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        long fileLen = new FileInfo(from).Length;
        byte[] bytes = new byte[fileLen];
        using (FileStream fsRead = new FileStream(from, FileMode.Open))
        {
            fsRead.Read(bytes, 0, (int)fileLen);
        }
        using (FileStream fsWrite = new FileStream(to, FileMode.Create))
        {
            fsWrite.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Same read and write steps as CopyFile, with the bytes passed through Encrypt in between; for
    /// files ending in main.lua the first three bytes before and after are logged.
    /// </summary>
    public void EncryptFile(String from, String to)
    {
        String dir = Path.GetDirectoryName(to);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        long fileLen = new FileInfo(from).Length;
        byte[] bytes = new byte[fileLen];
        using (FileStream fsRead = new FileStream(from, FileMode.Open))
        {
            fsRead.Read(bytes, 0, (int)fileLen);
        }
        if (from.EndsWith("main.lua"))
        {
            Debug.Log("<<<<<Encrypt|  buffer[0]:" + bytes[0] + "  buffer[1]:" + bytes[1] + "  buffer[2]:" + bytes[2]);
        }

        byte[] tempBytes = Encrypt(bytes);
        if (from.EndsWith("main.lua"))
        {
            Debug.Log(">>>>>Encrypt|  encryptedData[0]:" + tempBytes[0] + "  encryptedData[1]:" + tempBytes[1] + "  encryptedData[2]:" + tempBytes[2]);
        }

        using (FileStream fsWrite = new FileStream(to, FileMode.Create))
        {
            fsWrite.Write(tempBytes, 0, tempBytes.Length);
        }
    }

    public void DecryptFile(String from, String to)
    {
        String dir = Path.GetDirectoryName(to);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        long fileLen = new FileInfo(from).Length;
        byte[] bytes = new byte[fileLen];
        using (FileStream fsRead = new FileStream(from, FileMode.Open))
        {
            fsRead.Read(bytes, 0, (int)fileLen);
        }
        if (from.EndsWith("main.lua"))
        {
            Debug.Log("<<<<<Decrypt|  buffer[0]:" + bytes[0] + "  buffer[1]:" + bytes[1] + "  buffer[2]:" + bytes[2]);
        }

        // Encrypt inverts every bit, and inverting twice restores the original byte, so applying
        // it again undoes EncryptFile; unlike Decrypt, this also happens in the editor.
        byte[] tempBytes = Encrypt(bytes);
        if (from.EndsWith("main.lua"))
        {
            Debug.Log(">>>>>Decrypt|  unencryptedData[0]:" + tempBytes[0] + "  unencryptedData[1]:" + tempBytes[1] + "  unencryptedData[2]:" + tempBytes[2]);
        }

        using (FileStream fsWrite = new FileStream(to, FileMode.Create))
        {
            fsWrite.Write(tempBytes, 0, tempBytes.Length);
        }
    }

    #region 加密解密
    /// <summary>
    /// The byte inversion runs on every platform here, while Decrypt skips it in the editor.
    /// </summary>
    public byte[] Encrypt(byte[] unencryptedData)
    {
        return ByteEncrypt(unencryptedData);
    }

    /// <summary>
    /// In the editor the input array itself is returned untouched; on players every byte is
    /// inverted into a new array, so for example 0x41 becomes 0xBE.
    /// </summary>
    public byte[] Decrypt(byte[] encryptedData)
    {
        byte[] unencryptedData = null;
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            unencryptedData = encryptedData;
        }
        else
        {
            unencryptedData = ByteDecrypt(encryptedData);
        }
        return unencryptedData;
    }

    private DESCryptoServiceProvider key = new DESCryptoServiceProvider();

    private byte[] ByteEncrypt(byte[] unencryptedData)
    {
        // The output has the same length as the input; an empty array yields an empty array.
        byte[] encryptedData = new byte[unencryptedData.Length];
        for (int i = 0; i < unencryptedData.Length; i++)
        {
            encryptedData[i] = (byte)(~unencryptedData[i]);
        }
        return encryptedData;
    }

    /// <summary>
    /// Performs the same inversion as ByteEncrypt, so each one reverses the other.
    /// </summary>
    private byte[] ByteDecrypt(byte[] encryptedData)
    {
        byte[] unencryptedData = new byte[encryptedData.Length];
        for (int i = 0; i < encryptedData.Length; i++)
        {
            unencryptedData[i] = (byte)(~encryptedData[i]);
        }
        return unencryptedData;
    }

    /// <summary>
    /// Encrypts with DES using the UTF-8 bytes of key and iv, which DES needs to be 8 bytes each;
    /// any exception, a wrong key length included, returns null.
    /// </summary>
    private byte[] DESEncrypt(byte[] unencryptedData, string key, string iv)
    {
        try
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] ivBytes = Encoding.UTF8.GetBytes(iv);

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    CryptoStream cos = new CryptoStream(ms, des.CreateEncryptor(keyBytes, ivBytes), CryptoStreamMode.Write);

                    cos.Write(unencryptedData, 0, unencryptedData.Length);
                    // FlushFinalBlock writes the padded last block into ms; reading ms before this
                    // call would leave that block out.
                    cos.FlushFinalBlock();

                    return ms.ToArray();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Any failure during decryption returns the input array unchanged rather than null, unlike
    /// DESEncrypt.
    /// </summary>
    private byte[] DESDecrypt(byte[] encryptedData, string key, string iv)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        byte[] ivBytes = Encoding.UTF8.GetBytes(iv);

        DESCryptoServiceProvider des = new DESCryptoServiceProvider();

        using (MemoryStream ms = new MemoryStream())
        {
            try
            {
                CryptoStream cos = new CryptoStream(ms, des.CreateDecryptor(keyBytes, ivBytes), CryptoStreamMode.Write);

                cos.Write(encryptedData, 0, encryptedData.Length);
                cos.FlushFinalBlock();

                return ms.ToArray();
            }
            catch
            {
                return encryptedData;
            }
        }
    }

    #endregion

    #region PlayerPrefs
    /// <summary>
    /// 加载数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key">键值</param>
    /// <returns></returns>
    public T LoadData<T>(string key)
    {
        // Stays default(T) when the key is missing or when Base64 decoding or deserialization
        // throws.
        T t = default(T);
        try
        {
            if (PlayerPrefs.HasKey(key))
            {
                byte[] bytes = Convert.FromBase64String(PlayerPrefs.GetString(key));
                t = DeSerialize<T>(bytes);
            }
        }
        catch
        {
            return t;
        }
        return t;
    }

    /// <summary>
    /// 保存数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="instance"></param>
    /// <returns></returns>
    public bool SaveData<T>(string key, T instance)
    {
        // Serializes with BinaryFormatter and stores the result as a Base64 string, since
        // PlayerPrefs holds text; returns false if either step throws.
        try
        {
            byte[] bytes = Serialize(instance);
            PlayerPrefs.SetString(key, Convert.ToBase64String(bytes));
        }
        catch
        {
            return false;
        }
        return true;
    }

    private byte[] Serialize<T>(T instance)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(ms, instance);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Inverse of Serialize; the cast throws when the stored object is not a T, and LoadData turns
    /// that into default(T).
    /// </summary>
    private T DeSerialize<T>(byte[] bytes)
    {
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            ms.Position = 0;
            ms.Seek(0, SeekOrigin.Begin);
            BinaryFormatter formatter = new BinaryFormatter();
            return (T)formatter.Deserialize(ms);
        }
    }
    #endregion

    /// <summary>
    /// Runs on each update of the Utility object. Both lists are walked from the end so that
    /// RemoveAt does not shift entries not yet visited. Each entry is checked for IsOver before it
    /// is advanced, so a countdown found over is removed without another OnFrameUpdate call.
    /// </summary>
    private void OnUtilityUpdate()
    {
        for (int i = _countDownTimeList.Count - 1; i >= 0; i--)
        {
            if (_countDownTimeList[i].IsOver)
            {
                _countDownTimeList.RemoveAt(i);
            }
            else
            {
                _countDownTimeList[i].OnFrameUpdate();
            }
        }

        for (int i = _countDownFrameList.Count - 1; i >= 0; i--)
        {
            if (_countDownFrameList[i].IsOver)
            {
                _countDownFrameList.RemoveAt(i);
            }
            else
            {
                _countDownFrameList[i].OnFrameUpdate();
            }
        }
    }
}
