/*
 * Keeps server-side populations of AI and NPC tanks topped up around this object. Start launches
 * the Playing coroutine, which every 0.1 seconds runs ManageTanks for each configured set.
 * ManageTanks first drops dead AI tanks from the set's list, then calls SpawnAI once per missing
 * tank. SpawnAI draws a tank from the pool, configures it, spawns it on the network and appends
 * its manager to that list. The static lastSpawnTime is shared by every spawner.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class AISpawner : NetworkBehaviour {
	public GameObject prefabAI;

	public static WaitForSeconds waiter = new WaitForSeconds(0.1f);
	private static float lastSpawnTime = 0f;
	private bool firstSpawn = true;
	/// <summary>
	/// Candidate names for AI tanks, picked at random by RandomName.
	/// </summary>
	private readonly string[] dummyNames = { "hiatalleveret","humblevapour","strider_91","gravetonic","smallmove","SniperLyfe","Nightmare","NAPK1NS","MaNgOlOvE","IronMAN77","BloodyAssault","SniperPrincess","SaltyMeatBalls","GlitterGunner","biffcondemned","beakstaff","rolexinBoard","shrewdsinge","designerboy","seekNDstroy","PervertPeewee","Bulletz4Breakfast","DOORcause","filecrass","Granny4theWIN"};

	[Serializable]
	public struct AI_SPAWN_SET
	{
		public int tier;
		public int count;
		public int countMulti;
		[HideInInspector] public List<TankManager> tanks;
	}

	[Serializable]
	public struct NPC_SPAWN_SET
	{
		public int id;
		public int count;
		[HideInInspector] public List<TankManager> tanks;
	}

	public List<NPC_SPAWN_SET> NPCSpawnIds;
	public List<AI_SPAWN_SET> AISpawnIds;
	public float range = 100f;

	[ServerCallback]
	void Start()
	{
		if (!NetworkServer.active) {
			return;
		}
		lastSpawnTime = 0f;
		StartCoroutine (Playing ());
	}

	// Randomize player name to be informative
	private string RandomName()
	{
		// Tries up to 20 random picks and returns the first one no tank in GameManager.m_Tanks
		// already uses. If every pick is taken, it falls back to UserData.RandomName.
		for (int attempt = 0; attempt < 20; attempt++) {
			string newName = dummyNames [UnityEngine.Random.Range (0, dummyNames.Length)];
			IEnumerable<TankManager> tanks = GameManager.m_Tanks.Where (t => t.m_Setup.m_PlayerName == newName);
			if (tanks.Count () == 0) {
				return newName;
			}
		}

		return UserData.RandomName;
	}

	/// <summary>
	/// Network spawn comes before Respawn, which receives the final position, rotation, name and
	/// HP. NPC tanks join team 1 and get an empty name. Every spawned tank has AI_Move set, so
	/// RemoveDestroyedTanks can later reclaim it.
	/// </summary>
	public void SpawnAI(ref List<TankManager> list, int unitId, bool showEffect, Vector3 randomPosCenter, float range)
	{
		// Try finding a location to spawn the player on
		Vector3 spawnPoint = GameManager.RandomPoint(randomPosCenter , range);

		// Create a random rotation for the new player
		Quaternion spawnRotation = GameManager.RandomRotation();

		// Create an instance of the player prefab
		Pool pool = SpawnManager.instance.GetPool("CompleteTank");
		GameObject playerInstance = pool.GetFromPool(spawnPoint); 

		playerInstance.transform.rotation = spawnRotation;
		TankSetup tankSetup = playerInstance.GetComponent<TankSetup>();
		tankSetup.SetupTank (unitId);
		tankSetup.SetSpawnTime ();
		if (tankSetup.desc.isNPC) {
			tankSetup.teamId = 1;
		}
		tankSetup.Networkm_PlayerNumber = T1NetworkManager.newPlayerId;
		string playerName = tankSetup.desc.isNPC ? string.Empty : RandomName();

		playerInstance.GetComponent<TankAI> ().AI_Move = true;
		// Experience is set from the unit tier, so tier 3 gives 6.
		playerInstance.GetComponent<TankExp> ().SetTierExp (tankSetup.desc.tier * 2);

		// Spawn the player across the network - This requires using the prefab that was registered with the NetworkManager
		NetworkServer.Spawn(playerInstance);
		int [] dummy = new int [] {};	// No additional items at spawn
		playerInstance.GetComponent<TankHealth>().m_Manager.Respawn (unitId, dummy, 0, 0, spawnPoint, spawnRotation, showEffect, playerName, tankSetup.desc.HP);

		list.Add (playerInstance.GetComponent<TankHealth> ().m_Manager);
	}

	private IEnumerator Playing()
	{
		// Waits one tick before looping, so network start can occur first.
		yield return waiter;	// Wait for NetworkStart, or true block will prevent it occurs

		while (true) {
			yield return waiter;

			for (int i = 0; i < AISpawnIds.Count; i++) {
				AI_SPAWN_SET set = AISpawnIds[i];
				ManageTanks (set.count, set.tier, 0, ref set.tanks);
			}

			for (int i = 0; i < NPCSpawnIds.Count; i++) {
				NPC_SPAWN_SET set = NPCSpawnIds[i];
				ManageTanks (set.count, 0, set.id, ref set.tanks);
			}

			// After the first full pass, later spawns show the spawn effect.
			firstSpawn = false;
		}
	}

	/// <summary>
	/// Removes only tanks that are dead and AI-driven. The index is not advanced after a removal,
	/// because the next element shifts into that slot. Each removed tank is handed to RemoveTank
	/// for delayed cleanup.
	/// </summary>
	private void RemoveDestroyedTanks(ref List<TankManager> tanks)
	{
		int idx = 0;
		while (idx < tanks.Count) {
			TankManager tank = tanks [idx];
			if (!tank.m_Health.IsAlive) {
				// It means the tank is destroyed
				if (tank.m_AI.AI_Move) {
					tanks.RemoveAt (idx);
					StartCoroutine (RemoveTank (tank));
					continue;
				}
			}
			idx++;
		}
	}

	private void ManageTanks(int targetCount, int tier, int unitId, ref List<TankManager> tanks)
	{		
		if (GameManager.s_Instance == null) {
			return;
		}
		if (GameManager.s_Instance.isSinglePlay) {
			if (GameManager.GetMyObject () == null) {
				return;
			}
		}
		// Remove the destroyed or disabled objects.
		RemoveDestroyedTanks (ref tanks);
		bool showEffect = !firstSpawn;	// Suppress spawn effect on initial play
		// Spawns only the shortfall, for example a target of 5 with 3 alive gives 2, and never a
		// negative count.
		int needTankCount = Math.Max(0, targetCount - tanks.Count);
		for (int i = 0; i < needTankCount; i++) {
			Vector3 randPosCenter = this.transform.position;
			int selUnitId = unitId;
			// Tiered sets in single play skip tiers more than one above the player's. For example,
			// myTier 2 allows tier 3 but not tier 4. Such sets also spawn near the player, at most
			// one tank per 5 seconds across all spawners.
			if (tier > 0) {
				if (GameManager.s_Instance.isSinglePlay) {
					int myTier = GameManager.s_Instance.GetMyTier ();
					if (myTier + 1 < tier) {
						continue;
					}
					// Make time gap between AI spawning for real player not to be aware
					if (lastSpawnTime + 5f > Time.time) {
						continue;
					}
					lastSpawnTime = Time.time;
					randPosCenter = GameManager.GetMyObject ().transform.position;
					// This overwrites the range field and grows with the player's tier, so myTier
					// 3 gives 84.
					range = 60f + 8 * myTier;
				}
				Description[] selectableUnitIds = PopupSelect.GetUnitsByTier (tier);
				// Picks a random unit of the requested tier.
				selUnitId = selectableUnitIds [UnityEngine.Random.Range (0, selectableUnitIds.Length)].id;
			}
			SpawnAI (ref tanks, selUnitId, showEffect, randPosCenter, range);
		}
	}

	private IEnumerator RemoveTank(TankManager tank)
	{
		// Leaves the wreck in place for 6 seconds, then deregisters it, unspawns it and returns it
		// to the pool.
		yield return new WaitForSeconds(6f);
		GameManager.RemoveTank(tank.m_Instance);
		NetworkServer.UnSpawn (tank.m_Instance);
		SpawnManager.instance.UnSpawnObject (tank.m_Instance);
	}
}
