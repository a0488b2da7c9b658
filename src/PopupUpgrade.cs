using UnityEngine;

/// <summary>
/// Spends a level: a stat upgrade, or promotion to a unit that follows the current one.
/// </summary>
public class PopupUpgrade : UIPopup
{
	public void OnUpgradeButton(int type)
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject == null)
			return;

		myObject.GetComponent<TankSetup>().CmdRequestUpgrade(type);
	}

	public void OnPromoteButton(int unitId)
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject == null)
			return;

		if (Global.desc.get(unitId).parent_id != myObject.GetComponent<TankSetup>().desc.id)
			return;

		UnitCard card = UnitCard.UnitCardInfo(unitId);
		myObject.GetComponent<TankHealth>().CallCmdRequestUpgrade(unitId, TankSetup.GetEquips(unitId), card.enchant, card.research);
	}
}
