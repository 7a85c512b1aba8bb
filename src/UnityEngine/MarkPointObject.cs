/*
 * Marks a spot at a given mileage along a raceway: SetRaceway must be called first, then Place
 * moves the object onto the raceway's mileage ruler curve at that distance, facing along it, and
 * caches the matching point on every lane. CompareTo orders markers by ascending Mileage so a list
 * of them can be sorted along the track.
 */
using System;
using UnityEngine;
namespace UnityEngine
{
    public class MarkPointObject : MonoBehaviour, IComparable<MarkPointObject>
    {
        public bool ShowGizmos = false;
        public Color GizmosColor = Color.yellow;
        public bool Tagged = false;
        public RacewayObject RacewayObj;
        public float Mileage;
        private Transform _transform;
        private SamplePoint _mileageRulerPoint;
        private SamplePoint[] _LaneSamplePoints;
        /// <summary>
        /// Reads the cached transform, which is set only in Start or Place; before either it is
        /// null.
        /// </summary>
        public string Name
        {
            get
            {
                return _transform.name;
            }
        }
        /// <summary>
        /// Sizes the lane cache to the raceway's lane count; Place refuses to run until this has
        /// been called.
        /// </summary>
        public void SetRaceway(RacewayObject obj)
        {
            RacewayObj = obj;
            _LaneSamplePoints = new SamplePoint[RacewayObj.Lanes.Count];
        }
        public void Place(float mileage)
        {
            if (RacewayObj == null)
            {
                Debug.LogError("SetRaceway is not call!");
                return;
            }
            if (_transform == null)
            {
                _transform = transform;
            }
            Mileage = mileage;
            UpdateLanePoint();
            _transform.position = _mileageRulerPoint.Position;
            _transform.rotation = Quaternion.LookRotation(_mileageRulerPoint.Direction);
        }
        /// <summary>
        /// Equal mileages compare as 0, so their relative order after List.Sort isn't fixed.
        /// </summary>
        public int CompareTo(MarkPointObject other)
        {
            if(Mileage > other.Mileage)
            {
                return 1;
            }
            else if(Mileage < other.Mileage)
            {
                return -1;
            }
            return 0;
        }
        void Start()
        {
            _transform = transform;
        }
        void OnDrawGizmos()
        {
            if(!ShowGizmos)
            {
                return;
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
        /// Once the raceway is baked, draws the marker cube and a line to each lane point,
        /// refilling the cache when it is empty; selected adds a green outline.
        /// </summary>
        private void DrawPoint(bool selected)
        {
            if(RacewayObj == null || !RacewayObj.HasBaked)
            {
                return;
            }
            if(_transform == null)
            {
                _transform = transform;
            }
            Gizmos.color = GizmosColor;
            Gizmos.DrawCube(_transform.position, new Vector3(1.5f, 1.5f, 1.5f));
            if (_mileageRulerPoint == null || _LaneSamplePoints == null || _LaneSamplePoints[0] == null)
            {
                UpdateLanePoint();
            }
            if (_mileageRulerPoint != null && _LaneSamplePoints != null)
            {
                for (int i = 0; i < _LaneSamplePoints.Length; i++)
                {
                    Gizmos.DrawWireCube(_LaneSamplePoints[i].Position, new Vector3(1.5f, 1.5f, 1.5f));
                    Gizmos.DrawLine(_mileageRulerPoint.Position, _LaneSamplePoints[i].Position);
                }
            }
            if (selected)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireCube(_transform.position, new Vector3(1.5f, 1.5f, 1.5f));
            }
        }
        /// <summary>
        /// Samples the ruler curve for the marker's own position and direction, and lane i through
        /// RacewayObj.GetPoint(i, Mileage); allocates the array when SetRaceway wasn't called.
        /// </summary>
        private void UpdateLanePoint()
        {
            _mileageRulerPoint = RacewayObj.MileageRuler.BezierCurveObj.GetBezierPoint(Mileage);
            if (_LaneSamplePoints == null)
            {
                _LaneSamplePoints = new SamplePoint[RacewayObj.Lanes.Count];
            }
            for (int i = 0; i < RacewayObj.Lanes.Count; i++)
            {
                _LaneSamplePoints[i] = RacewayObj.GetPoint(i, Mileage);
            }
        }
    }
}
