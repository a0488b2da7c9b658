using System;
using System.Collections;
using UnityEngine;

public static class Util
{
	public static int UnixTimeNow()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	// Calls action with 0 to 1 over the seconds, once a frame, and with 1 at the end.
	public static IEnumerator DoFade(float seconds, Action<float> action)
	{
		float start = Time.time;
		while (Time.time - start < seconds)
		{
			action((Time.time - start) / seconds);
			yield return null;
		}
		action(1f);
	}

	// Moves the object's animations on by time seconds, as if they had played since then.
	public static void SetAnimationFrame(GameObject obj, float time)
	{
		foreach (Animator animator in obj.GetComponentsInChildren<Animator>())
		{
			animator.Update(time);
		}
	}
}
