using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Starts single play as a host and brings each arriving player's tank into the game.
/// </summary>
public class T1NetworkManager : NetworkManager
{
	public const int PROTOCOL_HEADER = 0x7431;
	public const int PROTOCOL_VERSION = 1;

	public static bool t1logined;

	private static int lastPlayerId;
	private static float serverTimeDiff;

	// A fresh id at each read.
	public static int newPlayerId
	{
		get { return ++lastPlayerId; }
	}

	public static float ServerTime
	{
		get { return Time.time + serverTimeDiff; }
	}

	public static void InitServerTimeDiff(float diff)
	{
		serverTimeDiff = diff;
	}

	public override void OnStartHost()
	{
		// The tanks of the last game are gone.
		GameManager.Clear();
	}

	// The tank is set up before it is spawned, since OnStartClient reads its unit and its manager. The
	// player's own unit comes with CmdRequestSpawn, which TargetSetup sends.
	public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
	{
		Vector3 spawnPoint = GameManager.RandomPoint(Vector3.zero);
		GameObject playerInstance = SpawnManager.instance.GetPool("CompleteTank").GetFromPool(spawnPoint);
		playerInstance.transform.rotation = GameManager.RandomRotation();

		TankSetup tankSetup = playerInstance.GetComponent<TankSetup>();
		tankSetup.SetupTank(Global.userData.lastUnitId);
		tankSetup.SetSpawnTime();
		tankSetup.Networkm_PlayerNumber = newPlayerId;

		NetworkServer.AddPlayerForConnection(conn, playerInstance, playerControllerId);
		tankSetup.TargetSetup(conn, PROTOCOL_HEADER, PROTOCOL_VERSION, Time.time);
	}

	// The game's web server.
	public static void PostCommand(string path, ArgumentList<string> args, Action<string> callback)
	{
		WebServer.Post(path, args, callback);
	}

	public static void LogMemory()
	{
		Debug.LogFormat("memory={0}", GC.GetTotalMemory(false));
	}
}
