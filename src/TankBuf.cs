using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Timed buffs. Adding and removing one sends OnBufAdd / OnBufRemove (the buff id) to the tank.
/// </summary>
public class TankBuf : NetworkBehaviour
{
	public enum Buf
	{
		rapid = 11010,
		armoured = 11020,
		damage = 11030,
		speed = 11040,
	}

	// Buff id -> the time it ends.
	private Dictionary<int, float> m_Bufs = new Dictionary<int, float>();

	private void OnDisable()
	{
		// Its timers stop with the object, so a pooled tank comes back without buffs.
		m_Bufs.Clear();
	}

	public bool isBufExists(Buf buf)
	{
		return m_Bufs.ContainsKey((int)buf);
	}

	// Adding a buff that is already on only moves its end.
	public void AddBuf(int bufId, float duration)
	{
		bool added = !m_Bufs.ContainsKey(bufId);
		m_Bufs[bufId] = Time.time + duration;
		if (added)
		{
			gameObject.SendMessage("OnBufAdd", bufId);
			StartCoroutine(RemoveWhenEnded(bufId));
		}
	}

	private IEnumerator RemoveWhenEnded(int bufId)
	{
		float endTime;
		while (m_Bufs.TryGetValue(bufId, out endTime) && Time.time < endTime)
		{
			yield return new WaitForSeconds(endTime - Time.time);
		}
		RemoveBuf(bufId);
	}

	private void RemoveBuf(int bufId)
	{
		if (m_Bufs.Remove(bufId))
		{
			gameObject.SendMessage("OnBufRemove", bufId);
		}
	}

	public void Clear()
	{
		foreach (int bufId in m_Bufs.Keys.ToList())
		{
			RemoveBuf(bufId);
		}
	}
}
