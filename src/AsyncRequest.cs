/*
 * Polled state of one task: Progress runs 0 to 1, then IsDone.
 */
using System;
using UnityEngine;


public class AsyncRequest
{
    public bool IsDone;
    public float Progress;

}
