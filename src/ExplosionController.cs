using UnityEngine;

public class ExplosionController : MonoBehaviour {

	ParticleSystem _system;

	// Use this for initialization
	void Start () {

		_system = GetComponent<ParticleSystem>();
		// Emits one burst of 50 particles on spawn.
		_system.Emit(50);

	}
	
	// Update is called once per frame
	void Update () {

		// Once the burst has fully died out, the explosion object removes itself.
		if(_system.particleCount < 1) {

			Destroy(gameObject);

		}
	
	}
}
