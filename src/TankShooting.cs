using UnityEngine;
using UnityEngine.Networking;

public class TankShooting : NetworkBehaviour
{
	public ParticleSystem m_HitEffect;              // Its name names the effect's pool.
	public AudioSource m_ShootingAudio;

	private float m_LastFireTime;
	private TankSetup m_Setup;
	private TankHealth m_Health;
	private int m_ShotMask;

	public float LastFireTime
	{
		get { return m_LastFireTime; }
	}

	private void Awake()
	{
		m_Setup = GetComponent<TankSetup>();
		m_Health = GetComponent<TankHealth>();
		m_ShotMask = LayerMask.GetMask("Players", "Obstacles");
	}

	public void Reset()
	{
		m_LastFireTime = 0f;
	}

	// The shot flies along the turret's aim up to the unit's range; the server applies the damage of the
	// first tank it meets.
	public void Fire()
	{
		m_LastFireTime = Time.time;
		if (m_ShootingAudio)
			m_ShootingAudio.Play();

		if (!isServer)
			return;

		GameObject turret = m_Setup.prefabSetup.turretObject;
		Vector3 direction = (turret != null ? turret.transform : transform).forward;
		direction.y = 0;
		direction = direction.normalized;

		Vector3 start = transform.position + Vector3.up;
		RaycastHit hit;
		if (!Physics.Linecast(start, start + direction * m_Setup.desc.range, out hit, m_ShotMask) || hit.rigidbody == null)
			return;

		TankHealth targetHealth = hit.rigidbody.GetComponent<TankHealth>();
		if (targetHealth == null || targetHealth == m_Health)
			return;

		// Run on the target, so the shooter leaving the game can't stop it before it clears the target's burning flag.
		targetHealth.StartCoroutine(m_Health.ApplyDamageCoroutine(direction, hit.point, targetHealth, m_Setup.desc, m_Setup.enchantLevel, m_Setup.researchLevel, m_HitEffect));
	}
}
