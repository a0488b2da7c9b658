using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's result when its tank is destroyed: the unit and the score.
/// </summary>
public class PopupResult : UIPopup
{
	public Text m_ResultText;

	private int m_Score;

	public bool isResultExists
	{
		get { return m_Score > 0; }
	}

	private void OnEnable()
	{
		m_Score = 0;
		GameObject myObject = GameManager.GetMyObject();
		if (myObject == null)
			return;

		m_Score = myObject.GetComponent<TankHealth>().m_nScore;
		m_ResultText.text = string.Format("{0}\nScore {1}", myObject.GetComponent<TankSetup>().desc.name, m_Score);
	}
}
