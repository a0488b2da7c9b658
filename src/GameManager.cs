/*
 * Coordinates a networked tank match around a singleton set in Awake and a static registry of
 * TankManager entries, which other methods scan to find the local tank, a player by number, or
 * stale connections. On the server, Start runs a short loop that tells clients to enable tank
 * control, and UpdateLeaderBoard ranks living human tanks by score into a five-slot synced list.
 * Each client redraws the leaderboard text whenever that list changes. Kill and king-slayer
 * messages go into one queue that a client coroutine shows one at a time. Player state can be
 * saved as an encrypted JSON string and read back with a two-minute expiry, and the match end runs
 * a fade, the result and continue popups, and then a disconnect request.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.AI;

public class GameManager : NetworkBehaviour {

	[SerializeField] public float m_StartDelay = 3f;
	[SerializeField] public float m_EndDelay = 3f;

	/// <summary>
	/// Set in Awake; static helpers such as IsInCullingDistance read it and treat null as having no
	/// listener.
	/// </summary>
	public static GameManager s_Instance;
	/// <summary>
	/// Shared static registry: AddTank appends, RemoveTank and RemoveTanks drop entries, and Clear
	/// swaps in a new empty list. Entries can have a null m_Instance, which every lookup here
	/// skips.
	/// </summary>
	public static List <TankManager> m_Tanks = new List <TankManager>();

	public CameraControl m_CameraControl;

	public GameObject m_TankPrefab;
	public GameObject m_ItemPrefab;

	/// <summary>
	/// Reference point for effect culling; while unassigned, IsInCullingDistance returns false, so
	/// culled effects are never shown.
	/// </summary>
	public Transform listener;

	[Header("UI")]
	[Space]
	public Text m_KillText;
	public Text m_KingSlayerText;
	public Text m_LeaderBoardText;
	/// <summary>
	/// Filled by KillMessage and RpcKingSlayerMessage, and drained by KillMessagePlay.
	/// </summary>
	Queue<InfoMessage>	messageQueue = new Queue<InfoMessage>();

	/// <summary>
	/// Kept at exactly MAX_LEADERBOARD_LINES entries: UpdateLeaderBoard only overwrites slots by
	/// index and never adds or removes them.
	/// </summary>
	LeaderBoardItems leaderBoard = new LeaderBoardItems();

	public PopupUpgrade	popupUpgrade;
	public PopupContinue	popupContinue;
	public PopupResult	popupResult;

	public GameObject	selectDriverObject;

	public struct LeaderBoardItem {
		public string	name;
		public int		score;
		public int		playerNumber;
	}

	/// <summary>
	/// DeserializeItem must read fields in the same order SerializeItem writes them. Score and
	/// playerNumber go through uint casts, so a negative int comes back with the same bit pattern.
	/// </summary>
	public class LeaderBoardItems : SyncListStruct<LeaderBoardItem> {
		public override void SerializeItem(NetworkWriter writer, LeaderBoardItem item) {
			writer.Write(item.name);
			writer.WritePackedUInt32((uint)item.score);
			writer.WritePackedUInt32((uint)item.playerNumber);
		}
		public override LeaderBoardItem DeserializeItem (NetworkReader reader)
		{
			LeaderBoardItem item = new LeaderBoardItem();
			item.name = reader.ReadString();
			item.score = (int)reader.ReadPackedUInt32();
			item.playerNumber = (int)reader.ReadPackedUInt32();
			return item;
		}
	}

	/// <summary>
	/// Players and Obstacles layers combined; RandomPoint uses this mask to reject occupied spots.
	/// </summary>
	static LayerMask		obstacleMask;
	public static int		activeLayer;
	public static int		inactiveLayer;

	public static void Clear()
	{
		m_Tanks = new List<TankManager> ();
	}

	void Awake()
	{
		s_Instance = this;
		obstacleMask = LayerMask.GetMask("Players") | LayerMask.GetMask("Obstacles");

		activeLayer = LayerMask.NameToLayer ("Players");
		inactiveLayer = LayerMask.NameToLayer ("Inactive");

		// Pre-fills all five slots so that UpdateLeaderBoard can assign leaderBoard[0..4] by index
		// without going out of range.
		leaderBoard.Clear ();
		for (int i = 0; i < MAX_LEADERBOARD_LINES; i++) {
			leaderBoard.Add (new LeaderBoardItem ());
		}
	}

	const int INFO_LEVEL_KILL = 0;
	const int INFO_LEVEL_KING_SLAYER = 1;

	struct InfoMessage {
		public InfoMessage(int level, string message) {
			this.level = level;
			this.message = message;
		}

		public int		level;
		public string	message;
	};

	const int		MAX_LEADERBOARD_LINES = 5;
	public const float	EFFECT_CULLING_DISTANCE = 40f;

	// Use this for initialization
	void Start ()
	{
		// A host is both server and client, so it runs both coroutines.
		if (isServer) {
			StartCoroutine (GameLoop ());
		}

		if (isClient) {
			StartCoroutine (KillMessagePlay ());
		}

		if (!IAP.purchasedRemoveAd) {
			App.ShowBannerAd ();	
		}
	}

	IEnumerator Disc()
	{
		yield return new WaitForSeconds (10.0f);
		RequestDisconnect ();
	}



	/// <summary>
	/// Wraps the spawned object in a TankManager, runs its Setup, then registers it and returns the
	/// same manager.
	/// </summary>
	public static TankManager AddTank(GameObject tank, int playerNum, string name)
	{
		TankManager newTankManager = new TankManager ();
		newTankManager.m_Instance = tank;
		newTankManager.m_PlayerNumber = playerNum;
		newTankManager.m_PlayerName = name;

		newTankManager.Setup();
		m_Tanks.Add(newTankManager);

		return newTankManager;
	}

	/// <summary>
	/// Finds the matching entry first and removes it after the loop, so the list is not changed
	/// during enumeration. Only the first match is removed, and no match leaves the list as it was.
	/// </summary>
	public static void RemoveTank(GameObject tank)
	{
		TankManager tankManager = null;
		foreach (var item in m_Tanks) {
			if (item.m_Instance == tank) {
				tankManager = item;
				break;
			}
		}

		if (tankManager != null) {
			m_Tanks.Remove (tankManager);
		}
	}

	/// <summary>
	/// Waits 0.1 s, then tells every client to enable control of the tanks it knows about.
	/// </summary>
	private IEnumerator GameLoop ()
	{
		yield return new WaitForSeconds(0.1f);

		RpcRoundPlaying ();
	}

	/// <summary>
	/// Server sweep: a client silent for more than 600 s of Time.time is disconnected, logged and
	/// unspawned. For example, a last message at 100 is dropped once Time.time passes 700. Entries
	/// with no instance, identity or client connection are skipped. Removal waits for RemoveTanks
	/// because m_Tanks cannot change inside the foreach.
	/// </summary>
	public static void DisconnectZombies()
	{
		List<TankManager> toRemove = new List<TankManager> ();
		foreach (var item in m_Tanks) {
			if (item.m_Instance == null) {
				continue;
			}
			NetworkIdentity identity = item.m_Instance.GetComponent<NetworkIdentity> ();
			if (identity == null) {
				continue;
			}
			if (identity.connectionToClient == null) {
				continue;
			}
			if (identity.connectionToClient.lastMessageTime + 600 < Time.time) {
				identity.connectionToClient.Disconnect ();
				toRemove.Add (item);
				Debug.LogFormat("disconnect zombie name={0} ip={1} connected={2} last={3}\n", item.m_Setup.m_PlayerName, identity.connectionToClient.address, identity.connectionToClient.isConnected, identity.connectionToClient.lastMessageTime);
			}
		}

		RemoveTanks (toRemove);
	}

	/// <summary>
	/// Logs leak-detector counts and each tank's network state. Entries with no client connection
	/// that are not NPCs and whose AI_Move is false are collected and removed.
	/// </summary>
	static void DumpObjects()
	{
		DumpList ("Component Dumps", DetectLeaks.FindAllObjects ());
		DumpList ("Object Dumps", DetectLeaks.FindAllSetupObjects ());

		List<TankManager> toRemove = new List<TankManager> ();
		string s = string.Empty;
		Debug.LogFormat("object count={0}", m_Tanks.Count);
		foreach (var item in m_Tanks) {
			if (item.m_Instance == null) {
				continue;
			}
			NetworkIdentity identity = item.m_Instance.GetComponent<NetworkIdentity> ();
			if (identity == null) {
				s += string.Format ("name={0} no net\n", item.m_Setup.m_PlayerName);
			} else if (identity.connectionToClient == null) {
				s += string.Format ("name={0} no connection\n", item.m_Setup.m_PlayerName);
				if (!item.m_Setup.desc.isNPC && !item.m_AI.AI_Move) {
					toRemove.Add (item);
					s += "   will be deleted\n";
				}
			}
		}
		Debug.Log (s);

		RemoveTanks (toRemove);

		T1NetworkManager.LogMemory ();
	}

	/// <summary>
	/// Each entry is dropped from the registry, unspawned on the network, and then handed back to
	/// SpawnManager.
	/// </summary>
	static void RemoveTanks(List<TankManager> toRemove)
	{
		foreach (var item in toRemove) {
			m_Tanks.Remove (item);
			NetworkServer.UnSpawn (item.m_Instance);
			SpawnManager.instance.UnSpawnObject (item.m_Instance);
		}
	}

	static void DumpList(string name, List<KeyValuePair<string, int>> myList)
	{
		string s = name + ":\n";
		foreach (var item in myList) {
			s += item.Key + ": " + item.Value + "\n";
		}
		Debug.Log (s);
	}

	/// <summary>
	/// Makes up to 30 tries. Each picks a random XZ offset within ±range of center, rejects it if
	/// any Players or Obstacles collider lies within 5 units, then snaps it to the NavMesh within 1
	/// unit. Returns Vector3.zero if no try succeeds.
	/// </summary>
	public static  Vector3	RandomPoint(Vector3 center, float range = 100.0f) {
		for (int i = 0; i < 30; i++) {
			Vector3 randomPos = center + new Vector3(UnityEngine.Random.Range(-range, range), 0.0f, UnityEngine.Random.Range(-range, range));

			Collider[] overlaps = Physics.OverlapSphere (randomPos, 5.0f, obstacleMask);
			if (overlaps.Length > 0) {
				continue;
			}

			NavMeshHit hit;
			if (NavMesh.SamplePosition(randomPos, out hit, 1.0f, NavMesh.AllAreas)) {
				return hit.position;
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Queues a message only when the local tank killed a non-NPC victim that is not the leader;
	/// leader kills are announced through CheckKingSlaying instead.
	/// </summary>
	public void KillMessage(GameObject owner, GameObject victim)
	{
		if (victim.GetComponent<TankSetup> ().desc.isNPC)
			return;

		bool isLeader = victim.GetComponent<TankSetup>().firstEmblem.activeSelf;
		if (isLeader)
			return;

		if (owner != GetMyObject ())
			return;
		
		if (isClient) {
			string name = victim.GetComponent<TankSetup> ().m_PlayerName;
			string text = string.Format ("You destroyed {0}", name);
			messageQueue.Enqueue (new InfoMessage(INFO_LEVEL_KILL, text));
		}
	}

	[ClientRpc] public void RpcKingSlayerMessage(string name) {
		string text = string.Format ("{0} is King Slayer", name);
		messageQueue.Enqueue (new InfoMessage (INFO_LEVEL_KING_SLAYER, text));
	}

	/// <summary>
	/// The victim counts as leader when its firstEmblem is active. The killer's name comes from
	/// desc.name for an NPC and from m_PlayerName for a player, and the message goes to every
	/// client by RPC.
	/// </summary>
	public void CheckKingSlaying(GameObject owner, GameObject victim)
	{
		if (victim.GetComponent<TankSetup> ().desc.isNPC)
			return;

		TankSetup owner_tank = owner.GetComponent<TankSetup> ();
		string name = owner_tank.desc.isNPC ? owner_tank.desc.name : owner_tank.m_PlayerName;

		bool isLeader = victim.GetComponent<TankSetup>().firstEmblem.activeSelf;
		if (isLeader) {
			RpcKingSlayerMessage (name);
		}
	}

	/// <summary>
	/// Runs endlessly, polling every 0.1 s. Each message stays up for 3 s on its own Text. Both
	/// message kinds share this one queue, so they are shown one after another and never overlap.
	/// </summary>
	IEnumerator KillMessagePlay()
	{
		while (true) {
			while (messageQueue.Count == 0) {
				yield return new WaitForSeconds (0.1f);
			}

			InfoMessage message = messageQueue.Dequeue();
			
			Text text = message.level == INFO_LEVEL_KING_SLAYER ? m_KingSlayerText : m_KillText;
			text.text = message.message;
			text.gameObject.SetActive (true);
			yield return new WaitForSeconds (3.0f);
			text.gameObject.SetActive (false);
		}
	}

	public static Quaternion RandomRotation()
	{
		return Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up);
	}

	[ClientRpc] void RpcRoundPlaying()
	{
		// Allow them to control their tanks.
		EnableTankControl();
	}


	/// <summary>
	/// Spawn points are random NavMesh positions within 100 units of the world origin.
	/// </summary>
	void ResetAllTanks ()
	{
		for (int i = 0; i < m_Tanks.Count; i++)
		{
			m_Tanks[i].m_SpawnPosition = RandomPoint(Vector3.zero);
			m_Tanks[i].m_SpawnRotation = RandomRotation();
			m_Tanks[i].Reset();
		}
	}

	void EnableTankControl ()
	{
		for (int i = 0; i < m_Tanks.Count; i++)
		{
			m_Tanks [i].EnableControl ();
		}
	}

	void DisableTankControl ()
	{
		for (int i = 0; i < m_Tanks.Count; i++)
		{
			m_Tanks [i].DisableControl ();
		}
	}
	/// <summary>
	/// Wraps text in a rich-text color tag using the LeaderBoardMine color as an RGB hex string.
	/// </summary>
	string ColoredText(string text) {
		return "<color=#" + ColorUtility.ToHtmlStringRGB (LeaderBoardSetting.s_Instance.LeaderBoardMine) + ">" + text + "</color>";
	}

	public override void OnStartClient ()
	{
		// Each change the server pushes to the synced list triggers a full redraw in
		// OnLeaderBoardChanged.
		leaderBoard.Callback = OnLeaderBoardChanged;
	}
	/// <summary>
	/// Rebuilds the whole text on every change rather than patching itemIndex, and colours the
	/// local player's line. If the local player is not in the five lines but has a ranking, a "..."
	/// line is appended. For example, 7th place with 120 points shows "(7) Name - 120" in colour.
	/// </summary>
	public void OnLeaderBoardChanged(LeaderBoardItems.Operation op, int itemIndex){
		string s = "(" + UIMainMenu.currentServerString + ") LeaderBoard\n";

		GameObject myObject = GetMyObject ();
		TankSetup tankSetup = myObject != null ? myObject.GetComponent<TankSetup> () : null;
		string statement_mystate = null;

		foreach (var item in leaderBoard)
		{
			string item_string = string.Format("{0} - {1}\n", item.name, item.score);

			if ((tankSetup != null) && tankSetup.m_PlayerNumber == item.playerNumber) {
				statement_mystate = ColoredText(item_string);
				s += statement_mystate;
			} else {
				s += item_string;
			}
		}
		if (statement_mystate == null && tankSetup != null && tankSetup.currentRanking != 0) {
			string my_string = ColoredText(string.Format ("({2}) {0} - {1}\n", tankSetup.m_PlayerName, tankSetup.GetComponent<TankHealth>().m_nScore, tankSetup.currentRanking));
			s += "...\n" + my_string;
		}

		m_LeaderBoardText.text = s;
	}


	/// <summary>
	/// Sorts by score, highest first. Dead tanks lose the leader flag, and both dead tanks and NPCs
	/// are skipped without using a rank. Each counted human gets a 1-based NetworkcurrentRanking,
	/// even below fifth. For example, living scores 50, 30 and 10 fill slots 0–2 with ranks 1–3,
	/// and slots 3–4 are reset.
	/// </summary>
	public void UpdateLeaderBoard()
	{
		var sortedTanks = m_Tanks.OrderByDescending( tank => tank.m_Health.m_nScore );

		int rank = 0;
		foreach (var item in sortedTanks)
		{
			if (item.m_Instance == null) {
				continue;
			}
			if (!item.m_Health.IsAlive) {
				item.m_Setup.SetLeader (false);
				continue;
			}
			if (item.m_Setup.desc.isNPC) {
				continue;
			}

			if (rank < MAX_LEADERBOARD_LINES) {

				// Writes a slot only when its content differs, so unchanged slots trigger no sync
				// update.
				if (leaderBoard [rank].name != item.m_Setup.m_PlayerName
				    || leaderBoard [rank].score != item.m_Health.m_nScore
				    || leaderBoard [rank].playerNumber != item.m_Setup.m_PlayerNumber) {
					
					leaderBoard [rank] = new LeaderBoardItem () {
						name = item.m_Setup.m_PlayerName,
						score = item.m_Health.m_nScore,
						playerNumber = item.m_Setup.m_PlayerNumber
					};
				}
			}
			rank++;
			item.m_Setup.NetworkcurrentRanking = rank;
		}
		// Blanks any slots left over when fewer than five humans are ranked.
		for (int i = rank; i < MAX_LEADERBOARD_LINES; i++) {
			leaderBoard [i] = new LeaderBoardItem ();
		}
	}

	[ClientRpc] public void RpcEffect(string effect, Vector3 position)
	{
		ShowEffect (position, effect);
	}


	/// <summary>
	/// True only when a listener exists and pos is within EFFECT_CULLING_DISTANCE (40 units) of it.
	/// </summary>
	public static bool IsInCullingDistance(Vector3 pos) {
		if (s_Instance  == null || s_Instance.listener == null) {
			return false;
		}
		if ((s_Instance.listener.position - pos).magnitude > EFFECT_CULLING_DISTANCE) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// When culling, an effect beyond 40 units returns null; otherwise it is taken from the pool of
	/// that name at pos.
	/// </summary>
	public static GameObject ShowEffect(Vector3 pos, string name, bool cull = true)
	{
		if (cull && !IsInCullingDistance (pos)) {
			return null;
		}
		Pool pool = SpawnManager.instance.GetPool (name);
		GameObject item = pool.GetFromPool (pos);
		return item;
	}

	/// <summary>
	/// Returns the first registered tank whose health component belongs to the local player, or
	/// null.
	/// </summary>
	public static GameObject GetMyObject()
	{
		foreach (TankManager item in m_Tanks) {
			if (item.m_Instance == null) {
				continue;
			}
			if (item.m_Health.isLocalPlayer)
				return item.m_Instance;
		}
		return null;
	}
	/// <summary>
	/// Returns tier 1 when there is no local tank.
	/// </summary>
	public int GetMyTier()
	{
		if (GetMyObject() == null) {
			return 1;
		}
		TankSetup setup = GetMyObject ().GetComponent<TankSetup> ();
		Description desc = setup.desc;
		return desc.tier;
	}
	public static GameObject GetObjectByPlayerId(int id)
	{
		foreach (TankManager item in m_Tanks) {
			if (item.m_Instance == null) {
				continue;
			}
			if (item.m_Setup.m_PlayerNumber == id)
				return item.m_Instance;
		}
		return null;
	}

	/// <summary>
	/// For each tank with a client connection, builds a reconnect string from its current state
	/// (not continue, not start4) and sends it to that client.
	/// </summary>
	public void MigrateServerAll()
	{
		foreach (TankManager item in m_Tanks) {
			if (item.m_Instance == null) {
				continue;
			}
			NetworkIdentity identity = item.m_Instance.GetComponent<NetworkIdentity> ();
			if (identity == null) {
				continue;
			}
			if (identity.connectionToClient == null) {
				continue;
			}

			string ticket = GetReconnectedKey (item, false, false);
			item.m_Setup.CallTargetReconnect (identity.connectionToClient, ticket);
		}
	}

	/// <summary>
	/// Follows parent_id links until one is 0 or -1 and returns the id of that root description.
	/// </summary>
	public static int GetBaseId(int id)
	{
		Description desc = Global.desc.get (id);
		while (desc.parent_id != 0 && desc.parent_id != -1) {
			desc = Global.desc.get (desc.parent_id);
		}
		return desc.id;
	}

	/// <summary>
	/// JSON payload of the reconnect string; timeStamp is Unix seconds and sets its expiry.
	/// </summary>
	public class ReconnectInfo {
		public int		id;
		public int[]	equips;
		public int      enchant;
		public int		research;
		public int		exp;
		public int		upgradeGold;
		public int		upgradeSpeed;
		public int		upgradeReload;
		public int		upgradeDamage;
		public int		upgradePenetration;
		public float	health;
		public int		score;
		public float	posx;
		public float	posy;
		public float	posz;
		public float	roty;
		public int		timeStamp;
		public bool		isContinue;
	};

	string reconnectKey = "YOUR_RECONNECT_ENCRYPTION_KEY_32";

	/// <summary>
	/// Position and Y rotation are always current. Continuing without start4 halves values: HP 400
	/// gives 200 health, and score 75 gives 37 after int truncation. With start4 the id resets to
	/// the base model, exp to the level-5 value and score to 0, and continuing also restores full
	/// base HP. With neither flag, current health and score are kept.
	/// </summary>
	public string GetReconnectedKey(TankManager tank, bool isContinue, bool start4)
	{
		ReconnectInfo info = new ReconnectInfo ();
		info.id = tank.m_Setup.desc.id;
		info.equips = tank.m_Setup.Equips;
		info.enchant = tank.m_Setup.enchantLevel;
		info.research = tank.m_Setup.researchLevel;
		if (start4) {
			info.id = GetBaseId(tank.m_Setup.desc.id);
			info.exp = GameConst.GetLevelExp (5);
		} else {
			info.exp = tank.m_Instance.GetComponent<TankExp> ().Exp;
		}
		info.upgradeGold = tank.m_Setup.upgradeGold;
		info.upgradeSpeed = tank.m_Setup.upgradeSpeed;
		info.upgradeReload = tank.m_Setup.upgradeReload;
		info.upgradeDamage = tank.m_Setup.upgradeDamage;
		info.upgradePenetration = tank.m_Setup.upgradePenetration;
		info.health = isContinue ? (start4 ? Global.desc.get(info.id).HP : tank.m_Setup.desc.HP * 0.5f) : tank.m_Health.m_CurrentHealth;
		info.score = start4 ? 0 : (isContinue ? ((int)(tank.m_Health.m_nScore * 0.5f)) : tank.m_Health.m_nScore);
		info.posx = tank.m_Instance.transform.position.x;
		info.posy = tank.m_Instance.transform.position.y;
		info.posz = tank.m_Instance.transform.position.z;
		info.roty = tank.m_Instance.transform.rotation.eulerAngles.y;
		info.timeStamp = Util.UnixTimeNow ();
		info.isContinue = isContinue;
		string infoString = Newtonsoft.Json.JsonConvert.SerializeObject (info);
		string encrypted = Crypt.Encrypt (infoString, reconnectKey);
		return encrypted;
	}

	/// <summary>
	/// Returns null for an empty string, a failed decryption, a null parse or an old stamp. A
	/// string stamped 1000 is still valid at 1120 and is rejected at 1121.
	/// </summary>
	public ReconnectInfo GetReconnectInfo(string ticket)
	{
		if (ticket.Length == 0)
			return null;

		string decrypted = null;
		try {
			decrypted = Crypt.Decrypt (ticket, reconnectKey);
		} catch {
			return null;
		}

		if (decrypted == null)
			return null;

		ReconnectInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<ReconnectInfo> (decrypted);
		if (info == null)
			return null;

		int now = Util.UnixTimeNow ();
		if (info.timeStamp + 120 < now) {
			return null;
		}
		return info;
	}

	public void ShowContinue()
	{
		popupContinue.gameObject.SetActive (true);
	}

	/// <summary>
	/// True only on a host, which is both server and client.
	/// </summary>
	public bool isSinglePlay {
		get { return isServer && isClient; }
	}

	/// <summary>
	/// Turns on colour correction and stops camera control, then fades saturation from 1 to 0 over
	/// 2 s. It waits 4 s more if there is a result, shows the continue popup, and requests a
	/// disconnect 6 s later.
	/// </summary>
	IEnumerator Ending()
	{
		popupResult.gameObject.SetActive (true);

		ColorCorrectionCurves colorCorrection = null;
		if (Camera.main) {
			colorCorrection = Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves> ();
		}
		if (colorCorrection) {
			colorCorrection.enabled = true;
		}
		if (CameraControl.sInstance) {
			CameraControl.sInstance.enabled = false;
		}
		yield return StartCoroutine (Util.DoFade (2.0f, (t) => {
			if (colorCorrection) {
				colorCorrection.saturation = Mathf.Lerp(1.0f, 0.0f, t);
			}
		}));

		if (popupResult.isResultExists) {
			yield return new WaitForSeconds (4.0f);
		}

		ShowContinue ();

		yield return new WaitForSeconds (6.0f);

		RequestDisconnect ();
	}

	/// <summary>
	/// With a local tank, it fades out only if the tank is dead or invincible, then asks the server
	/// by command. Without one, it fades and returns to the lobby locally.
	/// </summary>
	public static void RequestDisconnect()
	{
		GameObject obj = GetMyObject ();
		if (obj) {
			TankHealth health = obj.GetComponent<TankHealth> ();
			if (!health.IsAlive || health.isInvincibleTime ()) {
				App.instance.FadeOut ();
			}

			TankSetup setup = obj.GetComponent<TankSetup>();
			setup.CallCmdRequestDisconnect ();
		} else {
			App.instance.FadeOut ();	
			App.instance.OnBackToLobby ();
		}
	}

	public void StartEnding()
	{
		StartCoroutine (Ending ());
	}


	/// <summary>
	/// Starts at -6 so the 5-second cooldown test already passes at time 0: -6 + 5 = -1 &lt;
	/// Time.time.
	/// </summary>
	float		lastRideTime = -6.0f;
	public Button	rideButton;

	public void OnRideButton()
	{
		ShowDriverObject (true);
		rideButton.interactable = false;

		lastRideTime = Time.time;
		// 5.1 s is just past the 5.0 s cooldown, so RefreshRidingUI can re-enable the button.
		Invoke ("RefreshRidingUI", 5.1f);
	}

	/// <summary>
	/// The button is enabled only when the cooldown has passed, a local tank exists, its total
	/// level is above 8, and no gunner or driver is attached. It always hides the driver selector
	/// and tells the UI to refresh.
	/// </summary>
	public void RefreshRidingUI()
	{
		GameObject myObject = GetMyObject ();

		bool buttonEnable = lastRideTime + 5.0f < Time.time;
		if (myObject == null) {
			buttonEnable = false;
		} else {
			buttonEnable &= myObject.GetComponent<TankSetup>().GetTotalLevel() > 8;

			TankAI tank_ai = myObject.GetComponent<TankAI>();
			buttonEnable &= tank_ai.gunnerPlayer == null && tank_ai.driverPlayer == null;
		}

		rideButton.interactable = buttonEnable;
		ShowDriverObject (false);

		UICommon.BroadcastMessage ("RefreshRidingUI", null);
	}

	public void ShowDriverObject(bool show)
	{
		if (selectDriverObject) {
			selectDriverObject.SetActive (show);
		}
	}

	public bool isSelectDriver {
		get { return selectDriverObject != null && selectDriverObject.activeSelf; }
	}

	public void OnRequestRide(GameObject obj) {
		TankSetup tank_setup = obj.GetComponent<TankSetup> ();
		popupRide.Show (tank_setup.m_PlayerName);
	}

	public PopupRide popupRide;

	#region UNET
	/// <summary>
	/// Reads the string and then the Vector3, in the order CallRpcEffect writes them; does nothing
	/// but log when no client is active.
	/// </summary>
	protected static void InvokeRpcRpcEffect(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcEffect called on server.");
			return;
		}
		((GameManager)obj).RpcEffect(reader.ReadString(), reader.ReadVector3());
	}

	/// <summary>
	/// Server only: writes two header shorts, the RPC hash, this object's netId and the arguments,
	/// then sends them on channel 0.
	/// </summary>
	public void CallRpcEffect(string effect, Vector3 position)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcEffect called on client.");
			return;
		}

		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)kRpcRpcEffect);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(effect);
		writer.Write(position);
		SendRPCInternal(writer, 0, "RpcEffect");
	}

	/// <summary>
	/// Registers InvokeRpcRpcEffect under kRpcRpcEffect so incoming RpcEffect messages reach it,
	/// and registers the behaviour with NetworkCRC.
	/// </summary>
	static GameManager()
	{
		GameManager.kRpcRpcEffect = -1811596744;
		NetworkBehaviour.RegisterRpcDelegate(typeof(GameManager), GameManager.kRpcRpcEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcEffect));
		NetworkCRC.RegisterBehaviour("GameManager", 0);
	}

	static int kRpcRpcEffect;
	#endregion // UNET
}
