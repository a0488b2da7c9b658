/*
 * Tracks a networked tank's health and score. On the server it applies shell, splash and fire
 * damage, then turns deaths, respawns and upgrades into RPCs that each client replays. Health
 * changes go through Networkm_CurrentHealth, which marks the synced field dirty. OnSerialize and
 * OnDeserialize carry the field to clients, where OnCurrentHealthChanged shows a popup and redraws
 * the bar. A hit runs ApplyDamageCoroutine on the attacker, which calls Damage on the target once
 * per hit; reaching zero runs OnZeroHealth, which rewards the killer, broadcasts RpcOnZeroHealth,
 * disables the tank and drops items. Clients request spawn, upgrade and reconnect through
 * commands.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

using System;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;

public class TankHealth : NetworkBehaviour 
{
	public Slider m_Slider;                         // Reference to the UI's health slider.
	public Image m_FillImage;                       // Reference to the UI's fill image.
	public Color m_FullHealthColor = Color.green;   // The color the health bar will be when on full health.
	public Color m_ZeroHealthColor = Color.red;     // The color the health bar will be when on no health.
	public ParticleSystem m_FumeParticles;          // Reference to particle system that plays when the tank is damaged.
	public GameObject m_TankRenderers;              // Reference to the renderers that are on the tank.
	public GameObject m_HealthCanvas;               // Reference to the Health UI.
	public GameObject m_LeftDustTrail;              // Reference to the left trail GameObject.
	public GameObject m_RightDustTrail;             // Reference to the right trail GameObject.


	/// <summary>
	/// Filled in Awake from the same GameObject; unit stats, MaxHP and the invincibility window are
	/// all read through it.
	/// </summary>
	[HideInInspector] public TankSetup m_Setup;     // Reference to the tank setup component.
	[HideInInspector] public TankManager m_Manager; // Reference to the tank manager.
	/// <summary>
	/// Synced to clients under dirty bit 1; assign through Networkm_CurrentHealth so the bit is set
	/// and, on a host, the hook runs.
	/// </summary>
	[SyncVar(hook = "OnCurrentHealthChanged"),HideInInspector]
	public float m_CurrentHealth;                   // The amount of health each tank has.
	/// <summary>
	/// Synced under dirty bit 2; changed only through Networkm_nScore or GainScore.
	/// </summary>
	[SyncVar,HideInInspector]
	public int m_nScore;
	

	/// <summary>
	/// Zero and negative health both count as dead, so overkill damage needs no clamping to leave
	/// the tank dead.
	/// </summary>
	public bool IsAlive
	{
		get { return m_CurrentHealth > 0; }
	}

	private void Awake() 
	{
		m_Setup = GetComponent<TankSetup>();
	}

	/// <summary>
	/// Set while a fire burn or a fire-type shot is hitting this tank; ApplyFireDamageCoroutine
	/// will not start while it is set, and OnDisable clears it.
	/// </summary>
	private bool burning;
	/// <summary>
	/// The first fire hit deals a random 3 to 5 percent of the target's MaxHP.
	/// </summary>
	private const float FIRE_DAMAGE_MIN = 0.03f;
	private const float FIRE_DAMAGE_MAX = 0.05f;
	/// <summary>
	/// Used both as the seconds between fire hits and as the factor each fire hit's damage is
	/// multiplied by for the next one.
	/// </summary>
	private const float FIRE_DAMAGE_INTERVAL = 0.8f;
	/// <summary>
	/// Hits per burn; also sent to clients as the number of flame effects.
	/// </summary>
	private const int FIRE_DAMAGE_COUNT = 5;

	public bool isBurning
	{
		get { return burning; }
	}

	private void OnDisable() 
	{
		// Includes inactive children, since SetTankActive(false) may have hidden the canvas;
		// restoring alpha undoes the fade DestroyTank may have applied, so a reused tank shows its
		// UI again.
		CanvasGroup canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>(true);
		canvasGroup.alpha = 1;
		burning = false;
	}
	
	public override void OnStartClient()
	{
		// The initial OnDeserialize sets the fields without running the hook, so a client joining
		// mid-match applies the alive or dead visuals and the bar here.
		SetTankActive(IsAlive);
		SetHealthUI();
	}

	// +|- amount 
	private void DamagePopup(float amount)
	{
		// Hits outside the culling distance spawn no popup.
		Vector3 pos = transform.position;
		if (!GameManager.IsInCullingDistance(pos))
		{
			return;
		}

		// damage, heal
		bool emphasize = 
			(GameManager.GetMyObject() == gameObject) && amount > 0;

		Pool pool = SpawnManager.instance.GetPool("DamagePopup");

		GameObject popup = pool.GetFromPool(transform.position);
		Transform text = popup.transform.Find("DamagePopupCanvas/TextDisplay");
		// Negative amounts are heals and show with a plus sign; the format rounds to a whole
		// number, so -24.6 shows as +25 and 12.3 as 12.
		text.GetComponent<TextMeshPro>().text = 
			amount < 0 
				? string.Format("+{0:0.}", (-amount))
				: string.Format("{0:0.}", amount);
		// Damage to the local player's own tank is red; heals, and damage to other tanks, are
		// white.
		text.GetComponent<TextMeshPro>().color =
			emphasize ? Color.red : Color.white;
	}

	// This function is called at the server by shooting script when the tank is hurt.
	public void Damage(GameObject owner, float amount)
	{
		// Checks run in order: spawn invincibility, already dead, then the armoured buff. Once a
		// tank is dead, further hits return at the IsAlive check and never reach OnZeroHealth
		// again through this path.
		if (isInvincibleTime())
			return;
		// Do nothing if the tank is already dead.
		if (!IsAlive)
			return;

		// Buf: 해킹방어구
		if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.armoured))
		{
			// The armoured buff keeps a fifth of the damage, so 100 becomes 20.
			amount *= 0.2f;
		}

		// Reduce current health by the amount damaged.
		Networkm_CurrentHealth -= amount;

		// If the current health is at or below zero and it has not yet been registered, call OnZeroHealth.
		if (!IsAlive)
		{
			// Health may be negative at this point.
			OnZeroHealth(owner);

			// 게스트가 있으면 게스트도 파괴시킴.
			TankAI ai = GetComponent<TankAI>();
			// The guest's OnZeroHealth also grants the same killer experience and score, so
			// destroying a tank that carries a guest rewards both deaths.
			if (ai.gunnerPlayer != null)
			{
				TankHealth tHealth = ai.gunnerPlayer.GetComponent<TankHealth>();
				if (tHealth.IsAlive)
				{
					// 게스트 사망: no armour buff or spawn invincibility spares it.
					tHealth.Networkm_CurrentHealth = 0;
					tHealth.OnZeroHealth(owner);
				}
			}
		}
	}


	// 체력 회복 (서버용)
	public void Gain(float amount)
	{
		// Dead tanks neither heal nor earn score.
		if (m_CurrentHealth <= 0)
			return;

		// 체력회복시 스코어 부여
		GainScore((int)(amount/10));

		// 체력을 얻음.
		float newHealth = Mathf.Min(m_CurrentHealth + amount, MaxHP);
		// Score is granted before the cap, so healing at full health still scores; for example,
		// amount 35 adds 3 points. The equality check avoids dirtying the SyncVar when nothing
		// changed.
		if (m_CurrentHealth != newHealth)
		{
			Networkm_CurrentHealth = newHealth;
		}
	}


	// 스코어 획득 (서버용)
	private void GainScore(int amount)
	{
		// The guest receives the same amount, not a share of it.
		this.Networkm_nScore += amount;

		// 게스트가 있다면 게스트 스코어도 올린다.
		TankAI ai = GetComponent<TankAI>();
		if (ai.gunnerPlayer != null)
		{
			TankHealth tHealth = ai.gunnerPlayer.GetComponent<TankHealth>();
			tHealth.GainScore(amount);	// 게스트 획득
		}
	}

	private void SetHealthUI()
	{
		// sizeDelta.x > 10 이면 슬라이더가 더 늘어나지 않음.
		// sizeDelta.x < 5 면 슬라이더가 줄어들지 않음.
		float newHealthWidth = Mathf.Max(100, MaxHP)/100;
		// Canvas width is MaxHP/100, with a floor of 1 because MaxHP is first raised to at least
		// 100.
		RectTransform rt = m_HealthCanvas.GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(newHealthWidth, 1);

		// HP가 슬라이더 표시 범위(5~10) 보다 적으면 별도 스케일을 적용시켜서 슬라이더를 강제로 늘림.
		float healthWidth = Mathf.Clamp(newHealthWidth, 5.0f, 10.0f);
		// MaxHP 300 gives width 3, and the slider is scaled by 5/3 so it shows 5 wide. MaxHP 800
		// keeps scale 1. MaxHP 1500 gives width 15 and scale 10/15, so it shows 10 wide.
		m_Slider.gameObject.transform.localScale = new Vector3(healthWidth/newHealthWidth, 1, 1);
		
		// Set the slider's value appropriately.
		m_Slider.maxValue = MaxHP;
		// MaxHP is re-read on each call. The color ratio for 250 of 1000 is 0.25, a quarter of the
		// way from the zero-health color to the full-health color.
		m_Slider.value = m_CurrentHealth;

		
		// Interpolate the color of the bar between the choosen colours based on the current percentage of the starting health.
		m_FillImage.color = Color.Lerp(m_ZeroHealthColor, m_FullHealthColor, m_CurrentHealth / MaxHP);
	}

	/// <summary>
	/// Runs on clients from OnDeserialize and on a host from the Networkm_CurrentHealth setter,
	/// both before the field holds the new value, so diff is old minus new: 100 to 70 gives 30,
	/// shown as damage; 70 to 95 gives -25, shown as +25.
	/// </summary>
	private void OnCurrentHealthChanged(float value)
	{
		// 체력 변화량을 팝업으로 표시
		if (m_CurrentHealth > 0)
		{
			float diff = m_CurrentHealth - value;
			// Changes of one point or less show no popup, and neither does any change from zero or
			// below, such as a respawn from death.
			if (diff > 1 || diff < -1)
			{
				DamagePopup(diff);
			}
		}

		// Stores the value through the property; on a host the hook guard is already set, so this
		// write does not call the hook again.
		Networkm_CurrentHealth = value;
		SetHealthUI();
	}

	[ClientRpc]
	public void RpcOnSelect()
	{
	}


	[TargetRpc]
	public void TargetOnDestroy(NetworkConnection target, string resultInfo)
	{
		// Runs only on the targeted client, and posts the result only when that client is logged
		// in.
		if (T1NetworkManager.t1logined)
		{
			T1NetworkManager.PostCommand(
				"/user/result.php",
				new ArgumentList<string>(resultInfo),
				null);
		}

	}	

	[TargetRpc]
	public void TargetOnAchievement(NetworkConnection target, string name)
	{
		// Ignored unless this tank is the local player's own object.
		if (GameManager.GetMyObject() == gameObject)
		{
			AchievementManager.DoAchievement(name);
		}
	}
	
	private string AchievementNameByCountry(string country) {
		// An empty string means no country achievement; OnZeroHealth skips it by checking Length.
		string an = GameConst.GetAchievementCountryName(country);
		if (string.IsNullOrEmpty(an)) {
			return string.Empty;
		}
		return "achievement_hunter__" + an;
	}
	
	/// <summary>
	/// Runs on the server for the tank that died. The killer (owner) must have TankExp, TankSetup,
	/// TankHealth and a NetworkIdentity. conn is null when the killer has no client connection, as
	/// with server-driven tanks, and then every target RPC below is skipped.
	/// </summary>
	private void OnZeroHealth(GameObject owner)
	{
		// 상대 킬 보상 경험치계산
		var conn = owner.GetComponent<NetworkIdentity>().connectionToClient;
		
		// Base experience is 8 per tier with a floor of 5, so tier 3 gives 24. A player victim
		// holding 100 experience adds 20, for 44.
		int exp = Math.Max(5, m_Setup.desc.tier * 8);
		
		// 상대 전차가 플레이어 전차라면 20% 보너스
		if (!m_Setup.desc.isNPC)
		{
			exp += (int)(GetComponent<TankExp>().Exp * 0.2f);
		}

		// 킬에 대한 경험치 부여
		owner.GetComponent<TankExp>().GainExp(exp);
		
		
		

		// TIER차이가 큰 유닛을 잡을 수록 많은 점수 획득
		int tierDiff = Math.Max(1, m_Setup.desc.tier - owner.GetComponent<TankSetup>().desc.tier);
		// tierDiff is at least 1. A tier 5 victim of a tier 2 killer gives 3 and a score of 15; a
		// player victim holding 50 score adds 20, for 35. A tier 5 NPC killed by a tier 5 tank
		// gives 5, which integer division halves to 2.
		int score = Math.Max(1, m_Setup.desc.tier) * tierDiff;
		
		// 상대 전차가 플레이어 전차라면 상대 가지고 있던 스코어의 40%가 추가됨.
		if (!m_Setup.desc.isNPC)
		{
			score += (int)(m_nScore*0.4f);
		}

		// NPC를 잡으면 스코어 절반.
		if (m_Setup.desc.isNPC)
		{
			score /= 2;
		}
		
		owner.GetComponent<TankHealth>().GainScore(score);

		if (!m_Setup.desc.isNPC)
		{
			// 킬에 대한 경험치 보상을 클라이언트에 보여줌.
			if (conn!=null) {
				owner.GetComponent<TankExp>().CallTargetGainKill(conn);
			}
			
			// ON KILL 업적 처리
			if (conn!=null && owner.GetComponent<TankSetup>().desc.on_kill.Length > 0)
			{
				owner.GetComponent<TankHealth>().CallTargetOnAchievement(conn, owner.GetComponent<TankSetup>().desc.on_kill);
			}
			
			// ON ONLINE KILL 업적 처리
			if (conn!=null && owner.GetComponent<TankSetup>().desc.on_online_kill.Length > 0 && !this.isClient)
			{
				// Sent only when this peer is not also a client, that is, on a server that is not
				// a host.
				owner.GetComponent<TankHealth>().CallTargetOnAchievement(conn, owner.GetComponent<TankSetup>().desc.on_online_kill);
			}

			// 국가에 맞는 업적 처리
			string cName = AchievementNameByCountry(m_Setup.desc.country);
			if (conn!=null && cName.Length > 0)
			{
				owner.GetComponent<TankHealth>().CallTargetOnAchievement(conn, cName);
			}
		}

		// 버프 초기화
		GetComponent<TankBuf>().Clear();

		// 상대 체력 0이됨.
		CallRpcOnZeroHealth(owner);

		// 탱크 비활성화
		InternalOnZeroHealth();
		
		// 출현 아이템
		SpawnItems();
		
		// 왕 처형 보상 지급
		GameManager.s_Instance.CheckKingSlaying(owner, gameObject);
        // The leaderboard refresh comes last, after the killer's score has been raised.
        GameManager.s_Instance.UpdateLeaderBoard();
	}

	/// <summary>
	/// Picks three items, with replacement, from those whose tier range includes the victim's tier,
	/// so the same item can drop more than once.
	/// </summary>
	private void SpawnItems()
	{
		int itemCount = 3;
		ItemDescription[] itemDescs = Global.desc.item.Where(
			i => i.tier_min <= m_Setup.desc.tier && 
			!(m_Setup.desc.tier > i.tier_max)
		).ToArray();
		for ( int i=0; i<itemCount; i++ )
		{
			ItemDescription selectedDesc = itemDescs[UnityEngine.Random.Range(0, itemDescs.Length)];

			// 원형으로 펼쳐지도록 각도 계산
			// 해당 각도는 카메라의 시작 각도(0), 라디안값임.
			float angle = (float)i/itemCount * 2 * Mathf.PI;

			// 출현위치 계산 반경 2, 높이2
			Vector3 pos = transform.position + 2*(new Vector3(
				Mathf.Cos( angle ),
				0,
				Mathf.Sin( angle )
			)) + (new Vector3(0,2,0));
		
			Pool pool = SpawnManager.instance.GetPool("Item");
			GameObject item = pool.GetFromPool(pos);
			
			item.GetComponent<Item>().Setup(selectedDesc.id);
			
			// Setup runs before Spawn, so the item is configured when it goes out on the network
			// under the pool's asset id.
			NetworkServer.Spawn(item, pool.assetId);
		}
	}

	/// <summary>
	/// Runs on the server from OnZeroHealth and again on every client from RpcOnZeroHealth.
	/// </summary>
	void InternalOnZeroHealth()
	{
        // Turn the tank off.
        SetTankActive(false);
	}


	/// <summary>
	/// A known ticket overrides every value the client sent except playerName, and restores
	/// position, rotation, upgrades, health, score and experience.
	/// </summary>
	[Command]	// 클라 -> 서버 요청. 게임시작
	public void CmdRequestSpawn(int unitId, int[] equips, int enchant, int research, string playerName, string ticket)
	{
		// A null name keeps the current player name.
		if (playerName != null)
			m_Manager.m_Setup.Networkm_PlayerName = playerName;

		// ticket이 있으면 재접속(강제 재접속)
		GameManager.ReconnectInfo info = GameManager.s_Instance.GetReconnectInfo(ticket);
		if (info != null)
		{
			unitId = info.id;
			equips = info.equips;
			enchant = info.enchant;
			research = info.research;
			this.transform.position = new Vector3(info.posx, info.posy, info.posz);
			this.transform.rotation = Quaternion.Euler(0, info.roty, 0);
			m_Setup.SetUpgrades(info.upgradeGold, info.upgradeSpeed, info.upgradeReload, info.upgradeDamage, info.upgradePenetration);
		}
		
		// Runs before the HP lookup and Respawn, with either the client's unit or the ticket's
		// unit.
		m_Setup.ResetUnit(unitId, equips, enchant, research);

		// 클라이언트 리스폰
		float hp = Global.desc.get(unitId).RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
		
		// A fresh spawn starts at the unit's full HP for its armour level; a reconnect keeps the
		// stored health.
		float adjustedHp = (info!=null) ? info.health : hp;
		
		m_Manager.Respawn(
			unitId, equips, enchant, research,
			transform.position, transform.rotation, 
			true,
			playerName,
			adjustedHp
		);

		if (info != null)
		{
			// Score and experience are restored only after Respawn has run.
			Networkm_nScore = info.score;
			GetComponent<TankExp>().GainExp(info.exp);
		}
	}

	/// <summary>
	/// Rejected requests are dropped silently, with no reply to the client.
	/// </summary>
	[Command]	// 클라 -> 서버 요청. 승급
	public void CmdRequestUpgrade(int unitId, int[] equips, int enchant, int research)
	{
		// Only to a child of the current unit, and only with a level to spend, as PopupUpgrade offers it.
		if (Global.desc.get(unitId).parent_id != m_Setup.desc.id || !GetComponent<TankExp>().HasLevelToSpend)
			return;

		// 서버에 배치
		m_Manager.Upgrade(unitId, equips, enchant, research);
	}

	// 재접속
	[Command]
	public void CmdRequestContinue(bool start4)
	{
		// 스탯에 의한 탱크생성
		// 스코어, 경험치, 위치, 방위각, 승급정보 복구
		// -> ticket이 5개중 하나가 제공됨.
		//    -> ticket 멤버, Key(TICKET), Value(모든탱크스탯) 1개의 세트.
		string ticket = GameManager.s_Instance.GetReconnectedKey(m_Manager, true, start4);

		// Always false here, and passed straight to the client together with the ticket.
		bool raiseCost = false;

		NetworkIdentity identity = this.GetComponent<NetworkIdentity>();

		// The ticket goes only to the client that owns this tank.
		m_Setup.CallTargetContinue(identity.connectionToClient, ticket, raiseCost);
	}
	

	/// <summary>
	/// Runs on every client, host included. The kill message is skipped when there is no
	/// GameManager instance.
	/// </summary>
	[ClientRpc]
	private void RpcOnZeroHealth(GameObject owner)
	{
		// Enemy Kill Message.
		if (GameManager.s_Instance != null)
			GameManager.s_Instance.KillMessage(owner, gameObject);
		
		// Destroy.
		Networkm_CurrentHealth = 0;
		// Passes this tank's manager, so the fade acts on that manager's instance.
		StartCoroutine(DestroyTank(m_Manager));

		// Turn the tank off.
		InternalOnZeroHealth();
	}
	
	/// <summary>
	/// Stops at once without a GameManager. For the local player's own tank it records a death for
	/// the unit id and starts the ending before the explosion and fade.
	/// </summary>
	private IEnumerator DestroyTank(TankManager tank)
	{
		if (GameManager.s_Instance == null) {
			yield break;
		}
		
		bool ending = GameManager.GetMyObject() == this.gameObject;

		if (ending)
		{
			Global.userData.AddDeath(GetComponent<TankSetup>().desc.id);

			if (GameManager.s_Instance)
			{
				GameManager.s_Instance.StartEnding();
			}
		}

		// The explosion plays at the instance's position before sinking begins.
		if (tank != null && tank.m_Instance)
		{
			tank.m_Instance.GetComponent<TankExp>().RefreshUI();
			
			GameManager.ShowEffect(tank.m_Instance.transform.position, "ef_expolsion_die", true);
		}
			
		if (tank != null && tank.m_Instance)
		{
            Vector3 start = tank.m_Instance.transform.position;
            CanvasGroup canvasGroup = tank.m_Instance.GetComponentInChildren<CanvasGroup>();
            // The lambda lowers tankPrefab by 5·t from its start and sets canvas alpha to Lerp(1,
            // 0, t), so t = 0.5 puts it 2.5 units down at half alpha. It rechecks the tank on
            // every step, because the tank may be gone before the fade ends.
            yield return StartCoroutine(Util.DoFade(2f, (t) => {
                if (tank != null && tank.m_Instance && tank.m_Setup.tankPrefab != null)
                    tank.m_Setup.tankPrefab.transform.position = start - Vector3.up*t*5;
                if (canvasGroup)
                    canvasGroup.alpha = Mathf.Lerp(1, 0, t);
			}));

		}
		// The smoke stops only after the fade has finished.
		if (tank != null && tank.m_Instance && tank.m_Health)
			tank.m_Health.m_FumeParticles.Stop();
	}

	public bool isInvincibleTime()
	{
		// Players ignore Damage for 5 seconds of server time after spawnServerTime; NPCs are never
		// invincible.
		return !(m_Setup.desc.isNPC) && T1NetworkManager.ServerTime < m_Setup.spawnServerTime + 5.0f;
	}


	[ClientRpc]
	public void RpcOnRespawn(
		int unitId, int[] equips, int enchant, int research, 
		Vector3 spawnPosition, Quaternion spawnRotation,
		bool showEffect,
		string playerName, 
		float hp)
	{
		// The spawn position and rotation are stored on the manager before m_Manager.Reset runs.
		m_Manager.m_SpawnPosition = spawnPosition;
		m_Manager.m_SpawnRotation = spawnRotation;
		
		m_Manager.Reset();

		m_Setup.Networkm_PlayerName = playerName;
		m_Setup.ResetUnit(unitId, equips, enchant, research);
		
		// Health is written last, through the property, so the popup hook compares against the
		// health left from before the respawn, and shows nothing when that was zero.
		Networkm_CurrentHealth = hp;

		if (showEffect)
			SpawnEffect();
	}

	private void SpawnEffect() 
	{
		GameManager.ShowEffect(transform.position, "levelup_smoke", true);
	}

	public void UpgradeTo(
		int unitId, int[] equips, int enchant, int research)
	{
		// The ratio is taken before the upgrade, and 30 percentage points are added with a cap at
		// full. For example, 400 of 1000 (0.4) becomes 0.7 of MaxHP as read after the RPC call,
		// and a ratio of 0.8 or more heals to full.
		float ratio = m_CurrentHealth / MaxHP;

		// upradeTo should success.
		CallRpcOnUpgrade(unitId, equips, enchant, research);
		
		// 승급시 체력회복
		float newRatio = Mathf.Min(1, ratio + 0.3f);

		Networkm_CurrentHealth = (MaxHP * newRatio);
	}	
	
	[ClientRpc]
	public void RpcOnUpgrade(
		int unitId, int[] equips, int enchant, int research
	) {
		// Clients rebuild the unit, refresh the experience and health UI, and play the effect;
		// on_upgrade achievements fire only on the client that owns this tank.
		m_Setup.ResetUnit(unitId, equips, enchant, research);

		GetComponent<TankExp>().RefreshUI();
		SetHealthUI();

		SpawnEffect();

		if (GameManager.GetMyObject() == this.gameObject)
		{
			// ON_UPGRADE 업적처리
			// AI전차는 업적 처리 안함
			if (m_Setup.desc.on_upgrade.Length > 0)
			{
				AchievementManager.DoAchievement(m_Setup.desc.on_upgrade);
			}	
		}
	}
	
	[ClientRpc]
	public void RpcHitEffect(Vector3 position, int count, float interval, string effectName)
	{
		// Replays the effect series on each client as a coroutine on this tank.
		StartCoroutine(ApplyHitEffectCoroutine(position, count, interval, effectName));
	}

	public IEnumerator ApplyHitEffectCoroutine(Vector3 position, int count, float interval, string effectName)
	{
		// The offset is taken once, at the start, and each effect is placed at the tank's current
		// position plus that offset, so the series follows a moving tank. With count 5 and
		// interval 0.8, it spans about 4 seconds.
		Vector3 diff = position - transform.position;
		for ( int i=0; i<count; i++ )
		{
			GameObject effect = GameManager.ShowEffect (transform.position + diff, effectName, true);
			if (effect)
			{
				// Effects with an ObjectConstraint are pointed at this tank; others stay where
				// they appear.
				ObjectConstraint oc = effect.GetComponent<ObjectConstraint>();
				if (oc)
				{
					oc.target = gameObject.transform;
				}
			}

            yield return new WaitForSeconds(interval);
		}
	}

	/// <summary>
	/// Called with false on death, and with the alive state on defaults and client start. A dead
	/// tank smokes and loses its collider, health bar, dust trails and control.
	/// </summary>
	private void SetTankActive(bool active)
	{
		// Set the tank's collider.
		m_Setup.SetColliderActive(active);

		// Set up the correct behaviour depending on whether the tank is being activated or deactivated.
		if (!active)
		{
			m_FumeParticles.Play();
			m_Setup.SetMaterialColor(false);
		}
		else
		{
			m_FumeParticles.Stop();
			// Clear also removes smoke particles left over from the death.
			m_FumeParticles.Clear();
			m_Setup.SetMaterialColor(true);
		}
			
		m_HealthCanvas.SetActive(active);
		
		// The dust trails are different and so need enabling separately.
		m_LeftDustTrail.SetActive(active);
		m_RightDustTrail.SetActive(active);
		
		// Set the control on the manager.
		if (active == true)
			m_Manager.EnableControl();
		else 
			m_Manager.DisableControl();
	}

	private float MaxHP
	{
		get
		{
			// Computed on every read from the unit description and the current armour level, so it
			// changes as soon as the unit or equips change.
			return m_Setup.desc.RealHP(m_Setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
		}
	}

	public void SetDefaults()
	{
		// Writes through the Network properties so both values reach clients and, on a host, the
		// health hook runs.
		Networkm_CurrentHealth = MaxHP;
		Networkm_nScore = 0;

		SetTankActive(true);
	}
	
	/// <summary>
	/// Started on the target's component but with this attacker's object as owner, so fire kills
	/// credit the attacker. With MaxHP 1000 and a roll of 0.04, the hits are 40, 32, 25.6, 20.48
	/// and 16.38, each followed by a 0.8-second wait. Every hit goes through Damage, so
	/// invincibility and the armoured buff still apply.
	/// </summary>
	private IEnumerator ApplyFireDamageCoroutine(TankHealth targetHealth)
	{
		// A tank that is already burning is not burned again, so overlapping fires do not stack.
		if (targetHealth.burning)
			yield break;

		targetHealth.burning = true;

		GameObject owner = gameObject;

		// damage hit count
		float startDamage = UnityEngine.Random.Range(FIRE_DAMAGE_MIN, FIRE_DAMAGE_MAX) * targetHealth.MaxHP;
		float damage = startDamage;
		for ( int i=0; i<FIRE_DAMAGE_COUNT; i++ )
		{
			targetHealth.Damage(owner, damage);
			damage *= FIRE_DAMAGE_INTERVAL;
			yield return new WaitForSeconds(FIRE_DAMAGE_INTERVAL);
		}
		
		targetHealth.burning = false;
	}

	/// <summary>
	/// Runs on the attacker's component, so the attacker's buffs and upgrades and this.m_Setup are
	/// used. Acos needs a dot product between -1 and 1, which holds when shotDirection is a unit
	/// vector. The armour side is chosen first; then each of damage_count hits is rolled, scaled
	/// and sent to the target's Damage, with clip_reload seconds between hits.
	/// </summary>
	public IEnumerator ApplyDamageCoroutine(Vector3 shotDirection, Vector3 position, TankHealth targetHealth, Description desc, int enchantLevel, int researchLevel, ParticleSystem effect)
	{
		GameObject owner = gameObject;
		GameObject target = targetHealth.gameObject;

		// 충돌지점-t1탱크간의 각도 = 충돌점 벡터 / 1탱크 룩방향
		Vector3 diff = position - target.transform.position;
		// 2탱크의 룩방향 = +z축
		Description targetDesc = targetHealth.GetComponent<TankSetup>().desc;
		Vector3 targetDirection = target.transform.rotation * Vector3.forward;
		// 슈팅각도와의 각도
		float shotAngle = Mathf.Acos(Vector3.Dot(targetDirection, shotDirection));

		// The collider's diagonal angle from its long axis: size x 3 and z 6 give atan(0.5) ≈
		// 0.464 rad. A shot aimed straight at the nose has shotAngle near π.
		float frontAngle = Mathf.Atan(targetHealth.m_Setup.m_Collider.size.x/targetHealth.m_Setup.m_Collider.size.z);

		// 사통공격인지
		bool backAttack = false;

		// 실질 방어력 = 정방어력/cos(치는각도)
		// 정방어력
		float baseArmor;
		// 치는각도
		float surfaceAngle;
		
		// 정면공격일 경우
		// speard_semi ~ 180
		if (Mathf.PI - frontAngle < shotAngle)
		{
			// In that example, a hit is frontal when shotAngle exceeds π - 0.464 ≈ 2.678.
			// surfaceAngle is the offset from head-on, so shotAngle 2.9 gives 0.24, and front
			// armour 100 becomes 100/cos(0.24) ≈ 103.
			baseArmor = targetDesc.armor_front;
			surfaceAngle = Mathf.PI - shotAngle;
		}
		// 사통공격일 경우
		// speard_semi - 0
		else if (frontAngle > shotAngle)
		{
			// A rear hit needs shotAngle below frontAngle; only this case can set the target on
			// fire below.
			backAttack = true;

			baseArmor = targetDesc.armor;
			surfaceAngle = shotAngle;
		}
		// 측면공격일 경우
		else
		{
			// Side hits measure the offset from a perpendicular hit, so a hit at exactly π/2 uses
			// the base armour unchanged.
			baseArmor = targetDesc.armor;
			surfaceAngle = Mathf.Abs(Mathf.PI/2 - shotAngle);
		}
		
		// NPC에는 각도를 치지 않음
		float finalArmor = targetDesc.isNPC ? baseArmor : baseArmor / Mathf.Cos(surfaceAngle);
		
		// A fire-type shot marks the target as burning for the whole loop, which makes
		// ApplyFireDamageCoroutine skip this target until the loop ends.
		if (desc.isFireDamage)
		{
			targetHealth.burning = true;
		}
		
		// damage hit count
		for ( int i=0; i<desc.damage_count; i++ )
		{
			// 간혹 이미 파괴된 Target에 도달 할 수 있으므로 관련 예외처리.
			if (target == null || targetHealth == null )
			{
				// A missing target or component turns each remaining hit into a no-op.
				continue;
			}
			
			if (! targetHealth.IsAlive)
			{
				// Stops once the target is dead, so later hits send no effects.
				break;
			}
			
			
			float damage;
			
			// Example: splash 20 with the hit point 8 units from the target gives distanceWeight 5
			// and propWeight 0.75. Armour 80 gives armorWeight 0.75, and damage 100 to 200 then
			// gives Lerp(75, 150, 0.75) = 131.25. Mathf.Lerp clamps t, so beyond 23 units the
			// minimum applies, and armour of 160 or more stays at half.
			if (desc.splash > 0)
			{
				// 광역기의 경우.
				// 거리: 3이내면 1.
				float distanceWeight = Mathf.Max(0, diff.magnitude - 3);
				
				// 십자은혜검 splash 20, m102 splash 10
				float splash = desc.splash;
				
				// 위치에 따라 계산, splash=20 근처면 0에 수렴, 0근처면 distanceWeight =1에 수렴.
				float propWeight = (splash-distanceWeight)/splash;
				
				// 방어력 0이면 1배, 방어력 160이상은 0.5배
				float armorWeight = Mathf.Lerp(1, 0.5f, finalArmor/160);
				
				
				damage = Mathf.Lerp(armorWeight*desc.damage_min, armorWeight*desc.damage_max, propWeight);
			}
			else
			{
				// Apply base damage.
				// 관통력 연구당 +0.02
				float penetrationWeight = (1f + 0.02f*researchLevel + 0.05f*this.m_Setup.upgradePenetration);
				// Research 5 and penetration upgrade 2 give a weight of 1.2. Penetration 100 to
				// 150 then rolls 120 to 180 against finalArmor, so armour 150 is pierced about
				// half the time.
				bool penetrated = (UnityEngine.Random.Range(penetrationWeight * desc.penetration_min, penetrationWeight * desc.penetration_max) > finalArmor);
				

				// 사통공격시 화상공격
                if (backAttack && !targetDesc.isNPC && UnityEngine.Random.Range(0, 100) < 15) // Fire Chance
					{
						// Integer Random.Range(0, 100) returns 0 to 99, so the chance is 15
						// percent per hit. It is rolled regardless of penetration, and only for
						// rear hits on player tanks.
						targetHealth.CallRpcHitEffect( targetHealth.transform.position, FIRE_DAMAGE_COUNT, FIRE_DAMAGE_INTERVAL, "ef_flameDamage" );
						TankHealth ownerHealth = owner.GetComponent<TankHealth>();
						targetHealth.StartCoroutine(ownerHealth.ApplyFireDamageCoroutine(targetHealth));	// runs on the target, whose OnDisable clears burning
					}
						
				// Damage is rolled even for a hit that fails to penetrate, and is then zeroed
				// below.
				damage = UnityEngine.Random.Range(desc.damage_min, desc.damage_max);

				// HIT EFFECT
				if (penetrated)
				{
                    // target position plus diff is the hit point itself.
                    GameManager.s_Instance.CallRpcEffect(effect.name, target.transform.position + diff);
				}
				// NON_PENETRATION
				else
				{
					// damage.
					damage = 0;
					
					// HIT EFFECT
					GameManager.s_Instance.CallRpcEffect("ef_NonPenetration", position);
				}
			}
			
			// The attacker's damage buff adds a flat bonus spread over a clip: clip_size 4 and
			// damage_count 1 give +25 per hit. It is added after the penetration check. Enchant 3
			// and damage upgrade 2 then multiply the total by 1.25.
			if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.damage))
				damage += 100f/Mathf.Max(desc.clip_size, desc.damage_count);
			
			// enchantment percent.
			damage = damage * (1f + 0.05f*enchantLevel + 0.05f * m_Setup.upgradeDamage);
			
			// Should be ensure that damage is greater or equal 0.
			// 대미지는 0보다 크거나 같음이 보장되어야 한다.
			damage = Mathf.Max(0, damage);
			
			// 공격 적용, 공격받는쪽(target)이 서버경유 공격. 서버-클라간 체력동기화가 됨.
			targetHealth.Damage(owner, damage);
			
			// The wait follows every hit, including the last one.
			yield return new WaitForSeconds(desc.clip_reload);
		} // end for();
		
		if (desc.isFireDamage)
		{
			// Cleared even when the target died mid-loop, so a later burn can start.
			targetHealth.burning = false;
		}
	}
	
	
	#region UNET
	private void UNetVersion() {}
	
	/// <summary>
	/// Health writes go through here. On a host the hook runs first, while the field still holds
	/// the old value, under syncVarHookGuard so the hook's own write through this setter does not
	/// re-enter it; SetSyncVar then stores the value and marks dirty bit 1.
	/// </summary>
	public float Networkm_CurrentHealth
    {
        get
        {
			return m_CurrentHealth;
        }
        [param: In]
        set
        {
            var newSyncVar = value;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard) {
                base.syncVarHookGuard = true;
                this.OnCurrentHealthChanged(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(newSyncVar, ref this.m_CurrentHealth, 1);
        }
    }
    /// <summary>
    /// No hook; SetSyncVar stores the score and marks dirty bit 2.
    /// </summary>
    public int Networkm_nScore
    {
        get
        {
			return m_nScore;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref this.m_nScore, 2);
        }
    }

    /// <summary>
    /// Reads the arguments in exactly the order CallCmdRequestSpawn writes them; a change to either
    /// side must be mirrored in the other.
    /// </summary>
    static protected void InvokeCmdCmdRequestSpawn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRequestSpawn called on client.");
            return;
        }
        ((TankHealth)obj).CmdRequestSpawn((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadString());
    }
    static protected void InvokeCmdCmdRequestUpgrade(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRequestUpgrade called on client.");
            return;
        }
        ((TankHealth)obj).CmdRequestUpgrade((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }
    static protected void InvokeCmdCmdRequestContinue(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRequestContinue called on client.");
            return;
        }
        ((TankHealth)obj).CmdRequestContinue(reader.ReadBoolean());
    }

    /// <summary>
    /// On a host the command runs directly with no message. Otherwise the header, command id and
    /// netId come before the arguments.
    /// </summary>
    public void CallCmdRequestSpawn(int unitId, int[] equips, int enchant, int research, string playerName, string ticket)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRequestSpawn called on server.");
            return;
        }

        if (isServer)
        {
            CmdRequestSpawn(unitId, equips, enchant, research, playerName, ticket);
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdRequestSpawn);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)unitId);
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, equips);
        writer.WritePackedUInt32((uint)enchant);
        writer.WritePackedUInt32((uint)research);
        writer.Write(playerName);
        writer.Write(ticket);
        SendCommandInternal(writer, 0, "CmdRequestSpawn");
    }

    public void CallCmdRequestUpgrade(int unitId, int[] equips, int enchant, int research)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRequestUpgrade called on server.");
            return;
        }

        if (isServer)
        {
            CmdRequestUpgrade(unitId, equips, enchant, research);
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdRequestUpgrade);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)unitId);
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, equips);
        writer.WritePackedUInt32((uint)enchant);
        writer.WritePackedUInt32((uint)research);
        SendCommandInternal(writer, 0, "CmdRequestUpgrade");
    }

    public void CallCmdRequestContinue(bool start4)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRequestContinue called on server.");
            return;
        }

        if (isServer)
        {
            CmdRequestContinue(start4);
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)5);
        writer.WritePackedUInt32((uint)kCmdCmdRequestContinue);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(start4);
        SendCommandInternal(writer, 0, "CmdRequestContinue");
    }

    protected static void InvokeRpcRpcOnSelect(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOnSelect called on server.");
            return;
        }
        ((TankHealth)obj).RpcOnSelect();
    }

    protected static void InvokeRpcRpcOnZeroHealth(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOnZeroHealth called on server.");
            return;
        }
        ((TankHealth)obj).RpcOnZeroHealth(reader.ReadGameObject());
    }

    /// <summary>
    /// The argument order must match CallRpcOnRespawn field for field.
    /// </summary>
    protected static void InvokeRpcRpcOnRespawn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOnRespawn called on server.");
            return;
        }
        ((TankHealth)obj).RpcOnRespawn((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadQuaternion(), reader.ReadBoolean(), reader.ReadString(), reader.ReadSingle());
    }

    protected static void InvokeRpcRpcOnUpgrade(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOnUpgrade called on server.");
            return;
        }
        ((TankHealth)obj).RpcOnUpgrade((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }
    
    protected static void InvokeRpcRpcHitEffect(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcHitEffect called on server.");
            return;
        }
        ((TankHealth)obj).RpcHitEffect(reader.ReadVector3(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadString());
    }

    /// <summary>
    /// The ready connection is passed as the target argument, because only the targeted client
    /// receives this message.
    /// </summary>
    protected static void InvokeRpcTargetOnDestroy(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetOnDestroy called on server.");
            return;
        }
        ((TankHealth)obj).TargetOnDestroy(ClientScene.readyConnection, reader.ReadString());
    }

    protected static void InvokeRpcTargetOnAchievement(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetOnAchievement called on server.");
            return;
        }
        ((TankHealth)obj).TargetOnAchievement(ClientScene.readyConnection, reader.ReadString());
    }

    /// <summary>
    /// Works only on the server; the message is sent to clients for this object's netId.
    /// </summary>
    public void CallRpcOnSelect()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcOnSelect called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcOnSelect);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(writer, 0, "RpcOnSelect");
    }
    
    public void CallRpcOnZeroHealth(UnityEngine.GameObject owner)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcOnZeroHealth called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcOnZeroHealth);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(owner);
        SendRPCInternal(writer, 0, "RpcOnZeroHealth");
    }

    public void CallRpcOnRespawn(int unitId, int[] equips, int enchant, int research, Vector3 spawnPosition, Quaternion spawnRotation, bool showEffect, string playerName, float hp)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcOnRespawn called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcOnRespawn);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)unitId);
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, equips);
        writer.WritePackedUInt32((uint)enchant);
        writer.WritePackedUInt32((uint)research);
        writer.Write(spawnPosition);
        writer.Write(spawnRotation);
        writer.Write(showEffect);
        writer.Write(playerName);
        writer.Write(hp);
        SendRPCInternal(writer, 0, "RpcOnRespawn");
    }

    public void CallRpcOnUpgrade(int unitId, int[] equips, int enchant, int research)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcOnUpgrade called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcOnUpgrade);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.WritePackedUInt32((uint)unitId);
        Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, equips);
        writer.WritePackedUInt32((uint)enchant);
        writer.WritePackedUInt32((uint)research);
        SendRPCInternal(writer, 0, "RpcOnUpgrade");
    }
    
    public void CallRpcHitEffect(Vector3 position, int count, float interval, string effectName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcHitEffect called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcHitEffect);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(position);
        writer.WritePackedUInt32((uint)count);
        writer.Write(interval);
        writer.Write(effectName);
        SendRPCInternal(writer, 0, "RpcHitEffect");
    }

    /// <summary>
    /// Sent only to the given connection, not to every client.
    /// </summary>
    public void CallTargetOnDestroy(NetworkConnection target, string resultInfo)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetOnDestroy called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kTargetRpcTargetOnDestroy);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(resultInfo);
        SendTargetRPCInternal(target, writer, 0, "TargetOnDestroy");
    }

    public void CallTargetOnAchievement(NetworkConnection target, string name)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetOnAchievement called on client.");
            return;
        }

        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kTargetRpcTargetOnAchievement);
        writer.Write(GetComponent<NetworkIdentity>().netId);
        writer.Write(name);
        SendTargetRPCInternal(target, writer, 0, "TargetOnAchievement");
    }


    /// <summary>
    /// Binds each command and RPC id to its Invoke handler for this type; the ids must be the same
    /// on server and clients for messages to reach the right handler.
    /// </summary>
    static TankHealth()
    {
        TankHealth.kCmdCmdRequestSpawn = -1498534766;
        NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), TankHealth.kCmdCmdRequestSpawn, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestSpawn));
        TankHealth.kCmdCmdRequestUpgrade = 502524275;
        NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), TankHealth.kCmdCmdRequestUpgrade, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestUpgrade));
        TankHealth.kCmdCmdRequestContinue = 702531632;
        NetworkBehaviour.RegisterCommandDelegate(typeof(TankHealth), TankHealth.kCmdCmdRequestContinue, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRequestContinue));
        TankHealth.kRpcRpcOnSelect = 506984183;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kRpcRpcOnSelect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnSelect));
        TankHealth.kRpcRpcOnZeroHealth = -1032545377;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kRpcRpcOnZeroHealth, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnZeroHealth));
        TankHealth.kRpcRpcOnRespawn = 1950894733;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kRpcRpcOnRespawn, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnRespawn));
        TankHealth.kRpcRpcOnUpgrade = 622335873;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kRpcRpcOnUpgrade, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOnUpgrade));
        TankHealth.kRpcRpcHitEffect = 775977800;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kRpcRpcHitEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHitEffect));
        TankHealth.kTargetRpcTargetOnDestroy = 495760112;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kTargetRpcTargetOnDestroy, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetOnDestroy));
        TankHealth.kTargetRpcTargetOnAchievement = 798308133;
        NetworkBehaviour.RegisterRpcDelegate(typeof(TankHealth), TankHealth.kTargetRpcTargetOnAchievement, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetOnAchievement));
        NetworkCRC.RegisterBehaviour("TankHealth", 0);
    }

	/// <summary>
	/// Set once in the static constructor and written into every outgoing message of its kind.
	/// </summary>
	static int kTargetRpcTargetOnDestroy;
	static int kTargetRpcTargetOnAchievement;
	static int kRpcRpcOnSelect;
	static int kCmdCmdRequestSpawn;
	static int kCmdCmdRequestUpgrade;
	static int kCmdCmdRequestContinue;
	static int kRpcRpcOnZeroHealth;
	static int kRpcRpcOnRespawn;
	static int kRpcRpcOnUpgrade;
	static int kRpcRpcHitEffect;

    /// <summary>
    /// Full state writes health and then score, with no mask. Otherwise the dirty mask is written
    /// once, followed by each changed field in bit order, so a score-only change writes mask 2 and
    /// then the score. An unchanged object still writes the mask but returns false.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(m_CurrentHealth);
            writer.WritePackedUInt32((uint)m_nScore);
            return true;
        }
        bool wroteSyncVar = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                wroteSyncVar = true;
            }
            writer.Write(this.m_CurrentHealth);
        }
        if ((base.syncVarDirtyBits & 2u) != 0u)
        {
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                wroteSyncVar = true;
            }
            writer.WritePackedUInt32((uint)this.m_nScore);
        }
        if (!wroteSyncVar)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return wroteSyncVar;
    }

    /// <summary>
    /// Mirrors OnSerialize. The initial state sets the fields directly, skipping the hook and its
    /// popup; later health updates go through OnCurrentHealthChanged while the field still holds
    /// the old value.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            m_CurrentHealth = reader.ReadSingle();
            m_nScore = (int)reader.ReadPackedUInt32();
            return;
        }
        int changedFlag = (int)reader.ReadPackedUInt32();
        if ((changedFlag & 1) != 0)
        {
            OnCurrentHealthChanged(reader.ReadSingle());
        }
        if ((changedFlag & 2) != 0)
        {
            m_nScore = (int)reader.ReadPackedUInt32();
        }
    }
	#endregion // UNET
}
