/*
 * Manages one visual effect placed under a list of anchor transforms, with one copy per anchor.
 * The name-based constructor reuses copies already found under an anchor, or else loads the asset
 * asynchronously and builds copies in OnCreate; the GameObject-based constructor clones the given
 * object at once. Each copy gets an FxDetail listing its Animators and ParticleSystems, which Play
 * and Stop walk. Each build path ends with Stop, so copies start hidden, and the name-based paths
 * call _onCompleted one frame later. FxObjects and FxObjectDetails are parallel arrays indexed
 * like the anchor list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Effect
{
    /// <summary>
    /// A snapshot of the Animator and ParticleSystem components on a transform and all its
    /// descendants, taken once at construction; components added later are not in the lists.
    /// </summary>
    public class FxDetail
    {
        public List<Animator> Animators = new List<Animator>();
        public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();


        public FxDetail(Transform tf)
        {
            this.EnumAllAnimator(tf);
            this.EnumAllParticleSystem(tf);
        }

        /// <summary>
        /// The finalizer empties and drops both lists; it runs at garbage collection, not at a set
        /// point.
        /// </summary>
        ~FxDetail()
        {
            for (int i = 0; i < Animators.Count; i++)
                Animators[i] = null;
            Animators.Clear();
            Animators = null;

            for (int i = 0; i < ParticleSystems.Count; i++)
                ParticleSystems[i] = null;
            ParticleSystems.Clear();
            ParticleSystems = null;
        }

        /// <summary>
        /// Depth-first walk: the node's own Animator comes first, then each child in order, so the
        /// list follows hierarchy order. GetComponent also finds components on inactive objects.
        /// </summary>
        private void EnumAllAnimator(Transform tf)
        {
            Animator animator = tf.GetComponent<Animator>();
            if (animator != null)
            {
                Animators.Add(animator);
            }

            if (tf.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < tf.childCount; i++)
            {
                EnumAllAnimator(tf.GetChild(i));
            }
        }

        /// <summary>
        /// The same depth-first walk as EnumAllAnimator, collecting ParticleSystems instead.
        /// </summary>
        private void EnumAllParticleSystem(Transform tf)
        {
            ParticleSystem ps = tf.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ParticleSystems.Add(ps);
            }

            if (tf.childCount == 0)
            {
                return;
            }

            for (int i = 0; i < tf.childCount; i++)
            {
                EnumAllParticleSystem(tf.GetChild(i));
            }
        }
    }

    public string DataName;

    public GameObject[] FxObjects;
    public FxDetail[] FxObjectDetails;

    public float Duration;

    public float DeltaTime;

    private List<Transform> _dummyPoints;

    /// <summary>
    /// Only the name-based constructor paths invoke this, one frame after the copies are built; the
    /// GameObject constructor never sets it.
    /// </summary>
    public Action _onCompleted;

    public Effect(string dataName, List<Transform> dummyPoints, float duration,Action onCompleted = null)
    {
        DataName = dataName;
        Duration = duration;
        _dummyPoints = dummyPoints;
        _onCompleted = onCompleted;

        string assetBundleName, assetName;
        // Only the asset name is used here, as the child name looked up under each anchor.
        Utility.Instance.GetAssetBundleName(dataName, out assetBundleName, out assetName);

        Transform cachedFx = null;
        if (_dummyPoints != null)
        {
            // Stops at the first anchor that already has a child with that name; null anchors are
            // skipped. With anchors [null, A, B] where only B has the child, cachedFx ends as B's
            // copy.
            for (int dpIt = 0; dpIt < _dummyPoints.Count; ++dpIt)
            {
                if (_dummyPoints[dpIt] != null)
                {
                    cachedFx = _dummyPoints[dpIt].Find(assetName);
                }
                if (cachedFx != null)
                {
                    break;
                }
            }
        }


        if (cachedFx != null)
        {
            FxObjects = new GameObject[_dummyPoints.Count];
            FxObjectDetails = new FxDetail[_dummyPoints.Count];
            for (int dpIt = 0; dpIt < _dummyPoints.Count; ++dpIt)
            {
                // Anchors that already have a copy reuse it. The others get a clone of the first
                // copy found, placed at the anchor's origin with no rotation and unit scale (a
                // null anchor's clone stays at the root, as in OnCreate).
                Transform cachedTargetFx = _dummyPoints[dpIt] != null ? _dummyPoints[dpIt].Find(assetName) : null;
                if (cachedTargetFx == null)//不存在时 创建实例化物体
                {
                    FxObjects[dpIt] = GameObject.Instantiate(cachedFx.gameObject) as GameObject;
                    FxObjects[dpIt].name = FxObjects[dpIt].name.Replace("(Clone)", "");
                    FxObjects[dpIt].transform.parent = _dummyPoints[dpIt];
                    FxObjects[dpIt].transform.localPosition = Vector3.zero;
                    FxObjects[dpIt].transform.localEulerAngles = Vector3.zero;
                    FxObjects[dpIt].transform.localScale = Vector3.one;
                }
                else
                {
                    FxObjects[dpIt] = cachedTargetFx.gameObject;
                }

                FxObjectDetails[dpIt] = new FxDetail(FxObjects[dpIt].transform);
            }

            // Stop leaves every copy inactive with its particles stopped, so the effect shows only
            // after Play.
            Stop();
			// The completion callback runs one frame later and receives this instance as its
			// state.
			Utility.Instance.WaitForFrames(1, (ar) => 
				{
					Effect tmpThis = ar.Param as Effect;
					if (tmpThis != null && tmpThis._onCompleted != null)
					{
						tmpThis._onCompleted();
					}
				}, this);
        }
        else
        {
            // No copy exists yet, so the asset loads asynchronously and OnCreate builds the copies
            // when it arrives. A load that returns no object builds nothing and never calls
            // _onCompleted.
            Root.Instance.AssetMgr.LoadBundleAsync(dataName, (lor) => 
				{
					Effect tmpThis = lor.AsyncState as Effect;
					if (tmpThis != null && lor.Obj != null)
					{
						tmpThis.OnCreate(lor.Obj);
					}
				}, this);
        }
    }

    public void OnCreate(UnityEngine.Object obj)
    {
        // Skips the build when arrays matching the anchor count are already in place, so a
        // repeated call does not add a second set of copies.
        if (FxObjects != null && FxObjectDetails != null && _dummyPoints != null
			&& FxObjects.Length == FxObjectDetails.Length && FxObjects.Length == _dummyPoints.Count)
        {
            return;
        }

        FxObjects = new GameObject[_dummyPoints.Count];
        FxObjectDetails = new FxDetail[_dummyPoints.Count];
        for (int dpIt = 0; dpIt < _dummyPoints.Count; ++dpIt)
        {
            FxObjects[dpIt] = GameObject.Instantiate(obj) as GameObject;
			FxObjects[dpIt].SetActive (true);
            //Normalize the name.
            FxObjects[dpIt].name = FxObjects[dpIt].name.Replace("(Clone)", "");

            FxObjects[dpIt].transform.parent = _dummyPoints[dpIt];
            FxObjects[dpIt].transform.localPosition = Vector3.zero;
            FxObjects[dpIt].transform.localEulerAngles = Vector3.zero;
            FxObjects[dpIt].transform.localScale = Vector3.one;

            FxObjectDetails[dpIt] = new FxDetail(FxObjects[dpIt].transform);
        }

        Stop();

		Utility.Instance.WaitForFrames(1, (ar) => 
			{
				Effect tmpThis = ar.Param as Effect;
				if (tmpThis != null && tmpThis._onCompleted != null)
				{
					tmpThis._onCompleted();
				}
			}, this);
    }

    /// <summary>
    /// Builds copies from an already loaded object right away, with no asset lookup and no
    /// completion callback. A null fxGo leaves FxObjects null, so Play, Stop and Destory do
    /// nothing, and dummyPoints is read only when fxGo is non-null.
    /// </summary>
    public Effect(GameObject fxGo, List<Transform> dummyPoints, float duration)
    {
        if (fxGo != null)
        {
            _dummyPoints = dummyPoints;
            FxObjects = new GameObject[_dummyPoints.Count];
            FxObjectDetails = new FxDetail[_dummyPoints.Count];
            Duration = duration;
            for (int dpIt = 0; dpIt < _dummyPoints.Count; ++dpIt)
            {
                FxObjects[dpIt] = GameObject.Instantiate(fxGo) as GameObject;
                //Normalize the name.
                FxObjects[dpIt].name = FxObjects[dpIt].name.Replace("(Clone)", "");

                FxObjects[dpIt].transform.parent = _dummyPoints[dpIt];
                FxObjects[dpIt].transform.localPosition = Vector3.zero;
                FxObjects[dpIt].transform.localEulerAngles = Vector3.zero;
                FxObjects[dpIt].transform.localScale = Vector3.one;

                FxObjectDetails[dpIt] = new FxDetail(FxObjects[dpIt].transform);

            }

            Stop();
        }
    }

    /// <summary>
    /// Activates each copy, rebinds its Animators so they restart from their default state, then
    /// plays its particles. Activation comes first because particles on an inactive object do not
    /// play. Each index is bounds- and null-checked, so entries left null after Destory are
    /// skipped.
    /// </summary>
    public void Play()
    {
        if (FxObjects == null)
        {
            return;
        }

        for (int dpIt = 0; dpIt < FxObjects.Length; ++dpIt)
        {
            if (FxObjects[dpIt] != null)
                FxObjects[dpIt].SetActive(true);
            if (FxObjectDetails != null && FxObjectDetails.Length > dpIt && FxObjectDetails[dpIt] != null && FxObjectDetails[dpIt].Animators != null)
            {
                for (int aIt = 0; aIt < FxObjectDetails[dpIt].Animators.Count; ++aIt)
                {
                    if (FxObjectDetails[dpIt].Animators[aIt] != null)
                    {
                        FxObjectDetails[dpIt].Animators[aIt].Rebind();
                    }
                }
            }

            if (FxObjectDetails != null && FxObjectDetails.Length > dpIt && FxObjectDetails[dpIt] != null && FxObjectDetails[dpIt].ParticleSystems != null)
            {
                for (int aIt = 0; aIt < FxObjectDetails[dpIt].ParticleSystems.Count; ++aIt)
                {
                    if (FxObjectDetails[dpIt].ParticleSystems[aIt] != null)
                    {
                        FxObjectDetails[dpIt].ParticleSystems[aIt].Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The reverse of Play: particles are stopped before the copy is deactivated.
    /// </summary>
    public void Stop()
    {
        if (FxObjects == null)
        {
            return;
        }

        for (int dpIt = 0; dpIt < FxObjects.Length; ++dpIt)
        {
            if (FxObjectDetails != null && FxObjectDetails.Length > dpIt && FxObjectDetails[dpIt] != null && FxObjectDetails[dpIt].ParticleSystems != null)
            {
                for (int aIt = 0; aIt < FxObjectDetails[dpIt].ParticleSystems.Count; ++aIt)
                {
                    if (FxObjectDetails[dpIt].ParticleSystems[aIt] != null)
                    {
                        FxObjectDetails[dpIt].ParticleSystems[aIt].Stop();
                    }
                }
            }

            if (FxObjects[dpIt] != null)
                FxObjects[dpIt].SetActive(false);
        }
    }

    /// <summary>
    /// Destroys every copy, including those found already under an anchor and reused, not only
    /// clones. The arrays keep their length with null entries, so a later OnCreate guard still sees
    /// a full set and builds nothing.
    /// </summary>
    public void Destory()
    {
        if (FxObjects != null)
        {
            for (int dpIt = FxObjects.Length - 1; dpIt >= 0; --dpIt)
            {
                UnityEngine.Object.Destroy(FxObjects[dpIt]);
                FxObjects[dpIt] = null;
            }
        }

        if (FxObjectDetails != null)
        {
            for (int index = 0; index < FxObjectDetails.Length; ++index)
            {
                FxObjectDetails[index] = null;
            }

            Array.Clear(FxObjectDetails, 0, FxObjectDetails.Length);
        }
    }
}
