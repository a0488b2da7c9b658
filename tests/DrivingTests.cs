/*
 * Exercises tank driving on the server under a stepped engine: stick input turns and drives the
 * hull within a speed cap, ground and buffs change that cap, collisions hurt both tanks, and a
 * remote client's reported moves are checked against its cap. Tests start single play through
 * Begin or Start, advance time with Run or EngineHost.Step, and read peak speed from Speedometer.
 * Moves keeps the reported position and the last tick count in fields, so successive calls within
 * one test continue one path of client moves rather than starting over.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The highest speed a tank's own FixedUpdate leaves it (read after TankMovement's).
public class Speedometer : MonoBehaviour
{
	/// <summary>
	/// Only ever grows, so a test sets it back to 0 to measure a new phase on its own.
	/// </summary>
	public float max;
	void FixedUpdate() { max = Mathf.Max(max, GetComponent<Rigidbody>().velocity.magnitude); }
}

public class DrivingTests : Play
{
	/// <summary>
	/// 40 km/h in metres per second, about 11.11 m/s, the cap the unit 101 tank is expected to
	/// reach.
	/// </summary>
	const float Scout = 40 / 3.6f;
	NetworkConnection client;
	/// <summary>
	/// Client position built up across Moves calls; each honest move adds to it the distance
	/// covered since the previous one.
	/// </summary>
	Vector3 reported;
	/// <summary>
	/// Tick count of the previous move, set when the test object is created, so the first honest
	/// move covers all real time since then.
	/// </summary>
	int last = System.Environment.TickCount;

	// Single play with no opponents spawned, so nothing else touches the tanks.
	void Begin()
	{
		Start(101);
		// With the spawner off no AI tanks appear, so only the test's own tanks exist.
		scene.aiSpawner.gameObject.SetActive(false);
	}

	GameObject AddClient(int unitId)
	{
		client = new NetworkConnection { connectionId = 5, address = "10.0.0.5" };
		// Set before Join, because the joining tank's unit is taken from this value.
		Global.userData.lastUnitId = unitId;
		return Join(client);
	}

	// The stick held towards a world heading, as the player's joystick turns it into the hull's input.
	void Stick(Quaternion heading, float seconds)
	{
		TankMovement move = MyTank.GetComponent<TankMovement>();
		// One engine step per 0.02 s, so 2 seconds is 100 steps.
		for (float t = 0; t < seconds; t += 0.02f)
		{
			// The target heading relative to the hull is recomputed on every step, so the input
			// eases off as the hull comes round.
			move.SetMovementInput(move.RotateTo(heading * Quaternion.Inverse(MyTank.transform.rotation), true));
			EngineHost.Step();
		}
	}

	/// <summary>
	/// The wanted direction is flattened to the ground; a dot above 0.9998 means within about 1.1
	/// degrees.
	/// </summary>
	static bool Facing(Transform t, Vector3 dir) { dir.y = 0; return Vector3.Dot(t.forward, dir.normalized) > 0.9998f; }

	[Fact]
	public void StickDrivesAndTurnsWithinTheCapAndTheTurretFollows()
	{
		Begin();
		Run(1);
		TankMovement move = MyTank.GetComponent<TankMovement>();
		Speedometer meter = MyTank.AddComponent<Speedometer>();
		Transform turret = MyTank.GetComponent<TankSetup>().prefabSetup.turretObject.transform;
		Vector3 start = MyTank.transform.position;
		Quaternion heading = MyTank.transform.rotation * Quaternion.Euler(0, 60, 0);
		Stick(heading, 2);
		Assert.True(Facing(MyTank.transform, heading * Vector3.forward));
		Assert.True(Vector3.Dot(MyTank.transform.position - start, MyTank.transform.forward) > 5);
		// Peak speed must equal the cap to two decimals: reaching it and never passing it.
		Assert.Equal(Scout, meter.max, 2);
		Assert.Equal(move.m_EngineDriving, move.m_MovementAudio.clip);

		// With the stick straight behind, the tank reverses along its heading instead of turning
		// round, as the two asserts below check.
		Stick(heading * Quaternion.Euler(0, 180, 0), 1);
		Assert.True(Vector3.Dot(MyTank.GetComponent<Rigidbody>().velocity, MyTank.transform.forward) < -5);
		Assert.True(Facing(MyTank.transform, heading * Vector3.forward));
		move.SetMovementInput(0);
		move.SetTurnInput(0);
		GameObject target = AddClient(101);
		// A unit 101 tank 15 m to the right gives the turret a target across the hull.
		target.transform.position = MyTank.transform.position + MyTank.transform.right * 15;
		MyTank.GetComponent<TankAI>().setTarget(target);
		Run(1.5f);
		Assert.Equal(move.m_EngineIdling, move.m_MovementAudio.clip);
		Assert.True(Facing(turret, target.transform.position - turret.position));
		target.GetComponent<TankHealth>().m_CurrentHealth = 0;
		// Once the target is dead, the turret turns back to the hull's forward within 2.5 s.
		Run(2.5f);
		Assert.True(Facing(turret, MyTank.transform.forward));
		NoErrors();
	}

	[Fact]
	public void SwampHalvesTheCapBuffsRaiseItAndDeadOrDisabledTanksStay()
	{
		Begin();
		Run(1);
		GameObject tank = MyTank;
		Speedometer meter = tank.AddComponent<Speedometer>();
		tank.GetComponent<TankMovement>().SetMovementInput(1);
		tank.transform.position = new Vector3(40, 0, 40);
		Run(0.1f);
		// The 0.1 s settles the tank on the new ground; the reset keeps earlier speed out of the
		// measurement.
		meter.max = 0;
		Run(1);
		Assert.Equal(Scout / 2, meter.max, 2);

		tank.transform.position = Vector3.zero;
		TankSetup setup = tank.GetComponent<TankSetup>();
		setup.promoteLevel = 2;
		setup.upgradeSpeed = 3;
		tank.GetComponent<TankBuf>().AddBuf((int)TankBuf.Buf.speed, 20);
		Run(1);
		// Worked: 50 km/h is 13.89 m/s, times 1.05 is about 14.58 m/s.
		Assert.Equal((40 + 10) / 3.6f * 1.05f, meter.max, 2);

		GameManager.m_Tanks.First(t => t.m_Instance == tank).DisableControl();
		Run(0.1f);
		Vector3 stopped = tank.transform.position;
		Run(1);
		Assert.Equal(stopped, tank.transform.position);
		tank.GetComponent<TankMovement>().Enable();
		// Movement is turned on again but the tank is dead, and it still must not move.
		tank.GetComponent<TankHealth>().m_CurrentHealth = 0;
		Run(1);
		Assert.Equal(stopped, tank.transform.position);
	}

	[Fact]
	public void TanksMeetingBothTakeDamageByRelativeSpeedAndWeightOnceASecond()
	{
		Begin();
		GameObject other = AddClient(301);
		Run(1);
		TankHealth mine = MyTank.GetComponent<TankHealth>(), its = other.GetComponent<TankHealth>();
		// Both spawn times are pushed into the past so neither tank is still invincible after
		// spawning.
		MyTank.GetComponent<TankSetup>().spawnServerTime = other.GetComponent<TankSetup>().spawnServerTime = -10;
		MyTank.GetComponent<TankMovement>().SetMovementInput(1);
		float[] lost = new float[3];
		for (int i = 0; i < 3; i++)
		{
			// Each round puts my tank 8 m behind the other along my forward, driving into it.
			MyTank.transform.position = other.transform.position - MyTank.transform.forward * 8;
			float before = mine.m_CurrentHealth, itsBefore = its.m_CurrentHealth, speed = 0;
			for (float t = 0; t < 0.6f; t += 0.02f)
			{
				EngineHost.Step();
				// Speed is taken at the first step where my health drops, the moment of the hit.
				if (speed == 0 && mine.m_CurrentHealth < before)
					speed = MyTank.GetComponent<Rigidbody>().velocity.magnitude;
			}
			lost[i] = before - mine.m_CurrentHealth;
			// Weights 15 (mine) and 35: 0.005 * speed * 50, the lighter taking 35/50 of it.
			Assert.Equal(0.005f * speed * 35, lost[i], 3);
			Assert.Equal(0.005f * speed * 15, itsBefore - its.m_CurrentHealth, 3);
		}
		// Rounds last 0.6 s, so the second hit comes within a second of the first and does
		// nothing, while the third comes after it.
		Assert.True(lost[0] > 0 && lost[1] == 0 && lost[2] > 0);
	}

	// A remote client's moves, 5 real ms apart at the cap, or 1 ms apart and 1 m each (a cheat);
	// gives the velocity the server leaves the last one.
	float Moves(TankMovement move, int count, bool honest)
	{
		// The server's check for a client's 3D move; it takes position, velocity and rotation by
		// ref and may change the velocity.
		var moveCheck = move.GetComponent<NetworkTransform>().clientMoveCallback3D;
		Vector3 velocity = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		for (int i = 0; i < count; i++)
		{
			// Real time has to pass because each move's distance is based on the tick count.
			Thread.Sleep(honest ? 5 : 1);
			int now = System.Environment.TickCount;
			// Honest: cap speed times elapsed ms. Cheat: 1 m in about 1 ms, far above any cap.
			reported += Vector3.forward * (honest ? Scout * 0.001f * (now - last) : 1);
			last = now;
			velocity = Vector3.forward * (honest ? Scout : 30);
			moveCheck(ref reported, ref velocity, ref rotation);
		}
		return velocity.magnitude;
	}

	[Fact]
	public void ClientFasterThanItsCapIsCutThenDisconnected()
	{
		Start(101);
		TankMovement move = AddClient(101).GetComponent<TankMovement>();
		Assert.Equal(Scout, Moves(move, 12, true), 3);
		// The first 133 cheating moves have their velocity cut but leave the client connected; the
		// one made after them disconnects it.
		Assert.Equal(Scout + 2.16f, Moves(move, 133, false), 3);
		Run(0.2f);
		Assert.True(client.isConnected);
		Moves(move, 1, false);
		Run(0.2f);
		Assert.False(client.isConnected);
		Assert.False(move.gameObject.activeSelf);
		Assert.DoesNotContain(GameManager.m_Tanks, t => t.m_Instance == move.gameObject);
		// A move arriving for the removed tank must not throw, which NoErrors checks.
		Moves(move, 1, false);							// the steady run goes on past the disconnect
		Run(0.2f);
		NoErrors();
	}

	[Fact]
	public void ViolationCountRestartsAfterThreeQuietSeconds()
	{
		Start(101);
		TankMovement move = AddClient(101).GetComponent<TankMovement>();
		Moves(move, 110, false);
		Run(3.1f);
		// 210 cheating moves in all, more than the 134 that disconnect, yet the client stays
		// connected because the 3.1 s quiet gap restarted the count.
		Moves(move, 100, false);
		Run(0.2f);
		Assert.True(client.isConnected);
	}
}
