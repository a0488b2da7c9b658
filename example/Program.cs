// The example's start: the lobby's choices, single play through T1NetworkManager, N seconds of game time,
// and what the screen shows, printed as it changes.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		// The first argument is the seconds of game time to run, 60 if absent; the second is the
		// seed for UnityEngine.Random, 1 if absent.
		float seconds = args.Length > 0 ? float.Parse(args[0]) : 60f;
		UnityEngine.Random.InitState(args.Length > 1 ? int.Parse(args[1]) : 1);

		// The lobby choices come first because the tank made when single play starts reads
		// lastUnitId from Global.userData.
		BattleScene.ChooseInLobby(201, "Player");
		BattleScene scene = BattleScene.Build();
		scene.StartSinglePlay();

		GameObject myTank = scene.MyTank;
		TankSetup setup = myTank.GetComponent<TankSetup>();
		Print("spawned {0} as {1} (equipment {2}, name label \"{3}\")", setup.m_PlayerName, setup.m_UnitNameText.text,
			string.Join(",", setup.Equips), setup.m_NameText.text);

		Screen screen = new Screen();
		// The screen is checked after each engine step until game time reaches the limit.
		while (Time.time < seconds)
		{
			EngineHost.Step();
			screen.Watch(scene);
		}
		Print("end: {0} tanks, the player's score {1}", GameManager.m_Tanks.Count, myTank.GetComponent<TankHealth>().m_nScore);
	}

	public static void Print(string format, params object[] values)
	{
		// Each line starts with the game time, two decimals right-aligned in six places: 3.5
		// prints as [  3.50].
		Console.WriteLine("[{0,6:0.00}] {1}", Time.time, string.Format(format, values));
	}

	class Screen
	{
		/// <summary>
		/// Each field holds the last value shown, so only changes print; health starts at -1, so
		/// the first real reading prints.
		/// </summary>
		string killText, kingText, leaderBoard, popups, tanks;
		int health = -1;

		public void Watch(BattleScene scene)
		{
			GameManager gm = scene.gameManager;
			// A hidden text counts as null: nothing prints, but its next appearance prints again
			// even when the text is unchanged.
			Show(ref killText, gm.m_KillText.gameObject.activeSelf ? gm.m_KillText.text : null, "kill text: {0}");
			Show(ref kingText, gm.m_KingSlayerText.gameObject.activeSelf ? gm.m_KingSlayerText.text : null, "king slayer text: {0}");
			Show(ref leaderBoard, gm.m_LeaderBoardText.text, "leaderboard:\n{0}");
			UIPopup[] open = new UIPopup[] { gm.popupUpgrade, gm.popupResult, gm.popupContinue, gm.popupRide };
			Show(ref popups, string.Join(", ", open.Where(p => p.gameObject.activeSelf).Select(p => p.name)), "popups open: {0}");
			Show(ref tanks, string.Format("{0} of {1}", GameManager.m_Tanks.Count(t => t.m_Health.IsAlive), GameManager.m_Tanks.Count), "tanks alive: {0}");
			GameObject myTank = scene.MyTank;
			int newHealth = myTank != null ? (int)myTank.GetComponent<TankHealth>().m_CurrentHealth : 0;
			if (newHealth != health)
			{
				health = newHealth;
				Print("player's health: {0}", health);
			}
		}

		static void Show(ref string last, string now, string format)
		{
			if (now != last && !string.IsNullOrEmpty(now))
				Print(format, now);
			last = now;
		}
	}
}
