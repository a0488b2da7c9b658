using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;

/// <summary>
/// The application: loads the game's data and goes between the lobby and the game.
/// </summary>
public class App : MonoBehaviour
{
	public static App instance;

	public CanvasGroup m_Fader;

	private void Awake()
	{
		instance = this;
		if (Global.desc == null)
		{
			Global.desc = JsonConvert.DeserializeObject<Descriptions>(Resources.Load<TextAsset>("desc").text);
		}
	}

	public void FadeOut()
	{
		StartCoroutine(Util.DoFade(0.5f, (t) => {
			if (m_Fader)
				m_Fader.alpha = t;
		}));
	}

	public void OnBackToLobby()
	{
		if (NetworkServer.active)
		{
			NetworkManager.singleton.StopHost();
		}
	}

	public static void StopGame()
	{
		instance.OnBackToLobby();
	}

	public static void ShowBannerAd()
	{
		Advertisement.Banner.Show("banner");
	}
}
