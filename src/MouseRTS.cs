/*
 * Moves the camera like a strategy game's: while the pointer lies in a thin border at a screen
 * edge the camera pans that way, and the mouse wheel lowers or raises it. GameEngine.Start sets
 * the map size and ZoomMax, and the camera stays above the map, between ZoomMin and ZoomMax.
 */
using UnityEngine;
using System;

public class MouseRTS : MonoBehaviour {
	
	public int MapWidth, MapHeight, ZoomMax;
	
	private const int Border = 10; // pixels
	private const float ScrollSpeed = 40f; // world units per second
	private const float ZoomSpeed = 100f; // world units per unit of the wheel
	private const float ZoomMin = 10f;
	
	void Update () {
		Vector3 pos = transform.position;
		// Screen right is +x and screen top is +z.
		if (Input.mousePosition.x < Border) {
			pos.x -= ScrollSpeed*Time.deltaTime;
		}else if (Input.mousePosition.x >= Screen.width-Border) {
			pos.x += ScrollSpeed*Time.deltaTime;
		}
		if (Input.mousePosition.y < Border) {
			pos.z -= ScrollSpeed*Time.deltaTime;
		}else if (Input.mousePosition.y >= Screen.height-Border) {
			pos.z += ScrollSpeed*Time.deltaTime;
		}
		pos.y -= Input.GetAxis("Mouse ScrollWheel")*ZoomSpeed;
		
		// The terrain covers x from 0 to MapWidth and z from -MapHeight to 0.
		pos.x = Math.Max(0, Math.Min(pos.x, MapWidth));
		pos.z = Math.Max(-MapHeight, Math.Min(pos.z, 0));
		pos.y = Math.Max(ZoomMin, Math.Min(pos.y, ZoomMax));
		transform.position = pos;
	}
}
