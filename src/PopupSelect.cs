using System.Linq;

public class PopupSelect : UIPopup
{
	// The players' units of a tier; NPC units are never offered.
	public static Description[] GetUnitsByTier(int tier)
	{
		return Global.desc.units.Where(u => u.tier == tier && !u.isNPC).ToArray();
	}
}
