using System;
using UnityEngine;

/// <summary>
/// One tank in the game: its object, its player and its spawn point. GameManager.AddTank makes it.
/// </summary>
[Serializable]
public class TankManager
{
	[HideInInspector] public GameObject m_Instance;
	[HideInInspector] public int m_PlayerNumber;
	[HideInInspector] public string m_PlayerName;
	[HideInInspector] public TankSetup m_Setup;
	[HideInInspector] public TankHealth m_Health;
	[HideInInspector] public TankAI m_AI;
	[HideInInspector] public Vector3 m_SpawnPosition;
	[HideInInspector] public Quaternion m_SpawnRotation;

	private TankMovement m_Movement;

	public void Setup()
	{
		m_Setup = m_Instance.GetComponent<TankSetup>();
		m_Health = m_Instance.GetComponent<TankHealth>();
		m_AI = m_Instance.GetComponent<TankAI>();
		m_Movement = m_Instance.GetComponent<TankMovement>();

		m_Health.m_Manager = this;
	}

	public void EnableControl()
	{
		m_Movement.Enable();
		m_AI.SetTankActive(true);
		m_Movement.ReEnableParticles();
	}

	public void DisableControl()
	{
		m_Movement.Disable();
		m_AI.SetTankActive(false);
	}

	// Puts the tank on its spawn point with full health and no score.
	public void Reset()
	{
		m_Instance.transform.position = m_SpawnPosition;
		m_Instance.transform.rotation = m_SpawnRotation;

		m_Movement.SetDefaults();
		m_Health.SetDefaults();
	}

	// The server side of a spawn: every client resets the tank to the unit.
	public void Respawn(int unitId, int[] equips, int enchant, int research, Vector3 position, Quaternion rotation, bool showEffect, string playerName, float hp)
	{
		m_Health.CallRpcOnRespawn(unitId, equips, enchant, research, position, rotation, showEffect, playerName, hp);
	}

	public void Upgrade(int unitId, int[] equips, int enchant, int research)
	{
		m_Health.UpgradeTo(unitId, equips, enchant, research);
	}
}
