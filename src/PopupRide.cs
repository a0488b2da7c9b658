using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the driver whether the player who requested it may ride as its gunner.
/// </summary>
public class PopupRide : UIPopup
{
	public Text m_MessageText;

	public void Show(string riderName)
	{
		m_MessageText.text = string.Format("{0} wants to ride as your gunner", riderName);
		gameObject.SetActive(true);
	}

	public void OnOkButton()
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject != null)
		{
			myObject.GetComponent<TankAI>().CmdRideOk();
		}
		Close();
	}
}
