/*
 * Builds and maintains one networked tank: its synced player identity, equipment, enchant and
 * research levels, in-match upgrade counts, the model placed under it, and its floating name and
 * level canvas. ResetUnit builds the model, collider, mass and labels from a unit id and equipment
 * list, and SetupTank feeds it the synced fields on a client that joins after the tank is ready.
 * Upgrades are counted on the server in CmdRequestUpgrade, then RpcOnUpgrade copies all five
 * counts to every client and refreshes the level badge. Reconnect and continue tickets sit in
 * static fields so they outlive the disconnect, and TargetSetup sends one back with the next spawn
 * request. The canvas turns on when the main camera renders the tank and turns off after a second
 * without such a render.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

public class TankSetup : NetworkBehaviour
{
	[Header("UI")]
	public GameObject m_UICanvas;
	public Text m_NameText;
	public Image NameBackground;
	public Text m_UnitNameText;
	public Image UnitNameBackground;
	public GameObject firstEmblem;
	public GameObject stars;

	[SyncVar][Space][Header("Network")]
	public string m_PlayerName;
	[SyncVar(hook="OnGunnerChanged")]
	public string gunnerName;
	[SyncVar]
	public int m_PlayerNumber;
	[SyncVar]
	public bool m_IsReady;
	[SyncVar][HideInInspector]
	public float spawnServerTime;
	[HideInInspector][SyncVar]
	private int unitId;
	[SyncVar][HideInInspector]
	public int promoteLevel; 
	/// <summary>
	/// Holds equipment ids and is synced; equipLevel is not synced, so each machine rebuilds it in
	/// SetupEquipments, one slot per non-promoter EQUIP_TYPE value 0 to 3.
	/// </summary>
	readonly SyncListInt equips = new SyncListInt();
	int[] equipLevel = new int[4];
	[SyncVar][HideInInspector]
	public int enchantLevel; 
	[HideInInspector][SyncVar]
	public int researchLevel;
	[SyncVar][HideInInspector]
	public int upgradeGold;
	[HideInInspector][SyncVar]
	public int upgradeSpeed;
	[HideInInspector][SyncVar]
	public int upgradeDamage;
	[SyncVar][HideInInspector]
	public int upgradeReload;
	[HideInInspector][SyncVar]
	public int upgradePenetration;
	[HideInInspector]
	public int teamId;
	[HideInInspector][SyncVar(hook = "OnCurrentRankingChanged")]
	public int currentRanking;
	[HideInInspector]
	public Description desc;
	[HideInInspector]
	public GameObject tankPrefab;
	[HideInInspector]
	public PrefabSetup prefabSetup;
	public BoxCollider m_Collider;
	/// <summary>
	/// Mirrors whether the canvas is enabled; only SetCanvasVisible writes it.
	/// </summary>
	bool visible = false;
	[HideInInspector]
	public List<Color> originalColors;
	/// <summary>
	/// Set by OnWillRenderObject and compared by CheckRender to decide when to hide the canvas.
	/// </summary>
	float lastRenderTime;
	/// <summary>
	/// Static, so the tickets survive the disconnect and the destruction of this object;
	/// TargetSetup prefers the reconnect ticket and clears both after use.
	/// </summary>
	public static string reconnectTicket = string.Empty;
	public static string continueTicket = string.Empty;
	public static bool continueTicketIsOnline = false;

	public bool isVisible { get { return visible; } }

	void OnEnable ()
	{
		// Deactivating the GameObject stops its coroutines, so the render check is started again
		// on each enable.
		StartCoroutine(CheckRender());
	}

	void OnDisable ()
	{
		// Team, ready flag and emblem are reset on every copy, while the synced ranking and
		// upgrade counts are reset only where the server owns them.
		teamId = 0;
		m_IsReady = false;
		firstEmblem.SetActive(false);
		// A client's copy keeps what the server synced: OnStartClient switches it off to set it up.
		if (isClient && !isServer)
			return;
		currentRanking = 0;
		upgradeGold = 0;
		upgradeSpeed = 0;
		upgradeDamage = 0;
		upgradeReload = 0;
		upgradePenetration = 0;
	}

	public static int[] GetEquips(int unitId)
	{
		// Returns the ids of inventory items whose mounted_in matches the unit, or an empty array
		// if none are mounted.
		return Global.userData.inventory
			.Where(e => e.mounted_in == unitId)
			.Select(e => e.eid).ToArray();
	}

	public int[] Equips { get { return equips.ToArray(); } }
	public int GetEquipLevel(EQUIP_TYPE type)
	{
		return equipLevel[(int)type];
	}

	/// <summary>
	/// Each id is added to the synced list; a promoter sets promoteLevel from its stars, and any
	/// other item writes its level into the slot for its type, so a later item of the same type
	/// overwrites an earlier one.
	/// </summary>
	public void SetupEquipments(int[] equips)
	{
		this.promoteLevel = 0;
		this.equips.Clear();
		equipLevel = new int[4];

		foreach (var e in equips)
		{
			this.equips.Add(e);

			var eqData = Global.desc.getEquipment(e);
			if (eqData.type == EQUIP_TYPE.PROMOTER)
			{
				this.promoteLevel = eqData.stars;
			}
			else
			{
				equipLevel[(int)eqData.type] = eqData.level;
			}
		}

		for (int i = 0; i < equipLevel.Length; i++)
		{
			// Promotion sets a floor for every slot: with a 3-star promoter and a level 1 item in
			// slot 0, slot 0 becomes 3, while a level 5 slot stays 5.
			equipLevel[i] = Math.Max(equipLevel[i], promoteLevel);
		}
	}

	public void SetSpawnTime()
	{
		spawnServerTime = Time.time;
	}

	[TargetRpc]
	public void TargetSetup (NetworkConnection target, int header, int protocolVersion, float serverTime) {
		// The server-time offset is set before anything else, so the spawn-time checks in
		// OnStartClient use the server clock.
		T1NetworkManager.InitServerTimeDiff(serverTime - Time.time);

		var ticket = reconnectTicket.Length > 0 ? reconnectTicket : continueTicket;
		var unitId = Global.userData.lastUnitId;
		var equips = TankSetup.GetEquips(unitId);
		var tankHealth = GetComponent<TankHealth>();
		int enchant = UnitCard.UnitCardInfo(unitId).enchant;
		int research = UnitCard.UnitCardInfo(unitId).research;
		// The spawn request is built from local user data, because only this client knows its last
		// unit, mounted equipment and card levels.
		tankHealth.CmdRequestSpawn(unitId, equips, enchant, research, Global.userData.lastUserName, ticket);
		// Clearing both tickets after sending keeps a later ordinary spawn from reusing them.
		reconnectTicket = string.Empty;
		continueTicket = string.Empty;
	}

	public override void OnStartClient ()
	{
		base.OnStartClient();

		// A host has already built its copy on the server side, so only pure clients act here: a
		// ready tank is rebuilt from the synced unitId, equipment and levels, and any other tank
		// is only registered.
		if (!isServer)
		{
			if(m_IsReady)
			{
				SetupTank(unitId);
			}
			else
			{
				GameManager.AddTank(this.gameObject,m_PlayerNumber,m_PlayerName);
			}
		}

		// The spawn effect plays only for non-NPC tanks within 5 seconds of their server spawn
		// time; pastTime advances the animation, so a tank spawned 2 seconds earlier shows the
		// effect from its 2-second frame.
		if (!desc.isNPC && T1NetworkManager.ServerTime < spawnServerTime + 5.0f)
		{
			var obj = GameManager.ShowEffect(transform.position, "newborn", false);
			if (obj)
			{
				obj.GetComponent<ObjectConstraint>().target = gameObject.transform;

				float pastTime = T1NetworkManager.ServerTime - spawnServerTime;
				Util.SetAnimationFrame(obj, pastTime);
			}
		}
	}

	[Command]
	public void CmdRequestUpgrade (int type) {
		// A level is spent only while there is one, as PopupUpgrade offers it.
		if (!GetComponent<TankExp>().HasLevelToSpend)
			return;
		// An unknown type raises nothing but still broadcasts the current counts.
		if (type == (int)GameConst.UpgradeTypes.def) {
			upgradeGold = upgradeGold + 1;
		}
		else if ( type == (int)GameConst.UpgradeTypes.speed ) {
			upgradeSpeed = upgradeSpeed + 1;
		}
		else if ( type == (int)GameConst.UpgradeTypes.reload ) {
			upgradeReload = upgradeReload + 1;
		}
		else if ( type == (int)GameConst.UpgradeTypes.damage ) {
			upgradeDamage = upgradeDamage + 1;
		}
		else if ( type == (int)GameConst.UpgradeTypes.penetration ) {
			upgradePenetration = upgradePenetration + 1;
		}
		// All five totals are sent in the same order as SetUpgrades' parameters, so clients
		// overwrite their counts instead of adding to them.
		RpcOnUpgrade(upgradeGold, upgradeSpeed, upgradeReload, upgradeDamage, upgradePenetration);
	}

	[ClientRpc]
	public void RpcOnUpgrade (int gold, int speed, int reload, int damage, int penetration) {
		SetUpgrades(gold,speed,reload,damage,penetration);
		// SendMessage reaches every component on this object that has OnUpgrade, including the one
		// below, which refreshes the level badge.
		gameObject.SendMessage("OnUpgrade");
	}

	public void OnUpgrade () {
		RefreshLevel();
	}

	public int GetTotalLevel()
	{
		int totalLevel = 1;

		// && binds tighter than ||, so NPCs and units whose parent_id is neither 0 nor -1 start at
		// their tier: tier 3 with 4 upgrades gives 7, while any other unit with 4 upgrades gives
		// 5.
		if (desc.isNPC || desc.parent_id != 0 && desc.parent_id != -1)
			totalLevel = desc.tier;
		
		return totalLevel + UpgradeLevelSum;
	}

	public int UpgradeLevelSum
	{
		get { return upgradeGold + upgradeSpeed + upgradeReload + upgradeDamage + upgradePenetration; }
	}

	public int GetUpgradeLevel(GameConst.UpgradeTypes type) {
		switch (type) {
		// The def upgrade is stored in upgradeGold.
		case GameConst.UpgradeTypes.def:
			return upgradeGold;
		case GameConst.UpgradeTypes.speed:
			return upgradeSpeed; 
		case GameConst.UpgradeTypes.reload:
			return upgradeReload; 
		case GameConst.UpgradeTypes.damage:
			return upgradeDamage; 
		case GameConst.UpgradeTypes.penetration:
			return upgradePenetration; 
		default:
			return 0;
		}
	}

	public void SetUpgrades (int gold,int speed,int reload,int damage,int penetration) {
		upgradeGold = gold;
		upgradeSpeed = speed;
		upgradeReload = reload;
		upgradeDamage = damage;
		upgradePenetration = penetration;
	}

	void BackupOriginalColors()
	{
		// One color is stored per renderer in GetComponentsInChildren order, with white standing
		// in where there is no _Color, so the indices line up with SetMaterialColor; reading
		// .material gives each renderer its own material instance.
		originalColors = new List<Color>();
		var renderers = tankPrefab.GetComponentsInChildren<Renderer>();
		for (int i=0;i<renderers.Length;i++)
		{
			if (renderers[i].material.HasProperty("_Color"))
				originalColors.Add(renderers[i].material.color);
			else
				originalColors.Add(Color.white);
		}
	}

	public void SetMaterialColor(bool active)
	{
		if (tankPrefab == null)
			return;
		
		var renderers = tankPrefab.GetComponentsInChildren<Renderer>();
		if (active)
		{
			// Restoring needs a backed-up color for every renderer; otherwise nothing changes,
			// while darkening to black always applies.
			if (originalColors == null || originalColors.Count < renderers.Length)
				return;
		}

		for (int i=0;i<renderers.Length;i++)
			renderers[i].material.color = active ? originalColors[i] : Color.black;
	}

	public static GameObject SetupUnitView (string prefabName,Transform parent)
	{
		GameObject prefab = PrefabHolder.instance.GetPrefab(prefabName);
		GameObject model = Instantiate(prefab,Vector3.zero,Quaternion.identity);
		model.name = "TankRenderers";
		// With worldPositionStays false, the zero position and identity rotation become local to
		// the parent.
		model.transform.SetParent(parent,false);
		model.SetActive(true);

		return model;
	}

	public void ResetUnit(int unitId, int[] equips, int enchant, int research)
	{
		this.unitId = unitId;
		this.enchantLevel = enchant;
		this.researchLevel = research;
		// Equipment is set up first because promoteLevel decides the label offset and the stars
		// below.
		SetupEquipments(equips);
		this.gameObject.SetActive(true);

		// Any earlier model is destroyed before the new one is created, so a rebuild never leaves
		// two.
		ClearView();
		desc = Global.desc.get(unitId);
		tankPrefab = SetupUnitView(desc.prefab_name,transform);
		prefabSetup = tankPrefab.GetComponentInChildren<PrefabSetup>();
		var collider = tankPrefab.GetComponent<BoxCollider>();
		// The model's own box is disabled and its size and center are copied onto m_Collider, so
		// only the root collider collides.
		collider.enabled = false;
		m_Collider.size = collider.size;
		m_Collider.center = collider.center;

		if ( gameObject == GameManager.GetMyObject() ) {
			GetComponent<Rigidbody>().mass = desc.weight;
		}
		else {
			// Tanks other than the local player's get 1000 times the mass, so the local tank's
			// physics barely pushes them.
			GetComponent<Rigidbody>().mass = desc.weight * 1000f;
		}
		BackupOriginalColors();
		// OnWillRenderObject shows the canvas only once this flag is set.
		m_IsReady = true;
		GetComponent<TankMovement> ().Reset ();
		GetComponent<TankShooting> ().Reset ();
		GetComponent<TankAI> ().Reset ();
		GetComponent<TankExp> ().RefreshUI ();
		// The canvas is on while the labels are laid out and is switched off at the end, leaving
		// visibility to the render check.
		SetCanvasVisible(true);
		RefreshPlayerName();
		var newText = desc.name;
		// A unit named Tiger with enchant 2 and research 0 gets the label "Tiger
		// <color=magenta>+2</color>".
		if (enchantLevel > 0 || researchLevel > 0) {
			newText += " ";
		}
		if (enchantLevel > 0) {
			newText += "<color=magenta>+" + enchantLevel + "</color>";
		}
		if (researchLevel > 0) {
			newText += "<color=#FFE100FF>▲" + researchLevel + "</color>";
		}
		m_UnitNameText.text = newText;
		SetTextBackgroundSize(NameBackground,m_NameText.preferredWidth);
		SetTextBackgroundSize(UnitNameBackground,m_UnitNameText.preferredWidth);

		Vector2 pos = m_UnitNameText.GetComponent<RectTransform>().anchoredPosition; 
		// The label is shifted 0.75 to the right when there are no promotion stars and centered
		// when there are.
		if (promoteLevel == 0)
		{
			pos.x = 0.75f;
		}
		else
		{
			pos.x = 0f;
		}
		m_UnitNameText.GetComponent<RectTransform>().anchoredPosition = pos;

		RefreshLevel();
		UICommon.AddStars(stars,promoteLevel,false);
		// The stars sit just past the right edge of the centered label, at half its preferred
		// width plus 0.2.
		stars.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_UnitNameText.preferredWidth / 2.0f + 0.2f,0.0f);
		SetCanvasVisible(false);
	}

	public void RefreshPlayerName()
	{
		var newText = m_PlayerName;
		if (!string.IsNullOrEmpty(gunnerName))
		{
			newText = gunnerName + "\n" + newText;
		}
		m_NameText.text = newText;
	}

	void OnGunnerChanged (string value)
	{
		gunnerName = value;
		RefreshPlayerName();
	}

	public void ClearView ()
	{
		if (tankPrefab != null)
		{
			Destroy(tankPrefab);
			tankPrefab = null;
			prefabSetup = null;
		}
	}

	public void ShowView ( bool show )
	{
		if ( tankPrefab ) {
			tankPrefab.SetActive(show);
		}
	}

	void RefreshLevel()
	{
		// LevelFrame must be a sibling of the unit name text.
		Image botLevelImage = m_UnitNameText.gameObject.transform.parent.Find("LevelFrame").GetComponent<Image>();
		if ( desc.tier > 0 ) {
			botLevelImage.gameObject.SetActive(true);
			var pos = m_UnitNameText.GetComponent<RectTransform>().anchoredPosition;
			var width = m_UnitNameText.preferredWidth;
			// The badge sits left of the label: with a label width of 4 it moves 2.5 to the left
			// of the label's position.
			botLevelImage.rectTransform.anchoredPosition = pos + new Vector2(-width / 2.0f-0.5f,0);

			var labelText = botLevelImage.transform.Find("LevelText").GetComponent<Text>();
			if ( labelText ) {
				labelText.text = GetTotalLevel().ToString();
			}
		}
		else {
			botLevelImage.gameObject.SetActive(false);
		}
		// The ride button's level rule follows the local player's total level.
		if (isLocalPlayer) {
			GameManager.s_Instance.RefreshRidingUI();
		}
	}

	void SetTextBackgroundSize(Image backgroundImage,float width)
	{
		// The height is kept, and the width is set to twice the text's preferred width.
		backgroundImage.rectTransform.sizeDelta = new Vector2(width * 2f,backgroundImage.rectTransform.sizeDelta.y);
	}

	public TankManager SetupTank(int unitId)
	{
		// Deactivating first makes ResetUnit's SetActive(true) run OnEnable again, which restarts
		// the render check after OnDisable has cleared the ready flag.
		gameObject.SetActive(false);
		ResetUnit(unitId, equips?.ToArray(), this.enchantLevel, this.researchLevel);
		return GameManager.AddTank(this.gameObject,m_PlayerNumber,m_PlayerName);
	}

	public void OnCurrentRankingChanged(int newRanking)
	{
		// Only ranking 1 shows the leader emblem; any other value hides it.
		if (newRanking == 1) {
			SetLeader(true);
		} else {
			SetLeader(false);
		}
		currentRanking = newRanking;
		if (isLocalPlayer) {
			GameManager.s_Instance.OnLeaderBoardChanged(GameManager.LeaderBoardItems.Operation.OP_DIRTY, 0);
		}
	}

	public void SetLeader (bool leader) {
		// Nothing happens when the emblem already matches, so repeated updates don't replay the
		// close animation.
		bool refresh = firstEmblem.activeSelf != leader;
		if (refresh) {
			if (leader) {
				firstEmblem.SetActive(true);
			} else {
				StartCoroutine(PerformAnimRoutine());
			}
		}
	}

	IEnumerator PerformAnimRoutine () {
		// The close animation plays only while the emblem is active in the hierarchy; otherwise
		// the emblem is hidden at once.
		if (firstEmblem.activeInHierarchy) {
			var anim = firstEmblem.GetComponent<Animator>();
			anim.SetTrigger("close");
			yield return new WaitForSeconds(1f);
		}
		firstEmblem.SetActive(false);
	}
	
	[Command]
	public void CmdSetReady () {
		m_IsReady = true;
	}

	public override void OnNetworkDestroy ()
	{
		GameManager.RemoveTank(this.gameObject);
	}

	void OnWillRenderObject()
	{
		// This runs for every camera that renders the tank; only the main camera counts as seen.
		if (Camera.current != Camera.main)
			return;

		lastRenderTime = Time.time;
		if (!visible && m_IsReady)
			SetCanvasVisible(true);
	}

	IEnumerator CheckRender ()
	{
		while (true)
		{
			yield return new WaitForSeconds(1.0f);
			// The check runs once a second, so a tank last rendered at 10.0 is hidden by a check
			// at 11.5, and hiding can lag by up to two seconds.
			if (visible && lastRenderTime + 1.0f < Time.time)
				SetCanvasVisible(false);
		}
	}

	void SetCanvasVisible(bool visible)
	{
		this.visible = visible;
		m_UICanvas.GetComponent<Canvas>().enabled = visible;
		m_UICanvas.GetComponent<CanvasScaler>().enabled = visible;
	}

	/// <summary>
	/// 맵 로딩후 재접속 명령을 받아 접속을 끊기 전에 ticket을 저장한다.
	/// </summary>
	[TargetRpc]
	public void TargetReconnect(NetworkConnection target, string ticket)
	{
		// The ticket stays in a static field through the disconnect and is sent by TargetSetup on
		// the next spawn.
		reconnectTicket = ticket;
		App.instance.FadeOut();
		this.CmdRequestDisconnect();
	}

	/// <summary>
	/// 이어하기 Ticket을 저장 후 접속을 끊는다.
	/// </summary>
	[TargetRpc]
	public void TargetContinue(NetworkConnection target, string ticket, bool online)
	{
		// The online flag is kept beside the ticket but is not read in this class.
		continueTicketIsOnline = online;
		continueTicket = ticket;
		App.instance.FadeOut();
		this.CmdRequestDisconnect();
	}

	[Command]
	public void CmdRequestDisconnect()
	{
		// On the server, the host's own tank stops the whole game instead of being dropped.
		if (this.isLocalPlayer)
		{
			App.StopGame();
		}
		else
		{
			var health = GetComponent<TankHealth>();
			if (health.IsAlive && !health.isInvincibleTime())
			{
				// A living tank that is not invincible is killed by damage equal to its current
				// health, and the connection is left open in that call.
				health.Damage(health.gameObject, health.m_CurrentHealth);
			}
			else
			{
				// Otherwise the client is disconnected, and the tank is removed from GameManager
				// before it is unspawned.
				var conn = this.GetComponent<NetworkIdentity>().connectionToClient;
				Debug.LogFormat("cmd request disconnect #{0}", conn.connectionId);
				conn.Disconnect();
				GameManager.RemoveTank(this.gameObject);
				NetworkServer.UnSpawn(this.gameObject);
				SpawnManager.instance.UnSpawnObject(this.gameObject);
			}
		}
	}

	public void SetColliderActive(bool active)
	{
		// Collisions are turned on and off by moving the collider between layers, not by enabling
		// it.
		m_Collider.gameObject.layer = active ? GameManager.activeLayer : GameManager.inactiveLayer;
	}

	#region UNET
	private void UNetVersion() {}

	public string Networkm_PlayerName
	{
		get { return m_PlayerName; }
		[param: In]
		set { base.SetSyncVar<string>(value, ref this.m_PlayerName, 1u); }
	}

	public string NetworkgunnerName
	{
		get { return gunnerName; }
		[param: In]
		set
		{
			// When a local client shares this server, the hook runs here so the host's copy reacts
			// too; the guard keeps the hook from running again while it is already running.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				this.OnGunnerChanged(value);
				base.syncVarHookGuard = false;
			}
			base.SetSyncVar<string>(value, ref this.gunnerName, 2u);
		}
	}

	public int Networkm_PlayerNumber
	{
		get { return m_PlayerNumber; }
		[param: In]
		set { base.SetSyncVar<int>(value, ref this.m_PlayerNumber, 4u); }
	}

	public int NetworkcurrentRanking
	{
		get { return currentRanking; }
		[param: In]
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				this.OnCurrentRankingChanged(value);
				base.syncVarHookGuard = false;
			}
			base.SetSyncVar<int>(value, ref this.currentRanking, 16384u);
		}
	}

	static protected void InvokeCmdCmdRequestDisconnect(NetworkBehaviour obj, NetworkReader reader)
	{
		// Commands run only where a server is active and log an error anywhere else.
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdRequestDisconnect called on client.");
			return;
		}
		((TankSetup)obj).CmdRequestDisconnect();
	}

	protected static void InvokeRpcTargetReconnect(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetReconnect called on server.");
			return;
		}
		((TankSetup)obj).TargetReconnect(ClientScene.readyConnection, reader.ReadString());
	}

	protected static void InvokeRpcTargetContinue(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetContinue called on server.");
			return;
		}
		((TankSetup)obj).TargetContinue(ClientScene.readyConnection, reader.ReadString(), reader.ReadBoolean());
	}

	public void CallCmdRequestDisconnect()
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdRequestDisconnect called on server.");
			return;
		}

		// A host runs the command directly instead of sending it to itself.
		if (isServer)
		{
			CmdRequestDisconnect();
			return;
		}

		// The message carries a header, the command's hash and this object's netId, and is sent on
		// channel 0.
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)5);
		writer.WritePackedUInt32((uint)kCmdCmdRequestDisconnect);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendCommandInternal(writer, 0, "CmdRequestDisconnect");
	}

	public void CallTargetReconnect(NetworkConnection target, string ticket)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetReconnect called on client.");
			return;
		}

		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)kTargetRpcTargetReconnect);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		// The ticket follows the netId, and InvokeRpcTargetReconnect reads it back in the same
		// place.
		writer.Write(ticket);
		SendTargetRPCInternal(target, writer, 0, "TargetReconnect");
	}

	public void CallTargetContinue(NetworkConnection target, string ticket, bool online)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetContinue called on client.");
			return;
		}

		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)kTargetRpcTargetContinue);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(ticket);
		// The ticket and then the online flag are written, matching the read order in
		// InvokeRpcTargetContinue.
		writer.Write(online);
		SendTargetRPCInternal(target, writer, 0, "TargetContinue");
	}

	static TankSetup()
	{
		// Each hash is linked to its invoke method, so incoming messages carrying that hash reach
		// the right handler.
		TankSetup.kCmdCmdRequestDisconnect = -1254011263;
		NetworkBehaviour.RegisterCommandDelegate(typeof(TankSetup), TankSetup.kCmdCmdRequestDisconnect, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestDisconnect));
		TankSetup.kTargetRpcTargetReconnect = 1471284402;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankSetup), TankSetup.kTargetRpcTargetReconnect, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetReconnect));
		TankSetup.kTargetRpcTargetContinue = -629475181;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankSetup), TankSetup.kTargetRpcTargetContinue, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetContinue));
		NetworkCRC.RegisterBehaviour("TankSetup", 0);
	}

	static int kCmdCmdRequestDisconnect;
	static int kTargetRpcTargetReconnect;
	static int kTargetRpcTargetContinue;
	#endregion // UNET
}
