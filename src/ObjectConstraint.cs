using UnityEngine;

/// <summary>
/// Keeps an effect on its target.
/// </summary>
public class ObjectConstraint : MonoBehaviour
{
	public Transform target;

	private void OnDisable()
	{
		target = null;
	}

	private void LateUpdate()
	{
		if (target)
		{
			transform.position = target.position;
		}
	}
}
