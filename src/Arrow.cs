/*
 * A Unity behaviour whose Start and Update hooks are empty, so it adds no per-frame work.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
