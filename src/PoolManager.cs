/*
 * Keeps one pool of pre-made GameObject copies per data name in a static dictionary. CreatePool
 * registers the pool at once and loads the prefab through the asset manager; when the load
 * answers, it makes the requested number of inactive copies and runs every waiting callback.
 * GetObjectFromPool hands out a free copy or makes a new one. ReturnObjectToPool hides and
 * unparents a copy and puts it back on the free list, and DestoryPool destroys every copy ever
 * made. Copies can only be taken once the load has set Prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 对象池：按数据名加载一次，预先复制若干个，取用时激活，归还时隐藏并脱离父节点
/// </summary>
public static class PoolManager
{
    class Pool
    {
        public string DataName;
        public int Amount;
        public GameObject Prefab;
        public bool Ready;
        public Action CompletedHander;
        /// <summary>
        /// Every copy made for this pool, free or handed out; DestoryPool destroys these, while
        /// Free holds only the ones waiting to be taken.
        /// </summary>
        public List<GameObject> All = new List<GameObject>();
        public List<GameObject> Free = new List<GameObject>();
    }

    static Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();

    /// <summary>
    /// A second call for an existing name only calls back, once the pool is ready.
    /// </summary>
    public static void CreatePool(string dataName, int amount, Action onCompleted)
    {
        Pool pool;
        if (_pools.TryGetValue(dataName, out pool))
        {
            if (pool.Ready)
            {
                if (onCompleted != null)
                    onCompleted();
            }
            else
            {
                pool.CompletedHander += onCompleted;
            }
            return;
        }

        pool = new Pool();
        pool.DataName = dataName;
        pool.Amount = amount;
        pool.CompletedHander = onCompleted;
        // Stored before the load starts, so a second CreatePool for this name during the load adds
        // its callback instead of loading again.
        _pools[dataName] = pool;

        Root.Instance.AssetMgr.LoadBundleAsync(dataName, (LoadObjectResult lor) =>
        {
            Pool loaded = (Pool)lor.AsyncState;
            loaded.Prefab = lor.Obj as GameObject;
            if (loaded.Prefab == null)
            {
                Debug.LogError("PoolManager.CreatePool : " + loaded.DataName + " failed !");
            }
            else
            {
                for (int i = 0; i < loaded.Amount; i++)
                {
                    GameObject go = NewObject(loaded);
                    go.SetActive(false);
                    loaded.Free.Add(go);
                }
            }
            // A failed load still marks the pool ready and runs the callbacks; the pool then has
            // no prefab, and GetObjectFromPool refuses it.
            loaded.Ready = true;
            if (loaded.CompletedHander != null)
            {
                Action completed = loaded.CompletedHander;
                // Cleared before the call, so each waiting callback runs just once.
                loaded.CompletedHander = null;
                completed();
            }
        }, pool);
    }

    /// <summary>
    /// An active copy; the pool grows when it has none left.
    /// </summary>
    public static GameObject GetObjectFromPool(string dataName)
    {
        Pool pool;
        if (string.IsNullOrEmpty(dataName) || !_pools.TryGetValue(dataName, out pool) || pool.Prefab == null)
        {
            Debug.LogError("PoolManager.GetObjectFromPool : no pool " + dataName);
            return null;
        }

        GameObject go;
        if (pool.Free.Count > 0)
        {
            // Takes the last free copy, so the copy returned most recently goes out first.
            go = pool.Free[pool.Free.Count - 1];
            pool.Free.RemoveAt(pool.Free.Count - 1);
        }
        else
        {
            go = NewObject(pool);
        }
        go.SetActive(true);
        return go;
    }

    public static void ReturnObjectToPool(string dataName, GameObject obj)
    {
        obj.SetActive(false);
        // Done even when no pool has this name; the copy is then hidden but not kept.
        obj.transform.parent = null;

        Pool pool;
        // A copy already on the free list is not added twice, so returning it again can't hand it
        // out to two callers.
        if (_pools.TryGetValue(dataName, out pool) && !pool.Free.Contains(obj))
        {
            pool.Free.Add(obj);
        }
    }

    public static void DestoryPool(string dataName)
    {
        Pool pool;
        if (!_pools.TryGetValue(dataName, out pool))
        {
            return;
        }
        for (int i = 0; i < pool.All.Count; i++)
        {
            // Copies still handed out are destroyed as well.
            Object.Destroy(pool.All[i]);
        }
        _pools.Remove(dataName);
    }

    static GameObject NewObject(Pool pool)
    {
        GameObject go = Object.Instantiate(pool.Prefab);
        // Instantiate names a copy after the prefab with a clone suffix; this gives it the
        // prefab's plain name.
        go.name = pool.Prefab.name;
        pool.All.Add(go);
        return go;
    }
}
