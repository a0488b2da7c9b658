/*
 * Runs a tank's automatic targeting, auto-fire, reload display, AI pathing and a driver/gunner
 * ride pairing on top of UNET. Awake must fill m_Setup before Start, because Reset and Start read
 * it. Start schedules UpdateTargets once a second, which picks a target through SearchForTarget
 * and, for AI_Move tanks, either stops or paths toward it. FixedUpdate runs every physics step: it
 * refreshes the reload slider, keeps a ride partner in sync, tracks whether the target can be hit,
 * and fires through CheckAndFire. Ride pairing goes CmdRequestRide on the server, then
 * TargetRequestRide on the asked client, then CmdRideOk, which links gunnerPlayer and driverPlayer
 * on both tanks.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using Vectrosity;
using System.Linq;
using System.Runtime.InteropServices;

public class TankAI : NetworkBehaviour
{
    Transform myTransform;
    GameObject targetObject;

    TankMovement m_Movement;
    TankShooting m_Shooting;
    TankHealth m_Health;
    TankSetup m_Setup;

	public GameObject m_targetCanvas;

    public bool AI_Move;
	
	Slider currentReloadSlider;
	public Slider m_ReloadSlider;
    public Slider m_RapidReloadSlider;
	float reloadedTime;
	int bullets;

	LayerMask aiLineCastMask;

    float unattackableTime;
    /// <summary>
    /// Null means "not yet known", so the first comparison after a new or cleared target always
    /// differs and forces the target marker colour to be written.
    /// </summary>
    bool? lastAttackable;
    bool targetVisible;

    /// <summary>
    /// Carries the chosen target's player number to every copy of this tank; the hook turns it back
    /// into a GameObject.
    /// </summary>
    [SyncVar(hook = "OnTargetIdChanged")]
    int targetId;

    /// <summary>
    /// True for AI tanks running on the server and for the client that owns the tank; FixedUpdate
    /// only tracks targets and fires when this holds.
    /// </summary>
    bool _hasAuthority
    {
        get { return (isServer && AI_Move) || hasAuthority; }
    }

    // Use this for initialization
    void Start ()
	{
        // Every layer except "Invisible" is hit, so line-of-sight casts pass through objects on
        // that layer.
        aiLineCastMask = ~(1 << LayerMask.NameToLayer("Invisible"));
        myTransform = transform;

        m_Movement = GetComponent<TankMovement>();
        m_Shooting = GetComponent<TankShooting>();
        m_Health = GetComponent<TankHealth>();

        // Fills the clip from m_Setup.desc, which is why m_Setup has to be set in Awake first.
        Reset();

        InvokeRepeating("UpdateTargets", 1.0f, 1.0f);

		// The normal reload slider is only shown for prefabs that have a turret object.
		bool reloadSliderAvail = m_Setup.prefabSetup != null && m_Setup.prefabSetup.turretObject != null;
		m_ReloadSlider.gameObject.SetActive (reloadSliderAvail);
		currentReloadSlider = m_ReloadSlider;
    }

    /// <summary>
    /// Stops AI movement, hides this tank's aim marker, breaks any ride link on both tanks and
    /// makes a hidden gunner visible and solid again.
    /// </summary>
    private void OnDisable()
    {
        AI_Move = false;
        ShowAimed (false);
        ResetGunnerDriver();
        RestoreGunner();
    }

    /// <summary>
    /// Unlinks both sides of a ride pairing, whichever role this tank holds. gunnerTargetAngle is
    /// set back to 1000f, the same value the field starts with.
    /// </summary>
    void ResetGunnerDriver()
    {
        if (gunnerPlayer)
        {
            TankAI gunnerTankAI = gunnerPlayer.GetComponent<TankAI>();
            gunnerTankAI.driverPlayer = null;
            gunnerTankAI.NetworkisGunner = false;
            gunnerPlayer = null;
            gunnerTargetAngle = 1000f;
            m_Setup.NetworkgunnerName = string.Empty;
        }
        if (driverPlayer)
        {
            TankAI driverTankAI = driverPlayer.GetComponent<TankAI>();
            // The driver's gunner fields are only reset if they are still set. This tank's
            // driverPlayer is cleared in either case.
            if (driverTankAI.gunnerPlayer != null)
            {
                driverTankAI.gunnerPlayer = null;
                driverTankAI.gunnerTargetAngle = 1000f;
                driverPlayer.GetComponent<TankSetup>().NetworkgunnerName = string.Empty;
            }
            driverPlayer = null;
            NetworkisGunner = false;
        }
    }

    void Awake()
	{
		m_Setup = GetComponent<TankSetup>();
	}

	public void Reset()
	{
        reloadedTime = 0;
        bullets = m_Setup.desc.clip_size;
        setRapidEffect(false);
    }

	/// <summary>
	/// Both ends are raised one unit. The result is the object owning the rigidbody of the first
	/// collider hit, or null if nothing is hit or the hit collider has no rigidbody.
	/// </summary>
	GameObject lineCast(Vector3 start, Vector3 end)
	{
		Vector3 offset = Vector3.up;
		RaycastHit hit;
		if (Physics.Linecast (start + offset, end + offset, out hit, aiLineCastMask)) {
			if (hit.rigidbody != null)
			{
				return hit.rigidbody.gameObject;
            }
		}
		return null;
	}

    // 포탄 낙하각
    public float GetAngleOfElevation()
    {
        if (targetObject == null)
        {
            return 0;
        }
        float y0 = m_Setup.prefabSetup.dummyFire.transform.position.y;
        float y1 = targetObject.transform.position.y + targetObject.GetComponent<BoxCollider>().size.y / 2;
        float distance = (targetObject.transform.position - transform.position).magnitude;
        float theta = Mathf.Atan((y1 - y0) / distance);
        return theta;
    }

    /// <summary>
    /// True only when the first rigidbody on the raised line is the target itself. Any other body
    /// in between, or a non-rigidbody hit, counts as not visible.
    /// </summary>
    bool IsVisible(GameObject target)
    {
        Vector3 start = transform.position;
        Vector3 end = target.transform.position;
        var hitObject = lineCast (start, end);
		return hitObject == target;
	}

    /// <summary>
    /// Chooses which slider updateReloadSlider drives. Only the rapid slider's active state is
    /// switched here.
    /// </summary>
    private void setRapidEffect(bool on)
    {
		if (on) {
			currentReloadSlider = m_RapidReloadSlider;
		} else {
			currentReloadSlider = m_ReloadSlider;
		}
		m_RapidReloadSlider.gameObject.SetActive (on);
    }

    private void OnBufAdd(int bufId)
    {

        if (bufId == (int)TankBuf.Buf.rapid)
        {
            setRapidEffect(true);
        }
    }
    private void OnBufRemove(int bufId)
    {
        if (bufId == (int)TankBuf.Buf.rapid)
        {
            setRapidEffect(false);
        }
    }

    /// <summary>
    /// Slider and partner syncing run on every copy of the tank. Targeting and firing below run
    /// only with authority and while the tank is alive.
    /// </summary>
    void FixedUpdate ()
	{
		if (m_Setup.isVisible) {
			updateReloadSlider ();
		}

        // for driver
        if (driverPlayer != null)
        {
            // A gunner's body is pinned each step to its driver's position, so it rides along.
            var rigidbody = GetComponent<Rigidbody>();
            rigidbody.position = driverPlayer.GetComponent<Rigidbody>().position;
        }

        // for gunner
        if (gunnerPlayer != null )
        {
            var turretObject = m_Setup.prefabSetup.turretObject;
            if (turretObject != null)
            {
                // The gunner's yaw is copied into the synced angle, but only when the driver has a
                // turret.
                gunnerTargetAngle = gunnerPlayer.transform.rotation.eulerAngles.y;
            }
        }

        if (!_hasAuthority)
        {
            return;
        }

        if (!m_Health.IsAlive)
        {
            return;
        }

        if (targetObject != null)
        {
            targetVisible = IsVisible(targetObject);
            // update targetCanvas.material
            bool newAttackable = false;
            float dist = (transform.position - targetObject.transform.position).magnitude;
            if (dist < m_Setup.desc.range && targetVisible)
            {
                newAttackable = true;
            }
            // The colour is written only when attackability flips, or on the first step after a
            // target change.
            if (lastAttackable != newAttackable)
            {
                var ai = targetObject.GetComponent<TankAI>();
                var renderer = ai.m_targetCanvas.GetComponentInChildren<Renderer>(true);
                renderer.material.color = newAttackable ? Color.green : Color.red;
                lastAttackable = newAttackable;
            }

            // In FixedUpdate, Time.deltaTime is the fixed step. At 0.02 s, about 101 unattackable
            // steps pass 2.0 s and trigger a new search. That search can pick the same tank again
            // if it still ranks first.
            if (!newAttackable)
            {
                unattackableTime += Time.deltaTime;
                if (unattackableTime > 2.0f)
                {
                    clearTarget();
					SearchForTarget();
                    unattackableTime = 0;
                }
            }
            else
            {
                unattackableTime = 0;
            }
        }


        CheckAndFire();
    }

    public void SetTankActive(bool active)
    {
        m_ReloadSlider.gameObject.SetActive(active); 
    }

    /// <summary>
    /// Gap between shots within a clip, halved while the rapid buf is present. For example, 4 s
    /// becomes 2 s.
    /// </summary>
    float ClipReloadTime
    {
        get
        {
            var gradeBonus = m_Setup.GetEquipLevel(EQUIP_TYPE.RELOADER);

            var time = m_Setup.desc.RealClipReload(gradeBonus, m_Setup.upgradeReload);

            var tankBuf = GetComponent<TankBuf>();
            if (tankBuf.isBufExists(TankBuf.Buf.rapid))
            {
                time *= 0.5f;
            }

            return time;
        }
    }

    /// <summary>
    /// Full reload time, halved under the same rapid buf.
    /// </summary>
    float ReloadTime
    {
        get
        {
            var gradeBonus = m_Setup.GetEquipLevel(EQUIP_TYPE.RELOADER);

            var time = m_Setup.desc.RealReload(gradeBonus, m_Setup.upgradeReload);

            var tankBuf = GetComponent<TankBuf>();
            if (tankBuf.isBufExists(TankBuf.Buf.rapid))
            {
                time *= 0.5f;
            }

            return time;
        }
    }

    /// <summary>
    /// Set only in updateReloadSlider, so readyToFire only changes while the tank is visible and
    /// the current slider is active.
    /// </summary>
    private bool ready;
    public bool readyToFire
    {
        get
        {
            return ready;
        }
    }

    private void updateReloadSlider()
    {
        if (currentReloadSlider.gameObject.activeSelf)
        {
			// A multi-shot clip with bullets left uses the clip interval; an empty clip or a
			// single-shot gun uses the full reload. For example, clip_size 3 with bullets 0 uses
			// ReloadTime.
			var reloadTime = (m_Setup.desc.clip_size > 1 && bullets > 0) ? ClipReloadTime : ReloadTime;

			float t = (Time.time - m_Shooting.LastFireTime)/reloadTime;
			currentReloadSlider.value = t;
            ready = (t >= 1);
        }
    }

    public GameObject GetTarget()
    {
        return targetObject;
    }

    /// <summary>
    /// Exits with no GameManager, for the local player with auto-target off, or while ride-paired.
    /// A new search happens only without a target; otherwise a dead target is dropped.
    /// </summary>
    void SearchForTarget()
	{        
        if (GameManager.s_Instance == null)
            return;

		if (this.gameObject == GameManager.GetMyObject() && !Global.userData.settingAutoTarget)
			return;

        if (driverPlayer != null || gunnerPlayer != null)
            return;

        if (targetObject == null)
        {
            // find nearest enemy using overlapsphere
            float radius = m_Setup.desc.sight;
            int layerMask = 1 << LayerMask.NameToLayer("Players");
            Collider[] hitColliders = Physics.OverlapSphere(myTransform.position, radius, layerMask);
            // Excludes self, dead tanks and invincible tanks. Only both sides being on team 1
            // counts as friendly here; any other shared teamId is still a candidate.
            Collider[] validColliders = hitColliders.Where(c => c.gameObject != this.gameObject && c.GetComponent<TankHealth>().IsAlive
                                                           && !c.GetComponent<TankHealth>().isInvincibleTime()
                                                           && !(c.GetComponent<TankSetup>().teamId == 1 && m_Setup.teamId == 1))
                                                    .ToArray();
			// Ranks visible tanks first, then tanks whose desc.isNPC is false before those where
			// it is true, then nearer by squared distance. Example: a visible NPC at 10 and a
			// visible non-NPC at 30 puts the non-NPC first. Each comparison does two line casts.
			System.Array.Sort (validColliders, (a, b) => {
				bool aVisible = IsVisible(a.gameObject);
				bool bVisible = IsVisible(b.gameObject);
				if ( aVisible && !bVisible )
					return -1;
				if ( bVisible && !aVisible )
					return 1;
                // AUT-3303 일반전투원보다 보스몹을 우선적으로 타겟설정
                bool aIsNPC = a.GetComponent<TankSetup>().desc.isNPC;
                bool bIsNPC = b.GetComponent<TankSetup>().desc.isNPC;
                if (!aIsNPC && bIsNPC)
                    return -1;
                if (aIsNPC && !bIsNPC)
                    return 1;
				float diffA = (a.transform.position - this.transform.position).sqrMagnitude;
				float diffB = (b.transform.position - this.transform.position).sqrMagnitude;
				if ( diffA < diffB )
					return -1;
				else if ( diffA > diffB )
					return 1;
				return 0;
			});

            if (validColliders.Length > 0)
            {
                GameObject target = validColliders[0].gameObject;
                setTarget(target);
            }
        }
        else
        {
            if (!targetObject.GetComponent<TankHealth>().IsAlive)
            {
                clearTarget();
            }
        }
    }

    /// <summary>
    /// Hides the marker on the old target and resets lastAttackable. targetId is left unchanged.
    /// </summary>
    void clearTarget()
    {
        if (targetObject != null)
        {
            targetObject.GetComponent<TankAI>().ShowAimed(false);
        }
        targetObject = null;
        lastAttackable = null;
    }

	/// <summary>
	/// Only the local player sees the aim marker and sends the choice to the server. AI tanks write
	/// the SyncVar directly. obj must carry TankAI and TankSetup.
	/// </summary>
	public void setTarget(GameObject obj)
	{
		clearTarget();
		if ( isLocalPlayer )
		{
			obj.GetComponent<TankAI>().ShowAimed(true);
		}
		targetObject = obj;
		var playerId = targetObject.GetComponent<TankSetup> ().m_PlayerNumber;
		if (isLocalPlayer) {
            CmdSetTarget(playerId);
        }
        if (AI_Move) { // NPC
            targetId = playerId;
        }
    }

    /// <summary>
    /// UNET does not assign a hooked SyncVar before calling its hook, so the field is set here
    /// before it is resolved.
    /// </summary>
    void OnTargetIdChanged(int value)
    {
        targetId = value;
        targetObject = GameManager.GetObjectByPlayerId(targetId);
    }

    [Command]
    public void CmdSetTarget(int playerId)
    {
        targetId = playerId;
    }

    public void ShowAimed(bool show)
    {
		if ( m_targetCanvas ) {
			m_targetCanvas.SetActive (show);
		}
	}

	/// <summary>
	/// Does nothing until the setup data and dummyFire exist. Example: with range 20 and distance
	/// 19.5, the AI keeps pathing because 19.5 is not below 19, even though FixedUpdate already
	/// counts the target as in range.
	/// </summary>
	void UpdateTargets ()
	{
        if (m_Setup == null || m_Setup.prefabSetup == null || m_Setup.desc == null)
        {
            return;
        }

        if (m_Setup.prefabSetup.dummyFire == null)
        {
            return;
        }

        SearchForTarget();

        if (AI_Move && targetObject != null)
        {
            var dist = (transform.position - targetObject.transform.position).magnitude;
            if (targetVisible && dist < m_Setup.desc.range - 1.0f)
            {
                ClearPath();
            }
            else
            {
                SetPathTo(targetObject.transform.position, true);
            }
        }
    }



	/// <summary>
	/// Refills only when empty and once ReloadTime has passed since the last refill, not since the
	/// last shot. reloadedTime starts at 0 from Reset.
	/// </summary>
	void CheckReload()
	{
		if (bullets == 0 && Time.time - reloadedTime > ReloadTime) {
			bullets = m_Setup.desc.clip_size;
			reloadedTime = Time.time;
		}
	}

	/// <summary>
	/// Does nothing while this tank is invincible. Firing needs the target to be visible, within
	/// range, and m_Movement.isAimed to be true.
	/// </summary>
	void CheckAndFire ()
	{
		if ( m_Health.isInvincibleTime() )
			return;

		if (targetObject != null) {
			var dir = (targetObject.transform.position - transform.position);
            if (targetVisible && dir.magnitude < m_Setup.desc.range && m_Movement.isAimed)
            {
                Fire();
            }
        }
    }

    /// <summary>
    /// The interval here depends only on clip_size, unlike the slider, which also checks bullets.
    /// Example: with clip_size 1, shots are ReloadTime apart, and the refill follows CheckReload's
    /// own timer.
    /// </summary>
    void Fire()
    {

        CheckReload();
        var reloadTime = (m_Setup.desc.clip_size > 1 ) ? ClipReloadTime : ReloadTime;
        if (Time.time - m_Shooting.LastFireTime > reloadTime && bullets > 0)
        {
            m_Shooting.Fire();
            bullets--;
        }
    }

	void ClearPath()
	{
		if (found_path != null) {
			found_path.DestroyLine ();
			found_path = null;
		}
		if ( m_Movement != null ) {
			m_Movement.ClearPath ();
		}
	}

	void OnDestroy()
	{
		ClearPath ();
	}

	/// <summary>
	/// On success, replaces the old path, copies the corners into pathPoints and hands a hidden
	/// PathLine to TankMovement. Area mask -1 allows every NavMesh area. On failure, the previous
	/// path stays.
	/// </summary>
	public void SetPathTo(Vector3 destinationPosition, bool isAI)
	{
		NavMeshPath path = new NavMeshPath ();
		if (NavMesh.CalculatePath (transform.position, destinationPosition, -1, path)) {
			ClearPath ();
			pathPoints.Clear ();
			PathLine pathLine = new PathLine ();
			for (int i = 0; i < path.corners.Length; i++) {
				pathPoints.Add (path.corners [i]);
				pathLine.Append (path.corners [i]);
			}
			pathLine.UpdateLine ();
			pathLine.HideLine ();
			m_Movement.SetPath (pathLine, isAI);
		}
	}
	PathLine found_path;
    public List<Vector3> pathPoints = new List<Vector3>();

    /// <summary>
    /// Set on the asked tank by CmdRequestRide. A newer request overwrites an older one.
    /// </summary>
    GameObject rideRequester;
    float rideRequestTime;

    /// <summary>
    /// A driver holds its gunner here; a gunner holds its driver in driverPlayer.
    /// </summary>
    public GameObject gunnerPlayer; // 드라이버인 경우
    public GameObject driverPlayer; // 포수인 경우

    [SyncVar(hook = "OnGunnerChanged")]
    public bool isGunner;

    [SyncVar]
    public float gunnerTargetAngle = 1000f;
    

    /// <summary>
    /// Runs on the server for the tank that asks. Refuses if either tank is already paired or obj
    /// has no TankAI. Otherwise it asks the target's owning client and records the request on the
    /// target.
    /// </summary>
    [Command]
    public void CmdRequestRide(GameObject obj)
    {
        if (gunnerPlayer != null || driverPlayer != null)
        {
            return;
        }

        var targetAI = obj ? obj.GetComponent<TankAI>() : null;
        if (targetAI == null)
            return;

        if (targetAI.gunnerPlayer != null || targetAI.driverPlayer != null)
            return;

        {
            var targetNetworkIdentity = targetAI.GetComponent<NetworkIdentity>();
            targetAI.TargetRequestRide(targetNetworkIdentity.connectionToClient, gameObject);
            targetAI.rideRequester = gameObject;
            targetAI.rideRequestTime = Time.time;
        }

    }

    [TargetRpc]
    public void TargetRequestRide(NetworkConnection target, GameObject rider)
    {
		if (GameManager.s_Instance) {
			GameManager.s_Instance.OnRequestRide (rider);
		}
    }

    /// <summary>
    /// Runs on the tank that accepts, which becomes the driver. Both tanks must still be free. The
    /// request times out after 5 s: one sent at 10.0 is accepted until 15.0.
    /// </summary>
    [Command]
    public void CmdRideOk()
    { 
		if (gunnerPlayer != null || driverPlayer != null) {
			return;
		}
        // rideRequester 유효성 확인
        if (rideRequester == null || rideRequester.GetComponent<TankAI>().driverPlayer != null || rideRequester.GetComponent<TankAI>().gunnerPlayer != null)
        {
            return;
        }
        // 요청 시각으로부터 5초가 지난 경우 타임아웃
        if (rideRequestTime + 5.0f < Time.time)
        {
            return;
        }

        // 서로 Ride AI 가 서로 인근에 있는지 확인
        if (!rideRequester.GetComponent<NetworkIdentity>().observers.Contains(GetComponent<NetworkIdentity>().connectionToClient))
        {
            return;
        }
        if (!GetComponent<NetworkIdentity>().observers.Contains(rideRequester.GetComponent<NetworkIdentity>().connectionToClient))
        {
            return;
        }

                
        gunnerPlayer = rideRequester;
        GetComponent<TankSetup>().NetworkgunnerName = gunnerPlayer.GetComponent<TankSetup>().m_PlayerName;
        TankAI gunnerTankAI = gunnerPlayer.GetComponent<TankAI>();
        gunnerTankAI.driverPlayer = gameObject;
        // Setting this on the server runs the hook on a host and marks the value for sync, so
        // clients run OnGunnerChanged too.
        gunnerTankAI.NetworkisGunner = true;
        gunnerTankAI.SetGunner(true);
        gunnerTankAI.TargetBeGunner(gunnerPlayer.GetComponent<NetworkIdentity>().connectionToClient, gameObject);
        TargetBeDriver(GetComponent<NetworkIdentity>().connectionToClient, gunnerPlayer);
        gunnerTankAI.RpcBeGunnerEffect(gameObject.transform.position);
         
    }

    /// <summary>
    /// Needed because the hook does not run for the initial state a joining client receives.
    /// </summary>
    public override void OnStartClient()
    {
        // 클라이언트 생성에서 isGunner로 설정된 경우
        if (isGunner)
        {
               SetGunner(isGunner);
        }
    }

    [TargetRpc]
    void TargetBeGunner(NetworkConnection con, GameObject driver)
    {
        driverPlayer = driver;

        clearTarget();

    }

    [TargetRpc]
    void TargetBeDriver(NetworkConnection con, GameObject gunner)
    {
        gunnerPlayer = gunner;

        clearTarget();

    }

    [ClientRpc]
    void RpcBeGunnerEffect(Vector3 targetPos)
    {
		if (GameManager.s_Instance) {
			GameManager.s_Instance.StartCoroutine (BeGunner (targetPos));
		}
    }

    /// <summary>
    /// Turning gunner mode off restores visibility. The riding UI refresh waits one frame, in a
    /// coroutine on GameManager.
    /// </summary>
    private void OnGunnerChanged(bool value)
    {
        isGunner = value;
        if (!isGunner)
        {
            RestoreGunner();
        }

		if ( GameManager.s_Instance ) {
			GameManager.s_Instance.StartCoroutine (UpdateUICoroutine());
		}
    }

    /// <summary>
    /// Makes the tank a passenger: colliders off, view hidden, canvas invisible.
    /// </summary>
    void SetGunner(bool gunner)
    {
        m_Setup.SetColliderActive(false);
        m_Setup.ShowView(false);
		CanvasGroup canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>();
		if (canvasGroup) {
			canvasGroup.alpha = 0;
		}
    }

    /// <summary>
    /// Reverses SetGunner and re-enables gravity, which BeGunner turns off.
    /// </summary>
    void RestoreGunner()
    {
        if (m_Setup)
        {
            m_Setup.SetColliderActive(true);
            m_Setup.ShowView(true);
        }
        CanvasGroup canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>();
        if (canvasGroup)
        {
            canvasGroup.alpha = 1;
        }
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        rigidbody.useGravity = true;
    }

	IEnumerator UpdateUICoroutine()
	{
		yield return null;
        UpdateRidingUI();
    }

    /// <summary>
    /// Moves the body from its position toward the driver's position and fades the canvas, as
    /// Util.DoFade reports t over 0.2 s. It then resets movement and hides the view.
    /// </summary>
    IEnumerator BeGunner(Vector3 targetPos)
    {
        yield return null;  // isGunner 초기화되기를 기다려야 합니다.

        var start = this.transform.position;
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        rigidbody.useGravity = false;
        TankSetup setup = GetComponent<TankSetup>();
        setup.SetColliderActive(false);
        CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();
        yield return StartCoroutine (Util.DoFade (0.2f, (t)=>{
            rigidbody.position = Vector3.Lerp (start, targetPos, t);
            if ( canvasGroup) {
                canvasGroup.alpha = Mathf.Lerp (1, 0, t);
            }
        }));
		if ( canvasGroup ) {
			canvasGroup.alpha = 0;
		}
		GetComponent<TankMovement> ().SetDefaults ();
		setup.ShowView (false);
    }

    void UpdateRidingUI()
    {
		GameManager.s_Instance.RefreshRidingUI ();
    }

    /// <summary>
    /// A gunner's client asks the server to fire. The shot goes through the driver's Fire, so the
    /// driver's clip and reload timers apply.
    /// </summary>
    [Command]
    public void CmdRequestFire()
    {
        if (driverPlayer == null)
        {
            return;
        }
        TankAI driverTankAI = driverPlayer.GetComponent<TankAI>();
        driverTankAI.Fire();
    }


	#region UNET
	/// <summary>
	/// On a host, the hook is called directly, with syncVarHookGuard stopping re-entry, and then
	/// SetSyncVar stores the value and marks it dirty.
	/// </summary>
	public bool NetworkisGunner
	{
		get { return isGunner; }
		[param: In]
		set
		{
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				this.OnGunnerChanged(value);
				base.syncVarHookGuard = false;
			}
			base.SetSyncVar<bool>(value, ref this.isGunner, 2u);
		}
	}
	#endregion // UNET
}
