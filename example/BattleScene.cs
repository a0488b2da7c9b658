// The example's battle scene: what the Unity editor would have saved in the scene and its prefabs,
// built in code with blank art. It plays Unity's part, and nothing of the game's.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using TMPro;

/// <summary>
/// Holds the handles that Program drives and watches once Build has run.
/// </summary>
public class BattleScene
{
	public GameManager gameManager;
	public T1NetworkManager networkManager;
	public AISpawner aiSpawner;
	public ItemSpawner itemSpawner;
	public Camera camera;
	public Button rideButton;

	// The lobby's choices: the last unit with its equipment and card, the name, auto-target on.
	public static void ChooseInLobby(int unitId, string userName)
	{
		// A fresh UserData replaces the old one, so choices from an earlier call do not carry
		// over; the network manager reads lastUnitId from it when the player's tank arrives.
		Global.userData = new UserData();
		Global.userData.lastUnitId = unitId;
		Global.userData.lastUserName = userName;
		Global.userData.settingAutoTarget = true;
		Global.userData.inventory.Add(new UserData.InventoryItem { eid = 1001, mounted_in = unitId });
		Global.userData.inventory.Add(new UserData.InventoryItem { eid = 1002, mounted_in = unitId });
		Global.userData.cards.Add(new UnitCard { unitId = unitId, enchant = 2, research = 1 });
	}

	/// <summary>
	/// Objects start inactive, so every component added and field set afterwards is in place before
	/// Unity runs Awake and OnEnable on activation; callers activate what belongs in the scene and
	/// leave templates inactive for the pools to copy. SetParent with false keeps the local
	/// position, rotation and scale as given.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, params System.Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent, false);
		foreach (System.Type type in components)
			go.AddComponent(type);
		return go;
	}

	/// <summary>
	/// Builds a UI element with a RectTransform and activates it before adding T, so T wakes at
	/// once when its parents are active, and otherwise when they become active.
	/// </summary>
	static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = Make(name, parent, typeof(RectTransform));
		go.SetActive(true);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A pooled effect template: time goes to its TimedPoolReturn, and constrained adds an
	/// ObjectConstraint, which moves the effect onto its target in each LateUpdate until it is
	/// disabled.
	/// </summary>
	static GameObject Effect(string name, float time, bool constrained)
	{
		GameObject go = Make(name, null, typeof(ParticleSystem), typeof(Animator));
		go.AddComponent<TimedPoolReturn>().time = time;
		if (constrained)
			go.AddComponent<ObjectConstraint>();
		return go;
	}

	/// <summary>
	/// A unit model template whose box collider stands on the origin: the center is raised by half
	/// the height, so a size of (3, 2, 5) gives a center of (0, 1, 0) and a box from 0 to 2 in
	/// height.
	/// </summary>
	static GameObject Model(string name, Vector3 size, bool turret)
	{
		GameObject model = Make(name, null, typeof(MeshRenderer));
		BoxCollider box = model.AddComponent<BoxCollider>();
		box.size = size;
		box.center = new Vector3(0, size.y / 2, 0);
		PrefabSetup setup = model.AddComponent<PrefabSetup>();
		// The turret child is always made; the turret flag only decides whether PrefabSetup points
		// to it, and the muzzle hangs under it either way.
		GameObject turretObject = Make("Turret", model.transform, typeof(MeshRenderer));
		turretObject.SetActive(true);
		setup.turretObject = turret ? turretObject : null;
		GameObject dummyFire = Make("DummyFire", turretObject.transform);
		// The muzzle sits at the top of the box, one unit past its front face: for Model_Light
		// this is (0, 2, 2.5 + 1 = 3.5).
		dummyFire.transform.localPosition = new Vector3(0, size.y, size.z / 2 + 1);
		dummyFire.SetActive(true);
		setup.dummyFire = dummyFire;
		return model;
	}

	static GameObject Tank(ParticleSystem hitEffect)
	{
		// The player tank template, networked through NetworkIdentity and NetworkTransform; it
		// stays inactive here, and only its pooled copies enter play.
		GameObject tank = Make("CompleteTank", null, typeof(NetworkIdentity), typeof(NetworkTransform), typeof(MeshRenderer));
		tank.tag = "Player";
		tank.layer = LayerMask.NameToLayer("Players");
		Rigidbody body = tank.AddComponent<Rigidbody>();
		body.drag = 3f;
		BoxCollider collider = tank.AddComponent<BoxCollider>();
		AudioSource audio = tank.AddComponent<AudioSource>();
		// One idle clip is shared: the audio source starts with it, and TankMovement gets the same
		// object as m_EngineIdling.
		AudioClip idling = new AudioClip { name = "EngineIdling" };
		audio.clip = idling;

		Transform canvas = Make("Canvas", tank.transform, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup)).transform;
		canvas.gameObject.SetActive(true);
		GameObject firstEmblem = Add<Animator>("FirstEmblem", canvas).gameObject;
		// The first emblem and the rapid reload slider start hidden, as does TargetCanvas, which
		// Make leaves inactive.
		firstEmblem.SetActive(false);
		GameObject stars = Add<RectTransform>("Stars", canvas).gameObject;
		for (int i = 0; i < 5; i++)
			Add<Image>("Star", stars.transform);
		Image levelFrame = Add<Image>("LevelFrame", canvas);
		Add<Text>("LevelText", levelFrame.transform);
		GameObject healthCanvas = Add<RectTransform>("HealthCanvas", canvas).gameObject;
		Slider slider = Add<Slider>("HealthSlider", healthCanvas.transform);
		Slider reloadSlider = Add<Slider>("ReloadSlider", canvas);
		Slider rapidSlider = Add<Slider>("RapidReloadSlider", canvas);
		rapidSlider.gameObject.SetActive(false);
		GameObject targetCanvas = Make("TargetCanvas", tank.transform);
		Make("Marker", targetCanvas.transform, typeof(MeshRenderer)).SetActive(true);
		ParticleSystem fume = Make("Fume", tank.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		ParticleSystem dust = Make("DustTrail", tank.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		fume.gameObject.SetActive(true);
		dust.gameObject.SetActive(true);
		GameObject leftDust = Make("LeftDustTrail", tank.transform);
		GameObject rightDust = Make("RightDustTrail", tank.transform);
		leftDust.SetActive(true);
		rightDust.SetActive(true);

		// The tank's components get the parts made above by reference, the links a saved prefab
		// would hold.
		TankSetup setup = tank.AddComponent<TankSetup>();
		setup.m_UICanvas = canvas.gameObject;
		setup.NameBackground = Add<Image>("NameBackground", canvas);
		setup.m_NameText = Add<Text>("Name", canvas);
		setup.UnitNameBackground = Add<Image>("UnitNameBackground", canvas);
		setup.m_UnitNameText = Add<Text>("UnitName", canvas);
		setup.firstEmblem = firstEmblem;
		setup.stars = stars;
		setup.m_Collider = collider;

		TankHealth health = tank.AddComponent<TankHealth>();
		health.m_Slider = slider;
		health.m_FillImage = Add<Image>("Fill", slider.transform);
		health.m_FumeParticles = fume;
		health.m_HealthCanvas = healthCanvas;
		health.m_LeftDustTrail = leftDust;
		health.m_RightDustTrail = rightDust;

		TankMovement movement = tank.AddComponent<TankMovement>();
		movement.m_MovementAudio = audio;
		movement.m_EngineIdling = idling;
		movement.m_EngineDriving = new AudioClip { name = "EngineDriving" };
		movement.m_dustTrail = dust;

		tank.AddComponent<TankShooting>().m_HitEffect = hitEffect;
		TankAI ai = tank.AddComponent<TankAI>();
		ai.m_targetCanvas = targetCanvas;
		ai.m_ReloadSlider = reloadSlider;
		ai.m_RapidReloadSlider = rapidSlider;
		tank.AddComponent<TankExp>();
		tank.AddComponent<TankBuf>();
		return tank;
	}

	/// <summary>
	/// Each popup is added active under the already active UI canvas and then hidden, so it has
	/// woken once and starts closed.
	/// </summary>
	static T Popup<T>(string name, Transform ui) where T : UIPopup
	{
		T popup = Add<T>(name, ui);
		popup.gameObject.SetActive(false);
		return popup;
	}

	// Builds the scene; its objects wake as Unity loads a scene.
	public static BattleScene Build()
	{
		BattleScene scene = new BattleScene();
		// App comes first, so its Awake loads Global.desc before any later object wakes and reads
		// it.
		Make("App", null, typeof(App)).SetActive(true);

		GameObject hit = Effect("ef_hit", 1f, false);
		// SpawnManager keys its pools by each template's name, so the GetPool("CompleteTank") call
		// in T1NetworkManager finds the tank built here.
		List<GameObject> pooled = new List<GameObject> {
			Tank(hit.GetComponent<ParticleSystem>()), hit,
			Effect("ef_NonPenetration", 1f, false), Effect("ef_flameDamage", 1f, true),
			Effect("ef_expolsion_die", 2f, false), Effect("levelup_smoke", 2f, false), Effect("newborn", 5f, true),
		};
		GameObject damagePopup = Make("DamagePopup");
		damagePopup.AddComponent<TimedPoolReturn>().time = 1f;
		GameObject popupCanvas = Make("DamagePopupCanvas", damagePopup.transform);
		popupCanvas.SetActive(true);
		Make("TextDisplay", popupCanvas.transform, typeof(TextMeshPro)).SetActive(true);
		pooled.Add(damagePopup);
		// An item template with a trigger box 1.5 units on each side, so a tank that enters it
		// calls Item.OnTriggerEnter.
		GameObject item = Make("Item", null, typeof(NetworkIdentity), typeof(MeshRenderer), typeof(Item));
		BoxCollider itemBox = item.AddComponent<BoxCollider>();
		itemBox.isTrigger = true;
		itemBox.size = new Vector3(1.5f, 1.5f, 1.5f);
		pooled.Add(item);

		GameObject spawnManager = Make("SpawnManager");
		// m_PoolPrefabs is filled before activation because SpawnManager's Awake builds its pools
		// from the list once; a template added later would get no pool.
		spawnManager.AddComponent<SpawnManager>().m_PoolPrefabs = pooled;
		spawnManager.SetActive(true);
		GameObject prefabHolder = Make("PrefabHolder");
		prefabHolder.AddComponent<PrefabHolder>().m_Prefabs = new List<GameObject> {
			Model("Model_Light", new Vector3(3, 2, 5), true), Model("Model_Medium", new Vector3(3.4f, 2.4f, 6), true),
			Model("Model_Heavy", new Vector3(3.8f, 2.8f, 7), true), Model("Model_Bunker", new Vector3(4, 3, 4), true),
		};
		prefabHolder.SetActive(true);

		GameObject rig = Make("CameraRig", null, typeof(CameraControl));
		GameObject cameraObject = Make("Main Camera", rig.transform, typeof(Camera), typeof(ColorCorrectionCurves));
		cameraObject.tag = "MainCamera";
		// The camera hangs 25 above and 20 behind the rig, which CameraControl moves onto the
		// player's tank in each LateUpdate; colour correction starts off.
		cameraObject.transform.localPosition = new Vector3(0, 25, -20);
		cameraObject.GetComponent<ColorCorrectionCurves>().enabled = false;
		cameraObject.SetActive(true);
		rig.SetActive(true);
		scene.camera = cameraObject.GetComponent<Camera>();

		GameObject leaderBoardSetting = Make("LeaderBoardSetting");
		leaderBoardSetting.AddComponent<LeaderBoardSetting>().LeaderBoardMine = Color.yellow;
		leaderBoardSetting.SetActive(true);

		// The UI canvas is activated before anything is added under it, so the texts and popups
		// wake as they are made.
		Transform ui = Make("UI", null, typeof(RectTransform), typeof(Canvas)).transform;
		ui.gameObject.SetActive(true);
		// GameManager's references are all set while its object is inactive, and the object is
		// activated only after the ride button is wired, so it wakes with them in place.
		GameObject manager = Make("GameManager", null, typeof(NetworkIdentity));
		GameManager gameManager = manager.AddComponent<GameManager>();
		gameManager.m_CameraControl = rig.GetComponent<CameraControl>();
		gameManager.listener = rig.transform;
		gameManager.m_KillText = Add<Text>("KillText", ui);
		gameManager.m_KingSlayerText = Add<Text>("KingSlayerText", ui);
		// The kill texts start hidden; Program's screen prints them only while they are active.
		gameManager.m_KillText.gameObject.SetActive(false);
		gameManager.m_KingSlayerText.gameObject.SetActive(false);
		gameManager.m_LeaderBoardText = Add<Text>("LeaderBoardText", ui);
		gameManager.popupUpgrade = Popup<PopupUpgrade>("PopupUpgrade", ui);
		gameManager.popupContinue = Popup<PopupContinue>("PopupContinue", ui);
		gameManager.popupResult = Popup<PopupResult>("PopupResult", ui);
		gameManager.popupResult.m_ResultText = Add<Text>("ResultText", gameManager.popupResult.transform);
		gameManager.popupRide = Popup<PopupRide>("PopupRide", ui);
		gameManager.popupRide.m_MessageText = Add<Text>("MessageText", gameManager.popupRide.transform);
		gameManager.selectDriverObject = Add<Image>("SelectDriver", ui).gameObject;
		gameManager.selectDriverObject.SetActive(false);
		gameManager.rideButton = Add<Button>("RideButton", ui);
		gameManager.rideButton.onClick.AddListener(gameManager.OnRideButton);
		GameObject rideLabel = Make("Text", gameManager.rideButton.transform, typeof(RectTransform), typeof(Text), typeof(LocalizeText));
		rideLabel.GetComponent<LocalizeText>().stringId = "ride";
		rideLabel.SetActive(true);
		manager.SetActive(true);
		scene.gameManager = gameManager;
		scene.rideButton = gameManager.rideButton;

		GameObject aiSpawner = Make("AISpawner", null, typeof(NetworkIdentity));
		scene.aiSpawner = aiSpawner.AddComponent<AISpawner>();
		// Two AI sets, three tanks of tier 1 and two of tier 2, then two NPC sets of one tank
		// each, all with empty tank lists.
		scene.aiSpawner.AISpawnIds = new List<AISpawner.AI_SPAWN_SET> {
			new AISpawner.AI_SPAWN_SET { tier = 1, count = 3, tanks = new List<TankManager>() },
			new AISpawner.AI_SPAWN_SET { tier = 2, count = 2, tanks = new List<TankManager>() },
		};
		scene.aiSpawner.NPCSpawnIds = new List<AISpawner.NPC_SPAWN_SET> {
			new AISpawner.NPC_SPAWN_SET { id = 901, count = 1, tanks = new List<TankManager>() },
			new AISpawner.NPC_SPAWN_SET { id = 902, count = 1, tanks = new List<TankManager>() },
		};
		scene.aiSpawner.range = 60f;
		aiSpawner.SetActive(true);

		GameObject itemSpawner = Make("ItemSpawner", null, typeof(NetworkIdentity));
		scene.itemSpawner = itemSpawner.AddComponent<ItemSpawner>();
		scene.itemSpawner.itemId = 1;
		scene.itemSpawner.interval = 15;
		scene.itemSpawner.count = 3;
		scene.itemSpawner.spawnRange = 40;
		itemSpawner.SetActive(true);

		// The swamp is a trigger tagged Swamp; its 20 by 20 box around (40, 0, 40) covers x and z
		// from 30 to 50.
		GameObject swamp = Make("Swamp");
		swamp.tag = "Swamp";
		swamp.transform.position = new Vector3(40, 0, 40);
		BoxCollider swampBox = swamp.AddComponent<BoxCollider>();
		swampBox.isTrigger = true;
		swampBox.size = new Vector3(20, 2, 20);
		swamp.SetActive(true);
		GameObject rock = Make("Rock");
		rock.layer = LayerMask.NameToLayer("Obstacles");
		rock.transform.position = new Vector3(-30, 0, 20);
		rock.AddComponent<BoxCollider>().size = new Vector3(8, 6, 8);
		rock.SetActive(true);

		// The network manager comes last; StartSinglePlay starts the host through it, which clears
		// GameManager's tanks in OnStartHost and, when the player arrives, takes a CompleteTank
		// copy from the pool and sets it up as lastUnitId.
		GameObject network = Make("NetworkManager");
		scene.networkManager = network.AddComponent<T1NetworkManager>();
		network.SetActive(true);
		return scene;
	}

	// Single play: the host starts and the player arrives.
	public void StartSinglePlay()
	{
		// A host runs the server and a local client together, so the local player's arrival is
		// what makes the tank through OnServerAddPlayer.
		networkManager.StartHost();
	}

	public GameObject MyTank
	{
		// Null until the player's tank exists.
		get { return GameManager.GetMyObject(); }
	}
}
