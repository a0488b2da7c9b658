using UnityEngine;

public class PopupContinue : UIPopup
{
	// start4 continues from the first unit of the line with the exp of level 5.
	public void OnContinueButton(bool start4)
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject == null)
			return;

		myObject.GetComponent<TankHealth>().CallCmdRequestContinue(start4);
	}
}
