/*
 * Builds and queries a track segment made of a centre ruler lane and several parallel lanes, each
 * on a Bezier curve. Bake samples the ruler at fixed distances and pairs each ruler sample with
 * the lane sample level with it, storing the pairs in same-index SamplePointObject arrays on every
 * lane. Init prepares an already baked hierarchy without resampling and gathers mark points and
 * hit points. Init must run before AddMarkPoint, which needs the MarkPoints root that Init finds
 * or creates. GetPoint then maps a ruler mileage onto a chosen lane through those paired samples.
 */
using System.Collections.Generic;
using UnityEngine;

public class RacewayObject : MonoBehaviour
{
    /// <summary>
    /// Distance along the ruler curve between consecutive ruler samples. It also decides how many
    /// slots every lane array gets.
    /// </summary>
    public float SamplePointInterval = 5f;

    /// <summary>
    /// Multiplier for lane sampling density: Bake samples each lane middleCount × 50 times, evenly
    /// by distance, before matching against ruler points.
    /// </summary>
    private int _perSimplePoint = 50;

    /// <summary>
    /// Set true by Bake and Init, and cleared again in Awake.
    /// </summary>
    public bool HasBaked;
    public bool HasInit;

    public BlockObject ParentBlock;

    public RacewayObject LastRacewayObject;
    public RacewayObject NextRacewayObject;

    //中线
    public LaneObject MileageRuler;

    //立交
    public List<LaneObject> Lanes;

    //路标
    public List<MarkPointObject> MarkPoints;

    //被撞击点
    public List<Transform> HitPoints;

    /// <summary>
    /// Length of the ruler curve, or -1 when the ruler or its curve is missing. With -1, the range
    /// checks in GetPoint and AddMarkPoint reject every mileage, since none can be both ≥ 0 and ≤
    /// -1.
    /// </summary>
    public float TotalMileage
    {
        get
        {
            if (MileageRuler != null && MileageRuler.BezierCurveObj != null)
            {
                return MileageRuler.BezierCurveObj.Distance;
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Cached transform, set in Awake and re-checked by Bake and Init in case Awake has not run.
    /// </summary>
    private Transform _transfrom;
    /// <summary>
    /// Parent for mark point objects. Only Init assigns it, so AddMarkPoint and RemoveMarkPoint
    /// need Init to have run first.
    /// </summary>
    private Transform _markPointsRoot;
    /// <summary>
    /// Starts false. ToggleGizmos acts only when the requested value differs, and OnDrawGizmos
    /// draws nothing while this is false.
    /// </summary>
    private bool _showGizmos;

    /// <summary>
    /// Rebuilds every sample point from scratch: it deletes old sample objects, bakes the ruler and
    /// each lane, samples the ruler, matches lane samples to it, then relists hit points. It needs
    /// a child named MileageRuler with a LaneObject, or the Find and GetComponent chain throws.
    /// </summary>
    public void Bake()
    {
        if (_transfrom == null)
        {
            _transfrom = transform;
        }

        //删除原有采样点
        for (int i = 0; i < _transfrom.childCount; i++)
        {
            // Only grandchildren named LaneSamplePoints are removed, that is, the sample
            // containers under the ruler and under each lane; other children stay.
            Transform middleLane = _transfrom.GetChild(i);
            for (int j = 0; j < middleLane.childCount; j++)
            {
                Transform subTrans = middleLane.GetChild(j);
                if (subTrans.name == "LaneSamplePoints")
                {
                    DestroyImmediate(subTrans.gameObject);
                }
            }
        }

        //记录中线Object
        MileageRuler = transform.Find("MileageRuler").GetComponent<LaneObject>();
        // Baked before its curve Distance is read below to size the sample arrays.
        MileageRuler.Bake();

        //记录立交Object
        if (Lanes == null)
        {
            Lanes = new List<LaneObject>();
        }
        else
        {
            Lanes.Clear();
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            // Lanes are looked up as Lane 0, Lane 1 and so on for every index below the child
            // count. A missing number is skipped rather than ending the search, and list order
            // follows the number, not the hierarchy order.
            var temp = transform.Find("Lane " + i);
            if (temp != null)
            {
                var lo = temp.GetComponent<LaneObject>();
                lo.Bake();
                Lanes.Add(lo);
            }
        }


        //采样
        float count = MileageRuler.BezierCurveObj.Distance / SamplePointInterval;
        // The cast drops the fraction. A ruler 123 long at interval 5 gives 24.6, so there are 24
        // points at 0, 5 … 115 plus an end point at 123, 25 entries in all. A ruler shorter than
        // one interval still gets its point at 0.
        int middleCount = (int)Mathf.Max(1f, count - count % 0.1f);
        // One slot per interval point plus one for the curve end. Every lane array below gets this
        // same length, so slots pair by index.
        MileageRuler.LaneSamplePoints = new SamplePointObject[middleCount + 1];
        Transform middleRoot = Utility.Instance.CreateGameObject(MileageRuler.transform, "LaneSamplePoints").transform;

        for (int i = 0; i < middleCount; i++)
        {
            // Distance along the ruler: with interval 5, slot 3 sits at 15.
            float distance = SamplePointInterval * i;

            SamplePoint sp = MileageRuler.BezierCurveObj.GetBezierPoint(distance);

            //采样点
            Transform middlePoint = Utility.Instance.CreateGameObject(middleRoot, "LanePoint " + i).transform;
            middlePoint.position = sp.Position;
            middlePoint.rotation = Quaternion.LookRotation(sp.Direction);

            MileageRuler.LaneSamplePoints[i] = middlePoint.gameObject.AddComponent<SamplePointObject>();
            MileageRuler.LaneSamplePoints[i].PointObj = middlePoint;
            MileageRuler.LaneSamplePoints[i].GizmosColor = Color.magenta;
            MileageRuler.LaneSamplePoints[i].GizmosShape = PointObject.Shape.Cube;
            MileageRuler.LaneSamplePoints[i].GizmosSize = 0.4f;
            // The distance the curve reports for this sample, which GetPoint uses as the ruler
            // side of its interpolation.
            MileageRuler.LaneSamplePoints[i].Distance = sp.Distance;
        }

        //尾部采样点
        int lastMiddlePoint = MileageRuler.LaneSamplePoints.Length - 1;

        float middleLaneLength = MileageRuler.BezierCurveObj.Distance;
        SamplePoint lastSp = MileageRuler.BezierCurveObj.GetBezierPoint(middleLaneLength);
        Transform lastMiddlePointTrans = Utility.Instance.CreateGameObject(middleRoot, "LanePoint " + lastMiddlePoint).transform;
        lastMiddlePointTrans.position = lastSp.Position;
        // The end point copies the previous point's rotation.
        lastMiddlePointTrans.rotation = MileageRuler.LaneSamplePoints[lastMiddlePoint - 1].PointObj.rotation;

        MileageRuler.LaneSamplePoints[lastMiddlePoint] = lastMiddlePointTrans.gameObject.AddComponent<SamplePointObject>();
        MileageRuler.LaneSamplePoints[lastMiddlePoint].PointObj = lastMiddlePointTrans;
        MileageRuler.LaneSamplePoints[lastMiddlePoint].GizmosColor = Color.magenta;
        MileageRuler.LaneSamplePoints[lastMiddlePoint].GizmosShape = PointObject.Shape.Cube;
        MileageRuler.LaneSamplePoints[lastMiddlePoint].GizmosSize = 0.4f;
        MileageRuler.LaneSamplePoints[lastMiddlePoint].Distance = lastSp.Distance;


        // Number of candidate samples per lane: 24 ruler points × 50 gives 1200. It depends on the
        // ruler count, not the lane length, so a longer lane gets wider spacing between
        // candidates.
        int perSimplePoint = middleCount * _perSimplePoint;
        for (int k = 0; k < Lanes.Count; k++)
        {
            Lanes[k].LaneSamplePoints = new SamplePointObject[middleCount + 1];

            GameObject lanesGo = Utility.Instance.CreateGameObject(Lanes[k].transform, "LaneSamplePoints");
            // Even spacing along the lane: a lane 130 long with 1200 candidates gives about 0.108
            // between candidates. The last candidate stops one step short of the curve end.
            float sampleInterval = Lanes[k].BezierCurveObj.Distance / perSimplePoint;

            SamplePoint[] lsp = new SamplePoint[perSimplePoint];
            for (int t = 0; t < perSimplePoint; t++)
            {
                float distance = sampleInterval * t;
                lsp[t] = Lanes[k].BezierCurveObj.GetBezierPoint(distance);
            }

            // Start of the forward scan. It moves past each match, so lane points stay in curve
            // order and no candidate is used twice.
            int index = 0;
            //首次采样
            for (int i = 0; i < MileageRuler.LaneSamplePoints.Length - 1; i++)
            {
                // For ruler point i, the first candidate from index onward that lies level with it
                // wins. The ruler's end slot is excluded here and filled separately below.
                for (int j = index; j < perSimplePoint; j++)
                {
                    // Dot product of the ruler-point offset with the candidate's Direction. A
                    // value within ±0.5 counts as level, however wide the sideways gap between
                    // ruler and lane.
                    float r = Vector3.Dot(MileageRuler.LaneSamplePoints[i].PointObj.position - lsp[j].Position, lsp[j].Direction);
                    if (r <= 0.5f && r >= -0.5f)
                    {
                        // If no candidate matches, slot i stays null and index does not move, so
                        // the next ruler point scans the same range again.
                        index = j + 1;
                        // Named by ruler index i, not candidate j, so each name matches its paired
                        // ruler point.
                        Transform lanePoint = Utility.Instance.CreateGameObject(lanesGo.transform, "LanePoint " + i).transform;
                        lanePoint.position = lsp[j].Position;
                        lanePoint.rotation = Quaternion.LookRotation(lsp[j].Direction);

                        Lanes[k].LaneSamplePoints[i] = lanePoint.gameObject.AddComponent<SamplePointObject>();
                        Lanes[k].LaneSamplePoints[i].PointObj = lanePoint;
                        Lanes[k].LaneSamplePoints[i].GizmosColor = Color.magenta;
                        Lanes[k].LaneSamplePoints[i].GizmosShape = PointObject.Shape.Cube;
                        Lanes[k].LaneSamplePoints[i].GizmosSize = 0.4f;
                        Lanes[k].LaneSamplePoints[i].Distance = lsp[j].Distance;
                        break;
                    }
                }
            }

            //尾部采样点
            int lastLanePoint = Lanes[k].LaneSamplePoints.Length - 1;
            // The lane's end point is its curve end, paired with the ruler's end point, and faces
            // along the curve's end (the slot before it may be null).
            SamplePoint lastLaneSp = Lanes[k].BezierCurveObj.GetBezierPoint(Lanes[k].BezierCurveObj.Distance);
            Transform lastLanePointTrans = Utility.Instance.CreateGameObject(lanesGo.transform, "LanePoint " + lastLanePoint).transform;
            lastLanePointTrans.position = lastLaneSp.Position;
            lastLanePointTrans.rotation = Quaternion.LookRotation(lastLaneSp.Direction);

            Lanes[k].LaneSamplePoints[lastLanePoint] = lastLanePointTrans.gameObject.AddComponent<SamplePointObject>();
            Lanes[k].LaneSamplePoints[lastLanePoint].PointObj = lastLanePointTrans;
            Lanes[k].LaneSamplePoints[lastLanePoint].GizmosColor = Color.magenta;
            Lanes[k].LaneSamplePoints[lastLanePoint].GizmosShape = PointObject.Shape.Cube;
            Lanes[k].LaneSamplePoints[lastLanePoint].GizmosSize = 0.4f;
            Lanes[k].LaneSamplePoints[lastLanePoint].Distance = lastLaneSp.Distance;
        }

        //记录被击点
        if (HitPoints == null)
        {
            HitPoints = new List<Transform>();
        }
        else
        {
            HitPoints.Clear();
        }

        // Hit points are expected as HitPoint0 up to one per lane under a HitPoints child. A
        // missing one is logged and skipped, so later entries shift down and HitPoints[i] no
        // longer lines up with lane i. With no HitPoints child the list stays empty.
        Transform hitPointRoot = _transfrom.Find("HitPoints");
        if (hitPointRoot != null)
        {
            for (int i = 0; i < Lanes.Count; i++)
            {
                string hitPointName = "HitPoint" + i;
                Transform hitPoint = hitPointRoot.Find(hitPointName);
                if (hitPoint != null)
                {
                    HitPoints.Add(hitPoint);
                }
                else
                {
                    Debug.LogWarning("Hipoint : " + i + " missing !");
                }
            }
        }

        HasBaked = true;
    }

    /// <summary>
    /// Prepares a baked raceway without resampling. Unlike Bake, it keeps an existing Lanes list
    /// and only initialises its entries, discovering lanes by name only when the list is null.
    /// </summary>
    public void Init()
    {
        if (_transfrom == null)
        {
            _transfrom = transform;
        }

        //初始化中线
        MileageRuler = transform.Find("MileageRuler").GetComponent<LaneObject>();
        MileageRuler.Init();

        //初始化立交
        if (Lanes == null)
        {
            Lanes = new List<LaneObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var temp = transform.Find("Lane " + i);
                if (temp != null)
                {
                    var lo = temp.GetComponent<LaneObject>();
                    lo.Init();
                    Lanes.Add(lo);
                }
            }
        }
        else
        {
            for (int i = 0; i < Lanes.Count; i++)
            {
                Lanes[i].Init();
            }
        }

        //初始化路标点
        if (MarkPoints == null)
        {
            MarkPoints = new List<MarkPointObject>();
        }
        else
        {
            MarkPoints.Clear();
        }

        _markPointsRoot = _transfrom.Find("MarkPoints");
        if (_markPointsRoot != null)
        {
            // Searches the whole raceway hierarchy, not just the MarkPoints child, but only when
            // that child exists. Tagged is cleared on every mark collected.
            var mks = _transfrom.GetComponentsInChildren<MarkPointObject>();
            for (int i = 0; i < mks.Length; i++)
            {
                mks[i].Tagged = false;
                MarkPoints.Add(mks[i]);
            }
            // Sort uses MarkPointObject's default comparison, so that type must supply one.
            // AddMarkPoint re-sorts the same way.
            MarkPoints.Sort();
        }

        if (_markPointsRoot == null)
        {
            // Creating the root here gives AddMarkPoint a parent even on a raceway with no saved
            // marks.
            _markPointsRoot = Utility.Instance.CreateGameObject(transform, "MarkPoints").transform;
        }

        //初始化被击点
        if (HitPoints == null)
        {
            HitPoints = new List<Transform>();
        }
        else
        {
            HitPoints.Clear();
        }

        // Same hit point lookup as in Bake.
        Transform hitPointRoot = _transfrom.Find("HitPoints");
        if (hitPointRoot != null)
        {
            for (int i = 0; i < Lanes.Count; i++)
            {
                string hitPointName = "HitPoint" + i;
                Transform hitPoint = hitPointRoot.Find(hitPointName);
                if (hitPoint != null)
                {
                    HitPoints.Add(hitPoint);
                }
                else
                {
                    Debug.LogWarning("Hipoint : " + i + " missing !");
                }
            }
        }

        HasInit = true;
    }

    /// <summary>
    /// Returns the point on lane laneIndex that is level with a ruler mileage. It returns null when
    /// the lane index or mileage is out of range, or when the surrounding samples are missing.
    /// </summary>
    public SamplePoint GetPoint(int laneIndex, float mileage)
    {
        // Mileage may equal TotalMileage; the slot check below then decides whether a point can be
        // found.
        if (laneIndex < 0 || laneIndex > Lanes.Count - 1 || mileage < 0 || mileage > TotalMileage || Lanes == null)
        {
            return null;
        }

        SamplePoint sp = null;

        // Taken as one less than what MileageRuler.GetNextSamplePointIndex returns. The check
        // below rejects any index without a following slot in the lane array, so the interpolation
        // always has two neighbours.
        int curMileageIndex = MileageRuler.GetNextSamplePointIndex(mileage) - 1;
        if (curMileageIndex < 0 || curMileageIndex >= Lanes[laneIndex].LaneSamplePoints.Length - 1)
        {
            return null;
        }

        // A null lane slot left by Bake makes the Distance read throw. The catch logs the indices
        // and lengths, and sp stays null.
        try
        {
            //关键距离
            float dis1 = Lanes[laneIndex].LaneSamplePoints[curMileageIndex].Distance;
            float dis2 = Lanes[laneIndex].LaneSamplePoints[curMileageIndex + 1].Distance;

            //里程占比
            float disScale = Mathf.InverseLerp(MileageRuler.LaneSamplePoints[curMileageIndex].Distance,
                MileageRuler.LaneSamplePoints[curMileageIndex + 1].Distance, mileage);

            //关联距离
            float relateDis = Mathf.Lerp(dis1, dis2, disScale);

            // Worked example: ruler slots at 10 and 15 with mileage 12 give disScale 0.4. Lane
            // slots at 11 and 16.5 then give 11 + 0.4 × 5.5 = 13.2, the lane distance evaluated
            // here.
            sp = Lanes[laneIndex].BezierCurveObj.GetBezierPoint(relateDis);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Exception : " + e + "  laneIndex : " + laneIndex + "\t| Lanes : " + Lanes + "\t| curMileageIndex : " + curMileageIndex +
                             "\t| Lanes[laneIndex].LaneSamplePoints.Length" + Lanes[laneIndex].LaneSamplePoints.Length +
                             "\t| MileageRuler.LaneSamplePoints.Length : " + MileageRuler.LaneSamplePoints.Length);
        }

        return sp;
    }

    /// <summary>
    /// Creates a named mark under the MarkPoints root, lets it position itself through Place, and
    /// keeps MarkPoints sorted. Mileages outside 0 to TotalMileage are ignored.
    /// </summary>
    public void AddMarkPoint(float mileage, string name)
    {
        if (mileage < 0 || mileage > TotalMileage)
        {
            return;
        }

        MarkPointObject mk = Utility.Instance.CreateGameObject(_markPointsRoot, name).AddComponent<MarkPointObject>();

        mk.SetRaceway(this);
        mk.Place(mileage);

        MarkPoints.Add(mk);
        MarkPoints.Sort();
    }

    public void RemoveMarkPoint(string name)
    {
        // Walks children backwards because DestroyImmediate removes them at once and would shift
        // later indices. Every child whose GameObject name equals name is removed, not just the
        // first.
        for (int i = _markPointsRoot.childCount - 1; i >= 0; i--)
        {
            var trans = _markPointsRoot.GetChild(i);
            if (trans.name == name)
            {
                var mark = trans.GetComponent<MarkPointObject>();
                MarkPoints.Remove(mark);
                DestroyImmediate(mark.gameObject);
            }
        }
    }

    public MarkPointObject GetMarkPoint(string name)
    {
        for (int i = 0; i < MarkPoints.Count; i++)
        {
            // Substring match on the mark's Name, unlike RemoveMarkPoint's exact GameObject-name
            // match. The first hit in sorted order is returned.
            if (MarkPoints[i].Name.Contains(name))
            {
                return MarkPoints[i];
            }
        }

        return null;
    }

    public void ToggleGizmos(bool show)
    {
        // Skips all work when the state is unchanged, so a first call with false does nothing.
        if (_showGizmos != show)
        {
            _showGizmos = show;

            for (int i = 0; i < Lanes.Count; i++)
            {
                Lanes[i].ShowGizmos = _showGizmos;
                Lanes[i].BezierCurveObj.ShowGizmos = _showGizmos;

                // Point objects without a PointObject component are skipped.
                for (int j = 0; j < Lanes[i].BezierCurveObj.PointObjs.Count; j++)
                {
                    var po = Lanes[i].BezierCurveObj.PointObjs[j].GetComponent<PointObject>();
                    if (po != null)
                    {
                        po.ShowGizmos = _showGizmos;
                    }
                }
            }

            MileageRuler.ShowGizmos = _showGizmos;
            MileageRuler.BezierCurveObj.ShowGizmos = _showGizmos;

            for (int i = 0; i < MileageRuler.BezierCurveObj.PointObjs.Count; i++)
            {
                var po = MileageRuler.BezierCurveObj.PointObjs[i].GetComponent<PointObject>();
                if (po != null)
                {
                    po.ShowGizmos = _showGizmos;
                }
            }

            for (int i = 0; i < MarkPoints.Count; i++)
            {
                MarkPoints[i].ShowGizmos = _showGizmos;
            }
        }
    }

    /// <summary>
    /// A fresh instance starts unbaked and uninitialised even if serialised values say otherwise,
    /// so Bake or Init must run again.
    /// </summary>
    private void Awake()
    {
        _transfrom = transform;
        HasBaked = false;
        HasInit = false;
    }

    private void OnDrawGizmos()
    {
        if (!_showGizmos)
        {
            return;
        }

        // Lines join each ruler point to the same-index point of every lane, relying on Bake
        // giving all these arrays the same length. A lane slot Bake left null gets no line.
        if (MileageRuler == null || MileageRuler.LaneSamplePoints == null || Lanes.Count == 0)
        {
            return;
        }

        Gizmos.color = Color.magenta;
        for (int i = 0; i < MileageRuler.LaneSamplePoints.Length; i++)
        {
            for (int j = 0; j < Lanes.Count; j++)
            {
                if (Lanes[j].LaneSamplePoints[i] != null)
                {
                    Gizmos.DrawLine(MileageRuler.LaneSamplePoints[i].PointObj.position, Lanes[j].LaneSamplePoints[i].PointObj.position);
                }
            }
        }
    }
}
