/*
 * Moves the rigidbody forward at a fixed speed, stops it while the replay is paused, and destroys
 * the object once it has travelled distance from its start.
 */
using UnityEngine;

public class Done_Mover : MonoBehaviour {

	public float speed;
	
	private Vector3 startPos;
	public float distance = 100000f;

	void Start () {
		startPos = this.transform.position;
		
		rigidbody.velocity = transform.forward * speed;
	}
	
	void Update () {
		if (GameEngine.pause) {
			rigidbody.velocity = Vector3.zero;
			return;
		}
		rigidbody.velocity = transform.forward * speed;
		if ((transform.position-startPos).magnitude>=distance) {
			Destroy(this.gameObject);
		}
	}
}
