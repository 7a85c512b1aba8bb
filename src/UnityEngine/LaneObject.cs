/*
 * Holds one lane's travel direction, sample points and Bezier curve, and forwards baking,
 * initialisation and gizmo toggling to that curve.
 */
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// 车道路线
    /// </summary>
    public class LaneObject : MonoBehaviour
    {
        public enum LaneDirection
        {
            Forward,
            Backward,
            Both
        }
        public bool ShowGizmos = false;
        public LaneDirection Direction = LaneDirection.Forward;
        public float ArrowInterval = 20f;       // 箭头间隔
        public SamplePointObject[] LaneSamplePoints;
        public BezierCurveObject BezierCurveObj;
        /// <summary>
        /// Bake and Init both look for the curve among the children when it is unset, then
        /// delegate; with no curve child the call throws a NullReferenceException.
        /// </summary>
        public void Bake()
        {
            if(BezierCurveObj == null)
            {
                BezierCurveObj = transform.GetComponentInChildren<BezierCurveObject>();
            }
            BezierCurveObj.Bake();
        }
        public void Init()
        {
            if (BezierCurveObj == null)
            {
                BezierCurveObj = transform.GetComponentInChildren<BezierCurveObject>();
            }
            BezierCurveObj.Init();
        }
        /// <summary>
        /// 获取最邻近距离块的下一个采样点索引
        /// </summary>
        /// <param name="dist"></param>
        /// <returns></returns>
        public int GetNextSamplePointIndex(float dist)
        {
            int index = -1;
            if(LaneSamplePoints != null)
            {
                for (int i = 0; i < LaneSamplePoints.Length; i++)
                {
                    if(LaneSamplePoints[i].Distance > dist)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        /// <summary>
        /// Needs BezierCurveObj to be set, by Bake, Init or the inspector.
        /// </summary>
        public void ToggleGizmos(bool show)
        {
            ShowGizmos = show;
            BezierCurveObj.ToggleGizmos(show);
        }
        void Start()
        {
        }
        void OnDrawGizmos()
        {
            if (!ShowGizmos)
            {
                return;
            }
            switch (Direction)
            {
                case LaneDirection.Forward:
                    break;
                case LaneDirection.Backward:
                    break;
                case LaneDirection.Both:
                    break;
            }
        }
    }
}
