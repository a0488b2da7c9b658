/*
 * Hides the popup by deactivating its game object; subclasses may override Close.
 */
using UnityEngine;

public class UIPopup : MonoBehaviour
{
	public virtual void Close()
	{
		gameObject.SetActive(false);
	}
}
