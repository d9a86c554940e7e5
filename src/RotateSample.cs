/*
 * Rocks the object around x by 0.25 in iTween RotateBy units, ping-ponging forever after 0.4 s.
 */
using UnityEngine;

public class RotateSample : MonoBehaviour
{
	void Start() {
		iTween.RotateBy(gameObject, iTween.Hash("x",.25, "easeType", "easeInOutBack", "loopType", "pingPong", "delay", .4));
	}
}
