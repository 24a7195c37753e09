using UnityEngine;

public class DroneController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// A drone flies right at a fixed 10 units per second until a click turns gravity on, after
		// which physics takes over.
		if(!GetComponent<Rigidbody>().useGravity) {
			GetComponent<Rigidbody>().velocity = Vector3.right * 10;
		}
	
	}
}
