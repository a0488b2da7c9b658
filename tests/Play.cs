using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts single play in the example's scene with a seeded Random, and steps the game.
/// </summary>
public abstract class Play
{
	protected BattleScene scene;

	protected void Start(int unitId = 101, int seed = 1)
	{
		EngineHost.Reset();
		Random.InitState(seed);
		BattleScene.ChooseInLobby(unitId, "Player");
		scene = BattleScene.Build();
		scene.StartSinglePlay();
	}

	protected static void Run(float seconds)
	{
		EngineHost.Run(seconds);
	}

	// A remote player arrives on its own connection (what is sent to it is dropped); returns its tank.
	protected GameObject Join(NetworkConnection connection)
	{
		NetworkServer.AddExternalConnection(connection);
		scene.networkManager.OnServerAddPlayer(connection, 0);
		return GameManager.m_Tanks.Last().m_Instance;
	}

	protected GameObject MyTank
	{
		get { return scene.MyTank; }
	}

	protected static TankManager[] AITanks
	{
		get { return GameManager.m_Tanks.Where(t => t.m_AI.AI_Move && !t.m_Setup.desc.isNPC).ToArray(); }
	}

	protected static void NoErrors()
	{
		Assert.Empty(EngineHost.exceptions);
	}
}
