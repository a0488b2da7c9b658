/*
 * Keeps the player's lobby choices and possessions: inventory, unit cards, deaths per unit id,
 * last unit and name, auto-target setting.
 */
using System.Collections.Generic;

/// <summary>
/// What the player chose in the lobby and owns.
/// </summary>
public class UserData
{
	public class InventoryItem
	{
		public int eid;
		public int mounted_in;
	}

	public List<InventoryItem> inventory = new List<InventoryItem>();
	public List<UnitCard> cards = new List<UnitCard>();
	public Dictionary<int, int> deaths = new Dictionary<int, int>();
	public int lastUnitId;
	public string lastUserName = string.Empty;
	public bool settingAutoTarget;

	public static string RandomName
	{
		get { return "Guest" + UnityEngine.Random.Range(1000, 10000); }
	}

	/// <summary>
	/// A missing unit id leaves count at 0, so its first death stores 1.
	/// </summary>
	public void AddDeath(int unitId)
	{
		int count;
		deaths.TryGetValue(unitId, out count);
		deaths[unitId] = count + 1;
	}
}
