using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// An item on the map. The first live tank that touches it gets its effect, then it goes back to its pool.
/// </summary>
public class Item : NetworkBehaviour
{
	[SyncVar]
	public int m_ItemId;

	private ItemDescription m_Desc;

	public void Setup(int itemId)
	{
		m_ItemId = itemId;
		m_Desc = Global.desc.getItem(itemId);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!NetworkServer.active || m_Desc == null)
			return;

		TankHealth health = other.GetComponent<TankHealth>();
		if (health == null || !health.IsAlive)
			return;

		if (m_Desc.buf != 0)
			other.GetComponent<TankBuf>().AddBuf(m_Desc.buf, m_Desc.duration);
		else
			health.Gain(m_Desc.hp);

		m_Desc = null;
		NetworkServer.UnSpawn(gameObject);
		SpawnManager.instance.UnSpawnObject(gameObject);
	}
}
