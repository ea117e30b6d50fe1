/*
 * Keeps this object inside a box every frame, either pinning an out-of-range axis to the limit or
 * returning it to its last in-range value. With an orthographic camera assigned, the test uses the
 * camera's visible rectangle instead of its centre and leaves z unchecked.
 */
using UnityEngine;

public class WorldLimits : MonoBehaviour {
	/// <summary>
	/// Clamp moves an offending axis onto the limit; Restore puts that axis back to
	/// lastGoodPosition.
	/// </summary>
	public enum LimitResolution
	{
		Clamp = 0,
		Restore = 1
	}
	public Camera useThisCamera;
	public LimitResolution resolution;
	
	public float minX = -1000;
	public float maxX = 1000;
	public float minY = -1000;
	public float maxY = 1000;
	public float minZ = -1000;
	public float maxZ = 1000;
	
	/// <summary>
	/// Rewritten every frame with the corrected or unchanged position, so Restore returns to the
	/// previous frame's value.
	/// </summary>
	private Vector3 lastGoodPosition;
	
	private void Start() {
		lastGoodPosition = transform.position;
	}
	
	private void Update() {
		if (useThisCamera != null && useThisCamera.orthographic)
			EnforceCamera();
		else
			EnforceStandard();
	}
	
	private void EnforceStandard() {
		float x = transform.position.x;
		float y = transform.position.y;
		float z = transform.position.z;
		
		bool locked = false;
		
		if (x > maxX) {
			locked = true;
			x = resolution == LimitResolution.Clamp ? maxX : lastGoodPosition.x;
		} else if (x < minX) {
			locked = true;
			x = resolution == LimitResolution.Clamp ? minX : lastGoodPosition.x;
		}
		
		if (y > maxY) {
			locked = true;
			y = resolution == LimitResolution.Clamp ? maxY : lastGoodPosition.y;
		} else if (y < minY) {
			locked = true;
			y = resolution == LimitResolution.Clamp ? minY : lastGoodPosition.y;
		}
		
		if (z > maxZ) {
			locked = true;
			z = resolution == LimitResolution.Clamp ? maxZ : lastGoodPosition.z;
		} else if (z < minZ) {
			locked = true;
			z = resolution == LimitResolution.Clamp ? minZ : lastGoodPosition.z;
		}
		
		if (locked == true) {
			lastGoodPosition = new Vector3(x, y, z);
			transform.position = lastGoodPosition;
		} else {
			lastGoodPosition = transform.position;
		}
	}
	
	private void EnforceCamera() {
		float aspect = useThisCamera.aspect;
		float camHalfY = useThisCamera.orthographicSize;
		// Half-width is half-height times aspect: size 10 at aspect 1.6 gives 16, so Clamp with
		// maxX 1000 puts x at 984 and the right edge on the limit.
		float camHalfX = camHalfY * aspect;
		
		float camMinX = transform.position.x - camHalfX;
		float camMaxX = transform.position.x + camHalfX;
		float camMinY = transform.position.y - camHalfY;
		float camMaxY = transform.position.y + camHalfY;
		
		float x = transform.position.x;
		float y = transform.position.y;
		float z = transform.position.z;
		
		bool locked = false;
		
		if (camMaxX > maxX) {
			locked = true;
			x = resolution == LimitResolution.Clamp ? maxX - camHalfX : lastGoodPosition.x;
		} else if (camMinX < minX) {
			locked = true;
			x = resolution == LimitResolution.Clamp ? minX + camHalfX : lastGoodPosition.x;
		}
		
		if (camMaxY > maxY) {
			locked = true;
			y = resolution == LimitResolution.Clamp ? maxY - camHalfY : lastGoodPosition.y;
		} else if (camMinY < minY) {
			locked = true;
			y = resolution == LimitResolution.Clamp ? minY + camHalfY : lastGoodPosition.y;
		}
		
		if (locked == true) {
			lastGoodPosition = new Vector3(x, y, z);
			transform.position = lastGoodPosition;
		} else {
			lastGoodPosition = transform.position;
		}
	}
}
