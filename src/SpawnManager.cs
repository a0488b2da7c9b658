using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pools, one for each prefab, by the prefab's name.
/// </summary>
public class SpawnManager : MonoBehaviour
{
	public static SpawnManager instance;

	public List<GameObject> m_PoolPrefabs = new List<GameObject>();

	private Dictionary<string, Pool> m_Pools = new Dictionary<string, Pool>();

	private void Awake()
	{
		instance = this;
		foreach (GameObject prefab in m_PoolPrefabs)
		{
			m_Pools[prefab.name] = new Pool(prefab);
		}
	}

	public Pool GetPool(string name)
	{
		return m_Pools[name];
	}

	public void UnSpawnObject(GameObject go)
	{
		go.SetActive(false);
	}
}
