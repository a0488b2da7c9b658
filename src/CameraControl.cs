using UnityEngine;

/// <summary>
/// Keeps the camera rig on the player's tank.
/// </summary>
public class CameraControl : MonoBehaviour
{
	public static CameraControl sInstance;

	private void Awake()
	{
		sInstance = this;
	}

	private void LateUpdate()
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject != null)
		{
			transform.position = myObject.transform.position;
		}
	}
}
