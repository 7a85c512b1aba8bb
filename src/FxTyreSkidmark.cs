/*
 * Leaves a mark under each wheel whenever that wheel has moved a set distance since its last mark.
 * Init starts loading the mark prefab asynchronously, and OnIdle places nothing until it arrives.
 * Switch turns placement on or off and forgets earlier positions. OnIdle, called repeatedly,
 * passes each new spot to PlaceMark, which creates marks up to the cap and then reuses the oldest
 * in turn.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 轮胎印：开启时，每隔一段距离在各车轮下方留下一个轮胎印，数量到上限后循环复用
/// </summary>
public class FxTyreSkidmark
{
    public int MarkCountMax = 100;
    public float MarkInterval = 0.5f;

    private GameObject _markPrefab;
    private Transform _markRoot;
    private Transform[] _wheels;
    private float _wheelRadius;
    private bool _on;
    private Vector3[] _lastPositions;
    private List<GameObject> _marks = new List<GameObject>();
    private int _nextMark;

    public void Init(string dataName, Transform markRoot, Transform[] wheels, float wheelDiameter)
    {
        _markRoot = markRoot;
        _wheels = wheels;
        // With a diameter of 0.6, marks sit 0.3 below each wheel centre.
        _wheelRadius = wheelDiameter * 0.5f;
        _lastPositions = new Vector3[wheels.Length];

        // The loader passes this instance back as AsyncState, which the callback casts to store
        // the prefab.
        Root.Instance.AssetMgr.LoadBundleAsync(dataName, (LoadObjectResult lor) =>
        {
            ((FxTyreSkidmark)lor.AsyncState)._markPrefab = lor.Obj as GameObject;
        }, this);
    }

    public void Switch(bool on)
    {
        _on = on;
        for (int i = 0; i < _lastPositions.Length; i++)
        {
            // Zero means no previous mark, so each wheel marks on its next OnIdle.
            _lastPositions[i] = Vector3.zero;
        }
    }

    public void OnIdle()
    {
        if (!_on || _markPrefab == null)
        {
            return;
        }

        for (int i = 0; i < _wheels.Length; i++)
        {
            if (_wheels[i] == null)
            {
                continue;
            }
            Vector3 position = _wheels[i].position - Vector3.up * _wheelRadius;
            // With the default interval of 0.5, a wheel that has moved only 0.3 gets no new mark.
            if (_lastPositions[i] != Vector3.zero && (position - _lastPositions[i]).magnitude < MarkInterval)
            {
                continue;
            }
            // A mark faces the direction of travel, or the wheel's forward for the first mark.
            Vector3 direction = _lastPositions[i] != Vector3.zero ? position - _lastPositions[i] : _wheels[i].forward;
            _lastPositions[i] = position;
            PlaceMark(position, direction);
        }
    }

    private void PlaceMark(Vector3 position, Vector3 direction)
    {
        GameObject mark;
        if (_marks.Count < MarkCountMax)
        {
            mark = Object.Instantiate(_markPrefab);
            mark.name = _markPrefab.name;
            mark.transform.parent = _markRoot;
            _marks.Add(mark);
        }
        else
        {
            mark = _marks[_nextMark];
            // With a cap of 100, the hundred-and-first mark reuses index 0, then 1, wrapping after
            // 99.
            _nextMark = (_nextMark + 1) % MarkCountMax;
        }
        mark.transform.position = position;
        mark.transform.rotation = Quaternion.LookRotation(direction);
    }
}
