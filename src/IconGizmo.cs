/*
 * Declares an editor gizmo hook whose OnDrawGizmos draws nothing.
 */
using UnityEngine;

public class IconGizmo : MonoBehaviour {

	void OnDrawGizmos () {
	}
}
