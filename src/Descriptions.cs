using System.Collections.Generic;

/// <summary>
/// The game's data: units, equipment, items and strings, loaded by App from Resources/desc.json.
/// </summary>
public class Descriptions
{
	public List<Description> units = new List<Description>();
	public List<EquipmentDescription> equipment = new List<EquipmentDescription>();
	public List<ItemDescription> item = new List<ItemDescription>();
	public List<Strings> strings = new List<Strings>();

	public Description get(int id)
	{
		return units.Find(u => u.id == id);
	}

	public EquipmentDescription getEquipment(int eid)
	{
		return equipment.Find(e => e.eid == eid);
	}

	public ItemDescription getItem(int id)
	{
		return item.Find(i => i.id == id);
	}

	public Strings getStrings(string id)
	{
		return strings.Find(s => s.id == id);
	}
}
