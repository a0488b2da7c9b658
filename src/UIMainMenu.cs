using UnityEngine;

public class UIMainMenu : MonoBehaviour
{
	// The server the lobby chose.
	public static string currentServerString = "Single";
}
