// Stand-in for the outside services: the ad network's banner, billing (IAP), achievements (Social) and the game's web server; they only record what they are asked.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		public static class Banner
		{
			public static bool isShown;
			public static string shownPlacement;
			public static void Show(string placementId) { isShown = true; shownPlacement = placementId; }
			public static void Hide(bool destroy = false) { isShown = false; }
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static readonly List<string> reported = new List<string>();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { reported.Add(achievementID); callback?.Invoke(true); }
	}
}

// Billing: nothing is bought unless a test says so.
public static class IAP
{
	public static bool purchasedRemoveAd { get; internal set; }
}

// No server: each post is recorded and answered with null.
public static class WebServer
{
	public static readonly List<KeyValuePair<string, List<string>>> posts = new List<KeyValuePair<string, List<string>>>();
	public static void Post(string path, IList<string> args, Action<string> callback)
	{
		posts.Add(new KeyValuePair<string, List<string>>(path, args == null ? new List<string>() : args.ToList()));
		callback?.Invoke(null);
	}
}
