using UnityEngine;

/// <summary>
/// One unit as Resources/desc.json describes it.
/// </summary>
public class Description
{
	public int id;
	public string name;
	public int tier;
	public int parent_id;
	public bool isNPC;
	public string prefab_name;
	public string country = string.Empty;
	public float HP;
	public float weight;
	public float max_speed;
	public float rotation_speed;
	public float turret_speed;
	public float turret_angle;
	public float armor;
	public float armor_front;
	public float range;
	public float sight;
	public int clip_size = 1;
	public float reload;
	public float clip_reload;
	public int damage_count = 1;
	public float damage_min;
	public float damage_max;
	public float penetration_min;
	public float penetration_max;
	public float splash;
	public bool isFireDamage;
	public string on_kill = string.Empty;
	public string on_online_kill = string.Empty;
	public string on_upgrade = string.Empty;

	// Each armour level adds 5 % to the health.
	public float RealHP(int armorLevel)
	{
		return HP * (1f + 0.05f * armorLevel);
	}

	public float RealReload(int reloaderLevel, int upgradeLevel)
	{
		return reload * ReloadFactor(reloaderLevel, upgradeLevel);
	}

	public float RealClipReload(int reloaderLevel, int upgradeLevel)
	{
		return clip_reload * ReloadFactor(reloaderLevel, upgradeLevel);
	}

	// Each reloader level and each reload upgrade take 3 % off, down to 30 % of the base time.
	static float ReloadFactor(int reloaderLevel, int upgradeLevel)
	{
		return Mathf.Max(0.3f, 1f - 0.03f * reloaderLevel - 0.03f * upgradeLevel);
	}
}
