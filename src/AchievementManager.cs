/*
 * Reports the named achievement to Unity's Social API as fully complete, progress 100, without a
 * callback.
 */
using UnityEngine;

public static class AchievementManager
{
	public static void DoAchievement(string name)
	{
		Social.ReportProgress(name, 100.0, null);
	}
}
