/*
 * Holds shared game constants: the upgrade types, a lookup from country codes to achievement
 * country names, and the experience curve for levels.
 */
using System.Collections.Generic;

public static class GameConst
{
	public enum UpgradeTypes
	{
		def,
		speed,
		reload,
		damage,
		penetration,
	}

	static readonly Dictionary<string, string> achievementCountryNames = new Dictionary<string, string> {
		{ "us", "usa" },
		{ "de", "germany" },
		{ "ru", "ussr" },
		{ "uk", "britain" },
	};

	// The exp at which a level starts: 0, 20, 60, 120 ... for levels 1, 2, 3, 4.
	public static int GetLevelExp(int level)
	{
		// Level 5 starts at 10 * 5 * 4 = 200 exp; levels 0 and 1 both give 0.
		return 10 * level * (level - 1);
	}

	public static string GetAchievementCountryName(string country)
	{
		string name;
		// A null or unlisted code, such as "fr", gives an empty string.
		return country != null && achievementCountryNames.TryGetValue(country, out name) ? name : string.Empty;
	}
}
