/*
 * Builds a chain of cubic Bézier segments from named child objects and samples it into points
 * measured by distance along the chain. The add and delete methods grow or shrink the chain at
 * either end by creating or destroying children named "Anchor n", each with "Control 0" or
 * "Control 1" children. AnalysisACPointObj rescans those names into PointObjs, a flat list read
 * four entries at a time per segment. Bake turns each group into a BezierCell, samples it Segment
 * times and creates one object per sample under a "SamplePointObjs" child, carrying the running
 * distance; Init instead relinks objects already there. GetBezierPoint then maps a distance along
 * the whole chain to an interpolated position and direction, and OnDrawGizmos draws the handles
 * and the sampled polyline.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One sample on a cell: Position on the curve, Direction as a unit tangent estimate and Distance
/// along the curve, which stays -1 until a sampler sets it.
/// </summary>
public class SamplePoint
{
    public Vector3 Position = Vector3.zero;
    public Vector3 Direction = Vector3.up;

    public float Distance = -1;
}

/// <summary>
/// One cubic segment from AnchorPoint0 to AnchorPoint1, with ControlPoint0 as the handle leaving
/// the first anchor and ControlPoint1 as the handle entering the second; it holds Transforms, so
/// each evaluation reads their current positions.
/// </summary>
public class BezierCell
{
    public float Length = 0f;

    public Transform AnchorPoint0;
    public Transform ControlPoint0;
    public Transform AnchorPoint1;
    public Transform ControlPoint1;

    public BezierCell(Transform a0, Transform c0, Transform a1, Transform c1)
    {
        AnchorPoint0 = a0;
        ControlPoint0 = c0;
        AnchorPoint1 = a1;
        ControlPoint1 = c1;
    }

    /// <summary>
    /// Evaluates segment+1 points at evenly spaced t, so segment 15 gives t = 0, 1/15, ..., 1.
    /// Distance is the running sum of straight chord lengths between neighbours, which comes closer
    /// to the arc length as segment grows; BakeSamplePointObjs only calls this with segment of 1 or
    /// more.
    /// </summary>
    public List<SamplePoint> UpdateSamplePoints(int segment)
    {
        List<SamplePoint> pointList = new List<SamplePoint>();

        float distance = 0f;
        for (int i = 0; i <= segment; ++i)
        {
            SamplePoint p = new SamplePoint();
            float t = (float)i / segment;
            p.Position = GetBezierCellPoint(t);
            // Direction is a forward difference over 0.01 in t; at t = 1 this evaluates the cubic
            // at 1.01, just past the end anchor.
            p.Direction = (GetBezierCellPoint(t + 0.01f) - p.Position).normalized;
            if (i == 0)
            {
                p.Distance = 0f;
            }
            else
            {
                // With samples at (0,0,0), (0,0,3) and (0,4,3), distances come out 0, 3 and 7.
                float len = (p.Position - pointList[i - 1].Position).magnitude;
                p.Distance = len + distance;

                distance += len;
            }
            pointList.Add(p);
        }

        return pointList;
    }

    /// <summary>
    /// Expands the cubic into a·t³ + b·t² + c·t + p0 per axis, with p3 (ControlPoint1) as the
    /// second handle and p2 (AnchorPoint1) as the endpoint. At t = 0 it returns AnchorPoint0; at t
    /// = 1, a + b + c = p2 − p0, so it returns AnchorPoint1. t is not clamped.
    /// </summary>
    public Vector3 GetBezierCellPoint(float t)
    {
        Vector3 p0 = AnchorPoint0.position;
        Vector3 p1 = ControlPoint0.position;
        Vector3 p2 = AnchorPoint1.position;
        Vector3 p3 = ControlPoint1.position;

        // c, b and a are the t, t² and t³ coefficients: c = 3(p1 − p0), b = 3(p3 − 2p1 + p0), a =
        // p2 − 3p3 + 3p1 − p0.
        float cx = 3.0f * (p1.x - p0.x);
        float bx = 3.0f * (p3.x - p1.x) - cx;
        float ax = p2.x - p0.x - cx - bx;

        float cy = 3.0f * (p1.y - p0.y);
        float by = 3.0f * (p3.y - p1.y) - cy;
        float ay = p2.y - p0.y - cy - by;

        float cz = 3.0f * (p1.z - p0.z);
        float bz = 3.0f * (p3.z - p1.z) - cz;
        float az = p2.z - p0.z - cz - bz;

        return new Vector3(ax * t * t * t + bx * t * t + cx * t + p0.x,
                           ay * t * t * t + by * t * t + cy * t + p0.y,
                           az * t * t * t + bz * t * t + cz * t + p0.z);
    }
}

/// <summary>
/// Component on each generated sample object; PointObj is that object's own transform, whose
/// forward is the sample's tangent, and Distance is measured from the start of the whole chain.
/// </summary>
public class SamplePointObject : PointObject
{
    public Transform PointObj;
    public float Distance = 0f;
}

/// <summary>
/// Runs in the editor as well as in play mode, so gizmo drawing can rebake the curve while editing.
/// </summary>
[ExecuteInEditMode]
public class BezierCurveObject : MonoBehaviour
{
    public bool ShowGizmos = false;

    public Color CurveColor = Color.white;

    /// <summary>
    /// Steps per cell; each cell yields Segment+1 samples before the shared end sample is dropped.
    /// </summary>
    [Range(1, 30)]
    [SerializeField]
    public int Segment = 15;

    /// <summary>
    /// Rebuilt from PointObjs by Bake and Init; BezierCell is not marked serializable, so Unity
    /// does not keep this list across reloads.
    /// </summary>
    public List<BezierCell> BezierCells = new List<BezierCell>();
    /// <summary>
    /// One list per cell, in cell order; Unity does not serialize a list of lists, so
    /// InitSamplePointObjs refills it from the "SamplePointObjs" children.
    /// </summary>
    public List<List<SamplePointObject>> SamplePointObjs = new List<List<SamplePointObject>>();

    /// <summary>
    /// Groups of four per cell: start anchor, its control toward the next anchor, end anchor, its
    /// control toward the start anchor, ordered from the lowest anchor number up. The delete
    /// methods rely on this layout.
    /// </summary>
    public List<Transform> PointObjs = new List<Transform>();

    Transform _transform = null;

    /// <summary>
    /// Rescans anchors, rebuilds cells and regenerates every sample object; OnDrawGizmos calls this
    /// every fifth frame.
    /// </summary>
    public void Bake()
    {
        if (_transform != null)
        {
            _transform = transform;
        }
        // AnalysisACPointObj goes first: it caches _transform when unset, which
        // BakeSamplePointObjs needs, and refreshes PointObjs, which BakeCurvePoints groups into
        // cells.
        AnalysisACPointObj();
        BakeCurvePoints();
    }

    /// <summary>
    /// Rebuilds cells from PointObjs as they stand and relinks existing sample objects, without
    /// rescanning anchors or regenerating samples.
    /// </summary>
    public void Init()
    {
        if (_transform == null)
        {
            _transform = transform;
        }
        InitCurvePoints();
    }

    /// <summary>
    /// Appends an anchor after the highest-numbered one, joins it to the old end with two controls
    /// one unit out along the line between them, then rescans. With no children it creates the
    /// first cell instead: Anchor 0 at this object's position and Anchor 1 dist units along world
    /// +z, each with a control one unit toward the other.
    /// </summary>
    public void AddACPoint(float dist = 5f)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        if (_transform.childCount == 0)
        {
            var eleObj0 = new GameObject("Anchor 0");
            eleObj0.transform.parent = _transform;
            eleObj0.transform.position = _transform.position;

            var point0 = eleObj0.AddComponent<PointObject>();
            point0.GizmosColor = CurveColor;
            point0.GizmosShape = PointObject.Shape.Sphere;
            point0.GizmosSize = 0.4f;

            var controlObj1 = new GameObject("Control 1");
            controlObj1.transform.parent = eleObj0.transform;
            controlObj1.transform.localPosition = new Vector3(0, 0, 1f);

            var point1 = controlObj1.AddComponent<PointObject>();
            point1.GizmosColor = CurveColor;
            point1.GizmosShape = PointObject.Shape.Cube;
            point1.GizmosSize = 0.2f;

            var eleObj1 = new GameObject("Anchor 1");
            eleObj1.transform.parent = _transform;
            eleObj1.transform.position = eleObj0.transform.position + new Vector3(0, 0, dist);

            var point2 = eleObj1.AddComponent<PointObject>();
            point2.GizmosColor = CurveColor;
            point2.GizmosShape = PointObject.Shape.Sphere;
            point2.GizmosSize = 0.4f;

            var controlObj0 = new GameObject("Control 0");
            controlObj0.transform.parent = eleObj1.transform;
            controlObj0.transform.localPosition = new Vector3(0, 0, -1f);

            var point3 = controlObj0.AddComponent<PointObject>();
            point3.GizmosColor = CurveColor;
            point3.GizmosShape = PointObject.Shape.Cube;
            point3.GizmosSize = 0.2f;
        }
        else
        {
            int index = 0;
            Transform lastEle = null;
            // Walks Anchor 0, 1, 2, ... until a name is missing, so lastEle is the highest
            // consecutive anchor and index the next free number; without Anchor 0 nothing is
            // added.
            while (_transform.Find("Anchor " + index) != null)
            {
                lastEle = _transform.Find("Anchor " + index);
                index++;
            }

            if (lastEle != null)
            {
                var eleObj0 = new GameObject("Anchor " + index);
                eleObj0.transform.parent = _transform;

                // Continues the line through the last two anchors: with Anchor 0 at (0,0,0) and
                // Anchor 1 at (0,0,5), Anchor 2 lands at (0,0,10), its Control 0 at (0,0,9) and
                // Anchor 1's new Control 1 at (0,0,6). When index is 1 this names Anchor -1, so a
                // chain grown backwards still gives a direction.
                Transform prevEle = _transform.Find("Anchor " + (index - 2));
                Vector3 dir = prevEle != null ? (lastEle.position - prevEle.position).normalized : Vector3.forward;

                eleObj0.transform.position = lastEle.position + dir * dist;
                eleObj0.transform.localRotation = Quaternion.identity;

                var point0 = eleObj0.AddComponent<PointObject>();
                point0.GizmosColor = CurveColor;
                point0.GizmosShape = PointObject.Shape.Sphere;
                point0.GizmosSize = 0.4f;

                var controlObj1 = new GameObject("Control 0");
                controlObj1.transform.parent = eleObj0.transform;

                dir = (lastEle.position - eleObj0.transform.position).normalized;

                controlObj1.transform.position = eleObj0.transform.position + dir * 1f;
                controlObj1.transform.localRotation = Quaternion.identity;

                var point1 = controlObj1.AddComponent<PointObject>();
                point1.GizmosColor = CurveColor;
                point1.GizmosShape = PointObject.Shape.Cube;
                point1.GizmosSize = 0.2f;

                var controlObj0 = new GameObject("Control 1");
                // The old end anchor gets the Control 1 that AnalysisACPointObj pairs with the new
                // anchor's Control 0.
                controlObj0.transform.parent = lastEle.transform;

                dir = (eleObj0.transform.position - lastEle.position).normalized;

                controlObj0.transform.position = lastEle.transform.position + dir * 1f;
                controlObj0.transform.localRotation = Quaternion.identity;

                var point3 = controlObj0.AddComponent<PointObject>();
                point3.GizmosColor = CurveColor;
                point3.GizmosShape = PointObject.Shape.Cube;
                point3.GizmosSize = 0.2f;
            }
        }

        // PointObjs now includes the new cell; samples are not rebuilt until Bake.
        AnalysisACPointObj();
    }
    /// <summary>
    /// Removes the last cell. The child count includes the "SamplePointObjs" group when present;
    /// with two or fewer children everything is destroyed. Otherwise the last three PointObjs
    /// entries go: the end anchor's Control 0, the end anchor, and the previous anchor's control
    /// toward it. PointObjs is trimmed in place, not rescanned, so it must match the children as
    /// the last rescan left them.
    /// </summary>
    public void DeleteACPoint()
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        if (_transform.childCount <= 2)
        {
            for (int i = 0, n = _transform.childCount; i < n; ++i)
            {
                // Always takes child 0 because each destroy shifts the rest down; n is read once
                // before the loop.
                DestroyImmediate(_transform.GetChild(0).gameObject);
            }
        }
        else
        {
            DestroyImmediate(PointObjs[PointObjs.Count - 1].gameObject);
            PointObjs.RemoveAt(PointObjs.Count - 1);

            DestroyImmediate(PointObjs[PointObjs.Count - 1].gameObject);
            PointObjs.RemoveAt(PointObjs.Count - 1);

            // the previous anchor's control towards the deleted one
            DestroyImmediate(PointObjs[PointObjs.Count - 1].gameObject);
            PointObjs.RemoveAt(PointObjs.Count - 1);
        }
    }
    /// <summary>
    /// Mirror of AddACPoint toward negative numbers: the new anchor gets the next lower number and
    /// a Control 1 facing the old front anchor, which gets a Control 0 facing it. On an empty
    /// object it creates Anchor -1 dist units along world −z and Anchor 0 at this object's
    /// position.
    /// </summary>
    public void AddRearACPoint(float dist = 5f)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        if (_transform.childCount == 0)
        {
            var eleObj0 = new GameObject("Anchor -1");
            eleObj0.transform.parent = _transform;
            eleObj0.transform.position = _transform.position - new Vector3(0, 0, dist);

            var point0 = eleObj0.AddComponent<PointObject>();
            point0.GizmosColor = CurveColor;
            point0.GizmosShape = PointObject.Shape.Sphere;
            point0.GizmosSize = 0.4f;

            var controlObj1 = new GameObject("Control 1");
            controlObj1.transform.parent = eleObj0.transform;
            controlObj1.transform.localPosition = new Vector3(0, 0, 1f);

            var point1 = controlObj1.AddComponent<PointObject>();
            point1.GizmosColor = CurveColor;
            point1.GizmosShape = PointObject.Shape.Cube;
            point1.GizmosSize = 0.2f;

            var eleObj1 = new GameObject("Anchor 0");
            eleObj1.transform.parent = _transform;
            eleObj1.transform.position = _transform.position;

            var point2 = eleObj1.AddComponent<PointObject>();
            point2.GizmosColor = CurveColor;
            point2.GizmosShape = PointObject.Shape.Sphere;
            point2.GizmosSize = 0.4f;

            var controlObj0 = new GameObject("Control 0");
            controlObj0.transform.parent = eleObj1.transform;
            controlObj0.transform.localPosition = new Vector3(0, 0, -1f);

            var point3 = controlObj0.AddComponent<PointObject>();
            point3.GizmosColor = CurveColor;
            point3.GizmosShape = PointObject.Shape.Cube;
            point3.GizmosSize = 0.2f;
        }
        else
        {
            int index = 0;
            Transform lastEle = null;
            // index runs 0, -1, -2, ...; with Anchor 0 and Anchor -1 present, lastEle is Anchor -1
            // and the new anchor is Anchor -2.
            while (_transform.Find("Anchor " + index) != null)
            {
                lastEle = _transform.Find("Anchor " + index);
                index--;
            }

            if (lastEle != null)
            {
                var eleObj0 = new GameObject("Anchor " + index);
                eleObj0.transform.parent = _transform;

                // index + 2 is the anchor behind lastEle; when index is -1 that is Anchor 1, so a
                // forward-built chain extended backwards keeps its line.
                Transform prevEle = _transform.Find("Anchor " + (index + 2));
                Vector3 dir = prevEle != null ? (lastEle.position - prevEle.position).normalized : -Vector3.forward;

                eleObj0.transform.position = lastEle.position + dir * dist;
                eleObj0.transform.localRotation = Quaternion.identity;

                var point0 = eleObj0.AddComponent<PointObject>();
                point0.GizmosColor = CurveColor;
                point0.GizmosShape = PointObject.Shape.Sphere;
                point0.GizmosSize = 0.4f;

                var controlObj1 = new GameObject("Control 1");
                controlObj1.transform.parent = eleObj0.transform;

                dir = (lastEle.position - eleObj0.transform.position).normalized;

                controlObj1.transform.position = eleObj0.transform.position + dir * 1f;
                controlObj1.transform.localRotation = Quaternion.identity;

                var point1 = controlObj1.AddComponent<PointObject>();
                point1.GizmosColor = CurveColor;
                point1.GizmosShape = PointObject.Shape.Cube;
                point1.GizmosSize = 0.2f;

                var controlObj0 = new GameObject("Control 0");
                controlObj0.transform.parent = lastEle.transform;

                dir = (eleObj0.transform.position - lastEle.position).normalized;

                controlObj0.transform.position = lastEle.transform.position + dir * 1f;
                controlObj0.transform.localRotation = Quaternion.identity;

                var point3 = controlObj0.AddComponent<PointObject>();
                point3.GizmosColor = CurveColor;
                point3.GizmosShape = PointObject.Shape.Cube;
                point3.GizmosSize = 0.2f;
            }
        }

        AnalysisACPointObj();
    }
    /// <summary>
    /// Removes the first cell: entries 0 and 1 are the lowest anchor and its Control 1, and after
    /// they go, entry 1 is the next anchor's Control 0. Same child-count branch and no rescan as
    /// DeleteACPoint.
    /// </summary>
    public void DeleteRearACPoint()
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        if (_transform.childCount <= 2)
        {
            for (int i = 0, n = _transform.childCount; i < n; ++i)
            {
                DestroyImmediate(_transform.GetChild(0).gameObject);
            }
        }
        else
        {
            DestroyImmediate(PointObjs[1].gameObject);
            PointObjs.RemoveAt(1);

            DestroyImmediate(PointObjs[0].gameObject);
            PointObjs.RemoveAt(0);

            // the next anchor's control towards the deleted one
            DestroyImmediate(PointObjs[1].gameObject);
            PointObjs.RemoveAt(1);
        }
    }
    /// <summary>
    /// 路程
    /// </summary>
    public float Distance
    {
        // Total chain length, read from the last sample of the last cell; -1 until Bake or Init
        // has filled SamplePointObjs.
        get
        {
            if (SamplePointObjs.Count > 0 && SamplePointObjs[SamplePointObjs.Count - 1].Count > 0)
            {
                var itemList = SamplePointObjs[SamplePointObjs.Count - 1];
                return itemList[itemList.Count - 1].Distance;
            }
            return -1;
        }
    }

    /// <summary>
    /// Returns null for a negative distance or an unbaked chain, the first or last sample at or
    /// beyond the ends, and otherwise a linear blend of the two samples around dist.
    /// </summary>
    public SamplePoint GetBezierPoint(float dist)
    {
        SamplePoint p = null;
        if (dist < 0 || SamplePointObjs.Count <= 0)
        {
            return null;
        }

        if (dist == 0f)
        {
            p = new SamplePoint();
            if (SamplePointObjs.Count > 0 && SamplePointObjs[0].Count > 0)
            {
                p.Position = SamplePointObjs[0][0].PointObj.position;
                // End directions come from the neighbouring sample's forward, the second sample
                // here and the next-to-last one below, so these lists need at least two samples.
                p.Direction = SamplePointObjs[0][1].PointObj.forward;
                p.Distance = SamplePointObjs[0][0].Distance;
            }
        }
        else if (dist >= Distance)
        {
            p = new SamplePoint();
            if (SamplePointObjs.Count > 0 && SamplePointObjs[SamplePointObjs.Count - 1].Count > 0)
            {
                var itemList = SamplePointObjs[SamplePointObjs.Count - 1];
                p.Position = itemList[itemList.Count - 1].PointObj.position;
                p.Direction = itemList[itemList.Count - 2].PointObj.forward;
                p.Distance = itemList[itemList.Count - 1].Distance;
            }
        }
        else
        {
            // Linear scan for the first sample beyond dist. The first sample's Distance is 0 and
            // dist is positive here, so j is 0 only in a later cell, where the point before it is
            // the previous cell's last sample.
            for (int i = 0; i < SamplePointObjs.Count; ++i)
            {
                var itemList = SamplePointObjs[i];
                for (int j = 0; j < itemList.Count; ++j)
                {
                    if (itemList[j].Distance > dist)
                    {
                        p = new SamplePoint();
                        SamplePointObject item0;
                        if (j < 1)
                        {
                            item0 = SamplePointObjs[i - 1][SamplePointObjs[i - 1].Count - 1];
                        }
                        else
                        {
                            item0 = itemList[j - 1];
                        }
                        // Samples at 4 and 8 with dist 5 give ratio 0.25, a quarter of the way
                        // between them. The direction blends two unit forwards, so it can be
                        // shorter than one unit.
                        float ratio = Mathf.InverseLerp(item0.Distance, itemList[j].Distance, dist);
                        p.Position = Vector3.Lerp(item0.PointObj.position, itemList[j].PointObj.position, ratio);
                        p.Direction = Vector3.Lerp(item0.PointObj.forward, itemList[j].PointObj.forward, ratio);
                        p.Distance = dist;

                        return p;
                    }
                }
            }
        }

        return p;
    }

    /// <summary>
    /// Only the anchors and controls in PointObjs are switched, and each must carry a PointObject;
    /// sample objects keep their own flag.
    /// </summary>
    public void ToggleGizmos(bool show)
    {
        ShowGizmos = show;

        for (int i = 0; i < PointObjs.Count; ++i)
        {
            PointObjs[i].GetComponent<PointObject>().ShowGizmos = show;
        }
    }

    // Use this for initialization
    void Start()
    {
        _transform = transform;
    }

    void OnDrawGizmos()
    {
        if (!ShowGizmos)
        {
            return;
        }

        // While gizmos are shown, the chain is rebaked every fifth frame, recreating all sample
        // objects so moved anchors and controls show up.
        if (Time.frameCount % 5 == 0)
        {
            Bake();
        }

        // Blue lines draw each cell's two handles, anchor to control.
        Gizmos.color = Color.blue;
        for (int i = 0; i < BezierCells.Count; ++i)
        {
            BezierCell p = BezierCells[i];
            Gizmos.DrawLine(p.AnchorPoint0.position, p.ControlPoint0.position);
            Gizmos.DrawLine(p.AnchorPoint1.position, p.ControlPoint1.position);
        }

        Gizmos.color = CurveColor;
        for (int i = 0; i < SamplePointObjs.Count; ++i)
        {
            var itemList = SamplePointObjs[i];
            for (int j = 0; j < itemList.Count - 1; ++j)
            {
                Gizmos.DrawLine(itemList[j].PointObj.position, itemList[j + 1].PointObj.position);
            }

            // Non-last cells lost their final sample during baking, so this line bridges each
            // cell's last sample to the next cell's first.
            if (i < SamplePointObjs.Count - 1)
            {
                var item0 = itemList[itemList.Count - 1];
                var item1 = SamplePointObjs[i + 1][0];

                Gizmos.DrawLine(item0.PointObj.position, item1.PointObj.position);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        if (!ShowGizmos)
        {
            return;
        }
    }

    /// <summary>
    /// Rebuilds PointObjs from child names. The first pass adds a cell for each Anchor i whose
    /// Control 1 and whose successor's Control 0 exist; a cell missing any piece is skipped and the
    /// scan goes on. childCount bounds the anchor numbers since every anchor is a child.
    /// </summary>
    void AnalysisACPointObj()
    {
        if (_transform == null)
        {
            _transform = transform;
        }
        PointObjs.Clear();

        // 10000 only marks that Anchor 0 was not found; the backward pass runs only when it
        // exists.
        int startIndex = 10000;
        for (int i = 0; i < _transform.childCount; ++i)
        {
            var p0 = _transform.Find("Anchor " + i);
            var c1 = p0 != null ? p0.Find("Control 1") : null;

            var p1 = _transform.Find("Anchor " + (i + 1));
            var c0 = p1 != null ? p1.Find("Control 0") : null;

            if (i == 0 && p0 != null)
            {
                startIndex = 0;
            }

            if (p0 != null && c1 != null && p1 != null && c0 != null)
            {
                PointObjs.Add(p0);
                PointObjs.Add(c1);
                PointObjs.Add(p1);
                PointObjs.Add(c0);
            }
        }

        if (startIndex == 0)
        {
            for (int i = 0; i < _transform.childCount; ++i)
            {
                // Walks Anchor 0, -1, -2, ..., pairing each anchor's Control 0 with the next lower
                // anchor's Control 1.
                var p0 = _transform.Find("Anchor " + (i * -1));
                var c1 = p0 != null ? p0.Find("Control 0") : null;

                var p1 = _transform.Find("Anchor " + ((i + 1) * -1));
                var c0 = p1 != null ? p1.Find("Control 1") : null;

                if (p0 != null && c1 != null && p1 != null && c0 != null)
                {
                    // Four front inserts in reverse leave lower anchor, its Control 1, higher
                    // anchor, its Control 0, matching the forward groups; each lower cell lands in
                    // front, so the list runs from the lowest anchor up.
                    PointObjs.Insert(0, c1);
                    PointObjs.Insert(0, p0);
                    PointObjs.Insert(0, c0);
                    PointObjs.Insert(0, p1);
                }
            }
        }

    }

    /// <summary>
    /// Groups PointObjs four at a time into cells, ignoring a trailing partial group, then
    /// regenerates samples with the current Segment.
    /// </summary>
    void BakeCurvePoints()
    {
        BezierCells.Clear();
        for (int i = 0; i < PointObjs.Count; i += 4)
        {
            if (i + 3 < PointObjs.Count)
            {
                BezierCell p = new BezierCell(PointObjs[i], PointObjs[i + 1], PointObjs[i + 2], PointObjs[i + 3]);
                BezierCells.Add(p);
            }
        }

        BakeSamplePointObjs(Segment);
    }

    /// <summary>
    /// Same grouping as BakeCurvePoints, but relinks existing sample objects instead of
    /// regenerating them.
    /// </summary>
    void InitCurvePoints()
    {
        BezierCells.Clear();
        for (int i = 0; i < PointObjs.Count; i += 4)
        {
            if (i + 3 < PointObjs.Count)
            {
                BezierCell p = new BezierCell(PointObjs[i], PointObjs[i + 1], PointObjs[i + 2], PointObjs[i + 3]);
                BezierCells.Add(p);
            }
        }

        InitSamplePointObjs();
    }

    /// <summary>
    /// Replaces the "SamplePointObjs" child with fresh objects: a "BezierCell_i" group per cell and
    /// a "SamplePointObj_j" per sample, facing along its tangent and holding its distance from the
    /// chain's start. A segment of 0 or less changes nothing.
    /// </summary>
    public void BakeSamplePointObjs(int segment)
    {
        if (segment <= 0)
        {
            return;
        }

        Transform samplePointGroup = _transform.Find("SamplePointObjs");
        if (samplePointGroup != null)
        {
            // DestroyImmediate on the Windows and macOS editor platforms, since this also runs
            // while editing; elsewhere Destroy, which removes the object at the end of the frame.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                DestroyImmediate(samplePointGroup.gameObject);
            }
            else
            {
                Destroy(samplePointGroup.gameObject);
            }
        }

        samplePointGroup = Utility.Instance.CreateGameObject(_transform, "SamplePointObjs").transform;
        SamplePointObjs.Clear();

        // Running offset so each cell's distances continue from where the previous cell ended.
        float distance = 0f;
        for (int i = 0; i < BezierCells.Count; ++i)
        {
            Transform item = Utility.Instance.CreateGameObject(samplePointGroup, "BezierCell_" + i).transform;
            item.parent = samplePointGroup;
            item.localPosition = Vector3.zero;
            item.localRotation = Quaternion.identity;

            var pointList = new List<SamplePointObject>();
            List<SamplePoint> points = BezierCells[i].UpdateSamplePoints(segment);
            if (points != null && points.Count > 0)
            {
                for (int j = 0; j < points.Count; ++j)
                {
                    points[j].Distance += distance;

                    Transform obj = Utility.Instance.CreateGameObject(samplePointGroup, "SamplePointObj_" + j).transform;
                    obj.parent = item;
                    obj.position = points[j].Position;
                    // The sample's forward becomes its tangent; GetBezierPoint reads the direction
                    // back from there.
                    obj.rotation = Quaternion.LookRotation(points[j].Direction);
                    SamplePointObject p = obj.gameObject.AddComponent<SamplePointObject>();
                    p.PointObj = obj;
                    p.Distance = points[j].Distance;
                    p.GizmosSize = 0.1f;
                    p.GizmosColor = Color.gray;
                    pointList.Add(p);
                }
                // With segment 2, cell 0 gives 0, 4, 8, so distance becomes 8; the sample at 8 is
                // dropped because adjacent cells share that anchor, and cell 1's samples become 8,
                // 11, 14.
                distance = points[points.Count - 1].Distance;

                if (i != BezierCells.Count - 1)
                {
                    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                    {
                        DestroyImmediate(pointList[pointList.Count - 1].PointObj.gameObject);
                    }
                    else
                    {
                        Destroy(pointList[pointList.Count - 1].PointObj.gameObject);
                    }

                    pointList.RemoveAt(pointList.Count - 1);
                }
            }

            SamplePointObjs.Add(pointList);
        }
    }

    /// <summary>
    /// Relinks existing sample components by name in index order; a name missing within the child
    /// count is skipped. Uses _transform, which Init sets first.
    /// </summary>
    public void InitSamplePointObjs()
    {
        SamplePointObjs.Clear();
        Transform samplePointGroup = _transform.Find("SamplePointObjs");
        if (samplePointGroup != null)
        {
            for (int i = 0; i < samplePointGroup.childCount; ++i)
            {
                Transform item = samplePointGroup.Find("BezierCell_" + i);
                if (item != null)
                {
                    var pointList = new List<SamplePointObject>();
                    for (int j = 0; j < item.childCount; ++j)
                    {
                        Transform point = item.Find("SamplePointObj_" + j);
                        if (point != null)
                        {
                            SamplePointObject p = point.GetComponent<SamplePointObject>();
                            pointList.Add(p);
                        }
                    }

                    SamplePointObjs.Add(pointList);
                }
            }
        }
    }
}
