// Stand-in for the Unity engine: objects, components, transforms, lifecycle, coroutines, invokes, time, logs and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Advertisements;
using UnityEngine.Networking;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		[NonSerialized] internal bool destroyed;
		readonly int id = ++lastId;
		static int lastId;
		string m_Name = "";
		public virtual string name { get => m_Name; set => m_Name = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		public static T Instantiate<T>(T original) where T : Object => Clone(original, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
			=> Clone(original, g => { g.transform.position = position; g.transform.rotation = rotation; });
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
			=> Clone(original, g => g.transform.SetParent(parent, worldPositionStays));
		// Clones the whole hierarchy; references inside it are re-pointed to the clone. Awake/OnEnable run only if the clone is active.
		static T Clone<T>(T original, Action<GameObject> place) where T : Object
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Only GameObjects and Components can be cloned here; Unity's Instantiate also copies
			// other Objects such as ScriptableObjects.
			if (src == null) throw new ArgumentException("Instantiate needs a live GameObject or Component");
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, null, map);
			root.name = src.name + "(Clone)";
			foreach (var kv in map) if (kv.Key is Component c) Serial.CopyFields(c, kv.Value, map, 0);
			place?.Invoke(root);
			if (root.activeInHierarchy) EngineHost.Activate(root);
			return (T)map[original];
		}
		static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s, parent);
			map[s] = g;
			map[s.transform] = g.transform;
			foreach (var c in s.comps.Skip(1)) { var n = (Component)Activator.CreateInstance(c.GetType(), true); g.Attach(n); map[c] = n; }
			foreach (var t in s.transform.children) CloneTree(t.go, g.transform, map);
			return g;
		}
		/// <summary>
		/// Destruction is done at once here, calling OnDisable and OnDestroy before this returns;
		/// Unity's Destroy waits until the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj) => EngineHost.Kill(obj);
		// Components of active objects only.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var live = EngineHost.objects.Where(g => g.activeInHierarchy).ToList();
			return live.Cast<Object>().Concat(live.SelectMany(g => g.comps)).OfType<T>().ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> comps = new List<Component>();
		internal bool self = true, clone;
		public int layer;
		/// <summary>
		/// Any string is taken as a tag here, whereas Unity throws when a tag not defined in the
		/// project is assigned.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform => (Transform)comps[0];
		public bool activeSelf => self;
		public bool activeInHierarchy => self && !destroyed && (transform.p == null || transform.p.go.activeInHierarchy);

		// With typeof(RectTransform) among the types, the object gets a RectTransform.
		public GameObject(string name = "New Game Object", params Type[] components)
		{
			this.name = name;
			Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			EngineHost.objects.Add(this);
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(GameObject s, Transform parent)
		{
			name = s.name; tag = s.tag; layer = s.layer; self = s.self; clone = true;
			var t = (Transform)Activator.CreateInstance(s.transform.GetType(), true);
			Attach(t);
			if (parent != null) { t.p = parent; parent.children.Add(t); }
			EngineHost.objects.Add(this);
		}
		internal void Attach(Component c) { c.go = this; comps.Add(c); EngineHost.comps.Add(c); }

		public void SetActive(bool value)
		{
			if (self == value || destroyed) return;
			bool was = activeInHierarchy;
			self = value;
			Changed(was);
		}
		internal void Changed(bool was)
		{
			bool now = activeInHierarchy;
			if (now && !was) EngineHost.Activate(this);
			else if (was && !now) EngineHost.Deactivate(this);
		}
		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		// On an object active in the hierarchy Awake and OnEnable run at once.
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform)) Rect();
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.Require(this);
			Attach(c);
			if (activeInHierarchy) EngineHost.Wake(c, true);
			return c;
		}
		// Swaps the plain Transform for a RectTransform, keeping place, parent and children.
		internal void Rect()
		{
			var t = transform;
			if (t is RectTransform) return;
			var r = new RectTransform { go = this, p = t.p, children = t.children, lp = t.lp, lr = t.lr, ls = t.ls, awoken = t.awoken };
			foreach (var ch in r.children) ch.p = r;
			if (t.p != null) t.p.children[t.p.children.IndexOf(t)] = r;
			comps[0] = r;
			EngineHost.comps[EngineHost.comps.IndexOf(t)] = r;
			t.destroyed = true;
		}

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default(T); }
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
		void Collect<T>(List<T> l, bool all)
		{
			if (!all && !activeInHierarchy) return;
			l.AddRange(comps.OfType<T>());
			foreach (var t in transform.children) t.go.Collect(l, all);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.p) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}

		// Every MonoBehaviour of the object with a method of that name (public or private, 0 or 1 parameter).
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!EngineHost.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			foreach (var t in GetComponentsInChildren<Transform>(true)) any |= EngineHost.Send(t.go, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }
		public bool CompareTag(string t) => go.tag == t;
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);
		// The RequireComponent of the engine's own types: RectTransform for UI, NetworkIdentity for networking.
		internal virtual void Require(GameObject g) { }
		internal virtual void Awoke() { }
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform p;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;

		public Transform parent { get => p; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			bool was = go.activeInHierarchy;
			Vector3 wp = position;
			Quaternion wr = rotation;
			p?.children.Remove(this);
			p = parent;
			parent?.children.Add(this);
			if (worldPositionStays) { position = wp; rotation = wr; }
			go.Changed(was);
		}
		// A path of child names separated by '/'; inactive children count.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var n in path.Split('/')) if ((t = t.children.FirstOrDefault(c => c.name == n)) == null) return null;
			return t;
		}
		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position { get => p == null ? lp : p.TransformPoint(lp); set => lp = p == null ? value : p.InverseTransformPoint(value); }
		public Quaternion rotation { get => p == null ? lr : p.rotation * lr; set => lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		// In local space, as Unity's default Space.Self.
		public void Rotate(float xAngle, float yAngle, float zAngle) { lr = lr * Quaternion.Euler(xAngle, yAngle, zAngle); }
		public Vector3 TransformPoint(Vector3 v) => position + rotation * Vector3.Scale(lossyScale, v);
		public Vector3 InverseTransformPoint(Vector3 v)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (v - position), s = lossyScale;
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta, anchoredPosition;
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (awoken && go.activeInHierarchy) EngineHost.Msg(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool started;
		// Runs to its first yield at once; stopped when the object is deactivated or destroyed.
		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCo(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineHost.cos) if (c.owner == this && c.root == routine) c.done = true; }
		public void StopAllCoroutines() => EngineHost.StopAll(this);
		// Invokes go on while the object is inactive, and end when it is destroyed.
		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1);
		public void InvokeRepeating(string methodName, float time, float repeatRate)
			=> EngineHost.invs.Add(new EngineHost.Inv { owner = this, name = methodName, next = Time.time + time, rate = repeatRate });
		public void CancelInvoke(string methodName = null) { foreach (var i in Invokes(methodName)) i.dead = true; }
		public bool IsInvoking(string methodName = null) => Invokes(methodName).Any();
		IEnumerable<EngineHost.Inv> Invokes(string n) => EngineHost.invs.Where(i => i.owner == this && !i.dead && (n == null || i.name == n));
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		internal float until;
		internal int frame;
	}
	// Only a duration: one instance may be yielded by many coroutines, many times.
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

	public static class Time
	{
		/// <summary>
		/// Time is the frame count times 0.02 s, so it moves only when EngineHost.Step runs and
		/// ignores any time scale, unlike Unity's, which follows real elapsed time scaled by
		/// Time.timeScale.
		/// </summary>
		public static float time => (float)(EngineHost.frame * 0.02);
		/// <summary>
		/// deltaTime is always 0.02 here, where Unity measures each frame's real duration.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static float fixedDeltaTime => 0.02f;
		public static int frameCount => EngineHost.frame;
	}

	public static class Debug
	{
		/// <summary>
		/// Lines go to standard output, with warnings and errors told apart only by a text prefix,
		/// unlike Unity's console log.
		/// </summary>
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Log("WARNING " + message);
		public static void LogError(object message) => Log("ERROR " + message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		// Reads Resources/<path>.json or .txt beside the running program; null when missing.
		public static T Load<T>(string path) where T : Object
		{
			// Types other than TextAsset and its base types give null here, whereas Unity's
			// Resources.Load also loads prefabs, textures, audio and other assets.
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (var ext in new[] { ".json", ".txt" })
			{
				string f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
				if (File.Exists(f)) return (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
			}
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
	public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	// Copies fields the way Unity's serialization does when it clones: game scripts' public or [SerializeField] fields of
	// serializable types (references into the clone re-pointed, lists and [Serializable] classes copied deeply); others keep their initial value.
	static class Serial
	{
		static readonly Assembly stub = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
		static readonly object Skip = new object();
		static FieldInfo[] Fields(Type t)
		{
			if (cache.TryGetValue(t, out var fs)) return fs;
			var l = new List<FieldInfo>();
			for (var x = t; x != null && x != typeof(object); x = x.BaseType)
				l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f =>
					(f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (x.Assembly == stub || f.IsPublic || f.IsDefined(typeof(SerializeField)))));
			return cache[t] = l.ToArray();
		}
		static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType && t.Assembly == stub;
		static bool UserClass(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != stub && !t.IsArray && !t.IsAbstract
			&& !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		static bool Ok(Type t) => Plain(t) || typeof(Object).IsAssignableFrom(t) || UserClass(t);
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Fields(src.GetType()))
			{
				var v = Copy(f.GetValue(src), f.FieldType, map, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}
		static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (Plain(t)) return v;
			if (typeof(Object).IsAssignableFrom(t)) return v is Object o && map.TryGetValue(o, out var m) ? m : v;
			if (depth > 7) return Skip;
			if (t.IsArray && Ok(t.GetElementType()))
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a == null ? 0 : a.Length);
				for (int i = 0; i < n.Length; i++) n.SetValue(Copy(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Ok(t.GetGenericArguments()[0]))
			{
				var n = (IList)Activator.CreateInstance(t);
				if (v != null) foreach (var e in (IList)v) n.Add(Copy(e, t.GetGenericArguments()[0], map, depth + 1));
				return n;
			}
			if (!UserClass(t)) return Skip;
			var c = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			if (v != null) CopyFields(v, c, map, depth + 1);
			return c;
		}
	}

	// The host's side of the player loop: the one entry point that is not Unity's.
	public static class EngineHost
	{
		// Exceptions thrown by scripts the engine called (logged, as Unity does, and kept here).
		public static readonly List<Exception> exceptions = new List<Exception>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> comps = new List<Component>();
		internal static readonly List<Coroutine> cos = new List<Coroutine>();
		internal static readonly List<Inv> invs = new List<Inv>();
		internal static int frame;
		internal class Inv { public MonoBehaviour owner; public string name; public float next, rate; public bool dead; }
		public static IReadOnlyList<GameObject> allObjects => objects;

		// One frame of 0.02 s: Start, FixedUpdate, physics, due coroutines and invokes, Update, LateUpdate, then OnWillRenderObject.
		public static void Step()
		{
			frame++;
			if (NetworkServer.localConnection != null) NetworkServer.localConnection.lastMessageTime = Time.time;
			var bs = comps.OfType<MonoBehaviour>().ToArray();
			foreach (var b in bs) Ready(b);
			// FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
			// frame, as the fixed timestep requires.
			Each(bs, "FixedUpdate");
			Physics.Step();
			// Coroutines waiting on null or WaitForSeconds resume here, before Update; Unity
			// resumes them after every Update has run.
			foreach (var c in cos.ToArray()) if (!c.done && Due(c)) { c.wait = null; Advance(c); }
			foreach (var i in invs.ToArray())
			{
				if (i.dead || Time.time + 1e-4f < i.next) continue;
				if (i.rate < 0 || i.owner.destroyed) i.dead = true; else i.next += i.rate;
				if (!i.owner.destroyed) Msg(i.owner, i.name);
			}
			Each(bs, "Update");
			Each(bs, "LateUpdate");
			var cam = Camera.main;
			if (cam != null)
			{
				Camera.current = cam;
				// A renderer counts as visible when it is within farClipPlane of the main camera
				// in any direction, and only the main camera is used; Unity culls against each
				// camera's frustum.
				foreach (var r in comps.OfType<Renderer>().ToArray())
					if (r.enabled && r.go.activeInHierarchy && Vector3.Distance(r.transform.position, cam.transform.position) <= cam.farClipPlane)
						r.go.SendMessage("OnWillRenderObject", null, SendMessageOptions.DontRequireReceiver);
				Camera.current = null;
			}
			cos.RemoveAll(c => c.done);
			invs.RemoveAll(i => i.dead);
			comps.RemoveAll(c => c.destroyed);
			objects.RemoveAll(g => g.destroyed);
		}

		public static void Run(float seconds) { for (int n = (int)Math.Ceiling(seconds / 0.02 - 1e-6); n > 0; n--) Step(); }

		// A clean world: every object marked destroyed (no callbacks), network down, time 0, service records cleared.
		public static void Reset()
		{
			NetworkServer.Clear();
			NetworkServer.lastId = 0;
			NetworkManager.singleton = null;
			foreach (var c in comps) c.destroyed = true;
			foreach (var g in objects) g.destroyed = true;
			objects.Clear(); comps.Clear(); cos.Clear(); invs.Clear(); Physics.pairs.Clear(); exceptions.Clear();
			frame = 0;
			Advertisement.Banner.isShown = false;
			Advertisement.Banner.shownPlacement = null;
			Social.reported.Clear(); WebServer.posts.Clear(); IAP.purchasedRemoveAd = false;
		}

		static bool Ready(MonoBehaviour b)
		{
			if (b.destroyed || !b.enabled || !b.awoken || !b.go.activeInHierarchy) return false;
			if (!b.started) { b.started = true; if (Msg(b, "Start") is IEnumerator e) b.StartCoroutine(e); }
			return !b.destroyed && b.enabled && b.go.activeInHierarchy;
		}
		static void Each(MonoBehaviour[] bs, string m) { foreach (var b in bs) if (Find(b.GetType(), m).m != null && Ready(b)) Msg(b, m); }

		internal static void Wake(Component c, bool enable)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			c.Awoke();
			Msg(c, "Awake");
			if (enable && c is Behaviour b && b.enabled && c.go.activeInHierarchy) Msg(c, "OnEnable");
		}
		// Awake of every component not yet awake, then OnEnable, then the active children.
		internal static void Activate(GameObject g)
		{
			var cs = g.comps.ToArray();
			foreach (var c in cs) Wake(c, false);
			foreach (var c in cs) if (c is MonoBehaviour b && b.enabled && !b.destroyed && g.activeInHierarchy) Msg(b, "OnEnable");
			foreach (var t in g.transform.children.ToArray()) if (t.go.self && g.activeInHierarchy) Activate(t.go);
		}
		internal static void Deactivate(GameObject g)
		{
			foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour b) { if (b.enabled && b.awoken) Msg(b, "OnDisable"); StopAll(b); }
			Physics.Forget(g);
			foreach (var t in g.transform.children.ToArray()) if (t.go.self) Deactivate(t.go);
		}
		internal static void Kill(Object o)
		{
			// Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
			if (!o || o is Transform) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Deactivate(g);
				g.transform.p?.children.Remove(g.transform);
				KillTree(g);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour b) { if (b.enabled && b.awoken && c.go.activeInHierarchy) Msg(b, "OnDisable"); StopAll(b); }
				if (c.awoken) Msg(c, "OnDestroy");
				c.destroyed = true;
				c.go.comps.Remove(c);
			}
			else o.destroyed = true;
		}
		static void KillTree(GameObject g)
		{
			var id = g.GetComponent<NetworkIdentity>();
			if (id != null && id.spawned) NetworkServer.UnSpawn(g);
			foreach (var c in g.comps) if (c.awoken) Msg(c, "OnDestroy");
			g.destroyed = true;
			foreach (var c in g.comps) { c.destroyed = true; if (c is MonoBehaviour b) StopAll(b); }
			foreach (var t in g.transform.children.ToArray()) KillTree(t.go);
		}

		internal static Coroutine StartCo(MonoBehaviour b, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!b.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = b, root = routine };
			c.stack.Push(routine);
			cos.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopAll(MonoBehaviour b) { foreach (var c in cos) if (c.owner == (object)b) c.done = true; }
		static bool Due(Coroutine c) => c.wait is Coroutine w ? w.done : frame > c.frame && Time.time + 1e-4f >= c.until;
		// Runs to the next yield: null waits a frame, WaitForSeconds its time, a Coroutine its end; an IEnumerator runs nested.
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0) { c.done = true; break; }
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Report(ex); c.done = true; break; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator n) { c.stack.Push(n); continue; }
				if (y is Coroutine w && w.done) continue;
				c.wait = y;
				c.frame = frame;
				c.until = Time.time + (y is WaitForSeconds s ? s.seconds : 0);
				return;
			}
			foreach (var w in cos.Where(x => !x.done && x.wait == c).ToList()) { w.wait = null; Advance(w); }
		}

		static readonly Dictionary<(Type, string), (MethodInfo m, int n)> methods = new Dictionary<(Type, string), (MethodInfo, int)>();
		internal static (MethodInfo m, int n) Find(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var r)) return r;
			MethodInfo m = null;
			for (var x = t; m == null && x != null; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(i => i.Name == name && i.GetParameters().Length <= 1 && !i.IsGenericMethodDefinition);
			return methods[(t, name)] = (m, m == null ? 0 : m.GetParameters().Length);
		}
		// Calls a MonoBehaviour's message method by name; an exception is logged, as Unity does.
		internal static object Msg(Component c, string name, object arg = null)
		{
			var f = c is MonoBehaviour ? Find(c.GetType(), name) : default;
			if (f.m == null) return null;
			try { return f.m.Invoke(c, f.n == 1 ? new[] { arg } : null); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}
		internal static bool Send(GameObject g, string name, object arg)
		{
			bool any = false;
			foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour && Find(c.GetType(), name).m != null) { any = true; Msg(c, name, arg); }
			return any;
		}
		internal static void Safe(Action a) { try { a(); } catch (Exception e) { Report(e); } }
		internal static void Report(Exception e) { exceptions.Add(e); Debug.LogError(e); }
	}
}

namespace UnityEngine.Serialization
{
	public sealed class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
