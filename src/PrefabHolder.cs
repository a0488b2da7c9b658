/*
 * Keeps the unit models in a list that GetPrefab searches by object name; the first match is
 * returned, or null if none matches.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The unit models, by name.
/// </summary>
public class PrefabHolder : MonoBehaviour
{
	public static PrefabHolder instance;

	public List<GameObject> m_Prefabs = new List<GameObject>();

	private void Awake()
	{
		instance = this;
	}

	public GameObject GetPrefab(string name)
	{
		return m_Prefabs.Find(p => p.name == name);
	}
}
