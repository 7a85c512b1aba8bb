/*
 * Draws a gizmo at this object's position in the chosen shape, colour and size, but only while
 * ShowGizmos is set. When the object is selected, a green outline of the same shape is drawn over
 * it, or a solid green shape for the wire variants.
 */
using UnityEngine;

public class PointObject : MonoBehaviour
{
    public enum Shape
    {
        Sphere,
        Cube,
        WireSphere,
        WireCube
    }

    public bool ShowGizmos = false;
    public Color GizmosColor = Color.white;
    public Shape GizmosShape = Shape.Sphere;
    /// <summary>
    /// Sphere radius; cube shapes use twice this as their side, so 0.2 gives a 0.4 cube as wide as
    /// the 0.2 sphere.
    /// </summary>
    public float GizmosSize = 0.3f;

    /// <summary>
    /// Cached on the first draw, as no other method sets it.
    /// </summary>
    Transform _transform = null;

    void OnDrawGizmos()
    {
        if (!ShowGizmos)
        {
            return;
        }

        DrawPoint(false);

    }

    /// <summary>
    /// Unity also calls OnDrawGizmos for a selected object, so the green overlay lands on top of
    /// the normal shape.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!ShowGizmos)
        {
            return;
        }

        DrawPoint(true);
    }

    void DrawPoint(bool selected)
    {
        if (_transform == null)
        {
            _transform = transform;
        }

        Gizmos.color = GizmosColor;
        switch (GizmosShape)
        {
            case Shape.Sphere:
                Gizmos.DrawSphere(_transform.position, GizmosSize);
                break;
            case Shape.Cube:
                Gizmos.DrawCube(_transform.position, new Vector3(GizmosSize * 2f, GizmosSize * 2f, GizmosSize * 2f));
                break;
            case Shape.WireSphere:
                Gizmos.DrawWireSphere(_transform.position, GizmosSize);
                break;
            case Shape.WireCube:
                Gizmos.DrawWireCube(_transform.position, new Vector3(GizmosSize * 2f, GizmosSize * 2f, GizmosSize * 2f));
                break;
        }

        if (selected)
        {
            Gizmos.color = Color.green;
            switch (GizmosShape)
            {
                case Shape.Sphere:
                    Gizmos.DrawWireSphere(_transform.position, GizmosSize);
                    break;
                case Shape.Cube:
                    Gizmos.DrawWireCube(_transform.position, new Vector3(GizmosSize * 2f, GizmosSize * 2f, GizmosSize * 2f));
                    break;
                case Shape.WireSphere:
                    Gizmos.DrawSphere(_transform.position, GizmosSize);
                    break;
                case Shape.WireCube:
                    Gizmos.DrawCube(_transform.position, new Vector3(GizmosSize * 2f, GizmosSize * 2f, GizmosSize * 2f));
                    break;
            }
        }
    }


}
