/*
 * Tests continue and reconnect tickets, static strings on TankSetup that carry a player's state
 * into a rebuilt scene. PlayedSome sets score, exp, a speed upgrade, position and heading; Killed
 * spawns an AI tank and deals the player's full health from it; NextGame resets the engine and
 * rebuilds the scene while statics survive; Restored checks what the new tank took from the
 * ticket. Tests also cover the popups after death and their timing, migration, refusing old, empty
 * or cut tickets, and dropping silent connections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class TicketTests : Play
{
	// Score 37, exp 60 (level 3), one speed upgrade, a place and a heading.
	void PlayedSome()
	{
		MyTank.GetComponent<TankHealth>().Networkm_nScore = 37;
		MyTank.GetComponent<TankExp>().GainExp(60);
		MyTank.GetComponent<TankSetup>().CmdRequestUpgrade((int)GameConst.UpgradeTypes.speed);
		MyTank.transform.position = new Vector3(10, 0, 20);
		MyTank.transform.rotation = Quaternion.Euler(0, 90, 0);
	}

	// The next game from the lobby: Unity loads the battle scene anew; the game's statics stay.
	void NextGame()
	{
		EngineHost.Reset();
		scene = BattleScene.Build();
		scene.StartSinglePlay();
	}

	void Killed()
	{
		List<TankManager> killers = new List<TankManager>();
		// One unit 101 AI tank at (60, 0, 60); it is the killer.
		scene.aiSpawner.SpawnAI(ref killers, 101, false, new Vector3(60, 0, 60), 5);
		MyTank.GetComponent<TankSetup>().spawnServerTime = -10;
		TankHealth health = MyTank.GetComponent<TankHealth>();
		health.Damage(killers[0].m_Instance, health.m_CurrentHealth);
	}

	void Restored(int unitId, float hp, int score, int exp)
	{
		TankSetup setup = MyTank.GetComponent<TankSetup>();
		Assert.Equal(unitId, setup.desc.id);
		Assert.Equal(hp, MyTank.GetComponent<TankHealth>().m_CurrentHealth);
		Assert.Equal(score, MyTank.GetComponent<TankHealth>().m_nScore);
		Assert.Equal(exp, MyTank.GetComponent<TankExp>().Exp);
		Assert.Equal(1, setup.upgradeSpeed);
		Assert.Equal(new[] { 1001, 1002 }, setup.Equips);
		Assert.Equal(new Vector3(10, 0, 20), MyTank.transform.position);
		Assert.Equal(90, MyTank.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void DeathShowsResultAndContinueRestoresHalfInTheNextGame()
	{
		Start(201);
		PlayedSome();
		Killed();
		GameManager gm = scene.gameManager;
		// Deaths are counted per unit, here for 201.
		Assert.Equal(1, Global.userData.deaths[201]);
		Assert.True(gm.popupResult.gameObject.activeSelf);
		Assert.Equal("Ranger\nScore 37", gm.popupResult.m_ResultText.text);

		Run(2.1f);
		// 2.1 s after death the screen has lost all colour.
		Assert.Equal(0, scene.camera.GetComponent<ColorCorrectionCurves>().saturation);
		Run(3.8f);
		Assert.False(gm.popupContinue.gameObject.activeSelf);
		Run(0.2f);
		// The continue popup opens between 5.9 and 6.1 s after death.
		Assert.True(gm.popupContinue.gameObject.activeSelf);

		// Continuing writes the ticket and stops the server.
		gm.popupContinue.OnContinueButton(false);
		Assert.NotEmpty(TankSetup.continueTicket);
		Assert.False(NetworkServer.active);

		NextGame();
		// Half of 450 is 225 and half of 37 is 18; exp 60 is kept, and reading the ticket empties
		// it.
		Restored(201, 225, 18, 60);
		Assert.Empty(TankSetup.continueTicket);
		NoErrors();
	}

	[Fact]
	public void WithoutResultContinueOpensAtOnceAndTheGameEndsSixSecondsLater()
	{
		Start(201);
		Killed();
		Run(2.1f);
		// With no score shown, the continue popup is already open 2.1 s after death.
		Assert.True(scene.gameManager.popupContinue.gameObject.activeSelf);
		Run(5.8f);
		Assert.True(NetworkServer.active);
		Run(0.2f);
		// The server stops between 7.9 and 8.1 s after death.
		Assert.False(NetworkServer.active);
		Assert.False(scene.gameManager.gameObject.activeSelf);
		NoErrors();
	}

	[Fact]
	public void Start4ContinuesAsTheFirstUnitOfTheLineWithFullHealthNoScoreAndLevel5()
	{
		Start(201);
		PlayedSome();
		// Passing true takes the other way: unit 101 at full 300 health, no score and level 5 exp.
		scene.gameManager.popupContinue.OnContinueButton(true);
		NextGame();
		Restored(101, 300, 0, GameConst.GetLevelExp(5));
		NoErrors();
	}

	[Fact]
	public void MigrateServerAllGivesATicketAndTheReconnectRestoresAll()
	{
		Start(201);
		// A remote player after the host's own: the loop goes on after the host's game stops.
		Join(new NetworkConnection { connectionId = 5, address = "10.0.0.5" });
		PlayedSome();
		// Migration keeps all of it: the 300 health and the 37 score come back whole.
		MyTank.GetComponent<TankHealth>().Networkm_CurrentHealth = 300;

		scene.gameManager.MigrateServerAll();
		Assert.NotEmpty(TankSetup.reconnectTicket);
		Assert.False(NetworkServer.active);
		NoErrors();

		NextGame();
		Restored(201, 300, 37, 60);
		Assert.Empty(TankSetup.reconnectTicket);
		NoErrors();
	}

	static string Ticket(int age)
	{
		// The ticket is dated age seconds in the past.
		GameManager.ReconnectInfo info = new GameManager.ReconnectInfo { id = 301, equips = new int[0], health = 100, score = 9, timeStamp = Util.UnixTimeNow() - age };
		return Crypt.Encrypt(JsonConvert.SerializeObject(info), "YOUR_RECONNECT_ENCRYPTION_KEY_32");
	}

	[Fact]
	public void OldEmptyOrBrokenTicketsAreIgnored()
	{
		// 110 s old is accepted and 125 s old refused; an empty ticket and one cut to 40
		// characters are ignored.
		string[] tickets = { Ticket(110), Ticket(125), string.Empty, Ticket(0).Substring(0, 40) };
		for (int i = 0; i < tickets.Length; i++)
		{
			TankSetup.reconnectTicket = tickets[i];
			Start(201);
			bool restored = i == 0;
			TankHealth health = MyTank.GetComponent<TankHealth>();
			Assert.Equal(restored ? 301 : 201, MyTank.GetComponent<TankSetup>().desc.id);
			// A restored ticket gives 301 with 100 health and a score of 9; otherwise the usual
			// 201 at 495.
			Assert.Equal(restored ? 100 : 450 * 1.1f, health.m_CurrentHealth, 3);
			Assert.Equal(restored ? 9 : 0, health.m_nScore);
			NoErrors();
		}
	}

	[Fact]
	public void ZombiesSilentOverSixHundredSecondsAreDropped()
	{
		Start(201);
		NetworkConnection zombie = new NetworkConnection { connectionId = 5, address = "10.0.0.5" };
		NetworkConnection quiet = new NetworkConnection { connectionId = 6, address = "10.0.0.6" };
		List<GameObject> tanks = new List<GameObject> { Join(zombie), Join(quiet) };
		Run(1);
		// 600.1 and 599.9 s of silence sit on either side of the 600 s limit.
		zombie.lastMessageTime = Time.time - 600.1f;
		quiet.lastMessageTime = Time.time - 599.9f;

		GameManager.DisconnectZombies();
		Assert.False(zombie.isConnected);
		// Only the local and the quiet connections remain, in that order.
		Assert.Equal(new[] { NetworkServer.localConnection, quiet }, NetworkServer.connections);
		Assert.DoesNotContain(GameManager.m_Tanks, t => t.m_Instance == tanks[0]);
		Assert.False(tanks[0].activeSelf);
		Assert.Contains(GameManager.m_Tanks, t => t.m_Instance == tanks[1]);
		Assert.NotNull(MyTank);
		NoErrors();
	}
}
