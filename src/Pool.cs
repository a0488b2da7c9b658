/*
 * Reuses copies of one prefab: GetFromPool hands back an inactive copy, or instantiates a new one,
 * then moves and activates it; returning a copy only means deactivating it, as
 * SpawnManager.UnSpawnObject does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Copies of one prefab; an inactive copy is free to use again.
/// </summary>
public class Pool
{
	public GameObject prefab;
	public NetworkHash128 assetId;

	private List<GameObject> m_Objects = new List<GameObject>();

	public Pool(GameObject prefab)
	{
		this.prefab = prefab;
		NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
		if (identity != null)
			assetId = identity.assetId;
	}

	public GameObject GetFromPool(Vector3 position)
	{
		// Copies destroyed elsewhere turn null and are dropped first, so Find never reads
		// activeSelf on a destroyed object.
		m_Objects.RemoveAll(o => o == null);
		GameObject go = m_Objects.Find(o => !o.activeSelf);
		if (go == null)
		{
			go = Object.Instantiate(prefab, position, Quaternion.identity);
			go.name = prefab.name;
			m_Objects.Add(go);
		}
		go.transform.position = position;
		go.SetActive(true);
		return go;
	}
}
