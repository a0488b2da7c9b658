using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Experience. Its level comes from GameConst.GetLevelExp; while the level is above the tank's total
/// level, the local player can upgrade.
/// </summary>
public class TankExp : NetworkBehaviour
{
	[SyncVar]
	private int m_Exp;

	public int Exp
	{
		get { return m_Exp; }
	}

	public int Level
	{
		get
		{
			int level = 1;
			while (GameConst.GetLevelExp(level + 1) <= m_Exp)
				level++;
			return level;
		}
	}

	// A level to spend: the exp level is above the tank's total level.
	public bool HasLevelToSpend
	{
		get { return Level > GetComponent<TankSetup>().GetTotalLevel(); }
	}

	private void OnDisable()
	{
		// A pooled tank starts again from no exp.
		m_Exp = 0;
	}

	public void GainExp(int exp)
	{
		m_Exp += exp;
		RefreshUI();
	}

	public void SetTierExp(int level)
	{
		m_Exp = GameConst.GetLevelExp(level);
	}

	// Shows the upgrade popup to the local player while it has a level to spend.
	public void RefreshUI()
	{
		if (GameManager.s_Instance == null || GameManager.GetMyObject() != gameObject)
			return;

		bool canUpgrade = GetComponent<TankHealth>().IsAlive && HasLevelToSpend;
		GameManager.s_Instance.popupUpgrade.gameObject.SetActive(canUpgrade);
	}

	private void OnUpgrade()
	{
		RefreshUI();
	}

	[TargetRpc]
	public void TargetGainKill(NetworkConnection target)
	{
		RefreshUI();
	}

	#region UNET
	protected static void InvokeRpcTargetGainKill(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetGainKill called on server.");
			return;
		}
		((TankExp)obj).TargetGainKill(ClientScene.readyConnection);
	}

	public void CallTargetGainKill(NetworkConnection target)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetGainKill called on client.");
			return;
		}

		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)kTargetRpcTargetGainKill);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendTargetRPCInternal(target, writer, 0, "TargetGainKill");
	}

	static TankExp()
	{
		TankExp.kTargetRpcTargetGainKill = 1218306573;
		NetworkBehaviour.RegisterRpcDelegate(typeof(TankExp), TankExp.kTargetRpcTargetGainKill, new NetworkBehaviour.CmdDelegate(InvokeRpcTargetGainKill));
		NetworkCRC.RegisterBehaviour("TankExp", 0);
	}

	static int kTargetRpcTargetGainKill;
	#endregion // UNET
}
