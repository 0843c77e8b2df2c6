using UnityEngine;

// Turns the object every frame, rotation being degrees a second.
public class Rotate : MonoBehaviour
{
	public Vector3 rotation;

	void Update ()
	{
		transform.Rotate (rotation * Time.deltaTime);
	}
}
