/*
 * Positions the camera in LateUpdate, after the Snek has moved. Off the rails it holds a fixed
 * side view 6 units ahead of the Snek. On rails it sits behind and above and looks at the Snek.
 * While leaving rails neither branch runs, so the last rail pose is kept.
 */
using UnityEngine;

public class CameraController: MonoBehaviour {

	public SnekController Snek;

	void LateUpdate(){

        if (Snek.State != SnekState.rails && Snek.State != SnekState.leavingRails)
        {
            transform.position = new Vector3(Snek.transform.position.x + 6f, 3f, - 10f);
            transform.rotation = new Quaternion();
        }
        else if (Snek.State == SnekState.rails) // rail mode
        {
            transform.position = new Vector3(Snek.transform.position.x - 5f, Snek.transform.position.y+5, Snek.transform.position.z);
            transform.LookAt(Snek.transform);

            // special rotate for android due to horizontal issues
            if (Application.platform == RuntimePlatform.Android)
            {
                transform.position = new Vector3(transform.position.x + 2, transform.position.y + 2, transform.position.z);
                // On Android the rail view is raised 2 units and rolled 90 degrees about its view
                // axis.
                transform.RotateAround(transform.position, transform.forward, 90f);
            }
        }

	}

}
