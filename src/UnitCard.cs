/// <summary>
/// The player's card of a unit: its enchant and research levels.
/// </summary>
public class UnitCard
{
	public int unitId;
	public int enchant;
	public int research;

	public static UnitCard UnitCardInfo(int unitId)
	{
		UnitCard card = Global.userData.cards.Find(c => c.unitId == unitId);
		return card ?? new UnitCard { unitId = unitId };
	}
}
