/*
 * Tests of combat that run the game through the Play fixture. Each test starts a single play,
 * places the player's tank and AI or NPC tanks built by AISpawner, advances play time with Run,
 * and then checks targeting, shot damage against armour, kills and their rewards, the leaderboard
 * text, pooled effects and tank labels. Spawn and Place fix each tank's position and yaw on the
 * ground, so range and the side a shot strikes are set by the test. Shown counts active objects by
 * name, which is how effects and popups are checked. Every test ends with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Combat: AI targeting and fire, shot damage, kills, the leaderboard, effects and labels.
/// </summary>
public class CombatTests : Play
{
	// Single play with the spawners off and the lobby's auto-target off, so only the tanks a test places act.
	void Begin()
	{
		Start(101);
		Global.userData.settingAutoTarget = false;
		scene.aiSpawner.gameObject.SetActive(false);
		scene.itemSpawner.gameObject.SetActive(false);
		// The player's tank sits at the origin facing +z, the frame that every test's coordinates
		// are given in; most tests move it again.
		Place(MyTank, 0, 0, 0);
	}

	// An AI or NPC tank through AISpawner, placed, past its 5 s of invincibility; it drives and fires only if move.
	TankManager Spawn(int unitId, float x, float z, float yaw, bool move = false)
	{
		List<TankManager> tanks = new List<TankManager>();
		// SpawnAI fills the list it is given, so the new tank is read back as its first entry.
		scene.aiSpawner.SpawnAI(ref tanks, unitId, false, Vector3.zero, 1);
		tanks[0].m_AI.AI_Move = move;
		tanks[0].m_Setup.spawnServerTime = -10;
		Place(tanks[0].m_Instance, x, z, yaw);
		return tanks[0];
	}

	/// <summary>
	/// Yaw turns about the up axis from +z toward +x, so a target at yaw 90 shows its side, and at
	/// 180 its front, to a shooter south of it firing along +z.
	/// </summary>
	static void Place(GameObject tank, float x, float z, float yaw)
	{
		tank.transform.position = new Vector3(x, 0, z);
		tank.transform.rotation = Quaternion.Euler(0, yaw, 0);
	}

	/// <summary>
	/// Matches by exact name and activeSelf, so pooled objects that are switched off are not
	/// counted.
	/// </summary>
	static GameObject[] Shown(string name)
	{
		return EngineHost.allObjects.Where(g => g.name == name && g.activeSelf).ToArray();
	}

	TankHealth Me
	{
		get { return MyTank.GetComponent<TankHealth>(); }
	}

	[Fact]
	public void AITankPicksThePlayerChasesItAndFiresOnItsReload()
	{
		Begin();
		Place(MyTank, 20, 40, 0);
		// The player's spawn time also goes back 10 s so that it can be hurt, which the health
		// check below relies on.
		MyTank.GetComponent<TankSetup>().spawnServerTime = -10;
		TankManager ai = Spawn(101, -30, 40, 90, true);
		Spawn(902, -20, 50, 0);				// a nearer NPC
		Spawn(102, -30, 5, 0);				// a nearer tank, hidden behind the rock
		TankManager npc = Spawn(902, -90, -100, 0, true);
		Spawn(901, -100, -100, 0);			// the only tank that NPC sees is an NPC
		Run(1.05f);
		Assert.Same(MyTank, ai.m_AI.GetTarget());
		Assert.Null(npc.m_AI.GetTarget());

		// out of range (50 > 30): it drives up, stops, turns its turret and fires
		TankShooting gun = ai.m_Instance.GetComponent<TankShooting>();
		// Steps 0.02 s at a time until the first shot, stopping at 10 s of play so that an AI
		// which never fires fails the asserts instead of looping forever.
		while (gun.LastFireTime == 0 && Time.time < 10)
			Run(0.02f);
		Assert.InRange(Vector3.Distance(ai.m_Instance.transform.position, MyTank.transform.position), 0, 30);
		Assert.True(ai.m_Instance.GetComponent<TankMovement>().isAimed);
		Assert.True(Me.m_CurrentHealth < 330);
		float fired = gun.LastFireTime;
		// Reload is 3 s. At 2.9 s after the shot none has followed and the reload bar reads 0.9 to
		// 1; 0.2 s more brings a shot between fired + 3 and fired + 3.1.
		Run(2.9f);
		Assert.Equal(fired, gun.LastFireTime);
		Assert.InRange(ai.m_AI.m_ReloadSlider.value, 0.9f, 1f);
		Run(0.2f);
		Assert.InRange(gun.LastFireTime, fired + 3, fired + 3.1f);
		Assert.InRange(ai.m_Instance.GetComponent<Rigidbody>().velocity.magnitude, 0, 0.1f);	// stopped

		// A path's last unit eases off the input: 0.8 to go gives 0.64.
		ai.m_AI.SetPathTo(ai.m_Instance.transform.position + ai.m_Instance.transform.forward * 0.8f, true);
		EngineHost.Step();
		Assert.Equal(0.64f, ai.m_Instance.GetComponent<TankMovement>().GetMovementInput(), 2);

		Place(MyTank, 300, 300, 0);			// out of reach for 2 s
		Run(2.1f);
		Assert.NotSame(MyTank, ai.m_AI.GetTarget());
		NoErrors();
	}

	[Fact]
	public void SideShotPenetratesAndShowsItsDamage()
	{
		Begin();
		Place(MyTank, 10, 10, 0);
		TankManager shooter = Spawn(201, 0, 0, 0);
		TankHealth target = Spawn(301, 0, 20, 90).m_Health;
		Run(0.02f);
		shooter.m_Instance.GetComponent<TankShooting>().Fire();
		// The 301 tank starts at 650 health, so the loss is the damage.
		float damage = 650 - target.m_CurrentHealth;
		Assert.InRange(damage, 60, 85);			// side armour 45 against penetration 60-85
		Assert.Equal(target.m_CurrentHealth, target.m_Slider.value);
		// The popup rounds to a whole number with the "0." format, so 72.4 gives "72".
		Assert.Equal(damage.ToString("0."), Shown("DamagePopup").Single().GetComponentInChildren<TextMeshPro>().text);
		Assert.Single(Shown("ef_hit"));
		Assert.Empty(Shown("ef_NonPenetration"));
		NoErrors();
	}

	[Fact]
	public void FrontArmourStopsTheShotBackShotsSetFiresAndNewTanksAreInvincible()
	{
		Begin();
		Place(MyTank, 10, 10, 0);
		TankShooting gun = Spawn(201, 0, 0, 0).m_Instance.GetComponent<TankShooting>();
		TankManager target = Spawn(301, 0, 20, 180);
		TankHealth health = target.m_Health;
		Run(0.02f);
		gun.Fire();						// front armour 90
		Assert.Equal(650, health.m_CurrentHealth);
		Assert.Single(Shown("ef_NonPenetration"));
		Assert.Empty(Shown("ef_hit"));

		Place(target.m_Instance, 0, 20, 90);
		// Health goes back to 650 after every shot so that the target never dies; 30 side hits
		// must still leave it unburnt.
		for (int i = 0; i < 30; i++, health.Networkm_CurrentHealth = 650)
			gun.Fire();
		Assert.False(health.isBurning);
		Place(target.m_Instance, 0, 20, 0);
		// Shots from behind are repeated, up to 30, and the loop stops as soon as one of them sets
		// a fire.
		for (int i = 0; i < 30 && !health.isBurning; i++, health.Networkm_CurrentHealth = 650)
			gun.Fire();
		Assert.True(health.isBurning);
		Assert.NotEmpty(Shown("ef_flameDamage"));
		// Burning keeps taking health: 0.9 s later it is below 650.
		Run(0.9f);
		Assert.True(health.m_CurrentHealth < 650);

		// A fresh spawn time restarts the invincibility, so this shot takes nothing.
		target.m_Setup.SetSpawnTime();
		health.Networkm_CurrentHealth = 650;
		gun.Fire();
		Assert.Equal(650, health.m_CurrentHealth);
		NoErrors();
	}

	[Fact]
	public void SplashFallsOffWithDistanceAndBuffEnchantAndUpgradeRaiseDamage()
	{
		Begin();
		TankManager mortar = Spawn(302, 0, 0, 0);
		TankManager target = Spawn(101, 0, 20, 0);		// hit from behind: armour 20, so 0.9375 of the damage
		// Worked: 0.9375 × 110 = 103.125 at 3 short of the centre, and 0.9375 × 80 = 75 at 13
		// short.
		Assert.Equal(0.9375f * 110, Hit(mortar, target, 3, 0), 3);
		Assert.Equal(0.9375f * 80, Hit(mortar, target, 13, 0), 3);
		mortar.m_Setup.upgradeDamage = 1;
		mortar.m_Instance.GetComponent<TankBuf>().AddBuf((int)TankBuf.Buf.damage, 20);
		// With upgradeDamage 1, a damage buff of 20 and enchant 2, the expected value is (103.125
		// + 100) × 1.15 = 233.59.
		Assert.Equal((0.9375f * 110 + 100) * 1.15f, Hit(mortar, target, 3, 2), 3);
		NoErrors();
	}

	// The damage of a shot landing distance short of the target's centre.
	static float Hit(TankManager shooter, TankManager target, float distance, int enchant)
	{
		TankHealth health = target.m_Health;
		// Resetting to 300 makes each call independent and stays above the 233.59 that the largest
		// call here expects, so no call kills.
		health.Networkm_CurrentHealth = 300;
		Vector3 point = target.m_Instance.transform.position - new Vector3(0, 0, distance);
		// The health is read right after StartCoroutine, so the damage has to land before the
		// coroutine's first yield.
		shooter.m_Health.StartCoroutine(shooter.m_Health.ApplyDamageCoroutine(Vector3.forward, point, health, shooter.m_Setup.desc, enchant, 0, null));
		return 300 - health.m_CurrentHealth;
	}

	[Fact]
	public void KillRewardsTheKillerAndSwitchesTheVictimOff()
	{
		Begin();
		TankManager victim = Spawn(301, 0, 15, 0);
		victim.m_Health.Networkm_nScore = 10;
		TankBuf buf = victim.m_Instance.GetComponent<TankBuf>();
		buf.AddBuf((int)TankBuf.Buf.speed, 20);
		// 1000 is above the 650 that a 301 tank starts with, so this one call kills it.
		victim.m_Health.Damage(MyTank, 1000);
		Assert.Equal(3 * 8 + 60, MyTank.GetComponent<TankExp>().Exp);	// and a fifth of its 300
		Assert.Equal(3 * 2 + 4, Me.m_nScore);						// tier 3 by the tier gap 2, and 40 % of 10
		Assert.Equal(new[] { "achievement_first_kill", "achievement_hunter__usa" }, Social.reported);
		Assert.False(buf.isBufExists(TankBuf.Buf.speed));
		// The victim's death leaves three items in play.
		Assert.Equal(3, Shown("Item").Length);
		Assert.Equal(LayerMask.NameToLayer("Inactive"), victim.m_Setup.m_Collider.gameObject.layer);
		Assert.False(victim.m_Health.m_HealthCanvas.activeSelf);
		Run(2.1f);
		Assert.True(scene.gameManager.m_KillText.gameObject.activeSelf);
		Assert.Equal("You destroyed " + victim.m_Setup.m_PlayerName, scene.gameManager.m_KillText.text);
		Assert.Equal(-5, victim.m_Setup.tankPrefab.transform.position.y, 3);
		NoErrors();
	}

	[Fact]
	public void NPCKillScoresHalfAndTheLeadersFallNamesTheKingSlayer()
	{
		Begin();
		Spawn(902, 0, 15, 0).m_Health.Damage(MyTank, 1000);
		Assert.Equal(1, Me.m_nScore);								// tier 2 by the gap 1, halved
		Assert.Equal(16, MyTank.GetComponent<TankExp>().Exp);
		TankManager leader = Spawn(101, 0, 15, 0);
		leader.m_Health.Networkm_nScore = 20;
		GameManager.s_Instance.UpdateLeaderBoard();
		Assert.True(leader.m_Setup.firstEmblem.activeSelf);
		leader.m_Health.Damage(MyTank, 1000);
		// Killing the crowned leader names the killer King Slayer, and that message takes the
		// place of the kill text.
		Run(0.2f);
		Assert.Equal(1 + 1 + 8, Me.m_nScore);
		Assert.Equal("Player is King Slayer", scene.gameManager.m_KingSlayerText.text);
		Assert.False(scene.gameManager.m_KillText.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void LeaderBoardListsTheLivePlayersAfterAKillAndCrownsTheFirst()
	{
		Begin();
		TankManager killer = Spawn(101, 0, 30, 0);
		TankManager second = Spawn(101, 10, 30, 0);
		Spawn(902, 20, 30, 0).m_Health.Networkm_nScore = 50;
		TankManager victim = Spawn(101, 30, 30, 0);
		second.m_Health.Networkm_nScore = 7;
		Me.Networkm_nScore = 5;
		victim.m_Health.Networkm_nScore = 40;
		victim.m_Health.Damage(killer.m_Instance, 1000);
		// The NPC's 50 and the dead victim are left out, the player's row is coloured, and empty
		// rows at 0 pad the list to five.
		Assert.Equal("(Single) LeaderBoard\n" + killer.m_Setup.m_PlayerName + " - 17\n" + second.m_Setup.m_PlayerName + " - 7\n"
			+ "<color=#FFEB04>Player - 5\n</color> - 0\n - 0\n", scene.gameManager.m_LeaderBoardText.text);
		Assert.True(killer.m_Setup.firstEmblem.activeSelf);
		Assert.False(MyTank.GetComponent<TankSetup>().firstEmblem.activeSelf);
		NoErrors();
	}

	[Fact]
	public void LeaderFallingOffTheBoardGetsItsRankBelowAndLosesTheCrown()
	{
		Begin();
		Me.Networkm_nScore = 38;
		GameManager.s_Instance.UpdateLeaderBoard();
		Assert.True(MyTank.GetComponent<TankSetup>().firstEmblem.activeSelf);
		TankManager top = null;
		for (int i = 0; i < 5; i++)
			(top = Spawn(101, 10 * i, 30, 0)).m_Health.Networkm_nScore = 40 + 10 * i;
		GameManager.s_Instance.UpdateLeaderBoard();
		string text = scene.gameManager.m_LeaderBoardText.text;
		Assert.DoesNotContain("\nPlayer", text);
		Assert.EndsWith(" - 40\n...\n<color=#FFEB04>(6) Player - 38\n</color>", text);
		Run(1.1f);
		// After 1.1 s only the new leader, at 80, wears the emblem.
		Assert.Equal(new[] { top.m_Setup }, GameManager.m_Tanks.Select(t => t.m_Setup).Where(s => s.firstEmblem.activeSelf));
		Me.Damage(top.m_Instance, 10000);
		Run(0.2f);
		// The player was no longer the leader when it fell, so no King Slayer is named.
		Assert.False(scene.gameManager.m_KingSlayerText.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void EffectsShowNearTheListenerFollowTheirTankAndGoBackToThePool()
	{
		Begin();
		Run(0.02f);
		// 39 from the listener at the origin, just inside the 40 limit.
		GameManager.s_Instance.CallRpcEffect("ef_hit", new Vector3(0, 0, 39));
		GameObject hit = Shown("ef_hit").Single();
		TankManager tank = Spawn(101, 5, 5, 0);
		tank.m_Health.CallRpcHitEffect(tank.m_Instance.transform.position, 2, 0.5f, "ef_flameDamage");
		Place(tank.m_Instance, 15, 5, 0);
		Run(0.6f);
		// Both flame effects moved with the tank to its new place.
		Assert.Equal(2, Shown("ef_flameDamage").Count(f => f.transform.position == new Vector3(15, 0, 5)));
		Run(0.5f);
		Assert.False(hit.activeSelf);
		GameManager.s_Instance.CallRpcEffect("ef_hit", Vector3.zero);
		// The hit effect went back to the pool, and the next request gets that same object.
		Assert.Same(hit, Shown("ef_hit").Single());
		Run(1f);
		Assert.Empty(Shown("ef_flameDamage"));
		NoErrors();
	}

	[Fact]
	public void EffectsAndDamagePopupsBeyond40OfTheListenerAreCulled()
	{
		Begin();
		Place(MyTank, 100, 0, 0);
		Run(0.02f);
		// With the player at (100, 0, 0), a point 39 away is shown, 41 away gives null, and
		// passing false shows it anyway.
		Assert.NotNull(GameManager.ShowEffect(new Vector3(100, 0, 39), "ef_hit"));
		Assert.Null(GameManager.ShowEffect(new Vector3(100, 0, 41), "ef_hit"));
		Assert.NotNull(GameManager.ShowEffect(new Vector3(100, 0, 41), "ef_hit", false));
		// The damaged tank is 41 away, so its popup is culled too.
		Spawn(101, 100, 41, 0).m_Health.Damage(MyTank, 10);
		Assert.Empty(Shown("DamagePopup"));
		NoErrors();
	}

	[Fact]
	public void TankLabelShowsGunnerNameEnchantResearchLevelAndStars()
	{
		Begin();
		TankSetup setup = Spawn(101, 0, 20, 0).m_Setup;
		Text level = setup.m_UnitNameText.transform.parent.Find("LevelFrame/LevelText").GetComponent<Text>();
		setup.gunnerName = "Rider";
		// ResetUnit rebuilds the labels from its arguments: here +3 and ▲2 appear after the unit
		// name, the level reads 2 and one star shows.
		setup.ResetUnit(201, new[] { 1002, 1005 }, 3, 2);
		Assert.Equal("Rider\n" + setup.m_PlayerName, setup.m_NameText.text);
		Assert.Equal("Ranger <color=magenta>+3</color><color=#FFE100FF>▲2</color>", setup.m_UnitNameText.text);
		Assert.Equal("2", level.text);
		Assert.Single(setup.stars.GetComponentsInChildren<Image>());

		setup.gunnerName = string.Empty;
		setup.upgradeSpeed = 2;
		// With no gunner name only the player's name shows, and with upgradeSpeed 2 the level
		// reads 3 and no star shows.
		setup.ResetUnit(101, new int[0], 0, 0);
		Assert.Equal(setup.m_PlayerName, setup.m_NameText.text);
		Assert.Equal("Scout", setup.m_UnitNameText.text);
		Assert.Equal("3", level.text);
		Assert.Empty(setup.stars.GetComponentsInChildren<Image>());
		NoErrors();
	}

	[Fact]
	public void LocalizedLabelShowsItsStringAndKeepsItsTextForAnUnknownIdOrNoDescriptions()
	{
		Start();
		Text label = scene.rideButton.GetComponentInChildren<Text>();
		Assert.Equal("Ride", label.text);

		label.text = "Board";
		label.GetComponent<LocalizeText>().stringId = "no_such_string";
		label.gameObject.SetActive(false);
		// Switching the object off and on is how the test makes LocalizeText apply its id again.
		label.gameObject.SetActive(true);
		Assert.Equal("Board", label.text);

		Descriptions desc = Global.desc;
		Global.desc = null;
		label.GetComponent<LocalizeText>().stringId = "ride";
		label.gameObject.SetActive(false);
		label.gameObject.SetActive(true);
		// Global.desc is static, so it is put back before the assertion; a failed check then
		// cannot leave it null for later tests.
		Global.desc = desc;
		Assert.Equal("Board", label.text);
		NoErrors();
	}
}
