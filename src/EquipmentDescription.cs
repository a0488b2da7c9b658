/// <summary>
/// A piece of equipment. A PROMOTER gives its stars as the promotion level; the others give their level
/// to the slot of their type.
/// </summary>
public class EquipmentDescription
{
	public int eid;
	public EQUIP_TYPE type;
	public int stars;
	public int level;
}
