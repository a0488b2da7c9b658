using UnityEngine;

public static class UICommon
{
	// Shows the first count stars under the object.
	public static void AddStars(GameObject stars, int count, bool animate)
	{
		for (int i = 0; i < stars.transform.childCount; i++)
		{
			GameObject star = stars.transform.GetChild(i).gameObject;
			star.SetActive(i < count);
			Animator animator = star.GetComponent<Animator>();
			if (animate && i < count && animator != null)
			{
				animator.SetTrigger("show");
			}
		}
	}

	// Sends the message to every screen canvas and its children.
	public static void BroadcastMessage(string methodName, object value)
	{
		foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
		{
			if (canvas.transform.parent == null)
			{
				canvas.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
