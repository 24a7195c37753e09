/*
 * Moves this emitter onto the Snek only after all its particles have died.
 */
using UnityEngine;

public class CobaltParticleController : MonoBehaviour {

	public GameObject Snek;

	void Update () {

		if(GetComponent<ParticleSystem>().particleCount < 1) {

			transform.position = Snek.transform.position;

		}

	}
}
