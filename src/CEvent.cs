/*
 * Holds one keyframe of a recorded object: the replay time, position, and an action code with its
 * argument.
 */
using UnityEngine;

// CEvent is a time-stamped structure
public class CEvent {
	public float instant;
	public Vector3 position; // new position for that instant
	public int action;
	public int argument;
	
	public CEvent(float instant, Vector3 position, int action, int argument) {
		this.instant=instant;
		this.position=position;
		this.action=action;
		this.argument=argument;
	}
}
