/*
 * Keeps up to count items of itemId alive near this object on the server. Every 0.5 seconds
 * Playing forgets items that are destroyed or inactive. Once interval seconds have passed since
 * the last spawn, it adds one pooled item if still under count.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class ItemSpawner : NetworkBehaviour {
	public int itemId;
	public int interval = 120;
	public int count = 1;
	public float spawnRange = 100;

	public static WaitForSeconds waiter = new WaitForSeconds(0.5f);
	private const float CHECK_INTERVAL = 1f;

	private List<GameObject> items = new List<GameObject>();
	private float lastSpawnTime;

	[ServerCallback]
	void Start()
	{
		if (!NetworkServer.active) {
			return;
		}
		StartCoroutine (Playing ());
	}

	private IEnumerator Playing()
	{
		yield return waiter;

		while (true) {
			yield return waiter;

			// Remove the destroyed or disabled objects.
			items.RemoveAll((GameObject i) => {
				return i == null || !i.activeSelf;
			});

			// Interval is counted from the last spawn, so at most one item appears per interval.
			if (Time.time - lastSpawnTime < interval) {
				continue;
			}

			if (items.Count < count) {
				items.Add (SpawnItem ());
				lastSpawnTime = Time.time;
			}
		}
	}

	private GameObject SpawnItem()
	{
		Pool pool = SpawnManager.instance.GetPool ("Item");
		Vector3 randomPos = GameManager.RandomPoint (this.transform.position, spawnRange);
		GameObject go = pool.GetFromPool (randomPos);

		go.GetComponent<Item> ().Setup (itemId);
		// Use assetId to avoid dynamic spawn on client
		NetworkServer.Spawn (go, pool.assetId);

		return go;
	}	
}
