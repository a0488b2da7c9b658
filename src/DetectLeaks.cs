using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Counts live objects by type, and tanks by name, to find leaks.
/// </summary>
public static class DetectLeaks
{
	public static List<KeyValuePair<string, int>> FindAllObjects()
	{
		return Count(Object.FindObjectsOfType<Component>().Select(c => c.GetType().Name));
	}

	public static List<KeyValuePair<string, int>> FindAllSetupObjects()
	{
		return Count(Object.FindObjectsOfType<TankSetup>().Select(s => s.name));
	}

	static List<KeyValuePair<string, int>> Count(IEnumerable<string> names)
	{
		return names.GroupBy(n => n)
			.Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
			.OrderByDescending(p => p.Value)
			.ToList();
	}
}
