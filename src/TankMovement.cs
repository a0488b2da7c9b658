/*
 * Drives a networked tank's hull and turret from movement and turn inputs, pushing its Rigidbody
 * with force and capping its velocity on each physics step. On the server, tanks with AI_Move set
 * follow a PathLine by repeatedly retargeting a point ahead and turning heading and distance into
 * inputs; the local player's tank uses inputs set through the public setters. The server also
 * measures client-reported positions for excess speed, scaling the reported velocity down and
 * disconnecting repeat offenders, and splits collision damage between two tanks by weight. Reset
 * reads the tank's setup description to derive speed, turn and turret rates and the sync interval;
 * buff events recompute the speed and turn values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using System.Linq;

public class TankMovement : NetworkBehaviour
{
    public AudioSource m_MovementAudio;             
    public AudioClip m_EngineIdling;                
    public AudioClip m_EngineDriving;               
    [FormerlySerializedAs("m_LeftDustTrail")]
    public ParticleSystem m_dustTrail;
    public int m_PlayerNumber = 1;

    public Rigidbody m_Rigidbody;
    /// <summary>
    /// Force multiplier per unit of input and per unit of tank weight in Move; the speed cap is
    /// m_MaxVelocity, not this.
    /// </summary>
    private float m_Speed = 90f;
    public float m_PitchRange = 0.2f;
    private float m_MovementInput;
    private float m_TurnInput;
    private float m_OriginalPitch;
    private Animator animator;
    /// <summary>
    /// Set and cleared by the Swamp trigger callbacks and cleared on disable; while set, Move
    /// halves the velocity cap.
    /// </summary>
    private bool inSwamp;

    TankSetup m_Setup;
    TankAI m_AI;
    TankHealth m_Health;

    // validation related variables
    private float m_MaxVelocity;
    /// <summary>
    /// Sliding window of the last ten client-reported positions, with each arrival time in
    /// milliseconds at the same index in lastPositionTimes; Reset empties both.
    /// </summary>
    List<Vector3> lastPositions = new List<Vector3>();
    List<int> lastPositionTimes = new List<int>();

    private float m_TurnSpeed;
    private float m_TurretSpeed;
    /// <summary>
    /// Counts over-speed reports; drops back to zero when more than 3 seconds have passed since the
    /// previous one.
    /// </summary>
    private int cheatCount;
    private float lastCheatTime;

    /// <summary>
    /// Remaining hull yaw in degrees from the last RotateTo call; Turn never steps past it, so the
    /// hull stops on the heading instead of swinging beyond it.
    /// </summary>
    private float m_TurnBound;
    /// <summary>
    /// Turret's remaining yaw to its target, read by isAimed; set to 360 when there is no target so
    /// isAimed reads false.
    /// </summary>
    private float targetAngle;

    private Vector3 targetPosition;
    private bool AIPath;
    private PathLine path;
    /// <summary>
    /// Progress along the path, measured along the line; UpdatePath looks 3 units beyond it.
    /// </summary>
    private float currentPathDistance;
    const float ARRIVED_DISTANCE = 0.3f;

    private bool isMoving;
    /// <summary>
    /// Time of the last damaging collision; the other tank in a collision writes it too, so the
    /// pair shares one 1 second cooldown.
    /// </summary>
    private float collisionTime;

    private void OnDisable()
    {
        inSwamp = false;
        // Puts the tank back on the ground plane with zero velocity whenever it is disabled.
        ResetHeight();
    }

    private void ResetHeight()
    {
        Vector3 pos = transform.position;
        pos.y = 0;
        transform.position = pos;
        GetComponent<Rigidbody>().position = pos;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    private void Awake()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        m_Setup = GetComponent<TankSetup>();
        m_AI = GetComponent<TankAI>();
        m_Health = GetComponent<TankHealth>();
    }

    /// <summary>
    /// Server callback for each client-reported transform. Keeps the last ten samples and measures
    /// the average speed across that window; until ten have arrived it accepts without checking. It
    /// returns true in every case, so an over-speed sample is not refused; its velocity is scaled
    /// down through the ref parameter and counted toward disconnection.
    /// </summary>
    public bool ValidateMove(ref Vector3 position, ref Vector3 velocity, ref Quaternion rotation)
    {
        lastPositions.Add(position);
        int time = System.Environment.TickCount;
        lastPositionTimes.Add(time);

        if (lastPositions.Count < 10)
            return true;

        // Only one sample is added per call, so these loops trim each list back to ten.
        while (lastPositions.Count > 10)
            lastPositions.RemoveAt(0);

        while (lastPositionTimes.Count > 10)
            lastPositionTimes.RemoveAt(0);

        Vector3 delta = lastPositions.Last() - lastPositions.First();
        float timeDelta = 0.001f * (lastPositionTimes.Last() - lastPositionTimes.First());
        // Example: first and last samples 9 units and 600 ms apart give 9 / 0.6 = 15 units per
        // second.
        float speed = delta.magnitude / timeDelta;

        // adjust speed for client network delay
        if (speed - 2.16f > m_MaxVelocity * 1.1f) // allow 10% over speed
        {
            // Continuing the example with m_MaxVelocity = 10: 15 - 2.16 = 12.84 exceeds 11, so
            // velocity keeps its direction with length 12.16.
            velocity = velocity.normalized * (m_MaxVelocity + 2.16f);
            if (lastCheatTime + 3 < Time.time)
                cheatCount = 0; // reset cheat count on a cheat free period
            cheatCount += 1;
            lastCheatTime = Time.time;

            if (cheatCount > 133) // allow up to approximately 20 seconds of cheating
            {
                // The disconnect is scheduled by method name 0.1 seconds later, outside this
                // callback.
                Invoke("DisconnectCheater", 0.1f);
            }
            if (cheatCount % 10 == 0) // do not spam log too much
            {
                Debug.LogFormat("current speed = {0:0.0} hack, name = {1}, unit = {2}, count = {3}", speed,
                    m_Setup.m_PlayerName, m_Setup.desc.name, cheatCount);
            }
        }
        return true;
    }


    private void UpdateMaxVelocity()
    {
        // Converts km/h to m/s: a max_speed of 36 gives 36 * 1000 / 3600 = 10.
        float speed = m_Setup.desc.max_speed * 1000 / 3600;
        if ( GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed) )
        {
            speed += 10 / 3.6f; //10km/h = 2.778 m/s
        }
        // Promotion level and speed upgrade each add one percent per point: level 2 and upgrade 3
        // turn 10 into 10 * 1.05 = 10.5.
        speed = speed * (1 + m_Setup.promoteLevel * 0.01f + m_Setup.upgradeSpeed*0.01f);
        m_MaxVelocity = speed;
    }

    private void UpdateTurnSpeed()
    {
        m_TurnSpeed = m_Setup.desc.rotation_speed;
        // Each suspension level adds 5 degrees per second; the speed buff adds another 30.
        m_TurnSpeed += m_Setup.GetEquipLevel(EQUIP_TYPE.SUSPENSION) * 5;

        if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed))
        {
            m_TurnSpeed += 30;
        }
    }

    /// <summary>
    /// Runs on the server through Invoke from ValidateMove: closes the owning client's connection,
    /// then removes the tank from GameManager, unspawns it on the network and passes it to
    /// SpawnManager.
    /// </summary>
    void DisconnectCheater()
    {
        Debug.LogError("Disconnecting cheater for movement violations netId=" +this.netId+" ip="+
            GetComponent<NetworkIdentity>().connectionToClient.address + " playerName="+ m_Setup.m_PlayerName);
        GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
        GameManager.RemoveTank(this.gameObject);
        NetworkServer.UnSpawn(this.gameObject);
        SpawnManager.instance.UnSpawnObject(this.gameObject);
    }

    public override void OnStartServer()
    {
        // set the server side movement validation function
        GetComponent<NetworkTransform>().clientMoveCallback3D = ValidateMove;
    }

    private void Start()
    {
        // Captured once so every random pitch in EngineAudio stays within m_PitchRange of the
        // clip's starting pitch.
        m_OriginalPitch = m_MovementAudio.pitch;
    }

    public void SetMovementInput(float relativeSpeed)
    {
        m_MovementInput = relativeSpeed;
    }

    public float GetMovementInput()
    {
        return m_MovementInput;
    }

    public void SetTurnInput(float value)
    {
        m_TurnInput = value;
    }

    public float GetTurnInput()
    {
        return m_TurnInput;
    }

    /// <summary>
    /// Yaw in degrees from currentRotation to direction dir, mapped into -180..180 so the sign
    /// gives the turn side: a delta whose eulerAngles.y is 340 becomes -20.
    /// </summary>
    public static float GetRelativeAngleTo(Vector3 dir, Quaternion currentRotation)
    {
        Quaternion delta = Quaternion.LookRotation(dir) * Quaternion.Inverse(currentRotation);
        float targetAngle = delta.eulerAngles.y;
        if (targetAngle > 180)
            targetAngle -= 360;
        return targetAngle;
    }

    /// <summary>
    /// Reads the yaw of a relative rotation and turns it into a hull turn input and bound. Returns
    /// 1 to drive forward, or -1 when reversable and the target is more than 90 degrees off, in
    /// which case the hull turns its rear toward it: a yaw of 150 becomes -30 with -1 returned.
    /// </summary>
    public float RotateTo(Quaternion rotation, bool reversable)
    {
        float bReverse = 1.0f;

        float targetAngle = rotation.eulerAngles.y;
        if (targetAngle > 180)
            targetAngle -= 360;

        // hull can be rotated by 180 degrees (driver may decide to drive backwards)
        if (reversable)
        {
            if (targetAngle < -90 || targetAngle > 90)
            {
                // case A: targetAngle = 180 .. 360, change to -90 .. 90
                // case B: targetAngle = -180 .. -360, change to -90 .. 90
                if (targetAngle < -90)
                    targetAngle += 180;
                else
                    targetAngle -= 180;
                bReverse = -1.0f; // moving backwards later
            }
        }

        // Full input beyond 5 degrees, proportional inside: 2.5 degrees gives 0.5, so the turn
        // slows near the heading.
        if (targetAngle > 5)
            m_TurnInput = 1.0f;
        else if (targetAngle < -5)
            m_TurnInput = -1.0f;
        else
            m_TurnInput = targetAngle / 5.0f;

        m_TurnBound = targetAngle;
        return bReverse;
    }

    public bool isAimed
    {
        // Reads the field, which UpdateTurretRotation writes only in its target and no-target
        // branches.
        get { return Mathf.Abs(targetAngle) < 2.0f; }
    }

    /// <summary>
    /// Turns the turret toward an explicit gunner yaw if set, else the AI's target, else the hull's
    /// forward direction, at up to m_TurretSpeed degrees per second and never past the goal.
    /// </summary>
    void UpdateTurretRotation()
    {
        if (m_Setup==null || m_Setup.prefabSetup == null) return ;
        GameObject turret = m_Setup.prefabSetup.turretObject;
        if (turret == null) return;

        float targetAngle;

        // Here 1000 means no gunner angle; any other value is taken as an absolute world yaw.
        if (m_AI.gunnerTargetAngle != 1000)
        {
            Vector3 targetDir = Quaternion.Euler(0, m_AI.gunnerTargetAngle, 0) * Vector3.forward;
            targetAngle = GetRelativeAngleTo(targetDir, turret.transform.rotation);
        }
        else
        {
            GameObject target = m_AI.GetTarget();
            if (target != null)
            {
                Vector3 targetDir = target.transform.position - turret.transform.position;
                targetAngle = GetRelativeAngleTo(targetDir, turret.transform.rotation);
                this.targetAngle = targetAngle;
            }
            else
            {
                Vector3 targetDir = transform.rotation * new Vector3(0, 0, 1);
                targetAngle = GetRelativeAngleTo(targetDir, turret.transform.rotation);
                this.targetAngle = 360; // over 2 degress
            }
        }

        // Within 0.1 degrees the turret is left as it is.
        if ( Math.Abs(targetAngle) <= 0.1f ) return; 

        float turnInput;
        if (targetAngle > 5)
            turnInput = 1.0f;
        else if (targetAngle < -5)
            turnInput = -1.0f;
        else
            turnInput = targetAngle / 5.0f;

        float turnStep = turnInput * m_TurretSpeed * Time.deltaTime;
        // The step is clamped to the gap: at m_TurretSpeed 600 and a 0.02 s step, a 1.5 degree gap
        // gives input 0.3 and a 3.6 degree step, cut to 1.5.
        if (targetAngle < 0)
            turnStep = Mathf.Max(targetAngle, turnStep);
        else
            turnStep = Mathf.Min(targetAngle, turnStep);

		turret.transform.Rotate(0, turnStep, 0);

        // limited turret angle of tank types 
        if (m_Setup.desc.turret_angle != 0)
        {
            Vector3 angle = turret.transform.localEulerAngles;
            if (angle.y > 180)
                angle.y -= 360;
            angle.y = Mathf.Clamp(angle.y, -m_Setup.desc.turret_angle, m_Setup.desc.turret_angle);
            turret.transform.localEulerAngles = angle;
        }
    }



    private void EngineAudio()
    {
        // if there is no input (the tank is stationary)...
        if (Mathf.Abs(m_MovementInput) < 0.1f && Mathf.Abs(m_TurnInput) < 0.1f)
        {
            // ... and if the audio source is currently playing the driving clip...
            if (m_MovementAudio.clip == m_EngineDriving)
            {
                // ... change the clip to idling and play it.
                m_MovementAudio.clip = m_EngineIdling;
                m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                m_MovementAudio.Play();
            }
        }
        else
        {
            // otherwise if the clip being played is the idling clip...
            if (m_MovementAudio.clip == m_EngineIdling)
            {
                // ... change the clip to driving and play.
                m_MovementAudio.clip = m_EngineDriving;
                m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                m_MovementAudio.Play();
            }
        }
    }

    /// <summary>
    /// On the server with AI_Move set, path following and movement run here; on the local player's
    /// own tank its input is applied and engine audio updated; elsewhere only the turret is turned.
    /// </summary>
    private void FixedUpdate()
    {
        // Adjust the rigidbodies position and orientation in FixedUpdate.
        // Move the player based on this input over time, and turn.

        if (m_Health.IsAlive == false) return ;

        if (isServer && m_AI.AI_Move)
        {
            // A path needs at least two points before UpdatePath can follow it.
            if (path!=null && path.linePoints.Count > 1)
                UpdatePath();

            MoveToTarget();
            UpdateMovement();
            UpdateTurretRotation();
        }
        else if (isLocalPlayer)
        {
            UpdateMovement();
            UpdateTurretRotation();
            EngineAudio();
        }
        else
        {
            UpdateTurretRotation();
        }
    }

    public void UpdateMovement()
    {
        Move();
        Turn();
    }

    private void Move()
    {
        if (m_Setup.desc.max_speed != 0 && m_MovementInput != 0)
        {
            // Force is proportional to input, m_Speed and the tank's weight; any object other than
            // GameManager's own object gets a further factor of 1000.
            Vector3 forceToAdd = transform.forward * m_MovementInput * m_Speed * m_Setup.desc.weight;
            if (gameObject != GameManager.GetMyObject())
                forceToAdd *= 1000f; // because TankAI has unity like movment and power
            m_Rigidbody.AddForce(forceToAdd);
        }

        float maxVelocity = m_MaxVelocity;
        if (inSwamp)
            maxVelocity *= 0.5f;

        // Squared lengths are compared to skip a square root; a velocity over the cap keeps its
        // direction and is scaled to exactly the cap.
        float maxVelocitySqr = maxVelocity * maxVelocity;

        if (m_Rigidbody.velocity.sqrMagnitude > maxVelocitySqr)
            m_Rigidbody.velocity = m_Rigidbody.velocity.normalized * maxVelocity;

        if (animator != null)
        {
            animator.SetFloat("speed", m_Rigidbody.velocity.magnitude);

            // turn tank body at speed
            animator.SetFloat("rotation", m_TurnInput);
        }
    }

    private void Turn()
    {
        if (m_TurnSpeed == 0) return;

        // Example: input 1 at 90 degrees per second over a 0.02 s step gives 1.8 degrees; a bound
        // of 0.5 cuts it to 0.5.
        float turnStep = m_TurnInput * m_TurnSpeed * Time.deltaTime;

        if (m_TurnBound < 0)
            turnStep = Mathf.Max(m_TurnBound, turnStep);
        else
            turnStep = Mathf.Min(m_TurnBound, turnStep);

        // nothing to rotate
        if (turnStep == 0) return;

        Quaternion turnRotation = Quaternion.Euler(0f, turnStep, 0f);
        m_Rigidbody.MoveRotation(m_Rigidbody.rotation * turnRotation);
    }



    /// <summary>
    /// Zeroes motion and inputs and stops the dust trail; ReEnableParticles starts it again.
    /// </summary>
    public void SetDefaults()
    {
        m_Rigidbody.velocity = Vector3.zero;
        m_Rigidbody.angularVelocity = Vector3.zero;

        m_MovementInput = 0f;
        m_TurnInput = 0f;

        m_dustTrail.Clear();
        m_dustTrail.Stop();
    }

    public void ReEnableParticles()
    {
        m_dustTrail.Play();
    }

    public void Disable()
    {
        // Freezes every position axis as well as rotation; Enable releases the position axes only.
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation |
                                    RigidbodyConstraints.FreezePositionX |
                                    RigidbodyConstraints.FreezePositionY |
                                    RigidbodyConstraints.FreezePositionZ;
        m_AI.ShowAimed(false);
    }

    public void Enable()
    {
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    }

    /// <summary>
    /// Rebuilds movement state from the setup description. A max_speed of 0 makes a frozen,
    /// kinematic, sleeping body with sendInterval 0; otherwise the body can move and syncs every
    /// 0.5 / 7, about 0.071 s. Rates are recomputed and the speed-check history emptied so older
    /// positions don't count against the new state.
    /// </summary>
    public void Reset()
    {
        if (m_Setup.desc.max_speed == 0)
        {
            // make isStatic
            m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            m_Rigidbody.isKinematic = true;
            m_Rigidbody.Sleep();
            GetComponent<NetworkTransform>().sendInterval = 0.0f; // no need to sync
        }
        else
        {
            Enable();
            m_Rigidbody.isKinematic = false;
            GetComponent<NetworkTransform>().sendInterval = 0.5f / 7f; // sync 14 times a second
        }

        UpdateMaxVelocity();
        UpdateTurnSpeed();

        m_TurretSpeed = m_Setup.desc.turret_speed;
        // Each turret equipment level adds 5 degrees per second.
        m_TurretSpeed += m_Setup.GetEquipLevel(EQUIP_TYPE.TURRET) * 5;

        lastPositions.Clear();
        lastPositionTimes.Clear();
    }

    private void OnBufAdd(int bufId)
    {
        // The speed buff affects both the velocity cap and the turn rate, so both are recomputed.
        UpdateMaxVelocity();
        UpdateTurnSpeed();
    }

    private void OnBufRemove(int bufId)
    {
        UpdateMaxVelocity();
        UpdateTurnSpeed();
    }

    // TankSetup sends this after each stat upgrade; the speed upgrade raises the cap.
    private void OnUpgrade()
    {
        UpdateMaxVelocity();
    }

    /// <summary>
    /// Sets inputs from targetPosition while isMoving. Heading is updated only when more than one
    /// unit away, so within that radius the hull keeps its last turn input and bound, and RotateTo
    /// is called with reversable false.
    /// </summary>
    void MoveToTarget()
    {
        if (isMoving)
        {
            // turn to target
            Vector3 dir = targetPosition - transform.position ;
            if (dir.sqrMagnitude > 1.0f)
            {
                Quaternion delta = Quaternion.LookRotation(dir) * Quaternion.Inverse(m_Rigidbody.rotation);
                RotateTo(delta, false);
            }
            
            // move towards target
            // helps smoothly stop the tank: full input beyond 1 unit, less within it (as the heading above)
            float movement = 0;
            if (dir.sqrMagnitude > 0)
            {
                // Input is the squared distance capped at 1: 0.5 units away gives 0.25.
                movement = dir.sqrMagnitude / 1.0f;
                movement = Mathf.Max( Mathf.Min(movement, 1.0f), 0.0f);
            }

            SetMovementInput(movement);
        }
        else // if not moving, stop the tank!
        {
            SetMovementInput(0);
            SetTurnInput(0);
        }
    }

    public bool isAIPath { get { return AIPath; } }

    public bool hasPath
    {
        get
        {
            return (path != null);
        }
    }

    /// <summary>
    /// Destroys the drawn path line and stops movement; targetPosition is left as is but ignored
    /// while isMoving is false.
    /// </summary>
    public void ClearPath()
    {
        if ( path != null)
        {
            path.DestroyLine();
            path = null;
        }

        isMoving = false;
    }

    public void SetPath( PathLine newPath, bool isAI)
    {
        currentPathDistance = 0;
        // The old path is destroyed before the new one is stored, and progress restarts at zero.
        ClearPath();
        path = newPath;
        AIPath = isAI;
    }

    public void SetTargetTo(Vector3 position)
    {
        targetPosition = position;
        isMoving = true;
    }

    /// <summary>
    /// Chases a point 3 units further along the path than the progress mark, retargeting
    /// MoveToTarget on each physics step.
    /// </summary>
    private void UpdatePath()
    {
        // look-up point ahead (straight line distance)
        const float distanceAheadFromTank = 3.0f;

        // tank rigid body
        Rigidbody rBody = GetComponent<Rigidbody>();
        Vector3 pointOnPathAhead = path.GetPoint(currentPathDistance + distanceAheadFromTank);
        // Height is flattened so only ground-plane distance counts.
        pointOnPathAhead.y = 0;
        Vector3 dir = pointOnPathAhead - rBody.position;

        float shortestDistanceToPoint = dir.magnitude;

        // path ended?
        if (path.line.GetLength() - currentPathDistance < ARRIVED_DISTANCE)
        {
            // Ends once less than 0.3 units of line remain past the progress mark; MoveToTarget
            // then zeroes the inputs.
            path.DestroyLine();
            path = null;
            isMoving = false;
        }
        else
        {
            SetTargetTo(pointOnPathAhead);
            //set our new path distance.
            if (shortestDistanceToPoint < distanceAheadFromTank)
                currentPathDistance += distanceAheadFromTank - shortestDistanceToPoint;
        }
    }


    // {{ chnage speed if move to another area
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Swamp"))
            inSwamp = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Swamp"))
            inSwamp = false;
    }
    // }}

    float GetVolumeOf(Vector3 v)
    {
        return v.x * v.y * v.z;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Damage is exchanged on the server only, between this tank and a Player-tagged object.
        if (collision.gameObject.CompareTag("Player")  && isServer )
        {
            // Damage to me
            if (collisionTime + 1.0f < Time.time)
            {
                collisionTime = Time.time;
                // Both tanks get the contact, so the other's own message must not damage both again.
                collision.gameObject.GetComponent<TankMovement>().collisionTime = Time.time;
                float myWeight = m_Setup.desc.weight;
                float otherWeight = collision.gameObject.GetComponent<TankSetup>().desc.weight;
                float totalWeight = myWeight + otherWeight;
                // Example: weights 20 and 30 at relative speed 10 give 10 * 50 = 500, limited to
                // min(500, 2.5) = 2.5.
                float collisionDamage = collision.relativeVelocity.magnitude * totalWeight;
                
                // avoid incorrect too big weight
                float limitDamage = Mathf.Min(500f, 0.005f * collisionDamage);
                // Each side takes a share in proportion to the other's weight: the 20 weight tank
                // takes 2.5 * 30 / 50 = 1.5, the 30 weight tank 1.0.
                float damage = limitDamage * otherWeight / (myWeight + otherWeight);
                
                m_Health.Damage(collision.gameObject, damage);

                // Damage other
                float otherDamage = limitDamage * myWeight / (myWeight + otherWeight);
                collision.gameObject.GetComponent<TankHealth>().Damage(this.gameObject, otherDamage);
            }
        }
    }
}
