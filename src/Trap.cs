/*
 * Holds a distance value, a Line number and a RacewayObject reference, with no behaviour.
 */
using UnityEngine;

public class Trap
{
public float Dis;
    public int Line;
    public RacewayObject racewayObject;
}
