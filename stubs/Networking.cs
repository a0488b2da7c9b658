// Stand-in for the Unity engine's UNet high-level networking: a host (server and local client) in one process, no transport.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Table = System.Collections.Generic.Dictionary<int, System.ValueTuple<System.Type, UnityEngine.Networking.NetworkBehaviour.CmdDelegate>>;

namespace UnityEngine.Networking.Match { public class MatchInfo { } }

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		/// <summary>
		/// A failure here is only logged as an error and the check is always compiled in. Unity's
		/// Assert logs an assertion failure, or throws AssertionException when raiseExceptions is
		/// set, and is stripped from builds without UNITY_ASSERTIONS.
		/// </summary>
		public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed. " + message); }
	}
}

namespace UnityEngine.Networking
{
	/// <summary>
	/// These attributes are plain markers in this stub and change nothing at run time. In UNet the
	/// weaver rewrites the marked members into synced fields, networked calls and server or client
	/// checks.
	/// </summary>
	public class SyncVarAttribute : Attribute { public string hook; }
	public class CommandAttribute : Attribute { public int channel; }
	public class ClientRpcAttribute : Attribute { public int channel; }
	public class TargetRpcAttribute : Attribute { public int channel; }
	public class ServerAttribute : Attribute { }
	public class ServerCallbackAttribute : Attribute { }
	public class ClientAttribute : Attribute { }
	public class ClientCallbackAttribute : Attribute { }

	public struct NetworkInstanceId
	{
		readonly uint v;
		public NetworkInstanceId(uint value) { v = value; }
		public uint Value => v;
		public bool IsEmpty() => v == 0;
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.v == b.v;
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.v != b.v;
		public override bool Equals(object o) => o is NetworkInstanceId i && i.v == v;
		public override int GetHashCode() => (int)v;
		public override string ToString() => v.ToString();
	}

	public struct NetworkHash128
	{
		string h;
		public static NetworkHash128 Parse(string text) => new NetworkHash128 { h = (text ?? "").ToLowerInvariant() };
		public bool IsValid() => h != null && h.Trim('0').Length > 0;
		public static bool operator ==(NetworkHash128 a, NetworkHash128 b) => a.ToString() == b.ToString();
		public static bool operator !=(NetworkHash128 a, NetworkHash128 b) => !(a == b);
		public override bool Equals(object o) => o is NetworkHash128 x && x == this;
		public override int GetHashCode() => ToString().GetHashCode();
		public override string ToString() => h ?? "";
	}

	// A client seen by the server. Remote ones have no transport: what is sent to them is dropped.
	public class NetworkConnection
	{
		public int connectionId = -1;
		public string address;
		public bool isConnected;
		public float lastMessageTime;
		public virtual void Disconnect() { isConnected = false; NetworkServer.conns.Remove(this); }
	}

	public static class NetworkServer
	{
		internal static readonly List<NetworkConnection> conns = new List<NetworkConnection>();
		internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		internal static uint lastId;
		public static bool active { get; internal set; }
		public static bool localClientActive { get; internal set; }
		public static NetworkConnection localConnection { get; internal set; }
		public static ReadOnlyCollection<NetworkConnection> connections => conns.AsReadOnly();

		public static bool AddExternalConnection(NetworkConnection conn)
		{
			if (conns.Contains(conn)) return false;
			conn.isConnected = true;
			conn.lastMessageTime = Time.time;
			conns.Add(conn);
			return true;
		}
		public static void Spawn(GameObject obj, NetworkHash128 assetId)
		{
			var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
			if (id != null) id.assetId = assetId;
			Spawn(obj);
		}
		public static void Spawn(GameObject obj) { Spawn(obj, null); }
		// A new net id and connection (a player's, or none), then OnStartServer, and on the host's client OnStartClient (and the local player's starts).
		static void Spawn(GameObject obj, NetworkConnection conn)
		{
			var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
			if (!active || id == null) { Debug.LogError("Spawn needs an active server and a NetworkIdentity: " + obj); return; }
			if (id.spawned) return;
			id.conn = conn;
			id.id = new NetworkInstanceId(++lastId);
			id.spawned = true;
			spawned[id.id] = id;
			var bs = obj.GetComponents<NetworkBehaviour>();
			foreach (var b in bs) EngineHost.Safe(b.OnStartServer);
			if (!localClientActive) return;
			foreach (var b in bs) EngineHost.Safe(b.OnStartClient);
			if (id.isLocalPlayer) foreach (var b in bs) EngineHost.Safe(b.OnStartLocalPlayer);
		}
		// OnNetworkDestroy, then the object is forgotten; it stays as it is in the world, and keeps its connection until it is spawned again (as UNet's).
		public static void UnSpawn(GameObject obj)
		{
			var id = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (id == null || !id.spawned) return;
			foreach (var b in obj.GetComponents<NetworkBehaviour>()) EngineHost.Safe(b.OnNetworkDestroy);
			spawned.Remove(id.id);
			id.id = default(NetworkInstanceId); id.spawned = id.local = id.auth = false;
		}
		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			var id = player ? player.GetComponent<NetworkIdentity>() : null;
			if (id == null) return false;
			id.conn = conn;
			id.local = id.auth = conn != null && conn == localConnection;
			Spawn(player, conn);
			return true;
		}
		public static GameObject FindLocalObject(NetworkInstanceId netId) => spawned.TryGetValue(netId, out var id) && id ? id.gameObject : null;
		// Scene objects: active in the world, with a NetworkIdentity, not made by Instantiate and not spawned yet.
		public static bool SpawnObjects()
		{
			if (!active) return false;
			foreach (var id in EngineHost.comps.OfType<NetworkIdentity>().ToArray())
				if (!id.destroyed && !id.spawned && !id.gameObject.clone && id.gameObject.activeInHierarchy) { id.scene = true; Spawn(id.gameObject); }
			return true;
		}
		public static void Shutdown()
		{
			foreach (var id in spawned.Values.ToArray())
			{
				if (!id) continue;
				var go = id.gameObject;
				// As UNet's StopHost: no OnNetworkDestroy; the client's clean-up destroys spawned copies, switches scene objects off.
				id.conn = null; id.spawned = id.local = id.auth = false;
				if (!id.scene) Object.Destroy(go);
				else go.SetActive(false);
			}
			Clear();
		}
		internal static void Clear()
		{
			conns.Clear(); spawned.Clear();
			active = localClientActive = false;
			localConnection = null;
			NetworkClient.active = false;
			ClientScene.readyConnection = null;
		}
	}

	public class NetworkClient
	{
		public static bool active { get; internal set; }
		public NetworkConnection connection;
		public bool isConnected => connection != null && connection.isConnected;
	}

	public static class ClientScene
	{
		public static NetworkConnection readyConnection { get; internal set; }
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		[NonSerialized] public bool isNetworkActive;
		[NonSerialized] public NetworkClient client;
		internal override void Awoke() { singleton = this; }

		// Server and local client up, scene objects spawned, OnStartHost, then the local player is added.
		public virtual NetworkClient StartHost()
		{
			if (isNetworkActive) return client;
			NetworkServer.active = NetworkServer.localClientActive = NetworkClient.active = isNetworkActive = true;
			var c = new NetworkConnection { connectionId = 0, address = "localhost" };
			NetworkServer.localConnection = ClientScene.readyConnection = c;
			NetworkServer.AddExternalConnection(c);
			client = new NetworkClient { connection = c };
			NetworkServer.SpawnObjects();
			EngineHost.Safe(OnStartHost);
			EngineHost.Safe(() => OnServerAddPlayer(c, 0));
			return client;
		}
		public virtual void StopHost()
		{
			EngineHost.Safe(OnStopHost);
			NetworkServer.Shutdown();
			client = null;
			isNetworkActive = false;
		}
		public virtual void OnStartHost() { }
		public virtual void OnStopHost() { }
		/// <summary>
		/// This is empty in this stub, so no player is made unless an override makes one. UNet's
		/// default instantiates playerPrefab and adds it with AddPlayerForConnection.
		/// </summary>
		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
	}

	public sealed class NetworkIdentity : MonoBehaviour
	{
		public bool localPlayerAuthority;
		public NetworkHash128 assetId;
		[NonSerialized] internal NetworkInstanceId id;
		[NonSerialized] internal NetworkConnection conn;
		[NonSerialized] internal bool spawned, local, auth, scene;
		public NetworkInstanceId netId => id;
		public NetworkConnection connectionToClient => conn;
		public bool isServer => spawned && NetworkServer.active;
		public bool isClient => spawned && NetworkClient.active;
		public bool isLocalPlayer => local;
		public bool hasAuthority => auth;
		// While spawned: every connection of the server.
		public ReadOnlyCollection<NetworkConnection> observers => isServer ? NetworkServer.connections : null;
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
		static readonly Table cmds = new Table(), rpcs = new Table();
		[NonSerialized] uint dirty;
		internal override void Require(GameObject g) { if (g.GetComponent<NetworkIdentity>() == null) g.AddComponent<NetworkIdentity>(); }
		NetworkIdentity Id => GetComponent<NetworkIdentity>();
		public bool isServer => Id?.isServer == true;
		public bool isClient => Id?.isClient == true;
		public bool isLocalPlayer => Id?.isLocalPlayer == true;
		public bool hasAuthority => Id?.hasAuthority == true;
		public bool localPlayerAuthority => Id?.localPlayerAuthority == true;
		public NetworkInstanceId netId => Id?.netId ?? default(NetworkInstanceId);
		public NetworkConnection connectionToClient => Id?.connectionToClient;
		public uint syncVarDirtyBits => dirty;
		[field: NonSerialized] protected bool syncVarHookGuard { get; set; }
		public void SetDirtyBit(uint dirtyBit) { dirty |= dirtyBit; }
		public void ClearAllDirtyBits() { dirty = 0; }
		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
			SetDirtyBit(dirtyBit);
			fieldValue = value;
		}
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnNetworkDestroy() { }
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

		public static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { cmds[cmdHash] = (invokeClass, func); }
		public static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { rpcs[cmdHash] = (invokeClass, func); }
		// Commands run on the server, RPCs on the host's client, target RPCs only when aimed at the host's own connection.
		public void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) { if (NetworkServer.active) Dispatch(writer, cmds, cmdName); }
		public void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) { if (NetworkServer.localClientActive) Dispatch(writer, rpcs, rpcName); }
		public void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
		{
			if (NetworkServer.localClientActive && conn != null && conn == NetworkServer.localConnection) Dispatch(writer, rpcs, rpcName);
		}
		// Reads the message back: length, type, packed hash, net id, then the arguments for the delegate.
		static void Dispatch(NetworkWriter writer, Table table, string name)
		{
			var r = new NetworkReader(writer);
			r.ReadInt16(); r.ReadInt16();
			int hash = (int)r.ReadPackedUInt32();
			var go = NetworkServer.FindLocalObject(r.ReadNetworkId());
			if (!table.TryGetValue(hash, out var e) || go == null) { Debug.LogWarning("Message " + name + " dropped: no handler or object"); return; }
			var b = go.GetComponents<NetworkBehaviour>().FirstOrDefault(e.Item1.IsInstanceOfType);
			if (b != null) EngineHost.Safe(() => e.Item2(b, r));
		}
	}

	/// <summary>
	/// In this stub the component only holds its settings. It sends and moves nothing and never
	/// calls clientMoveCallback3D, while UNet's NetworkTransform syncs position and rotation every
	/// sendInterval.
	/// </summary>
	public class NetworkTransform : NetworkBehaviour
	{
		public delegate bool ClientMoveCallback3D(ref Vector3 position, ref Vector3 velocity, ref Quaternion rotation);
		public float sendInterval = 0.1f;
		public ClientMoveCallback3D clientMoveCallback3D { get; set; }
	}

	/// <summary>
	/// This stub's RegisterBehaviour records nothing. UNet's adds the script name and channel to
	/// the table that is checked between client and server.
	/// </summary>
	public class NetworkCRC { public static void RegisterBehaviour(string name, int channel) { } }

	public class NetworkWriter
	{
		readonly List<byte> b = new List<byte>();
		public short Position => (short)b.Count;
		public byte[] ToArray() => b.ToArray();
		public void Write(byte value) { b.Add(value); }
		public void Write(bool value) { b.Add((byte)(value ? 1 : 0)); }
		public void Write(short value) => b.AddRange(BitConverter.GetBytes(value));
		public void Write(ushort value) => b.AddRange(BitConverter.GetBytes(value));
		public void Write(int value) => b.AddRange(BitConverter.GetBytes(value));
		public void Write(uint value) => b.AddRange(BitConverter.GetBytes(value));
		public void Write(float value) => b.AddRange(BitConverter.GetBytes(value));
		// A null string is written as an empty one.
		public void Write(string value) { var s = Encoding.UTF8.GetBytes(value ?? ""); WritePackedUInt32((uint)s.Length); b.AddRange(s); }
		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
		// Its net id; 0 for null or an object that is not spawned.
		public void Write(GameObject value)
		{
			var id = value != null ? value.GetComponent<NetworkIdentity>() : null;
			Write(id != null ? id.netId : default(NetworkInstanceId));
		}
		// Seven bits a byte, low bits first.
		public void WritePackedUInt32(uint value)
		{
			// UNet packs differently: one byte for values up to 240, with a leading byte that sets
			// the length otherwise. Bytes written here therefore match only this stub's reader,
			// not UNet's.
			while (value >= 0x80) { b.Add((byte)(value | 0x80)); value >>= 7; }
			b.Add((byte)value);
		}
	}

	public class NetworkReader
	{
		readonly byte[] b;
		int p;
		public NetworkReader(byte[] buffer) { b = buffer; }
		public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
		public uint Position => (uint)p;
		T Rd<T>(int n, Func<byte[], int, T> f) { var v = f(b, p); p += n; return v; }
		public byte ReadByte() => b[p++];
		public bool ReadBoolean() => ReadByte() != 0;
		public short ReadInt16() => Rd(2, BitConverter.ToInt16);
		public ushort ReadUInt16() => Rd(2, BitConverter.ToUInt16);
		public int ReadInt32() => Rd(4, BitConverter.ToInt32);
		public uint ReadUInt32() => Rd(4, BitConverter.ToUInt32);
		public float ReadSingle() => Rd(4, BitConverter.ToSingle);
		public string ReadString() { int n = (int)ReadPackedUInt32(); var s = Encoding.UTF8.GetString(b, p, n); p += n; return s; }
		public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
		public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadNetworkId());
		public uint ReadPackedUInt32()
		{
			uint v = 0; int s = 0; byte x;
			do { x = ReadByte(); v |= (uint)(x & 0x7F) << s; s += 7; } while ((x & 0x80) != 0);
			return v;
		}
	}

	// Changes fire Callback at once: on the host the server is also the client.
	public abstract class SyncList<T> : IList<T>
	{
		public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
		public delegate void SyncListChanged(Operation op, int itemIndex);
		readonly List<T> items = new List<T>();
		public SyncListChanged Callback { get; set; }
		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);
		void Changed(Operation op, int i) { Callback?.Invoke(op, i); }
		public int Count => items.Count;
		public bool IsReadOnly => false;
		// Setting an equal value is no change.
		public T this[int i]
		{
			get { return items[i]; }
			set { if (EqualityComparer<T>.Default.Equals(items[i], value)) return; items[i] = value; Changed(Operation.OP_SET, i); }
		}
		public void Add(T item) { items.Add(item); Changed(Operation.OP_ADD, items.Count - 1); }
		public void Clear() { items.Clear(); Changed(Operation.OP_CLEAR, 0); }
		public void Insert(int index, T item) { items.Insert(index, item); Changed(Operation.OP_INSERT, index); }
		public bool Remove(T item) { int i = items.IndexOf(item); if (i < 0) return false; items.RemoveAt(i); Changed(Operation.OP_REMOVE, i); return true; }
		public void RemoveAt(int index) { items.RemoveAt(index); Changed(Operation.OP_REMOVEAT, index); }
		public void Dirty(int index) { Changed(Operation.OP_DIRTY, index); }
		public int IndexOf(T item) => items.IndexOf(item);
		public bool Contains(T item) => items.Contains(item);
		public void CopyTo(T[] array, int index) { items.CopyTo(array, index); }
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
	public abstract class SyncListStruct<T> : SyncList<T> where T : struct { }
	public class SyncListInt : SyncList<int>
	{
		public override void SerializeItem(NetworkWriter writer, int item) { writer.WritePackedUInt32((uint)item); }
		public override int DeserializeItem(NetworkReader reader) => (int)reader.ReadPackedUInt32();
	}
}
