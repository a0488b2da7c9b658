// Stand-in for the Unity engine: colliders, rigidbodies, queries and contact messages on a flat world at y = 0, and UnityEngine.AI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
		public Vector3 velocity, angularVelocity;
		public RigidbodyConstraints constraints;
		[NonSerialized] Vector3 dv;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			dv += mode == ForceMode.Force ? force * (Time.fixedDeltaTime / mass) : mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime
				: mode == ForceMode.Impulse ? force / mass : force;
		}
		/// <summary>
		/// Sets the position at once; Unity's MovePosition moves the body during the next physics
		/// step instead.
		/// </summary>
		public void MovePosition(Vector3 p) { position = p; }
		public void MoveRotation(Quaternion q) { rotation = q; }
		public void Sleep() { velocity = angularVelocity = dv = Vector3.zero; }
		/// <summary>
		/// Does nothing here, while Unity wakes a sleeping body; this stub keeps no sleep state for
		/// it to change.
		/// </summary>
		public void WakeUp() { }
		internal void Step(float dt)
		{
			var v = velocity + dv;
			dv = Vector3.zero;
			if (isKinematic) return;
			v *= Math.Max(0, 1 - drag * dt);
			var p = position;
			// Gravity acts only above y = 0, and positions are clamped to that floor, where Unity
			// has no ground plane of its own.
			if (useGravity && p.y > 0) v += Physics.gravity * dt;
			var c = constraints;
			for (int i = 0; i < 3; i++) if (((int)c & 2 << i) != 0) v[i] = 0;
			p += v * dt;
			if (p.y < 0) { p.y = 0; if (v.y < 0) v.y = 0; }
			velocity = v;
			if (v.sqrMagnitude > 0 || position.y < 0) position = p;
			if (angularVelocity.y != 0 && (c & RigidbodyConstraints.FreezeRotationY) == 0)
				rotation = Quaternion.AngleAxis(angularVelocity.y * dt * Mathf.Rad2Deg, Vector3.up) * rotation;
		}
	}

	// Only BoxColliders take part in queries and contacts.
	public class Collider : Behaviour
	{
		public bool isTrigger;
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		internal bool Live => enabled && !destroyed && go.activeInHierarchy && this is BoxCollider;
	}

	// An oriented box from the transform's position, rotation and scale.
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal Vector3 H { get { var s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
		internal Vector3 C => transform.TransformPoint(center);
		internal float R => H.magnitude;
		Vector3 L(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - C);
		internal bool Contains(Vector3 p) { Vector3 l = L(p), h = H; return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y && Math.Abs(l.z) <= h.z; }
		internal Vector3 Closest(Vector3 p)
		{
			Vector3 l = L(p), h = H;
			for (int i = 0; i < 3; i++) l[i] = Mathf.Clamp(l[i], -h[i], h[i]);
			return C + transform.rotation * l;
		}
		internal bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			var q = Quaternion.Inverse(transform.rotation);
			Vector3 lo = q * (o - C), ld = q * d, h = H;
			float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
			int axis = 0; float sign = -1;
			t = 0; n = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > h[i]) return false; continue; }
				float a = (-h[i] - lo[i]) / ld[i], b = (h[i] - lo[i]) / ld[i], s = -1;
				if (a > b) { float x = a; a = b; b = x; s = 1; }
				if (a > t0) { t0 = a; axis = i; sign = s; }
				t1 = Math.Min(t1, b);
			}
			if (t0 > t1 || t0 < 0) return false;
			var ln = Vector3.zero; ln[axis] = sign;
			t = t0; n = transform.rotation * ln;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
		public Transform transform => collider == null ? null : collider.transform;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
		public Transform transform => gameObject.transform;
	}

	public static class Physics
	{
		public const int AllLayers = -1, DefaultRaycastLayers = -5, IgnoreRaycastLayer = 4;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static Dictionary<(Collider, Collider), bool> pairs = new Dictionary<(Collider, Collider), bool>();

		static IEnumerable<BoxCollider> Live(int mask) => EngineHost.comps.OfType<BoxCollider>().Where(c => c.Live && (mask & (1 << c.gameObject.layer)) != 0);
		// Triggers are included, as Unity's default.
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
			=> Live(layerMask).Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Linecast(start, end, out h, layerMask); }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			var d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
		}
		// The nearest hit; triggers and colliders that contain the start are ignored.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			if (direction.sqrMagnitude == 0) return false;
			direction = direction.normalized;
			bool any = false;
			foreach (var c in Live(layerMask))
			{
				if (!c.isTrigger && !c.Contains(origin) && c.Ray(origin, direction, out float t, out Vector3 n) && t <= maxDistance)
				{
					maxDistance = t; any = true;
					hitInfo = new RaycastHit { point = origin + direction * t, distance = t, normal = n, collider = c };
				}
			}
			return any;
		}

		/// <summary>
		/// Boxes are tested as upright prisms, using the vertical gap and the horizontal
		/// projections of each box's right and forward axes, so pitch and roll are ignored, unlike
		/// Unity's full collision shapes.
		/// </summary>
		static bool Overlap(BoxCollider x, BoxCollider y)
		{
			float r = x.R + y.R;
			if ((x.C - y.C).sqrMagnitude > r * r) return false;
			Vector3 ca = x.C, cb = y.C, ha = x.H, hb = y.H, d = cb - ca;
			if (Math.Abs(d.y) > ha.y + hb.y) return false;
			Quaternion ra = x.transform.rotation, rb = y.transform.rotation;
			Vector3[] ax = { ra * Vector3.right, ra * Vector3.forward, rb * Vector3.right, rb * Vector3.forward };
			foreach (var v in ax)
			{
				var n = new Vector3(v.x, 0, v.z).normalized;
				if (n == Vector3.zero) continue;
				float pa = ha.x * Math.Abs(Vector3.Dot(ax[0], n)) + ha.z * Math.Abs(Vector3.Dot(ax[1], n));
				float pb = hb.x * Math.Abs(Vector3.Dot(ax[2], n)) + hb.z * Math.Abs(Vector3.Dot(ax[3], n));
				if (Math.Abs(Vector3.Dot(d, n)) > pa + pb) return false;
			}
			return true;
		}

		// After FixedUpdate: integrate the bodies, then send enter/exit messages for overlaps that began or ended.
		internal static void Step()
		{
			var all = EngineHost.comps.ToArray();
			foreach (var rb in all.OfType<Rigidbody>()) if (!rb.destroyed && rb.gameObject.activeInHierarchy) rb.Step(Time.fixedDeltaTime);
			var cs = all.OfType<BoxCollider>().Where(c => c.Live).ToArray();
			var rbs = cs.Select(c => c.attachedRigidbody).ToArray();
			var now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < cs.Length; i++)
				for (int j = i + 1; j < cs.Length; j++)
					if (rbs[i] != rbs[j] && Overlap(cs[i], cs[j])) now[(cs[i], cs[j])] = cs[i].isTrigger || cs[j].isTrigger;
			var old = pairs;
			pairs = now;
			// Only enter and exit messages are sent, where Unity also sends the Stay ones every
			// step, and overlapping bodies are never pushed apart.
			foreach (var kv in now) if (!old.ContainsKey(kv.Key)) Contact(kv.Key.Item1, kv.Key.Item2, kv.Value, true);
			foreach (var kv in old) if (!now.ContainsKey(kv.Key)) Contact(kv.Key.Item1, kv.Key.Item2, kv.Value, false);
		}
		// A collider switched off leaves its contacts, so switched on again it touches anew.
		internal static void Forget(GameObject g)
		{
			foreach (var k in pairs.Keys.Where(k => k.Item1.gameObject == g || k.Item2.gameObject == g).ToList()) pairs.Remove(k);
		}
		static void Contact(Collider a, Collider b, bool trigger, bool enter)
		{
			if (trigger) { Tell(a, enter ? "OnTriggerEnter" : "OnTriggerExit", b); Tell(b, enter ? "OnTriggerEnter" : "OnTriggerExit", a); }
			else { Tell(a, enter ? "OnCollisionEnter" : "OnCollisionExit", Hit(a, b)); Tell(b, enter ? "OnCollisionEnter" : "OnCollisionExit", Hit(b, a)); }
		}
		static Collision Hit(Collider me, Collider other)
		{
			Rigidbody rm = me.attachedRigidbody, ro = other.attachedRigidbody;
			return new Collision { collider = other, rigidbody = ro, relativeVelocity = (rm != null ? rm.velocity : Vector3.zero) - (ro != null ? ro.velocity : Vector3.zero) };
		}
		// To the collider's object, and to its body's object when that is another one.
		static void Tell(Collider c, string message, object arg)
		{
			if (c.destroyed) return;
			c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			var rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
	public struct NavMeshHit { public Vector3 position, normal; public float distance; public bool hit; }
	public sealed class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
		public void ClearCorners() { corners = new Vector3[0]; }
	}
	// The whole plane y = 0 is walkable.
	public static class NavMesh
	{
		public const int AllAreas = -1;
		/// <summary>
		/// Always succeeds and ignores maxDistance and areaMask, where Unity returns false when no
		/// navmesh lies within maxDistance.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z), normal = Vector3.up, distance = Math.Abs(sourcePosition.y), hit = true };
			return true;
		}
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			// A straight two-corner path whatever lies in the way; Unity's path bends around
			// unwalkable areas.
			path.corners = new[] { new Vector3(sourcePosition.x, 0, sourcePosition.z), new Vector3(targetPosition.x, 0, targetPosition.z) };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
}
