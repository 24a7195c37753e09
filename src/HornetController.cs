using UnityEngine;

/// <summary>
/// Hornets fly left at 30 units per second; velocity is set every frame, so physics hits cannot
/// slow them.
/// </summary>
public class HornetController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        GetComponent<Rigidbody>().velocity = new Vector3(-30, 0, 0);
	
	}
}
