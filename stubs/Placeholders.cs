// Stand-in for the Unity engine's rendering, camera, animation, audio, particles and UI (state only), TextMeshPro, Vectrosity and Unity standard image effects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		public Material() { name = "Material"; }
		public Material(Material source) { name = source.name; color = source.color; }
		/// <summary>
		/// Only "_Color" is reported, where Unity answers from the material's shader.
		/// </summary>
		public bool HasProperty(string propertyName) => propertyName == "_Color";
	}

	public class Renderer : Behaviour
	{
		public Material sharedMaterial;
		[NonSerialized] bool own;
		// The renderer's own copy of its shared material, made at the first read.
		public Material material
		{
			// The copy keeps the source's name, whereas Unity appends "(Instance)" to it.
			get { if (!own) { sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial); own = true; } return sharedMaterial; }
			set { sharedMaterial = value; own = true; }
		}
	}
	public class MeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public float farClipPlane = 1000;
		public static Camera current { get; internal set; }
		static Camera cached;
		static bool Ok(Camera c) => c && c.enabled && c.go.activeInHierarchy && c.CompareTag("MainCamera");
		// The first active, enabled camera tagged "MainCamera".
		public static Camera main => Ok(cached) ? cached : (cached = EngineHost.comps.OfType<Camera>().FirstOrDefault(Ok));
	}

	public class Animator : Behaviour
	{
		public float speed = 1;
		[NonSerialized] public List<string> triggers = new List<string>();
		[NonSerialized] public Dictionary<string, object> parameters = new Dictionary<string, object>();
		[NonSerialized] public int playedHash;
		[NonSerialized] public string playedState;
		[NonSerialized] public float playedTime, time;
		public void SetTrigger(string name) { triggers.Add(name); }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
		public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { playedState = stateName; Play(0, layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { playedHash = stateNameHash; playedTime = normalizedTime; time = 0; }
		// Moves the animation on by deltaTime seconds.
		public void Update(float deltaTime) { time += deltaTime * speed; }
	}

	public class AudioClip : Object { public float length; public AudioClip() { name = "AudioClip"; } }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1, volume = 1;
		public bool loop;
		[NonSerialized] public bool isPlaying;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool playing;
		[NonSerialized] public int cleared;
		public bool isPlaying => playing;
		IEnumerable<ParticleSystem> All(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
		public void Play(bool withChildren = true) { foreach (var p in All(withChildren)) p.playing = true; }
		public void Stop(bool withChildren = true) { foreach (var p in All(withChildren)) p.playing = false; }
		/// <summary>
		/// Only counts calls on each system; Unity removes the particles that are alive.
		/// </summary>
		public void Clear(bool withChildren = true) { foreach (var p in All(withChildren)) p.cleared++; }
	}

	public class Canvas : Behaviour { internal override void Require(GameObject g) { g.Rect(); } }
	public class CanvasGroup : Component { public float alpha = 1; }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (var c in calls.ToArray()) c(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;
		internal override void Require(GameObject g) { g.Rect(); }
	}
	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		// Half a unit for each visible character of the longest line; rich-text tags take no room.
		public float preferredWidth
		{
			get { return string.IsNullOrEmpty(text) ? 0 : Regex.Replace(text, "<[^>]*>", "").Split('\n').Max(l => l.Length) * 0.5f; }
		}
	}
	public class Image : Graphic { public float fillAmount = 1; }
	public class Selectable : Behaviour
	{
		public bool interactable = true;
		internal override void Require(GameObject g) { g.Rect(); }
	}
	public class Slider : Selectable
	{
		float m_Min, m_Max = 1, m_Value;
		public bool wholeNumbers;
		public float minValue { get { return m_Min; } set { m_Min = value; this.value = m_Value; } }
		public float maxValue { get { return m_Max; } set { m_Max = value; this.value = m_Value; } }
		public float value { get => m_Value; set => m_Value = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, m_Min, m_Max); }
	}
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
	public class CanvasScaler : Behaviour { }
}

namespace TMPro
{
	public class TMP_Text : UnityEngine.UI.Graphic { public string text = ""; }
	public class TextMeshPro : TMP_Text { }
}

namespace Vectrosity
{
	using UnityEngine;
	// A line through its points; nothing is drawn.
	public class VectorLine
	{
		public string name;
		public List<Vector3> points3;
		public float lineWidth;
		public bool active = true;
		public VectorLine(string name, List<Vector3> points, float width) { this.name = name; points3 = points; lineWidth = width; }
		public void Draw3D() { }
		public float GetLength()
		{
			float s = 0;
			for (int i = 1; i < points3.Count; i++) s += Vector3.Distance(points3[i - 1], points3[i]);
			return s;
		}
		/// <summary>
		/// Only clears the reference; Vectrosity also destroys the line's GameObject.
		/// </summary>
		public static void Destroy(ref VectorLine line) { line = null; }
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionCurves : UnityEngine.MonoBehaviour { public float saturation = 1; }
}
