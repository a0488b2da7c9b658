/*
 * Tests the AI and item spawners and item pickups. Drop takes an item from the Item pool at a
 * tank's position, sets it up and spawns it on the network, then steps once so the touch counts.
 * Items lists every object carrying an Item, and Field reads a private float through reflection to
 * follow the movement caps. The AI tests check tiers, names, teams and replacement of the dead;
 * the item tests check timing, count, healing and buffs that run out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class SpawnTests : Play
{
	// An item put down the way ItemSpawner does it, then one step for the touch.
	static GameObject Drop(int itemId, GameObject on)
	{
		Pool pool = SpawnManager.instance.GetPool("Item");
		GameObject item = pool.GetFromPool(on.transform.position);
		item.GetComponent<Item>().Setup(itemId);
		NetworkServer.Spawn(item, pool.assetId);
		EngineHost.Step();
		return item;
	}

	static GameObject[] Items
	{
		get { return Object.FindObjectsOfType<Item>().Select(i => i.gameObject).ToArray(); }
	}

	static float Field(Component c, string name)
	{
		// A wrong name gives a null FieldInfo and so a NullReferenceException.
		return (float)c.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
	}

	[Fact]
	public void AISpawnerFillsItsSetsWithNamedAIAndNamelessNPCs()
	{
		Start(201);
		Run(11);
		TankManager[] npcs = GameManager.m_Tanks.Where(t => t.m_Setup.desc.isNPC).ToArray();
		// By 11 s both NPCs, 901 and 902, are up, on team 1 and with empty names.
		Assert.Equal(new[] { 901, 902 }, npcs.Select(t => t.m_Setup.desc.id).OrderBy(id => id));
		Assert.All(npcs, t => Assert.Equal(1, t.m_Setup.teamId));
		Assert.All(npcs, t => Assert.Equal("", t.m_Setup.m_PlayerName));
		Assert.Equal(2, AITanks.Length);
		Assert.All(AITanks, t => Assert.False(string.IsNullOrEmpty(t.m_Setup.m_PlayerName)));
		Assert.NotEqual(AITanks[0].m_Setup.m_PlayerName, AITanks[1].m_Setup.m_PlayerName);
		Assert.All(AITanks, t => Assert.True((t.m_Instance.transform.position - MyTank.transform.position).magnitude < 108f));
		// The player, two AI tanks and two NPCs make 5 tanks, each with its own player number.
		Assert.Equal(5, GameManager.m_Tanks.Select(t => t.m_Setup.m_PlayerNumber).Distinct().Count());
		NoErrors();
	}

	[Fact]
	public void SinglePlaySkipsHighTiersKeepsTheGapAndReplacesTheDead()
	{
		Start(101);
		List<AISpawner.AI_SPAWN_SET> sets = scene.aiSpawner.AISpawnIds;
		AISpawner.AI_SPAWN_SET tier1 = sets[0];
		tier1.count = 1;
		sets[0] = tier1;
		// The tier-1 set is cut to one tank, and a tier-3 set with one tank is put in second
		// place.
		sets.Insert(1, new AISpawner.AI_SPAWN_SET { tier = 3, count = 1, tanks = new List<TankManager>() });
		Run(16);
		// Tier 1 and 2 (one above the player's) spawn, five seconds apart; tier 3 never.
		Assert.Empty(sets[1].tanks);
		// The tiers come out as 1, 2 and 2.
		Assert.Equal(new[] { 1, 2, 2 }, AITanks.Select(t => t.m_Setup.desc.tier).OrderBy(t => t));
		float[] times = AITanks.Select(t => t.m_Setup.spawnServerTime).OrderBy(t => t).ToArray();
		// Sorted spawn times must be at least 5 s apart.
		Assert.True(times[1] - times[0] >= 5f && times[2] - times[1] >= 5f);

		TankManager dead = sets[0].tanks[0];
		dead.m_Health.Damage(MyTank, 10000);
		Run(0.2f);
		// The dead tank leaves its set at once but stays in the tank list until its removal about
		// 6 s later.
		Assert.DoesNotContain(dead, sets[0].tanks);
		Assert.Contains(dead, GameManager.m_Tanks);
		Run(6);
		Assert.DoesNotContain(dead, GameManager.m_Tanks);
		Assert.False(dead.m_Instance.activeSelf);
		// The set refills with a single tank that is alive.
		Assert.True(sets[0].tanks.Single().m_Health.IsAlive);
		NoErrors();
	}

	[Fact]
	public void ItemSpawnerAddsAnItemEachIntervalUpToCountAndReplacesPickedOnes()
	{
		Start(201);
		Run(14.8f);
		Assert.Empty(Items);
		Run(1);
		// No item by 14.8 s and one, of id 1, by 15.8 s.
		Assert.Equal(1, Items.Single().GetComponent<Item>().m_ItemId);

		scene.itemSpawner.interval = 1;
		Run(4);
		// At one item a second, 4 s gives 3 items and no more.
		Assert.Equal(3, Items.Length);
		MyTank.transform.position = Items[0].transform.position;
		EngineHost.Step();
		// Driving onto an item picks it up at once, and a replacement comes within 1.5 s.
		Assert.Equal(2, Items.Length);
		Run(1.5f);
		Assert.Equal(3, Items.Length);
		NoErrors();
	}

	[Fact]
	public void HealthItemHealsUpToMaxWithScore()
	{
		Start(201);
		Run(0.5f);
		TankHealth health = MyTank.GetComponent<TankHealth>();
		health.Networkm_CurrentHealth = 200;
		GameObject item = Drop(1, MyTank);
		// Item 1 heals 100, from 200 to 300, and gives a score of 10.
		Assert.Equal(300, health.m_CurrentHealth);
		Assert.Equal(10, health.m_nScore);
		Assert.False(item.activeSelf);

		health.Networkm_CurrentHealth = 450;
		Drop(1, MyTank);
		// From 450 the heal stops at the 495 maximum.
		Assert.Equal(495, health.m_CurrentHealth, 3);
		NoErrors();
	}

	[Fact]
	public void BuffsTakeEffectAndEndByThemselves()
	{
		Start(201);
		Run(0.5f);
		GameObject tank = MyTank;
		TankBuf buf = tank.GetComponent<TankBuf>();
		TankHealth health = tank.GetComponent<TankHealth>();
		TankMovement movement = tank.GetComponent<TankMovement>();
		float cap = Field(movement, "m_MaxVelocity"), turn = Field(movement, "m_TurnSpeed");
		GameObject rapidSlider = tank.GetComponent<TankAI>().m_RapidReloadSlider.gameObject;
		// Items 3 to 6 together give the rapid, damage, armoured and speed buffs.
		for (int id = 3; id <= 6; id++)
			Drop(id, tank);

		Assert.True(buf.isBufExists(TankBuf.Buf.rapid) && buf.isBufExists(TankBuf.Buf.damage));
		Assert.True(rapidSlider.activeSelf);
		// The speed cap rises by 10 km/h, 2.78 m/s, and the turn speed by 30.
		Assert.Equal(cap + 10 / 3.6f, Field(movement, "m_MaxVelocity"), 3);
		Assert.Equal(turn + 30, Field(movement, "m_TurnSpeed"));
		tank.GetComponent<TankSetup>().spawnServerTime = -10;
		float before = health.m_CurrentHealth;
		health.Damage(GameManager.m_Tanks[1].m_Instance, 100);
		// With the spawn time in the past the tank can be hurt, and 100 damage costs it only 20.
		Assert.Equal(before - 20, health.m_CurrentHealth, 3);

		// After 20 s every buff has ended and each value is back where it started.
		Run(20);
		Assert.False(buf.isBufExists(TankBuf.Buf.rapid) || buf.isBufExists(TankBuf.Buf.armoured) || buf.isBufExists(TankBuf.Buf.damage) || buf.isBufExists(TankBuf.Buf.speed));
		Assert.False(rapidSlider.activeSelf);
		Assert.Equal(cap, Field(movement, "m_MaxVelocity"), 3);
		Assert.Equal(turn, Field(movement, "m_TurnSpeed"));

		// A dead tank's buffs are cleared at once.
		TankManager npc = GameManager.m_Tanks.First(t => t.m_Setup.desc.id == 902);
		Drop(6, npc.m_Instance);
		Assert.True(npc.m_Instance.GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed));
		npc.m_Health.Damage(tank, 10000);
		// Killing the NPC removes its buff straight away.
		Assert.False(npc.m_Instance.GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed));
		NoErrors();
	}
}
