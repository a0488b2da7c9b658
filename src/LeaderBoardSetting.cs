/*
 * Publishes the last-awakened instance statically so other code can read its color.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardSetting : MonoBehaviour {
	
	public static LeaderBoardSetting s_Instance;
	
	public Color LeaderBoardMine;
	
	void Awake()
	{
		s_Instance = this;
	}
}
