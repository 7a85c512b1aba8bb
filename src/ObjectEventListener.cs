/*
 * Turns a GameObject's per-frame Update and its pointer clicks into delegate calls. Callers get
 * the component through Get and then assign UpdateEventHander or PointerClickHander.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 物体事件监听：把物体的 Update 与点击转成事件
/// </summary>
public class ObjectEventListener : MonoBehaviour, IPointerClickHandler
{
    public Action UpdateEventHander;
    public Action<PointerEventData> PointerClickHander;

    /// <summary>
    /// Reuses an existing listener, so repeated calls on one object share a single pair of
    /// delegates instead of adding duplicate components.
    /// </summary>
    public static ObjectEventListener Get(GameObject go)
    {
        ObjectEventListener listener = go.GetComponent<ObjectEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<ObjectEventListener>();
        }
        return listener;
    }

    void Update()
    {
        if (UpdateEventHander != null)
            UpdateEventHander();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (PointerClickHander != null)
            PointerClickHander(eventData);
    }
}
